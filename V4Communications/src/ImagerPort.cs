/*
 * Frames outgoing messages (header starting with STX, payload, ETX footer) and writes them to a
 * Port. It also parses incoming bytes with a byte-by-byte state machine and raises ReceivedMessage
 * for each complete frame, or for each chunk of a long message. The receive fields persist between
 * Port_ReceivedData calls, so a frame may span several reads, and ResetState returns them to
 * header-reading after each frame. Send increments m_sequenceNumber once per message. A failed
 * send and the port's own LostConnection event both surface as this class's LostConnection.
 */
using System;
using System.IO;
using Brarimex.Utilities;
using Brarimex.IO;
using Brarimex.Ports;
using static V4Communications.V4Messages;

namespace V4Communications
{
	class ImagerPort
	{
		internal delegate void LostConnectionHandler();
		internal event LostConnectionHandler LostConnection;

		internal delegate void ReceivedMessageHandler( int commandId, byte[] data, int partialMessageSequenceNumber, bool endPartialMessage );
		internal event ReceivedMessageHandler ReceivedMessage;

		private Port m_port;

		/// <summary>
		/// Holds the header of the frame being received; it is read while that frame's payload
		/// arrives, until ResetState.
		/// </summary>
		private Header m_currentHeader;
		private const byte STX = 0x02;
		private const byte ETX = 0x03;
		/// <summary>
		/// Cap for short-message payloads; larger payloads are still counted byte by byte to keep
		/// framing in step, but they are not stored.
		/// </summary>
		private const int MAX_BUFFER_SIZE = 1048576;

		/// <summary>
		/// Byte counter shared by both send paths; `+= 1` on a byte wraps from 255 to 0.
		/// </summary>
		private byte m_sequenceNumber = 0;

		private bool m_readingHeader = false;
		/// <summary>
		/// Bytes expected after the header, including the trailing ETX.
		/// </summary>
		private int m_dataSize = 0;
		private byte[] m_headerBuffer = null;
		private int m_headerBufferPos = 0;
		private byte[] m_dataBuffer = null;
		private int m_dataBufferPos = 0;
		private bool m_readingPartialMessage = false;
		/// <summary>
		/// Chunk counter for a long message, incremented before each chunk is raised, so the first
		/// chunk is 1.
		/// </summary>
		private int m_partialMessageSequenceNumber = 0;
		/// <summary>
		/// Position inside the current chunk buffer; m_dataBufferPos counts across the whole
		/// payload.
		/// </summary>
		private int m_partialMessageDataBufferPos = 0;

		/// <summary>
		/// Chunk size for long messages, used both for received chunks and for the send buffer.
		/// </summary>
		private const int LONG_MESSAGE_BUFFER_SIZE = 0x1000;

		public ImagerPort( Port port )
		{
			m_port = port;
			m_port.ReceivedData += new Port.ReceivedDataHandler( Port_ReceivedData );
			m_port.LostConnection += new Port.LostConnectionHandler( Port_LostConnection );

			m_headerBuffer = new byte[Header.Size];
			m_headerBufferPos = 0;
			m_dataBuffer = null;
			m_dataBufferPos = 0;
			m_sequenceNumber = 0;

			ResetState();
		}

		/// <summary>
		/// Returns the parser to waiting for a header. The sequence number and the reusable header
		/// buffer are not touched.
		/// </summary>
		private void ResetState()
		{
			m_readingHeader = true;
			m_headerBufferPos = 0;
			m_dataBuffer = null;
			m_dataBufferPos = 0;
			m_dataSize = 0;
			m_readingPartialMessage = false;
			m_partialMessageSequenceNumber = 0;
			m_partialMessageDataBufferPos = 0;
		}

		/// <summary>
		/// Serializes any IBinaryReadWrite through its Write method. MemoryStream.ToArray still
		/// returns the bytes after Close.
		/// </summary>
		private byte[] CreateArray( IBinaryReadWrite msg )
		{
			MemoryStream ms = new MemoryStream();
			BrarimexBinaryWriter writer = new BrarimexBinaryWriter( ms, true );
			msg.Write( writer );

			ms.Close();
			writer.Close();

			return ms.ToArray();
		}

