/*
 * Empty framed command that is both IFromDirector and IToDirector; ComPortClient acknowledges it
 * on receipt but never treats it as an awaited response.
 */
using System;

using Brarimex.IO;

namespace LorneZo.DynamicData
{
	/// 
	/// GUID=30306e31-04e2-42f3-8053-3f761c0e41ba
	/// Description=Keep alive
	/// 
	[Serializable]
	public class ddKeepAliveCmd : ddBaseCmd, IddCommand, IBinaryReadWrite, IFromDirector, IToDirector
	{
		public ddKeepAliveCmd()
			: base(ddCommand.KeepAlive)
		{
		}

		public override void OnWrite(BrarimexBinaryWriter writer)
		{
		}
		public override void OnRead(BrarimexBinaryReader reader)
		{
		}
	}
}
