using System;

namespace Brarimex.Utilities
{
	public enum LogType
	{
		/// <summary>
		/// Values rise with severity, so levels can be compared numerically.
		/// </summary>
		Debug = 0,
		Diag = 1,
		Normal = 2,
		Message = 3,
		Warning = 4,
		Exception = 5,
		Error = 6,
		None = 1000,			// do not use this

		// Other names the callers use, keeping the numbers above
		Verbose = Debug,
		ExtensiveInfo = Debug,
		Info = Diag,
		Information = Diag,
		Informational = Diag,
		INFO = Diag,
		Simple = Normal,
		Release = Normal,
		Event = Message,
		Important = Message,
		EXCEPTION = Exception,
		Critical = Error,
		FatalError = Error
	};
}