		/// <summary>
		/// Layout is header, serialized Data, raw DataBuffer, then footer; either middle part may
		/// be absent.
		/// </summary>
		private byte[] BuildMessageBuffer( Message msg )
		{
			int totalBufferSize = 0;
			int dataSize = 0;
			int dataBufferSize = 0;

			byte[] headerMessage = null;
			byte[] dataMessage = null;
			byte[] footerMessage = null;

			//Build Struct Data
			if( msg.Data != null )
			{
				dataMessage = CreateArray( msg.Data );
				dataSize = dataMessage.Length;
			}

			//Build Data Buffer
			if( msg.DataBuffer != null )
			{
				dataBufferSize = msg.DataBuffer.Length;
			}

			totalBufferSize = Header.Size + dataSize + dataBufferSize + Footer.Size;

			//Add Header
			Header header = new Header();
			header.stx = STX;
			// Counts every byte after the first five of the frame; the receiver subtracts 3 more
			// to get its payload-plus-ETX length.
			header.numBytesToFollow = (uint)( totalBufferSize - 5 );
			header.checksum = 0;
			// Left 0 here; Send patches the sequence byte into the finished buffer.
			header.receiveSequenceNum = 0;
			header.messageID = (byte)msg.CommandId;

			headerMessage = CreateArray( header );

			//Add Footer
			Footer footer = new Footer();
			footer.etx = ETX;

			footerMessage = CreateArray( footer );

			//Copy everything into the buffer
			byte[] buffer = new byte[totalBufferSize];
			Array.Copy( headerMessage, 0, buffer, 0, headerMessage.Length );

			if( dataSize > 0 )
			{
				Array.Copy( dataMessage, 0, buffer, headerMessage.Length, dataSize );
			}

			if( dataBufferSize > 0)
			{
				Array.Copy( msg.DataBuffer, 0, buffer, headerMessage.Length + dataSize, dataBufferSize );
			}

			//Add footer (the footer is after any buffers e.g. image data)
			Array.Copy( footerMessage, 0, buffer, headerMessage.Length + dataSize + dataBufferSize, footerMessage.Length );

			return buffer;
		}

		/// <summary>
		/// Builds only the header for a streamed message; the length comes from the builder's data
		/// length, not a serialized payload.
		/// </summary>
		private byte[] BuildHeaderForLongMessage( Message msg, int dataLength )
		{
			int totalBufferSize = Header.Size + dataLength + Footer.Size;

			//Add Header
			Header header = new Header();
			header.stx = STX;
			header.numBytesToFollow = (uint)(totalBufferSize - 5);
			header.checksum = 0;
			header.receiveSequenceNum = m_sequenceNumber += 1;
			header.messageID = (byte)msg.CommandId;

			Logger.AddLog( LogType.Verbose, "ImagerPort", "Building long message header. MessageId=0x{0:x}, numBytesToFollow={1}, dataLength={2}",
				header.messageID, header.numBytesToFollow, dataLength );

			return CreateArray( header );
		}

