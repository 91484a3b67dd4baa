/*
 * Copies one port configuration (two serial ports, a list of protocol slots, message redirect
 * settings and a few flags) to and from a sectioned serializer under an outer
 * "communicationConfig" section. The constructor creates the configuration object, so Save and
 * Load always have one to work on. Save writes every field. Load reads each value back with the
 * field's current value as the default, so a missing key or sub-section leaves that part
 * unchanged. Save writes every protocol in the list, but Load looks only at slots one to four and
 * replaces a slot only when its type is recognised.
 */
using static V4Communications.V4Messages;
using Brarimex.Utilities;

namespace LorneZo.Configuration
{
	/// <summary>
	/// Communication Configuration Parameters.
	/// </summary>
	public class CommunicationConfig : ISerializer
	{
		#region Communication Configuration Fields

		/// <summary>
		/// The one configuration object that Save reads from and Load updates in place; Load never
		/// replaces it, though it may replace entries in its protocol list.
		/// </summary>
		private PortConfiguration m_portConfiguration;

		/// <summary>
		/// Returns the live instance rather than a copy, so edits made through it are what Save
		/// writes, and values Load reads show up here.
		/// </summary>
		public PortConfiguration PortConfiguration
		{
			get { return m_portConfiguration; }
		}

		#endregion

		#region Constructors
		/// <summary>
		/// Builds the configuration through Init, so Save and Load never find the field null.
		/// </summary>
		public CommunicationConfig()
		{											
			Init();
		}

		private void Init()
		{
			m_portConfiguration = new PortConfiguration();
		}

		#endregion


