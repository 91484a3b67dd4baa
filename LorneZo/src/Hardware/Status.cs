using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Brarimex.IO;

namespace LorneZo.Hardware
{
	/// <summary>
	/// This class holds the current status of the machine.
	/// </summary>
	public class Status : IBinaryReadWrite, IXmlReadWrite
	{
	
		//machine's condition in short preserved for further development
		private ControllerState m_state;

		///<summary>value of the encoder pulses per seconds</summary>
		private uint m_encoderRate;

		///<summary>Buffer Overrun counter  Position FIFO FULL error counter </summary>
		private uint m_encoderMismatchCounter;

		///<summary>Keeps track of the total items fed in the current run.</summary>
		private uint m_pagesPrinted;

		///<summary>Keeps track of the maximum number of items fed since the software was launched.</summary>
		private uint m_maxPagesPrinted;

		///<summary>value of the encoder pulses in the Fifo Buffer</summary>
		public uint EncoderRate
		{
			get
			{
				return m_encoderRate;
			}

			set
			{
				m_encoderRate = value;
			}
		}

		///<summary>Buffer Overrun counter  Position FIFO FULL error counter </summary> 
		public uint EncoderMismatchCounter
		{
			get
			{
				return m_encoderMismatchCounter;
			}

			set
			{
				m_encoderMismatchCounter = value;
			}
		}

		///<summary>machine's condition in short preserved for further development</summary>
		public ControllerState State
		{
			get
			{
				return m_state;
			}

			set
			{
				m_state = value;
			}
		}

		///<summary>The total pages printed in the current run</summary>
		public uint PagesPrinted
		{
			get
			{
				return m_pagesPrinted;
			}

			set
			{
				m_pagesPrinted = value;
			}
		}

		///<summary>Keeps track of the maximum number of items fed since the software was launched.</summary>
		public uint MaxPagesPrinted
		{
			get
			{
				return m_maxPagesPrinted;
			}

			set
			{
				m_maxPagesPrinted = value;
			}
		}


		///<summary>Initializes an instance.</summary>
		public Status()
		{
			// A new instance starts in the same state as one after Reset.
			Reset();
		}

		///<summary>Resets the values.</summary>
		public void Reset()
		{
			m_state = ControllerState.NotAvailable;
			m_encoderRate = 0;
			m_encoderMismatchCounter = 0;
			m_pagesPrinted = 0;
			m_maxPagesPrinted = 0;
		}

		///<summary>Checks if status values are equal to an external value</summary>
		public override bool Equals(object obj)
		{
			bool retVal = false;

			if ( (obj != null) && (GetType() == obj.GetType()) )
			{
				Status s = (Status) obj;

				// The mismatch counter is not compared here, so two statuses that differ only in
				// that counter are equal.
				retVal = 
					(m_state == s.m_state) &&
					(m_encoderRate == s.EncoderRate) &&
					(m_pagesPrinted == s.PagesPrinted) &&
					(m_maxPagesPrinted == s.MaxPagesPrinted);
			}

			return retVal;
		}

		///<summary>Gets hash code.</summary>
		public override int GetHashCode()
		{
			// This uses exactly the fields that Equals compares. Keep the two lists in step so
			// that equal statuses always get the same hash.
			return m_state.GetHashCode() ^ m_encoderRate.GetHashCode()
				^ m_pagesPrinted.GetHashCode() ^ m_maxPagesPrinted.GetHashCode();
		}
	
		///<summary>Writes status infos.</summary>
		public void Write(BrarimexBinaryWriter writer)
		{
			// The binary layout is the 64-byte state name followed by four 32-bit counters, 80
			// bytes in all. Read must take the fields in this same order.
			writer.WriteAsciiFixedLength((m_state.ToString()), 64, '\0', true);
			writer.Write(m_encoderRate);
			writer.Write(m_encoderMismatchCounter);
			writer.Write(m_pagesPrinted);
			writer.Write(m_maxPagesPrinted);
		}

		///<summary>Reads status infos.</summary>
		public void Read(BrarimexBinaryReader reader)
		{
			// The state is stored by name and parsed case-sensitively, so renaming a
			// ControllerState member makes older saved data fail to read with an exception.
			m_state = (ControllerState) Enum.Parse(typeof(ControllerState), reader.ReadAscii(64, true), false);
			m_encoderRate = reader.ReadUInt32();
			m_encoderMismatchCounter = reader.ReadUInt32();
			m_pagesPrinted = reader.ReadUInt32();
			m_maxPagesPrinted = reader.ReadUInt32();
		}

		public XmlSchema GetSchema()
		{
			return null;
		}
		public void ReadXml(XmlElement cmdElement)
		{
			// A missing element makes the indexer return null and this line throw. Text that is
			// negative or above 4294967295 makes Convert throw.
			m_state = (ControllerState) Enum.Parse(
				            typeof(ControllerState), cmdElement["State"].InnerText, false);
			m_encoderRate = Convert.ToUInt32(cmdElement["EncoderRate"].InnerText);
			m_encoderMismatchCounter = Convert.ToUInt32(cmdElement["EncoderMismatchCounter"].InnerText);
			m_pagesPrinted        = Convert.ToUInt32(cmdElement["PagesPrinted"].InnerText);
			m_maxPagesPrinted  = Convert.ToUInt32(cmdElement["MaxPagesPrinted"].InnerText);
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("Status");

			// These element names must match the ones that ReadXml looks up.
			writer.WriteElementString(         "State", m_state.ToString());
			writer.WriteElementString(   "EncoderRate", m_encoderRate.ToString());
			writer.WriteElementString("EncoderMismatchCounter", m_encoderMismatchCounter.ToString());
			writer.WriteElementString("PagesPrinted", m_pagesPrinted.ToString());
			writer.WriteElementString("MaxPagesPrinted", m_maxPagesPrinted.ToString());

			writer.WriteEndElement();			
		}
	}
}