		/// <summary>
		/// A single call may finish one frame and start the next, because ResetState runs mid-loop
		/// and the remaining bytes go back to header reading.
		/// </summary>
		private void Port_ReceivedData( byte[] data )
		{
			for( int i = 0; i < data.Length; i++ )
			{
				if( m_readingHeader )
				{
					m_headerBuffer[m_headerBufferPos++] = data[i];

					if( m_headerBufferPos == Header.Size )
					{
						//Convert Bytes to Struct Object
						MemoryStream ms = new MemoryStream( m_headerBuffer );
						BrarimexBinaryReader reader = new BrarimexBinaryReader( ms, true );
						m_currentHeader = new Header();
						m_currentHeader.Read( reader );
						reader.Close();
						ms.Close();

						// Example: numBytesToFollow 10 gives m_dataSize 7, which is 6 payload
						// bytes plus ETX.
						m_dataSize = (int)m_currentHeader.numBytesToFollow - 3; //Subtract 3. (2 bytes for checksum and 1 byte for messageID) Those are already processed.

						// Zero or negative sizes count as a bare command response, raised at once
						// with null data.
						if( m_dataSize > 0 )
						{
							m_readingHeader = false;
							int expectedDataSize = m_dataSize - 1; //Subtract 1 because the expected ETX is not stored in the data buffer

							try
							{
								if( V4Messages.IsLongMessage( m_currentHeader.messageID ) )
								{
									m_readingPartialMessage = true;
									m_partialMessageSequenceNumber = 0;
									m_partialMessageDataBufferPos = 0;

									// The first chunk holds at most 4096 bytes; smaller payloads
									// get an exact-size buffer.
									if( expectedDataSize > LONG_MESSAGE_BUFFER_SIZE )
									{
										m_dataBuffer = new byte[LONG_MESSAGE_BUFFER_SIZE];
									}
									else
									{
										m_dataBuffer = new byte[expectedDataSize];
									}
								}
								else if( expectedDataSize > MAX_BUFFER_SIZE )
								{
									Logger.AddLog( LogType.Error, "ImagerPort", "Message 0x{0:x} data size {1} exceeds maximum buffer size", m_currentHeader.messageID, expectedDataSize );
									// With no buffer, a frame whose last byte is ETX is still
									// raised, with null data.
									m_dataBuffer = null; // Don't store the message data
								}
								else
								{
									m_dataBuffer = new byte[expectedDataSize];
								}
							}
							catch( OutOfMemoryException )
							{
								Logger.AddLog( LogType.Error, "ImagerPort", "Out of memory exception while receiving message 0x{0:x}", m_currentHeader.messageID );
								m_dataBuffer = null; // Don't store the message data
							}
							m_dataBufferPos = 0;
						}
						else //If no data to follow (simple command response)
						{
							OnReceivedMessage( (int)m_currentHeader.messageID, null, 0, false );
							ResetState();
						}
					}
				}
				else if( m_readingPartialMessage )
				{
					// The bounds check lets the ETX byte pass without being stored.
					if( m_dataBuffer != null && ( m_partialMessageDataBufferPos < m_dataBuffer.Length ) )
					{
						m_dataBuffer[m_partialMessageDataBufferPos] = data[i];
					}

					m_dataBufferPos++;
					m_partialMessageDataBufferPos++;

					// Trace for a 5000-byte payload (m_dataSize 5001): chunk 1 (4096 bytes) and
					// chunk 2 (904 bytes) are raised with endPartialMessage false. bytesLeftToRead
					// then becomes 0, so the ETX byte raises chunk 3 as an empty array with
					// endPartialMessage true.
					if( m_dataBufferPos == m_dataSize )
					{
						if( data[i] == ETX )
						{
							// The end of the large data buffer was sent, so send back just the remaining data
							OnReceivedMessage( m_currentHeader.messageID, m_dataBuffer, ++m_partialMessageSequenceNumber, true );
						}
						else
						{
							Logger.AddLog( LogType.Error, "ImagerPort", "Invalid message data for message 0x{0:x}", m_currentHeader.messageID );
						}

						ResetState();
					}
					else if( m_partialMessageDataBufferPos == m_dataBuffer.Length )
					{
						OnReceivedMessage( m_currentHeader.messageID, m_dataBuffer, ++m_partialMessageSequenceNumber, false );
						m_partialMessageDataBufferPos = 0;

						// The - 1 leaves out the ETX still to come.
						int bytesLeftToRead = m_dataSize - 1 - m_dataBufferPos;
						if( bytesLeftToRead > LONG_MESSAGE_BUFFER_SIZE )
						{
							m_dataBuffer = new byte[LONG_MESSAGE_BUFFER_SIZE];
						}
						else
						{
							m_dataBuffer = new byte[bytesLeftToRead];
						}
					}
				}
				else //Reading the data for a short (non long-message) message
				{
					if( m_dataBuffer != null && ( m_dataBufferPos < m_dataBuffer.Length ) )
					{
						m_dataBuffer[m_dataBufferPos] = data[i];
					}

					m_dataBufferPos++;
					
					// The frame is judged only by its last byte. A frame whose last byte is not
					// ETX is logged and dropped, and parsing restarts at the next byte.
					if( m_dataBufferPos == m_dataSize )
					{
						if( data[i] == ETX )
						{
							OnReceivedMessage( m_currentHeader.messageID, m_dataBuffer, 0, false );
						}
						else
						{
							Logger.AddLog( LogType.Error, "ImagerPort", "Invalid message data for message 0x{0:x}", m_currentHeader.messageID );
						}

						ResetState();
					}
				}
			}
		}