		#region ISerializer Members
		public void Save(Brarimex.Utilities.Serializer serializer)
		{			
			// Every BeginSection below is closed by a matching EndSection in the same order, and
			// Load opens sections with the same names and nesting.
			serializer.BeginSection("communicationConfig");
			serializer.Write("storeToFlash", m_portConfiguration.storeToFlash);
			// Numeric fields are written as double; on Load, the current field value passed as the
			// default picks which Read overload is used.
			serializer.Write("schema", (double)m_portConfiguration.schema);
					
			serializer.BeginSection("serialAConfig");
			serializer.Write("portNumber", m_portConfiguration.serialAConfig.port);
			serializer.Write("baudRate", (double)m_portConfiguration.serialAConfig.baud);
			serializer.Write("stopBits", m_portConfiguration.serialAConfig.stopBits);
			serializer.Write("dataBits", m_portConfiguration.serialAConfig.bits);
			// Parity is written as its enum name; Load turns it back with a case-insensitive
			// Enum.Parse.
			serializer.Write("parity", m_portConfiguration.serialAConfig.parity.ToString());
			serializer.EndSection();

			serializer.BeginSection("serialBConfig");
			serializer.Write("portNumber", m_portConfiguration.serialBConfig.port);
			serializer.Write("baudRate",   (double) m_portConfiguration.serialBConfig.baud);
			serializer.Write("stopBits",   m_portConfiguration.serialBConfig.stopBits);
			serializer.Write("dataBits",   m_portConfiguration.serialBConfig.bits);
			serializer.Write("parity",     m_portConfiguration.serialBConfig.parity.ToString());
			serializer.EndSection();

			serializer.Write("masterEthernetBufferSize", (double) m_portConfiguration.masterEthernetBufferSize);

			serializer.BeginSection("protocols");

			// Section names are one-based, so list index 0 is written as "protocol1". Entries past
			// the fourth are written, but Load does not read them.
			for (int i = 0; i < m_portConfiguration.protocol.Count; i++)
			{
				ProtocolCfg protocol = m_portConfiguration.protocol[i];
				string protocolSectionName = string.Format("protocol{0}", i + 1);

				serializer.BeginSection(protocolSectionName);
				serializer.Write("type", protocol.type.ToString());
				serializer.Write("schema", (double) protocol.schema);
				serializer.Write("bufferSize", (double)protocol.bufferSize);
				serializer.Write("timeout", (double)protocol.timeout);

				// RAW and any other type stop after the four common keys; only binary and ASCII
				// protocols add keys of their own.
				switch (protocol.type)
				{
					case ProtocolCfg.V4ProtocolEnum.V4_BINARY:
						// The cast depends on the type field matching the object's class; Load
						// keeps them matched by setting type on the object it creates for that
						// type.
						BinaryProtocolCfg binaryProtocolCfg = (BinaryProtocolCfg) protocol;
						serializer.Write("commandMode", binaryProtocolCfg.commandMode);
						break;
					case ProtocolCfg.V4ProtocolEnum.V4_ASCII:
						ASCIIProtocolCfg asciiProtocolCfg = (ASCIIProtocolCfg) protocol;
						serializer.Write("preambleDef", asciiProtocolCfg.preambleDef);
						serializer.Write("postambleDef", asciiProtocolCfg.postambleDef);
						serializer.Write("lineTerm1Def", asciiProtocolCfg.lineTerm1Def);
						serializer.Write("lineTerm2Def", asciiProtocolCfg.lineTerm2Def);
						serializer.Write("endOfPageDef", asciiProtocolCfg.endOfPageDef);
						serializer.Write("verbose", asciiProtocolCfg.verbose);

                        // Flattens the two-dimensional match table row by row into one
                        // comma-separated string. For a table with 3 columns, element [1,2] lands
                        // at position 1*3+2 = 5, the same formula Load uses to read it back.
                        int matchStringDim0Length = asciiProtocolCfg.matchString.GetLength(0);
                        int matchStringDim1Length = asciiProtocolCfg.matchString.GetLength(1);
                        string[] matchString = new string[matchStringDim0Length * matchStringDim1Length];
                        int index = 0;
                        for (int i0 = 0; i0 < matchStringDim0Length; i0++)
                        {
                            for (int i1 = 0; i1 < matchStringDim1Length; i1++)
                            {
                                matchString[index++] = asciiProtocolCfg.matchString[i0,i1].ToString();
                            }
                        }
                        serializer.Write("matchString", string.Join(",", matchString));

                        // Each match event value becomes its decimal text, joined with commas in
                        // array order.
                        string[] matchEvents = new string[asciiProtocolCfg.matchEvent.Length]; 
                        for (int i2 = 0; i2 < asciiProtocolCfg.matchEvent.Length; i2++)
                        {
                            matchEvents[i2] = asciiProtocolCfg.matchEvent[i2].ToString();
                        }
                        serializer.Write("matchEvent", string.Join(",", matchEvents));
						break;
				}

				serializer.EndSection();
			}

			serializer.EndSection();

            // Redirect settings go in their own nested section, also written as doubles.
            serializer.BeginSection("msgRedirect");
            serializer.Write("printControl", (double)m_portConfiguration.msgRedirect.printControl);
            serializer.Write("status1", (double)m_portConfiguration.msgRedirect.status1);
            serializer.Write("debug", (double)m_portConfiguration.msgRedirect.debug);
            serializer.Write("status2", (double)m_portConfiguration.msgRedirect.status2);
            serializer.Write("ioEvents", (double)m_portConfiguration.msgRedirect.ioEvents);
            serializer.Write("penStatus", (double)m_portConfiguration.msgRedirect.penStatus);
            serializer.Write("smartcard", (double) m_portConfiguration.msgRedirect.smartcard);
            serializer.EndSection();

            // Written at the outer level after the redirect section closes, which is where Load
            // looks for it.
            serializer.Write("disableUDPMsgs", m_portConfiguration.disableUDPMsgs);

			// Closes the outer "communicationConfig" section opened at the start of Save.
			serializer.EndSection();

		}

