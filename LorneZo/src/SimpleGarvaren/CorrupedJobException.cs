using System;
using LorneZo.Utilities;

namespace LorneZo.SimpleGarvaren
{
	/// <summary>
	/// This exception is thrown when CRC32 check sum does not match for uploaded files during LoadAndRun job commands.
	/// </summary>
	public class CorrupedJobException : SimpleGarvarenException
	{
		public int ErrorCode { get; private set; }

		/// <summary>
		/// Without an explicit code the exception reports the CRC mismatch code.
		/// </summary>
		public CorrupedJobException()
		{
			ErrorCode = ErrorAndWarningCodes.E_DIR_CMD_CRC_ERROR;
		}

		public CorrupedJobException(string message, Exception innerException)
			: base(message, innerException)
		{
			ErrorCode = ErrorAndWarningCodes.E_DIR_CMD_CRC_ERROR;
		}

		/// <summary>
		/// The message is the WARNING_MESSAGES entry for errorCode, then a space, then text.
		/// </summary>
		public CorrupedJobException(int errorCode, string text)
			: base(ErrorAndWarningCodes.WARNING_MESSAGES[errorCode] + " " + text)
		{
			this.ErrorCode = errorCode;
		}
	}
}