		internal void OnReceivedMessage( int commandId, byte[] data, int partialMessageSequenceNumber, bool endPartialMessage )
		{
			// The check skips raising when nobody is subscribed.
			if( ReceivedMessage != null )
			{
				ReceivedMessage( commandId, data, partialMessageSequenceNumber, endPartialMessage );
			}
		}

		/// <summary>
		/// Returns false and raises LostConnection as soon as any port write fails; later parts of
		/// a long message are then not sent.
		/// </summary>
		internal bool Send( Message msg )
		{
			bool success = false;
			// Long messages stream: first the header, then builder-filled 4096-byte chunks written
			// with their actual byte counts, then the footer.
			if( msg.Data is ILongMessageBuilder )
			{
				//LongMessage
				Logger.AddLog( LogType.Verbose, "ImagerPort", "Sending long message to imager" );
				int totalBytesSent = 0;
				ILongMessageBuilder builder = (ILongMessageBuilder)( msg.Data );
				byte[] buffer = null;

				int dataLength = builder.GetDataLength();

				// send large-message header
				buffer = BuildHeaderForLongMessage( msg, dataLength );
				totalBytesSent += buffer.Length;
				Logger.AddLog( LogType.Verbose, "ImagerPort", "Sending long message header to imager. Length = {0}", buffer.Length );
				success = m_port.Send( buffer );

				byte[] dataBuffer = new byte[LONG_MESSAGE_BUFFER_SIZE];
				int dataPos = 0;

				while( ( dataPos < dataLength ) && success )
				{
					// The builder is given the running offset. A zero return sends nothing for
					// that pass and leaves dataPos unchanged.
					int bytesWritten = builder.FillBuffer( dataBuffer, dataPos );
					if( bytesWritten > 0 )
					{
						totalBytesSent += bytesWritten;
						Logger.AddLog( LogType.Verbose, "ImagerPort", "Sending long message data to imager. Length = {0}, Total bytes sent = {1}", bytesWritten, totalBytesSent );
						success = m_port.Send( dataBuffer, bytesWritten );
					}
					dataPos += bytesWritten;
				}

				if( success )
				{
					//Send footer
					V4Messages.Footer footer = new V4Messages.Footer();
					// 0x03 is the same value as ETX.
					footer.etx = 0x03;
					byte[] footerBuffer = CreateArray( footer );
					totalBytesSent += footerBuffer.Length;
					Logger.AddLog( LogType.Verbose, "ImagerPort", "Sending long message footer to imager. Length = {0}, Total bytes sent = {1}", footerBuffer.Length, totalBytesSent );
					success = m_port.Send( footerBuffer );
				}
			}
			else
			{
				//Just a regular message
				byte[] SendBuffer = BuildMessageBuffer( msg );
				// Byte 6 of the frame receives the incremented sequence number over the 0 that
				// BuildMessageBuffer wrote into receiveSequenceNum.
				SendBuffer[6] = ( m_sequenceNumber += 1 ); //Increment and add sequence number
				success = m_port.Send( SendBuffer );
			}
			
			if( !success )
			{
				Logger.AddLog( LogType.Verbose, "ImagerPort", "Socket Exception: Send failed!" );
				OnLostConnection();
			}

			return success;
		}

		internal void OnLostConnection()
		{
			if( LostConnection != null )
			{
				// The log entry is written only when a subscriber exists.
				Logger.AddLog( LogType.Verbose, "ImagerPort", "OnLostConnection() (ImagerPort)" );
				LostConnection();
			}
		}

		public void Disconnect()
		{
			// Only closes the port; the receive state is not reset.
			m_port.Close();
		}

		private void Port_LostConnection()
		{
			OnLostConnection();
		}
	}
}
