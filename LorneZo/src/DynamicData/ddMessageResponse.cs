/*
 * Holds one awaited reply shared between threads: for each received message other than KeepAlive,
 * ComPortClient checks Waiting, compares the message ID with ResponseMessageID, and on a match
 * stores the command in ResponseData.
 */
namespace LorneZo.DynamicData
{
	internal class ddMessageResponse
	{
		/// 
		/// GUID=e2290ddd-2a2e-46c7-9463-29f595434356
		/// 
		public bool Waiting { get; set; }
		/// 
		/// GUID=0024e40f-adb4-43b3-b208-1827d21174b4
		/// 
		public IddCommand SentMessage { get; set; }
		/// 
		/// GUID=2af3705a-b365-45c8-8f81-83413297dc77
		/// 
		public IddCommand ResponseData { get; set; }
		/// 
		/// GUID=3af5b8ab-0324-45f6-acbd-dac80aa8d7fc
		/// 
		public uint ResponseMessageID { get; set; }
		public ddMessageResponse()
		{
			Waiting = false;
			SentMessage = null;
			ResponseData = null;
			ResponseMessageID = 0;
		}
	}
}
