/*
 * Decodes a firmware version packed as one unsigned integer into a System.Version. Values below
 * 2000000 or above 9000000 leave Valid false and set no parts.
 */
using System;

namespace V4Communications
{
	public class FW_Version
	{
		private Version _ver;

		public String StringValue { get; private set; }

		public UInt32 IntValue { get; private set; }

		public int Major { get { return _ver.Major; } }
		public int Minor { get { return _ver.Minor; } }
		public int Build { get { return _ver.Build; } }
		public int Revision { get { return _ver.Revision; } }
		public bool Valid { get; private set; }

		public FW_Version( UInt32 version )
		{
			if( version < 2000000 || version > 9000000 ) //if less than 2.0.0.0 or greater than 9.0.0.0
			{
				Valid = false;
				return;
			}

			// The digits split as M MM B RRR. Example: 2051003 gives major 2; the remainder 51003
			// gives minor 5; the remainder 1003 gives build 1 and revision 3, so the result is
			// 2.5.1.3.
			int major = (int)( version / 1000000 );
			int minor = (int)( ( version - ( major * (long)1000000 ) ) / 10000 );
			int build = (int)( ( version - ( major * (long)1000000 ) - ( minor * (long)10000 ) ) / (long)1000 );
			int rev = (int)(version - ( major * (long)1000000 ) - ( minor * (long)10000 ) - ( build * (long)1000 ));

			_ver = new Version( major, minor, build, rev );
			Valid = true;
		}
	}
}