		public void Load(Brarimex.Utilities.Serializer serializer)
		{            
			// If the outer section is missing, Load returns without touching anything, and the
			// configuration keeps whatever values it already had.
			if (serializer.IsSectionExists("communicationConfig"))
			{
				serializer.BeginSection("communicationConfig");
				// Each Read takes the current value as its default, so a key absent from the
				// stored data leaves that field as it was.
				m_portConfiguration.storeToFlash                = serializer.Read("storeToFlash",      m_portConfiguration.storeToFlash);
				m_portConfiguration.schema                      = serializer.Read("schema",           m_portConfiguration.schema);
                m_portConfiguration.masterEthernetBufferSize    = serializer.Read("masterEthernetBufferSize", m_portConfiguration.masterEthernetBufferSize);
			
                // A missing serial A section leaves all of serial A's settings unchanged.
                if(serializer.IsSectionExists("serialAConfig"))
				{
					serializer.BeginSection("serialAConfig");
					m_portConfiguration.serialAConfig.port          = serializer.Read("portNumber", m_portConfiguration.serialAConfig.port);
					m_portConfiguration.serialAConfig.baud          = serializer.Read("baudRate",   m_portConfiguration.serialAConfig.baud);
					m_portConfiguration.serialAConfig.stopBits      = serializer.Read("stopBits",   m_portConfiguration.serialAConfig.stopBits);
					m_portConfiguration.serialAConfig.bits          = serializer.Read("dataBits",   m_portConfiguration.serialAConfig.bits);
					// The name is read as a string, defaulting to the current parity's name, and
					// matched ignoring case. A name that is not a ParityMode member makes
					// Enum.Parse throw, and nothing here catches it.
					m_portConfiguration.serialAConfig.parity        = (SerialConfig.ParityMode) System.Enum.Parse(typeof(SerialConfig.ParityMode),   serializer.Read("parity",     m_portConfiguration.serialAConfig.parity.ToString()), true);
					serializer.EndSection();
				}

                // Same handling as serial A, applied to the second port.
                if (serializer.IsSectionExists("serialBConfig"))
				{					
					serializer.BeginSection("serialBConfig");
					m_portConfiguration.serialBConfig.port          = serializer.Read("portNumber", m_portConfiguration.serialBConfig.port);
					m_portConfiguration.serialBConfig.baud          = serializer.Read("baudRate",   m_portConfiguration.serialBConfig.baud);
					m_portConfiguration.serialBConfig.stopBits      = serializer.Read("stopBits",   m_portConfiguration.serialBConfig.stopBits);
					m_portConfiguration.serialBConfig.bits          = serializer.Read("dataBits",   m_portConfiguration.serialBConfig.bits);
					m_portConfiguration.serialBConfig.parity        = (SerialConfig.ParityMode) System.Enum.Parse(typeof(SerialConfig.ParityMode),   serializer.Read("parity",     m_portConfiguration.serialBConfig.parity.ToString()), true);
					serializer.EndSection();
				}

				if (serializer.IsSectionExists("protocols"))
				{
					serializer.BeginSection("protocols");

                    // Only "protocol1" to "protocol4" are looked for, and missing ones are
                    // skipped. Writing protocol[i] requires the list to already hold an entry at
                    // that index.
                    for (int i = 0; i < 4; i++)
                    {
                        string protocolSectionName = string.Format("protocol{0}", i + 1);

                        if (!serializer.IsSectionExists(protocolSectionName))
                            continue;

                        serializer.BeginSection(protocolSectionName);

                        // A missing or unrecognised type falls back to UNDEFINED. No object is
                        // created then, so this slot keeps its current entry.
                        ProtocolCfg.V4ProtocolEnum selectedProtocol = (ProtocolCfg.V4ProtocolEnum)serializer.Read("type",   ProtocolCfg.V4ProtocolEnum.UNDEFINED, typeof(ProtocolCfg.V4ProtocolEnum));
                        ProtocolCfg protocol = null;
                        switch (selectedProtocol)
                        {
                            case ProtocolCfg.V4ProtocolEnum.RAW:
                                // Each recognised type gets a fresh object of its class, so any
                                // key that is absent takes that class's starting value, not the
                                // value from the entry previously in this slot.
                                protocol = new RawProtocolCfg();
                                break;
                            case ProtocolCfg.V4ProtocolEnum.V4_BINARY:
                                protocol = new BinaryProtocolCfg();
                                break;
                            case ProtocolCfg.V4ProtocolEnum.V4_ASCII:
                                protocol = new ASCIIProtocolCfg();
                                break;
                        }

                        if (protocol != null)
                        {
                            // The type is stored on the new object so that the switch below, and
                            // later Saves, cast it to the right class.
                            protocol.type = selectedProtocol;
                            protocol.schema = serializer.Read("schema", protocol.schema);
                            protocol.bufferSize = serializer.Read("bufferSize", protocol.bufferSize);
                            protocol.timeout    = serializer.Read("timeout", protocol.timeout);

                            switch (protocol.type)
                            {
                                case ProtocolCfg.V4ProtocolEnum.V4_BINARY:
                                    BinaryProtocolCfg binaryProtocolCfg = (BinaryProtocolCfg)protocol;
                                    binaryProtocolCfg.commandMode = serializer.Read("commandMode", binaryProtocolCfg.commandMode);
                                    break;
                                case ProtocolCfg.V4ProtocolEnum.V4_ASCII:
                                    ASCIIProtocolCfg asciiProtocolCfg = (ASCIIProtocolCfg)protocol;
                                    asciiProtocolCfg.preambleDef = serializer.Read("preambleDef", asciiProtocolCfg.preambleDef);
                                    asciiProtocolCfg.postambleDef = serializer.Read("postambleDef", asciiProtocolCfg.postambleDef);
                                    asciiProtocolCfg.lineTerm1Def = serializer.Read("lineTerm1Def", asciiProtocolCfg.lineTerm1Def);
                                    asciiProtocolCfg.lineTerm2Def = serializer.Read("lineTerm2Def", asciiProtocolCfg.lineTerm2Def);
                                    asciiProtocolCfg.endOfPageDef = serializer.Read("endOfPageDef", asciiProtocolCfg.endOfPageDef);
                                    asciiProtocolCfg.verbose = serializer.Read("verbose", asciiProtocolCfg.verbose);

                                    // An empty result, either from a missing key or a blank value,
                                    // skips parsing, and the whole table keeps the new object's
                                    // starting values.
                                    string matchStringAsString = serializer.Read("matchString", "");
                                    if (matchStringAsString.Length > 0)
                                    {
                                        // Reads the values back row by row, the same order Save
                                        // used. The empty catch swallows both a value that is not
                                        // a byte and a list too short for the table, so those
                                        // elements keep their starting values and Load carries on.
                                        string[] matchString = matchStringAsString.Split(new char[] {','});
                                        int matchStringDim0Length = asciiProtocolCfg.matchString.GetLength(0);
                                        int matchStringDim1Length = asciiProtocolCfg.matchString.GetLength(1);
                                        for (int i0 = 0; i0 < matchStringDim0Length; i0++)
                                        {
                                            for (int i1 = 0; i1 < matchStringDim1Length; i1++)
                                            {
                                                try
                                                {
                                                    asciiProtocolCfg.matchString[i0, i1] = byte.Parse(matchString[i0*matchStringDim1Length+i1]);
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }
                                    }

                                    // Same pattern as the match table, but for the one-dimensional
                                    // event list of unsigned integers.
                                    string matchEventsAsString = serializer.Read("matchEvent", "");
                                    if (matchEventsAsString.Length > 0)
                                    {
                                        string[] matchEvents = matchEventsAsString.Split(new char[] {','});
                                        // The loop stops at whichever is shorter, the array or the
                                        // stored list. Extra stored values are ignored, and array
                                        // entries with no stored value keep their starting values.
                                        for (int i2 = 0; i2 < asciiProtocolCfg.matchEvent.Length && i2 < matchEvents.Length; i2++)
                                        {
                                            try
                                            {
                                            // A value that does not parse as an unsigned integer
                                            // is skipped by the empty catch, leaving that event as
                                            // it was.
                                            asciiProtocolCfg.matchEvent[i2] = uint.Parse(matchEvents[i2]);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                    break;
                            }

                            // The slot is replaced only after every field has been read, so an
                            // unrecognised type never reaches this line and the old entry stays.
                            m_portConfiguration.protocol[i] = protocol;
                        }
                        // Runs even when no protocol object was created, so the BeginSection for
                        // this slot is always closed.
                        serializer.EndSection();
                    }

					serializer.EndSection();
				}

                // A missing redirect section leaves all redirect settings unchanged.
                if (serializer.IsSectionExists("msgRedirect"))
                {
                    serializer.BeginSection("msgRedirect");
                    m_portConfiguration.msgRedirect.printControl = serializer.Read("printControl", m_portConfiguration.msgRedirect.printControl);
                    m_portConfiguration.msgRedirect.status1      = serializer.Read("status1", m_portConfiguration.msgRedirect.status1);
                    m_portConfiguration.msgRedirect.debug        = serializer.Read("debug", m_portConfiguration.msgRedirect.debug);
                    m_portConfiguration.msgRedirect.status2      = serializer.Read("status2", m_portConfiguration.msgRedirect.status2);
                    m_portConfiguration.msgRedirect.ioEvents     = serializer.Read("ioEvents", m_portConfiguration.msgRedirect.ioEvents);
                    m_portConfiguration.msgRedirect.penStatus    = serializer.Read("penStatus", m_portConfiguration.msgRedirect.penStatus);
                    m_portConfiguration.msgRedirect.smartcard    = serializer.Read("smartcard", m_portConfiguration.msgRedirect.smartcard);  
                    serializer.EndSection();
                }

                // Read at the outer level after the redirect section is closed, matching where
                // Save wrote it.
                m_portConfiguration.disableUDPMsgs               = serializer.Read("disableUDPMsgs", m_portConfiguration.disableUDPMsgs);

				// Closes the outer section; this happens only when the section existed and was
				// opened above.
				serializer.EndSection();
			}
		}
		#endregion //ISerializer implementation
	}
}
