/*
 * Carries one outgoing command: its id and an optional payload object, raw byte buffer, or both.
 * Once SetResponseInfo is called, it also carries the command id of the expected reply and a
 * timeout. Init sets every field to zero or null first, so a message without response info reports
 * zero for both.
 */
using Brarimex.IO;
using Brarimex.Utilities;
using Brarimex.Discovery;

namespace V4Communications
{
	class Message
	{
		private int m_commandId;
		private int m_responseCommandId;
		private int m_responseTimeout;
		private IBinaryReadWrite m_data;
		private byte [] m_dataBuffer;
		
		private void Init()
		{
			m_commandId = 0;
			m_data = null;
			m_dataBuffer = null;

			m_responseCommandId = 0;
			m_responseTimeout = 0;
		}

		public Message(int commandId)
		{
			Init();
			m_commandId = commandId;
		}

		public Message(int commandId, IBinaryReadWrite data)
		{
			Init();
			m_commandId = commandId;
			m_data = data;
		}

		public Message(int commandId, IBinaryReadWrite data, byte [] dataBuffer)
		{
			Init();
			m_commandId = commandId;
			m_data = data;
			m_dataBuffer = dataBuffer;
		}

		public int CommandId
		{
			get { return m_commandId; }
		}

		public IBinaryReadWrite Data
		{
			get { return m_data;}
		}

		public byte [] DataBuffer
		{
			get{ return m_dataBuffer;}
		}

		public void SetResponseInfo(int commandId, int timeout)
		{
			m_responseCommandId = commandId;
			m_responseTimeout = timeout;
		}

		public int ResponseCommandId
		{
			get{return m_responseCommandId;}
		}
		public int ResponseTimeout
		{
			get{return m_responseTimeout;}
		}
	}
}
