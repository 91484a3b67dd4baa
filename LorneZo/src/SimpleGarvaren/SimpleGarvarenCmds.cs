/*
 * Defines the command messages that servers exchange and how each is turned into bytes or XML and
 * back. BaseCmd holds the shared header, a message ID taken from the command enum and a Guid, and
 * offers two transports: a binary frame of STX, ID, Guid, body and ETX, and an XML element named
 * after the command. Each concrete command supplies only its body through the four OnWrite/OnRead
 * overrides, and the writer and reader of each pair must handle the same fields in the same order.
 * StartsWithCompleteCommand lets a receiver check whether a byte buffer already holds one balanced
 * XML element before parsing it. LoadRunXMLJobCmd carries XMLJobRecord entries verbatim as JEn
 * elements, and only Validate turns its line list into numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

using Garvaren.Variables;
using Garvaren.Interface;
using LorneZo;
using LorneZo.Utilities;
using Brarimex;
using Brarimex.IO;
using Brarimex.Utilities;

namespace LorneZo.SimpleGarvaren
{
    /// <summary>
    /// Pairs an XML start tag with the raw bytes of a message.
    /// </summary>
    class Message
    {
        public string StartTag { get; private set; }
        public byte[] Buffer { get; private set; }
        public Message(string startTag, byte[] buffer)
        {
            StartTag = startTag;
            Buffer = buffer;
        }
        /// <summary>
        /// Strips every '&lt;' and '&gt;' from the tag, so "&lt;Result&gt;" gives "Result".
        /// </summary>
        public string GetAckName()
        {
            return StartTag.Replace("<", "").Replace(">", "");
        }
    }

    /// <summary>
    /// Commands for Simple network commands between TIPS servers
    /// </summary>
    [Serializable]   //for remoting
    public abstract class BaseCmd
    {
        /// <summary>
        /// Delimiters that BuildMessage writes around each binary frame.
        /// </summary>
        public const byte STX = 0x02;
        public const byte ETX = 0x03;

        [Category("Preset"), Description("to be defined")]
        public byte MessageID
        {
            // The command enum member cast to a byte, written as the ID byte right after STX in
            // the binary frame.
            get { return (byte)_msgID; }
        }
        [Category("Preset"), Description("to be defined")]
        public string Name
        {
            // The enum member's name doubles as the XML element name in WriteXml and as the
            // element ReadXml looks up, so renaming an enum member changes the XML form.
            get { return _msgID.ToString(); }
        }

        /// <summary>
        /// Stays Guid.Empty unless a constructor or the setter supplies a value; it is written
        /// after the ID byte in every binary frame.
        /// </summary>
        protected Guid _guid = Guid.Empty;

        [Browsable(false)]
        public System.Net.IPEndPoint Source { get; set; }
        

        [Category("Preset"), Description("to be defined")]
        [ReadOnly(true)]
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        /// <summary>
        /// Set only by the constructors; it fixes both MessageID and Name for the object's
        /// lifetime.
        /// </summary>
        protected readonly SimpleGarvarenCommand _msgID;


        protected BaseCmd(SimpleGarvarenCommand msgid)
        {
            _msgID = msgid;
        }

        protected BaseCmd(SimpleGarvarenCommand msgid, Guid guid)
        {
            _msgID = msgid;
            _guid = guid;
        }

        /// <summary>
        /// Copies the guid, the command ID and Source from another command; LoadRunXMLJobCmd uses
        /// it for Clone.
        /// </summary>
        protected BaseCmd(BaseCmd right)
        {
            _guid = right._guid;
            _msgID = right._msgID;
            Source = right.Source;
        }

        /// <summary>
        /// helper function for Tcp TIPS
        /// transforms command to byte[] with frame around it
        /// </summary>
        /// <returns></returns>
        public byte[] BuildMessage()
        {
            // Frame layout is STX, the ID byte, the Guid as the writer encodes it, the subclass
            // body from OnWrite, then ETX; a command whose OnWrite writes nothing yields just the
            // header between the delimiters.
            MemoryStream stream = new MemoryStream();
            BrarimexBinaryWriter writer = new BrarimexBinaryWriter(stream, false);

            writer.Write(STX);
            writer.Write(MessageID);
            writer.Write(Guid);
            OnWrite(writer);
            writer.Write(ETX);
            stream.Close();
            writer.Close();

            // MemoryStream.ToArray still returns the contents after the stream has been closed.
            return stream.ToArray();
        }

        /// <summary>
        /// Write and Read move only the subclass body, with no frame, ID or Guid, for callers that
        /// handle those themselves.
        /// </summary>
        public void Write(BrarimexBinaryWriter writer)
        {
            OnWrite(writer);
        }

        public void Read(BrarimexBinaryReader reader)
        {
            OnRead(reader);
        }

        public void WriteXml(XmlWriter writer)
        {
            // WriteFullEndElement always emits an explicit end tag, so a body-less command such as
            // KeepAlive serializes as <KeepAlive></KeepAlive> rather than a self-closing tag.
            writer.WriteStartElement(Name);
            OnWrite(writer);
            writer.WriteFullEndElement();
        }
        
        public void ReadXml(System.Xml.XmlReader reader)
        {
            //Setup a document and root element for the Xml
            XmlDocument cmdDoc = new XmlDocument();
            cmdDoc.PreserveWhitespace = false;
            
            //This is an element named root... to setup my XmlNode to become an element
            XmlElement rootElement = cmdDoc.CreateElement("root");
            cmdDoc.AppendChild((XmlNode)rootElement);

            //Create an Element with the name of the Command and append to cmdDoc
            XmlNode newCmdElement = cmdDoc.ReadNode(reader);
            // ReadNode consumes the node at the reader's position and advances past it; when that
            // position yields no node it returns null and root stays empty.
            if (newCmdElement != null)
            {
                rootElement.AppendChild(newCmdElement);
            }
            //I should now have a populated cmdDoc with my command in it

            try
            {
                // Looks up the child of root named after this command; if the incoming element has
                // another name or nothing was read, OnRead receives null, and subclasses that
                // dereference it end up in the catch below.
                OnRead(cmdDoc.DocumentElement[Name]);
            }
            catch (Exception ex)
            {
                // Any failure in OnRead is logged and surfaces to the caller as an XmlException.
                Logger.AddLog(ex, Name, "ReadXml failed to read Command");
                throw new XmlException(string.Format(" ReadXml failed to read Command: {0}.", Name, ex));
            }
        }
        
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // Returning null is the usual IXmlSerializable answer when no schema is provided.
            return null;
        }
        
        /// <summary>
        /// Each subclass implements these four: binary body out and in, XML body out and in; each
        /// pair must agree on field order and types.
        /// </summary>
        public abstract void OnWrite(BrarimexBinaryWriter writer);
        
        public abstract void OnRead(BrarimexBinaryReader reader);

        public abstract void OnWrite(XmlWriter writer);

        public abstract void OnRead(XmlElement cmdElement);


        /// <summary>
        /// Serialize a command to byte[]
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] SerializeToBytes(IXmlSerializable data)
        {
            // Encodes the XML text with Windows code page 1252, so characters outside that code
            // page cannot be carried unchanged.
            return System.Text.Encoding.GetEncoding(1252).GetBytes(SerializeToString(data));
        }

        /// <summary>
        /// Serialize a command to string
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string SerializeToString(IXmlSerializable data)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            // Without the declaration the output is only the command element itself.
            settings.OmitXmlDeclaration = true;

            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                data.WriteXml(writer);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Remote clients send XML strings across
        /// to parse commands
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool StartsWithCompleteCommand(IList<byte> data, int startIndex, int length)
        {
            // tagCount is the open-element depth: a '<' not followed by '/' opens one, a '<'
            // followed by '/' closes one, and a '>' preceded by '/' closes a self-closing element;
            // componentFlag is true between a '<' and the next '>'.
            int tagCount = 0;
            const byte lt = 0x3C;
            const byte gt = 0x3E;
            const byte sl = 0x2F;

            bool componentFlag = false;

            // Returns false for a list shorter than two bytes, a window shorter than two bytes or
            // running past the end of the list, and a start where neither the first byte is '<'
            // nor the second is '/'.
            if (data.Count < 2 || length <2 || startIndex + length > data.Count || (data[startIndex] != lt && data[startIndex + 1] != sl))
            {
                return false;
            }

            // Trace of "<A><B/></A>": '<A' makes the depth 1, '<B' makes it 2, '/>' brings it to
            // 1, '</' brings it to 0 with a tag open, and the final '>' closes the tag, so the
            // method returns true there.
            for (int i = startIndex; i < startIndex + length; i++)
            {
                if (data[i] == lt)
                {
                    componentFlag = true;

                    // The lookahead is bounded by the whole list, not by startIndex + length, so
                    // it may read one byte past the window; a '<' that is the list's last byte is
                    // counted as a closing tag.
                    if (i + 1 < data.Count && data[i + 1] != sl)
                    {
                        tagCount++;
                    }
                    else
                    {
                        tagCount--;
                    }
                }
                else if (data[i] == gt)
                {
                    componentFlag = false;

                    // The i - 1 > 0 test means a '/' at index 0 never counts as ending a
                    // self-closing tag.
                    if ((i - 1 > 0) && data[i - 1] == sl)
                    {
                        tagCount--;
                    }
                }

                // Returns true at the first byte where the depth is zero and no tag is open; for a
                // well-formed element starting at startIndex this is its final '>'.
                if (tagCount == 0 && componentFlag == false)
                {
                    return true;
                }
            }

            // Reached when the window ends with the depth non-zero or a tag still open.
            return false;
        }
    }

    /// <summary>
    /// Acknowledge a message received
    /// </summary>
    [Serializable]   //for remoting
    public class AckCmd : BaseCmd, ISimpleGarvarenCommand, IBinaryReadWrite, IXmlSerializable, IFromDirector
    {
        //ack tag does not exist, ACK tag will be equal to the message Name
        public Guid AcknowledgedGuid { get; private set; }
        public string AcknowledgedName { get; private set; }

        /// <summary>
        /// Starts with an empty acknowledged Guid and a null name, which the read methods then
        /// fill.
        /// </summary>
        private AckCmd () : base (SimpleGarvarenCommand.Ack)
        {
            AcknowledgedGuid = Guid.Empty;
        }

        public AckCmd(Guid guid, Guid ackGuid, string ackName)
            : base(SimpleGarvarenCommand.Ack, guid)
        {
            AcknowledgedGuid = ackGuid;
            AcknowledgedName = ackName;
        }

        public AckCmd(Guid guid)
            : base(SimpleGarvarenCommand.Ack, guid)
        {
            AcknowledgedGuid = Guid.Empty;
        }
        
        public override void OnWrite(BrarimexBinaryWriter writer)
        {
            // Binary body is the acknowledged Guid followed by the name in a fixed 64-byte ASCII
            // field padded with '\0'; OnRead reads the same 64 bytes back in the same order.
            writer.Write(AcknowledgedGuid);
            writer.WriteAsciiFixedLength(AcknowledgedName, 64, '\0', true);
        }

        public override void OnRead(BrarimexBinaryReader reader)
        {
            AcknowledgedGuid = reader.ReadGuid();
            AcknowledgedName = reader.ReadAscii(64, true);
        }

        /// <summary>
        /// Used by web services/remoting
        /// </summary>
        /// <param name="writer"></param>
        public override void OnWrite(System.Xml.XmlWriter writer)
        {
            // Only the name is written to XML; AcknowledgedGuid is not, so after an XML read it
            // keeps the value the constructor set.
            writer.WriteElementString("AcknowledgedName", AcknowledgedName);
        }

        /// <summary>
        /// Used by web services/remoting
        /// </summary>
        /// <param name="cmdElement"></param>
        public override void OnRead(XmlElement cmdElement)
        {
            AcknowledgedName = cmdElement["AcknowledgedName"].InnerXml;
        }
    }

    /// <summary>
    /// Get Director Configuration
    /// DirConfig does not have a response
    /// </summary>
    [Serializable]   //for remoting
    public class DirConfigCmd : BaseCmd, ISimpleGarvarenCommand, IBinaryReadWrite, IXmlSerializable, IToDirector
    {
        public string VerticalResolution { get; set; }        

        public DirConfigCmd()
            : base(SimpleGarvarenCommand.DirConfig)
        {
        }
        
        public DirConfigCmd(Guid guid)
            : base(SimpleGarvarenCommand.DirConfig, guid)
        {
        }
        
        public override void OnWrite(BrarimexBinaryWriter writer)
        {
            // The binary body is this single string, and OnRead reads it back with ReadString, so
            // both sides must use the same string encoding.
            writer.Write(VerticalResolution);
        }

        public override void OnRead(BrarimexBinaryReader reader)
        {
            VerticalResolution = reader.ReadString();
        }
        
        public override void OnWrite(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("VerticalResolution", VerticalResolution);           
        }
        
        public override void OnRead(XmlElement cmdElement)
        {
            VerticalResolution = cmdElement["VerticalResolution"].InnerXml;            
        }
    }

    /// <summary>
    /// Keep Alive pings from Director to TIPS
    /// TIPS sends ack... that's all
    /// </summary>
    [Serializable]   //for remoting
    public class KeepAliveCmd : BaseCmd, ISimpleGarvarenCommand, IBinaryReadWrite, IXmlSerializable, IFromDirector
    {
        /// <summary>
        /// Carries no body in either form: its binary frame is only STX, ID, Guid and ETX, and its
        /// XML is an empty element named after the command.
        /// </summary>
        private KeepAliveCmd() : base(SimpleGarvarenCommand.KeepAlive)
        {
        }

        public KeepAliveCmd(Guid ackGuid)
            : base(SimpleGarvarenCommand.KeepAlive)
        {
        }
        
        public override void OnWrite(BrarimexBinaryWriter writer)
        {
        }
        
        public override void OnRead(BrarimexBinaryReader reader)
        {
        }

        public override void OnWrite(System.Xml.XmlWriter writer)
        {
        }
        
        public override void OnRead(XmlElement cmdElement)
        {
        }
    }

    [Serializable]
    public class LineStatusResponseCmd : BaseCmd, ISimpleGarvarenCommand, IBinaryReadWrite, IXmlSerializable, IFromDirector
    {
        /// <summary>
        /// The property and the public _tipsStatus field name the same object, so code using either
        /// sees the same lines.
        /// </summary>
        public TipsStatusStructured TipsStatus 
        {
            get
            {
                return _tipsStatus;
            }
            private set
            {
                _tipsStatus = value;
            }
        }

        SimpleGarvarenCommand _originalMsgID = SimpleGarvarenCommand.LineStatus;
        /// <summary>
        /// The initializer gives an empty status when the parameterless or Guid constructor is
        /// used.
        /// </summary>
        public TipsStatusStructured _tipsStatus = new TipsStatusStructured();

        public LineStatusResponseCmd()
            : base(SimpleGarvarenCommand.LineStatusResponse)
        {
        }

        public LineStatusResponseCmd(Guid guid)
            : base(SimpleGarvarenCommand.LineStatusResponse, guid)
        {
        }

        /// <summary>
        /// Builds one LineStatusStructured per line controller, holding its number, short name and
        /// current job details, plus one PrintControllerStatusStructured per print controller on
        /// that line, with its name, IP address, status and imager status.
        /// </summary>
        public LineStatusResponseCmd(Hardware.TipsController tipsController)
            : base(SimpleGarvarenCommand.LineStatusResponse)
        {
            TipsStatus = new TipsStatusStructured();


            foreach (Hardware.LineController line in tipsController.LineControllers)
            {
                LineStatusStructured lss = new LineStatusStructured();
                lss.LineNumber = line.Configuration.LineNumber;
                lss.ShortName = line.Configuration.ShortName;
                lss.JobStatus.jobName = line.CurrentJob.JobName;
                
                if(line.CurrentJob.JobFileInfo != null)
                {
                    //Set the rasters so they display in ImagingStation
                    foreach (KeyValuePair<int,IVariable> var in line.CurrentJob.EditableJobVariables)
                    {
                        // Each editable variable's ValueOnJobStart text is stored under the
                        // variable's name, replacing an existing entry or adding a new one, so
                        // building the response twice does not fail on duplicate keys.
                        if (line.CurrentJob.JobFileInfo.RemoteVariables.ContainsKey(var.Value.Name))
                        {
                            line.CurrentJob.JobFileInfo.RemoteVariables[var.Value.Name] = var.Value.ValueOnJobStart.ToString();
                        }
                        else
                        {
                            line.CurrentJob.JobFileInfo.RemoteVariables.Add(var.Value.Name, var.Value.ValueOnJobStart.ToString());
                        }
                    }

                    // jobFileInfo is assigned only when the job has one; otherwise the field keeps
                    // whatever the new JobStatus holds.
                    lss.JobStatus.jobFileInfo = line.CurrentJob.JobFileInfo;
                }
                lss.JobStatus.jobLoaded = line.CurrentJob.JobLoaded;
                lss.JobStatus.startTime = line.CurrentJob.StartTime;
                lss.JobStatus.stopTime = line.CurrentJob.StopTime;
                lss.JobStatus.stopReason = line.CurrentJob.StopReason;
                lss.JobStatus.jobCompileTime = line.CurrentJob.JobCompileTime;

                foreach (Hardware.PrintController print in line.PrintControllers)
                {
                    PrintControllerStatusStructured pcss = new PrintControllerStatusStructured();
                    pcss.ShortName = print.Configuration.ShortName;
                    pcss.IP = print.Configuration.IPAddress;
                    pcss.Status = print.CurrentStatus;
                    pcss.ImagerStatus = print.ImagerStatus;
                    
                    lss.PrintControllers.Add(pcss);
                }
                TipsStatus.Lines.Add(lss);
            }
        }
        
        public override void OnWrite(BrarimexBinaryWriter writer)
        {
            TipsStatus.Write(writer);
        }

        public override void OnRead(BrarimexBinaryReader reader)
        {
            // Replaces the status object before reading, so the result depends only on the
            // incoming data.
            TipsStatus = new TipsStatusStructured();
            TipsStatus.Read(reader);
        }
        
        public override void OnWrite(System.Xml.XmlWriter writer)
        {
            TipsStatus.WriteXml(writer);
        }
        
        public override void OnRead(XmlElement cmdElement)
        {
            TipsStatus = new TipsStatusStructured();
            TipsStatus.ReadXml(cmdElement);
        }
    }

    /// <summary>
    /// One jet engine's job record, kept as raw XML text plus the name and resolutions parsed from
    /// it; only the XML methods support it.
    /// </summary>
    [Serializable]
    public class XMLJobRecord : IBinaryReadWrite, IXmlReadWrite
    {
        public int JetEngineNumber { get; set; }
        public string JobRecordText {get; set;}
        public string JobName { get; set; }
        public int VericalDPI {get;set;}
        public int HorizontalDPI {get;set;}


        public XMLJobRecord()
        {
            // 300 is the default for both resolutions, and ReadXml falls back to it when values
            // are missing.
            HorizontalDPI = 300;
            VericalDPI = 300;
        }

        #region IBinaryReadWrite Members

        public void Write(BrarimexBinaryWriter writer)
        {
            // Binary transfer is not supported and always throws.
            throw new NotSupportedException();
        }

        public void Read(BrarimexBinaryReader reader)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IXmlReadWrite Members

        public void ReadXml(XmlElement reader)
        {
            // GetElementsByTagName searches all descendants of the given element, so a JOB_RECORD
            // at any depth is found; more than one match throws.
            XmlNodeList jobDescNodes = reader.GetElementsByTagName("JOB_RECORD");
            if (jobDescNodes == null)
            {
                throw new ArgumentNullException("JOB_RECORD", "Did not find JOB_RECORD node");
            }
            if (jobDescNodes.Count > 1)
            {
                throw new ArgumentNullException("JOB_RECORD", "Found more than one JOB_RECORD node");
            }

            // The full inner XML of the passed element is kept and written back unchanged by
            // WriteXml, so fields this class does not parse still pass through.
            JobRecordText = reader.InnerXml;

            XmlElement jobDescNode = jobDescNodes[0] as XmlElement;
            JobName = jobDescNode["JOB_NAME"].InnerText;


            // Get raster buffer configuration, if any            
            XmlNodeList rasterBufferCfgNodes = reader.GetElementsByTagName("RASTER_BUFFER_CFG");
            // Uses the first RASTER_BUFFER_CFG anywhere below the element; without one the DPI
            // properties keep their current values.
            if (rasterBufferCfgNodes.Count > 0)
            {
                XmlElement rasterBufferCfgNode = rasterBufferCfgNodes[0] as XmlElement;

                int vcoef, hcoef;
                try
                {
                    // A missing child element (null dereference) or non-numeric text lands in the
                    // catch and becomes -1, which the checks below treat as not given.
                    hcoef = Convert.ToInt32(rasterBufferCfgNode["HORIZONTAL_DPI"].InnerText);
                }
                catch
                {
                    hcoef = -1;
                }

                try
                {
                    vcoef = Convert.ToInt32(rasterBufferCfgNode["VERTICAL_DPI"].InnerText);
                }
                catch
                {
                    vcoef = -1;
                }

                // Both missing gives 300 by 300; only VERTICAL_DPI missing uses the horizontal
                // value for both, so HORIZONTAL_DPI 600 alone gives 600 by 600.
                if (vcoef == -1 && hcoef == -1)
                {
                    VericalDPI = 300;
                    HorizontalDPI = 300;
                    return;
                }

                if(vcoef == -1 && hcoef != -1)
                {
                    VericalDPI = hcoef;
                    HorizontalDPI = hcoef;
                    return;
                }

                // Otherwise vertical comes from VERTICAL_DPI and horizontal falls back to 300 if
                // missing, so VERTICAL_DPI 600 alone gives vertical 600 and horizontal 300.
                VericalDPI = vcoef;
                HorizontalDPI = hcoef != -1 ? hcoef : 300;
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Wraps the stored text in an element named JE plus the engine number, such as JE2;
            // WriteRaw inserts the text without escaping, so it has to be well-formed XML already.
            writer.WriteStartElement(string.Format("JE{0}", JetEngineNumber));
            writer.WriteRaw(JobRecordText);
            writer.WriteEndElement();
        }

        #endregion
    }

    /// <summary>
    /// Command to dynamically start a container job,
    /// load containers with higher number jobs and print
    /// should not be the way it is done, but this solves the customer immediate challenge
    /// </summary>
    [Serializable]   //for remoting
    public class LoadRunXMLJobCmd : BaseCmd, IToDirector, ICloneable, ISimpleGarvarenCommand, IBinaryReadWrite, IXmlSerializable
    {
        /// <summary>
        /// LineNumbersCSVList holds the raw comma-separated list as received; LineNumbers stays
        /// empty until Validate parses the list into it.
        /// </summary>
        [Browsable(false)]
        public string LineNumbersCSVList { get; set; }
        [Browsable(false)]
        public List<int> LineNumbers { get; private set; }
        [Browsable(false)]
        public bool AutoStartPrint { get; set; }
        [Browsable(false)]
        public int AutoStartTimeoutInSeconds {get;set;}

        public string DebugFileName { get; set; }
        [Browsable(false)]
        public List<XMLJobRecord> JetEngineJobs { get; set; }

        /// <summary>
        /// Defaults are empty lists, no automatic start and a 60-second start timeout.
        /// </summary>
        public LoadRunXMLJobCmd()
            : base(SimpleGarvarenCommand.LoadRunXMLJob)
        {
            LineNumbers = new List<int>();
            JetEngineJobs = new List<XMLJobRecord>();

            AutoStartPrint = false;
            AutoStartTimeoutInSeconds = 60;
        }
        
        public LoadRunXMLJobCmd(Guid guid)
            : base(SimpleGarvarenCommand.LoadRunXMLJob, guid)
        {
            DebugFileName = "TestJob1.xml";
            LineNumbers = new List<int>();
            JetEngineJobs = new List<XMLJobRecord>();

            AutoStartPrint = false;
            AutoStartTimeoutInSeconds = 60;
        }

        private LoadRunXMLJobCmd(LoadRunXMLJobCmd right)
            : base(right)
        {
            LineNumbersCSVList = right.LineNumbersCSVList;
            AutoStartPrint = right.AutoStartPrint;
            AutoStartTimeoutInSeconds = right.AutoStartTimeoutInSeconds;
            // The clone gets its own LineNumbers list, while JetEngineJobs is the same list object
            // as the source's.
            LineNumbers = new List<int>();
            LineNumbers.AddRange(right.LineNumbers);
            JetEngineJobs = right.JetEngineJobs; //no need to recreate, job records will not be changing, just passed through
        }
        

        /// <summary>
        /// The binary body is empty; the line list, auto-start flag and job records travel only in
        /// the XML form.
        /// </summary>
        public override void OnWrite(BrarimexBinaryWriter writer)
        {
         

        }

        public override void OnRead(BrarimexBinaryReader reader)
        {
        }

        #region ICloneable Members

        public object Clone()
        {
            return new LoadRunXMLJobCmd(this);
        }

        #endregion


        public override void OnWrite(System.Xml.XmlWriter writer)
        {
            // Writes the CSV text as the Line element and AutoStartPrint as True or False, which
            // Convert.ToBoolean accepts on read, then each job record as its own JEn element.
            writer.WriteElementString("Line", LineNumbersCSVList.ToString());
            writer.WriteElementString("AutoStartPrint", AutoStartPrint.ToString());
            foreach (XMLJobRecord jobRec in JetEngineJobs)
            {
                jobRec.WriteXml(writer);                
            } 
            return;            
        }
        
        public override void OnRead(XmlElement cmdElement)
        {
            LineNumbersCSVList = cmdElement["Line"].InnerXml;            
        
            AutoStartPrint = Convert.ToBoolean(cmdElement["AutoStartPrint"].InnerXml);
            
            // Clearing first keeps a second read from duplicating records; only JE1 to JE4 are
            // looked for, in that order, so records come back sorted by engine number and other JE
            // numbers are ignored.
            JetEngineJobs.Clear();
            for (int i = 1; i <= 4; i++)
            {
                string je = string.Format("JE{0}", i);
                // The search covers all descendants: a JEn name found more than once anywhere
                // below the command throws, and an absent one is skipped.
                XmlNodeList jeNodes = cmdElement.GetElementsByTagName(je);
                if(jeNodes != null && jeNodes.Count > 0)
                {
                    if(jeNodes.Count == 1)
                    {
                        XMLJobRecord rec = new XMLJobRecord();
                        rec.JetEngineNumber = i;
                        rec.ReadXml(jeNodes[0] as XmlElement);
                        JetEngineJobs.Add(rec);
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(je, "Multiple nodes with same name found");
                    }
                }
            }
        }

        /// <summary>
        /// Debug Purposes only... ignore
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static LoadRunXMLJobCmd Debug_LoadFromFile(string fileName)
        {
            // Returns a command built by the parameterless constructor, with empty lists,
            // AutoStartPrint false and a 60-second timeout.
            LoadRunXMLJobCmd ret = new LoadRunXMLJobCmd();

            return ret;
        }

        /// <summary>
        /// Validate command internally (does not involve line yet)...
        /// </summary>
        /// <param name="errorOrWarningCode"></param>
        /// <returns></returns>
        internal bool Validate(out ErrorType errorType, out int errorOrWarningCode, out string errorOrWarningText)
        {
            // The outputs start as Unknown, 0 and empty text, and keep those values when the list
            // is valid.
            errorType = ErrorType.Unknown;
            errorOrWarningCode = 0;
            errorOrWarningText = "";
            bool validateOK = false;

            bool validLine = true;
            try
            {
                // Each comma-separated entry is trimmed, parsed and must be 1 to 4; "1, 3" adds 1
                // and 3 and returns true, "1,5" adds 1, stops at 5 and returns false, and
                // duplicates such as "1,1" are accepted.
                string[] lineNums = LineNumbersCSVList.Split(new char[] { ',' });
                if (lineNums.Length > 0)
                {
                    foreach (string line in lineNums)
                    {
						int lineNumber = int.Parse(line.Trim());
                        if (lineNumber >= 1 && lineNumber <= 4)
                        {
                            // Numbers are appended to whatever LineNumbers already holds; nothing
                            // in this method clears the list.
                            LineNumbers.Add(lineNumber);
                        }
                        else
                        {
                            validLine = false;
                            break;
                        }
                    }
                }
                else
                {
                    validLine = false;
                }
            }
            catch (Exception)
            {
                // A null list, an empty entry such as in "1,,2", or non-numeric text throws inside
                // the loop and is treated as an invalid line.
                validLine = false;
            }

            if (!validLine)
            {
                // An invalid list is reported as a warning whose text is the original CSV string,
                // logged, and the method returns false.
                errorType = ErrorType.Warning;
                errorOrWarningCode = ErrorAndWarningCodes.INVALID_LINE_WARNING;
                errorOrWarningText = LineNumbersCSVList;
                Logger.AddLog(LogType.Warning, "LoadRunXMLJobCmd", "Invalid Line Numbers: {0}", LineNumbersCSVList);
            }           
            else
            {
                validateOK = true;
            }


            return validateOK;
        }

    }

    /// <summary>
    /// Result.
    /// </summary>
    [Serializable]   //for remoting
    public class ResultCmd : BaseCmd, ISimpleGarvarenCommand, IBinaryReadWrite, IXmlSerializable, IFromDirector
    {
        /// <summary>
        /// Unknown until a constructor or the setter assigns a type.
        /// </summary>
        private ErrorType _error = ErrorType.Unknown;

        public ErrorType ErrorType
        {
            get { return _error; }
            set { _error = value; }
        }
        public string Text { get; private set; }
        public int Code { get; private set; }
        public bool Success { get; private set; }

        private ResultCmd()
            : base(SimpleGarvarenCommand.Result)
        {
        }

        public ResultCmd(Guid guid) : base(SimpleGarvarenCommand.Result, guid)
        {
        }

        /// <summary>
        /// A non-zero code puts its description from ErrorAndWarningCodes in front of the caller's
        /// text; code 0 keeps the text as given.
        /// </summary>
        public ResultCmd(bool success, ErrorType errorType, int code, string text)
            : base(SimpleGarvarenCommand.Result)
        {
            Success = success;
            Code = code;
            if (code != 0)
            {
                Text = ErrorAndWarningCodes.GetDescription(code, 0) + text;
            }
            else
            {
                Text = text;
            }
            ErrorType = errorType;
        }

        /// <summary>
        /// With this constructor Success stays false and Code stays 0.
        /// </summary>
        public ResultCmd(ErrorType errorType, string text)
            : base(SimpleGarvarenCommand.Result)
        {
            ErrorType = errorType;
            Text = text;
        }

        public override void OnWrite(BrarimexBinaryWriter writer)
        {
            // Binary order is Success, ErrorType as an int, Text in a 512-byte '\0'-padded ASCII
            // field, then Code; OnRead reads them in exactly this order.
            writer.Write(Success);
            writer.Write((int)ErrorType);
            writer.WriteAsciiFixedLength(Text, 512, '\0', true);
            writer.Write(Code);
        }

        public override void OnRead(BrarimexBinaryReader reader)
        {
            Success = reader.ReadBoolean();
            ErrorType = (ErrorType)reader.ReadInt32();
            Text = reader.ReadAscii(512, true);
            Code = reader.ReadInt32();
        }

        public override void OnWrite(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("Success", Success.ToString());
            // ErrorType is written by its enum name rather than its number, and OnRead parses the
            // name back.
            writer.WriteElementString("ErrorType", ErrorType.ToString());
            writer.WriteElementString("Text", Text);
            writer.WriteElementString("Code", Code.ToString());
        }

        public override void OnRead(XmlElement cmdElement)
        {
            Success = Convert.ToBoolean(cmdElement["Success"].InnerXml);
            // Unknown is matched regardless of case; any other name goes through Enum.Parse, which
            // is case-sensitive in this form and throws on an unrecognized name.
            if (string.Compare(cmdElement["ErrorType"].InnerXml, "Unknown", true) == 0)
            {
                ErrorType = ErrorType.Unknown;
            }
            else
            {
                ErrorType = (ErrorType)Enum.Parse(typeof(ErrorType), cmdElement["ErrorType"].InnerXml);
            }
            // Text is read with InnerText, which undoes the escaping WriteElementString applied,
            // so a character such as & comes back as written; the other fields are plain values
            // read through InnerXml.
            Text = cmdElement["Text"].InnerText;
            Code = Convert.ToInt32(cmdElement["Code"].InnerXml);
        }
   }
}
