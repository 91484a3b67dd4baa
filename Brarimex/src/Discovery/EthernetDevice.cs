/*
 * Describes a device found by discovery: identity, addressing, handler type, version, status,
 * platform, application path and child devices of the same type. The same data travels in two
 * forms, binary through the project's writer and reader and XML through IXmlSerializable, and both
 * recurse into child devices. Every constructor runs Init first, so unset fields get non-null
 * defaults. SetLocalDeviceInfo fills the fields from the machine the code runs on. In the binary
 * form, platform and application path come last and are read only if bytes remain.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Reflection;

using Brarimex.IO;

namespace Brarimex.Discovery
{
	/// <summary>
	/// Summary description for EthernetDevice.
	/// </summary>
    public class EthernetDevice : IBinaryReadWrite, IXmlSerializable
    {
        /// <summary>
        /// Written as its integer value in both the binary and the XML form.
        /// </summary>
        public enum Status
        {
            NotFound,
            Found
        }

        /// <summary>
        /// Guid.Empty until it is set by a constructor, the property, or a read.
        /// </summary>
        private Guid m_id;
        public Guid DeviceId { get { return m_id; } set { m_id = value; } }

        Status m_status;
        public Status DeviceStatus { get { return m_status; } set { m_status = value; } }

        private System.PlatformID m_platform;
        public System.PlatformID Platform { get { return m_platform; } set { m_platform = value; } }

        private string m_appDirectory;
        public string AppPath
        {
            get { return m_appDirectory; }
            set { m_appDirectory = value; }
        }

        private string m_name;
        public string Name { get { return m_name; } set { m_name = value; } }

        Brarimex.Utilities.MACAddress m_macAddress;
        public Brarimex.Utilities.MACAddress MACAddress
        {
            get { return m_macAddress; }
            set { m_macAddress = value; }
        }
        
        IPAddress m_ipAddress;
        public IPAddress IPAddress
        {
            get { return m_ipAddress; }
            set { m_ipAddress = value; }
        }

        IPAddress m_ipMask;
        public IPAddress IPMask
        {
            get { return m_ipMask; }
            set { m_ipMask = value; }
        }

        IPAddress m_ipGateway;
        public IPAddress IPGateway
        {
            get { return m_ipGateway; }
            set { m_ipGateway = value; }
        }

        string  m_handlerType;
        public string HandlerType 
        { 
            get { return m_handlerType; } 
            set { m_handlerType = value; } 
        }

        //Support for child devices (eg, legacy codes on a printer)
        //Which need to be discovered and controlled through their printer!
        List<EthernetDevice> m_childDevices;
        /// <summary>
        /// Write and WriteXml iterate whatever list is set here, so setting null makes them throw.
        /// </summary>
        public List<EthernetDevice> ChildDevices
        {
            get { return m_childDevices; }
            set { m_childDevices = value; }
        }

        string m_version;
        public string Version { get { return m_version; } set { m_version = value; } }


		public EthernetDevice()
		{
            Init();
		}

        public EthernetDevice(string name, IPAddress ipAddress, string handlerType)
        {
            Init();

            m_name = name;
            m_ipAddress = ipAddress;
            m_handlerType = handlerType;
        }

        public EthernetDevice(Guid id, Brarimex.Utilities.MACAddress macAddress, IPAddress ipAddress, IPAddress ipMask, IPAddress ipGateway)
        {
            Init();

            m_id = id;
            m_macAddress = macAddress;
            m_ipAddress = ipAddress;
            m_ipMask = ipMask;
            m_ipGateway = ipGateway;            
        }


        void Init()
        {
            m_id = Guid.Empty;
            m_name = "";
            m_macAddress = Brarimex.Utilities.MACAddress.Empty;
            m_ipAddress = new IPAddress(0);
            m_ipMask = IPAddress.Parse("255.255.255.0");
            m_ipGateway = IPAddress.Parse("0.0.0.0");
            m_handlerType = "";
            m_version = "";
            m_platform = System.PlatformID.Win32S;
            m_appDirectory = "";
            m_childDevices = new List<EthernetDevice>();
        }

        /// <summary>
        /// Because this returns true, any non-null device passes the validity check used when
        /// devices are added.
        /// </summary>
        public bool IsValid()
        {
            return true;
        }

        public void SetLocalDeviceInfo()
        {
            // Set the name...
            m_name = Dns.GetHostName();

            // Set the operating system...
            m_platform = System.Environment.OSVersion.Platform;

            // Set the application directory...
            System.Reflection.Module[] modules = System.Reflection.Assembly.GetExecutingAssembly().GetModules();
            // Directory of the first module of the executing assembly.
            m_appDirectory = System.IO.Path.GetDirectoryName(modules[0].FullyQualifiedName);
            // One level up from that directory; for example, a module in ...\bin\Debug gives
            // ...\bin.
            m_appDirectory = System.IO.Path.GetDirectoryName(m_appDirectory);   // Pop off the debug/release directory

            // Set the IPAddress...
            IPHostEntry ipHostInfo = Dns.GetHostEntry(m_name);
            
        
            // Takes the first address that is not IPv6, not loopback and not the one literal
            // excluded below. If none qualifies, the address from Init or an earlier set stays.
            foreach (IPAddress ipAddress in ipHostInfo.AddressList)
            {
                if (ipAddress.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6 && 
                    !IPAddress.IsLoopback(ipAddress) && 
                    ipAddress.ToString() != "192.168.55.101")
                {
                    // Found one...
                    m_ipAddress = ipAddress;
                    break;
                }
            }

        }

        #region Writing/Reading
        /// <summary>
        /// The field order here is the binary format, and Read must follow it exactly.
        /// </summary>
        public void Write(BrarimexBinaryWriter writer)
        {
            writer.Write(m_id);
            writer.Write(Name);
            writer.Write(m_ipAddress);
            writer.Write(m_ipMask);
            writer.Write(m_ipGateway);
            writer.Write(m_macAddress.AddressBytes, true);
            writer.Write(m_handlerType);
            writer.Write(m_version);
            writer.Write((int)m_status);

            // Write our child devices, if any exist...
            writer.Write(m_childDevices.Count);
            foreach ( EthernetDevice device in m_childDevices )
            {
                device.Write( writer );
            }

            // Written as the enum name and parsed back by name in Read.
            writer.Write( m_platform.ToString() );
            writer.Write( m_appDirectory );

        }

        public void Read(BrarimexBinaryReader reader)
        {
            m_id = reader.ReadGuid();
            m_name = reader.ReadString();
            m_ipAddress = reader.ReadIPAddress();
            m_ipMask = reader.ReadIPAddress();
            m_ipGateway = reader.ReadIPAddress();
            m_macAddress = new Brarimex.Utilities.MACAddress( reader.ReadBytes() );
            m_handlerType = reader.ReadString();
            m_version = reader.ReadString();
            m_status = (Status)reader.ReadInt32();

            // Read in the child device count and 
            // 'recursively' read in the devices...
            int childCount = reader.ReadInt32();
            // Cleared so that reading into a reused object replaces the children instead of
            // appending.
            m_childDevices.Clear();
            for ( int i = 0; i < childCount; i++ )
            {
                EthernetDevice child = new EthernetDevice();
                child.Read( reader );
                m_childDevices.Add( child );
            }

            // Retro-fit, this may not be present from older devices...
            if ( reader.BytesRemaining > 0 )
            {
                // Parsing is case-sensitive, and a name that is not a PlatformID member makes
                // Enum.Parse throw.
                m_platform = (PlatformID)Enum.Parse( typeof( PlatformID ), reader.ReadString(), false );
                m_appDirectory = reader.ReadString();
            }
        }
        #endregion

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Everything is wrapped in a Device element, which ReadXml later looks up by that
            // name.
            writer.WriteStartElement("Device");

            writer.WriteElementString("ID", m_id.ToString());
            writer.WriteElementString("Name", Name);

            writer.WriteElementString("IPAddress", m_ipAddress.ToString());
            writer.WriteElementString("IPMask", m_ipMask.ToString());
            writer.WriteElementString("IPGateway", m_ipGateway.ToString());
            writer.WriteElementString("MacAddress", m_macAddress.ToString());

            writer.WriteElementString("HandlerType", m_handlerType);
            writer.WriteElementString("Version", m_version);
            writer.WriteElementString("Status", ((int)m_status).ToString());

            // Children are nested as complete Device elements inside ChildDevices.
            writer.WriteStartElement("ChildDevices");
            foreach ( EthernetDevice device in m_childDevices )
            {
                device.WriteXml( writer );
            }
            writer.WriteEndElement();

            writer.WriteElementString( "Platform", m_platform.ToString() );
            writer.WriteElementString( "AppDirectory", m_appDirectory );

            writer.WriteEndElement();
        }


        public void ReadXml(System.Xml.XmlReader reader)
        {
            // A fresh document gives the single node read from the reader an artificial root, so
            // the Device element can be found by name and handed to the element overload.
            XmlDocument doc2 = new XmlDocument();
            doc2.PreserveWhitespace = false;

            // create an artificial parent element around our port
            // configuration element...
            XmlElement docElement = doc2.CreateElement("root");
            doc2.AppendChild(docElement);

            // Now read our configuration node and tack it on...
            XmlNode node = doc2.ReadNode(reader);
            if (node != null)
                docElement.AppendChild(node);

            // If no node was read, this lookup yields null and the element overload throws on its
            // first field.
            ReadXml(doc2.DocumentElement["Device"]);
        }

        void ReadXml(System.Xml.XmlElement cmdElement)
        {
            // Each field requires its element to exist, because a missing one yields null and the
            // InnerText access throws. This differs from binary Read, which tolerates a missing
            // platform and directory.
            m_id = new Guid(cmdElement["ID"].InnerText);
            m_name = cmdElement["Name"].InnerText;
            m_ipAddress = IPAddress.Parse(cmdElement["IPAddress"].InnerText);
            m_ipMask = IPAddress.Parse(cmdElement["IPMask"].InnerText);
            m_ipGateway = IPAddress.Parse(cmdElement["IPGateway"].InnerText);
            m_macAddress = new Brarimex.Utilities.MACAddress( cmdElement["MacAddress"].InnerText );


            m_handlerType = cmdElement["HandlerType"].InnerText;
            m_version = cmdElement["Version"].InnerText;
            // Parses the integer text written by WriteXml; Enum.Parse accepts numeric strings, so
            // "1" gives Found.
            m_status = (Status)Enum.Parse( typeof(Status), cmdElement["Status"].InnerText, false); 

            XmlNodeList childNodeList = cmdElement["ChildDevices"].GetElementsByTagName("Device");
            // Cleared so that reading into a reused object replaces the children rather than
            // appending.
            m_childDevices.Clear();
            foreach ( XmlNode node in childNodeList )
            {
                EthernetDevice ethertdeviceObject = new EthernetDevice();
                ethertdeviceObject.ReadXml( node as XmlElement );
                m_childDevices.Add(ethertdeviceObject);
            }

            // The platform is parsed by name, case-sensitively, as in the binary Read.
            m_platform = (PlatformID)Enum.Parse(typeof(System.PlatformID), cmdElement["Platform"].InnerText, false);
            m_appDirectory = cmdElement["AppDirectory"].InnerText;
        }

        #endregion
    }
}
