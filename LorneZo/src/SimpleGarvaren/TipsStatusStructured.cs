using System;
using System.Collections.Generic;
using Brarimex;
using System.Xml;
using V4Communications;
using System.Net;
using LorneZo.Hardware;
using Brarimex.IO;
using System.ComponentModel;
using LorneZo.Jobs;

namespace LorneZo.SimpleGarvaren
{
    /// <summary>
    /// A data storage class for TIPS status.
    /// </summary>
    /// <remarks>
    /// This class is a data storage class. This is done through the PropertyGrid. When used in the control,
    /// the PropertyGrid is dynamically set as the SelectedObject. It is expected that these properties and this
    /// class structure will remain relatively static. If you desire to make changes, KEEP CONTROLLER COMPATIBLE.
    /// </remarks>
    [TypeConverter(typeof(TipsStatusConverter))]
    [Description("Expand to see something")]
    public class TipsStatusStructured : IBinaryReadWrite, IXmlReadWrite
    {
        #region Properties

        /// <summary>
        /// Get or set the list of lines.
        /// </summary>
        [TypeConverter(typeof(LineStatusCollectionConverter))]
        [Description("Expand to see something")]
        public List<LineStatusStructured> Lines { get; set; }

        #endregion

        #region Construction/Destruction

        /// <summary>
        /// Default initialization
        /// </summary>
        public TipsStatusStructured()
        {
            // Lines is never null after construction, so Write, Read and the XML methods use it
            // without a null check.
            Lines = new List<LineStatusStructured>();
        }

        #endregion

        #region Write

        /// <summary>
        /// Write this class in binary format to the writer.
        /// </summary>
        /// <param name="writer">The writer to use.</param>
        /// <remarks>
        /// Removal of a value between versions is expected to be implemented
        /// as removal from the serialization. Consider it removed from the struct,
        /// and never serialize it again (or for a while).
        ///
        /// Adding a value between versions is expected to be implemented as having
        /// a new serialization version number. If not existing, use the default value.
        /// </remarks>
        public void Write(BrarimexBinaryWriter writer)
        {
            // Serialize length first (length of 0 is valid).
            writer.Write(Lines.Count);

            // Binary layout is the Int32 count followed by each line in list order. Read consumes
            // it in the same order, so the two methods must change together.
            foreach (LineStatusStructured lineStatusPacket in Lines)
            {
                // Entries carry no length prefix. Each line must write exactly as many bytes as
                // its Read consumes, or every later entry is read from the wrong offset.
                lineStatusPacket.Write(writer);
            }
        }

        #endregion

        #region Read

        /// <summary>
        /// Read this class in binary format from the reader.
        /// </summary>
        /// <param name="reader">The reader to use.</param>
        /// <remarks>
        /// Removal of a value between versions is expected to be implemented
        /// as removal from the serialization. Consider it removed from the struct,
        /// and never serialize it again (or for a while).
        ///
        /// Adding a value between versions is expected to be implemented as having
        /// a new serialization version number. If not existing, use the default value.
        ///
        /// You can re-use a value in a new version.
        /// </remarks>
        public void Read(BrarimexBinaryReader reader)
        {
            // Clearing first makes Read replace the current contents rather than append to them.
            Lines.Clear();
            // A count of zero gives an empty list. A negative count skips the loop and also leaves
            // the list empty.
            int length = reader.ReadInt32();

            for (int i = 0; i < length; ++i)
            {
                // Each entry gets a fresh instance, so no two list entries share state.
                LineStatusStructured lineStatusPacket = new LineStatusStructured();
                lineStatusPacket.Read(reader);
                Lines.Add(lineStatusPacket);
            }
        }

        #endregion

        #region Reading and Writing Xml

        /// <summary>
        /// Read in XML in this class from the given element.
        /// </summary>
        /// <param name="cmdElement">The element to read the XML from.</param>
        public void ReadXml(XmlElement cmdElement)
        {
            // As in the binary Read, reloading replaces the lines rather than appending to them.
            Lines.Clear();

            // The given element is the parent of "Lines", matching the wrapper WriteXml emits. If
            // that child is missing, the indexer returns null and the next line throws a
            // NullReferenceException.
            cmdElement = cmdElement["Lines"];

            // GetElementsByTagName searches all descendants, not just direct children, so every
            // LineStatus element nested anywhere under Lines is loaded.
            foreach (XmlNode node in cmdElement.GetElementsByTagName("LineStatus"))
            {
                LineStatusStructured lineStatusPacket = new LineStatusStructured();
                lineStatusPacket.ReadXml(node as XmlElement);
                Lines.Add(lineStatusPacket);
            }
        }

        /// <summary>
        /// Write the structure to the provided xml.
        /// </summary>
        /// <param name="writer">The writer to use.</param>
        public void WriteXml(XmlWriter writer)
        {
            // This writes the "Lines" wrapper that ReadXml looks up by name. The caller writes the
            // enclosing element.
            writer.WriteStartElement("Lines");

            foreach (LineStatusStructured lineStatusPacket in Lines)
            {
                lineStatusPacket.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        #endregion
    }

    /// <summary>
    /// A structured line status.
    /// </summary>
    public class LineStatusStructured : IBinaryReadWrite, IXmlReadWrite
    {
        #region Properties

        /// <summary>
        /// Get or set the line number of this status.
        /// </summary>
        public int LineNumber { get; set; }

        /// <summary>
        /// Get or set the line's short name.
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// Get or set the list of printhead modules in each LSI.
        /// </summary>
        [TypeConverter(typeof(PrintControllerCollectionConverter))]
        [Description("Expand to see something")]
        public List<PrintControllerStatusStructured> PrintControllers { get; set; }

        /// <summary>
        /// Get or set the jobs on this line (copies).
        /// </summary>
        public LineJobStatusStructured JobStatus { get; set; }

        #endregion

        #region Construction/Destruction

        /// <summary>
        /// Default initialization
        /// </summary>
        public LineStatusStructured()
        {
            // Both members start non-null. Write and WriteXml dereference them directly.
            PrintControllers = new List<PrintControllerStatusStructured>();
            JobStatus = new LineJobStatusStructured();
        }

        #endregion

        #region Write

        /// <summary>
        /// Write this class in binary format to the writer.
        /// </summary>
        /// <param name="writer">The writer to use.</param>
        /// <remarks>
        /// Removal of a value between versions is expected to be implemented
        /// as removal from the serialization. Consider it removed from the struct,
        /// and never serialize it again (or for a while).
        ///
        /// Adding a value between versions is expected to be implemented as having
        /// a new serialization version number. If not existing, use the default value.
        /// </remarks>
        public void Write(BrarimexBinaryWriter writer)
        {
            writer.Write(LineNumber);
            // The name takes a fixed 64 bytes of ASCII padded with '\0', read back by
            // ReadAscii(64, true). A line with no controllers therefore takes 4 + 64 + 4 = 72
            // bytes before its job status.
            writer.WriteAsciiFixedLength(ShortName, 64, '\0', true);

            // The controller count precedes the controllers so Read knows how many to consume.
            // Zero is valid.
            writer.Write(PrintControllers.Count);
            foreach (PrintControllerStatusStructured printController in PrintControllers)
            {
                printController.Write(writer);
            }

            // Job status is always last in a line record, matching the final steps of Read.
            JobStatus.Write(writer);
        }

        #endregion

        #region Read

        /// <summary>
        /// Read this class in binary format from the reader.
        /// </summary>
        /// <param name="reader">The reader to use.</param>
        /// <remarks>
        /// Removal of a value between versions is expected to be implemented
        /// as removal from the serialization. Consider it removed from the struct,
        /// and never serialize it again (or for a while).
        ///
        /// Adding a value between versions is expected to be implemented as having
        /// a new serialization version number. If not existing, use the default value.
        ///
        /// You can re-use a value in a new version.
        /// </remarks>
        public void Read(BrarimexBinaryReader reader)
        {
            // Field order must mirror Write exactly: number, 64-byte name, controller count and
            // controllers, then job status.
            LineNumber = reader.ReadInt32();
            ShortName = reader.ReadAscii(64, true);

            // The list is cleared so a re-read replaces the controllers rather than adding to
            // them.
            PrintControllers.Clear();
            int length = reader.ReadInt32();
            for (int i = 0; i < length; ++i)
            {
                PrintControllerStatusStructured printController = new PrintControllerStatusStructured();
                printController.Read(reader);
                PrintControllers.Add(printController);
            }

            // A new job status is built rather than refilling the old one, so values from a
            // previous read cannot carry over.
            JobStatus = new LineJobStatusStructured();
            JobStatus.Read(reader);
        }

        #endregion

        #region Reading and Writing Xml

        public void ReadXml(XmlElement cmdElement)
        {
            // A missing element throws a NullReferenceException. Non-numeric text makes
            // Convert.ToInt32 throw a FormatException.
            LineNumber = Convert.ToInt32(cmdElement["LineNumber"].InnerText);
            ShortName = cmdElement["ShortName"].InnerText;

            PrintControllers.Clear();

            // The element names "PrintControllers" and "PrintController" must match those written
            // by WriteXml and PrintControllerStatusStructured.WriteXml.
            foreach (XmlNode pcNode in cmdElement["PrintControllers"].GetElementsByTagName("PrintController"))
            {
                PrintControllerStatusStructured printController = new PrintControllerStatusStructured();
                printController.ReadXml(pcNode as XmlElement);
                PrintControllers.Add(printController);
            }

            JobStatus = new LineJobStatusStructured();
            // "LineJobStatus" is the element name written by LineJobStatusStructured.WriteXml.
            JobStatus.ReadXml(cmdElement["LineJobStatus"]);
        }

        public void WriteXml(XmlWriter writer)
        {
            // Child order here is LineNumber, ShortName, PrintControllers, then LineJobStatus.
            // ReadXml looks children up by name, so the order is for readability only.
            writer.WriteStartElement("LineStatus");
            writer.WriteElementString("LineNumber", LineNumber.ToString());
            writer.WriteElementString("ShortName", ShortName);

            writer.WriteStartElement("PrintControllers");
            foreach (PrintControllerStatusStructured bd in PrintControllers)
            {
                bd.WriteXml(writer);
            }
            writer.WriteEndElement();

            JobStatus.WriteXml(writer);

            writer.WriteEndElement(); // LineStatus
        }

        #endregion
    }

    /// <summary>
    /// Structured Print Controller Status
    /// </summary>
    [TypeConverter(typeof(PrintControllerConverter))]
    [Description("Expand to see something")]
    public class PrintControllerStatusStructured : IBinaryReadWrite, IXmlReadWrite
    {
        #region Properties

        /// <summary>
        /// Get or set the short name of the LSI.
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// Get or set the IP address of the LSI.
        /// </summary>
        public IPAddress IP { get; set; }

        /// <summary>
        /// Get or set the imager status from the LSI.
        /// </summary>
        [TypeConverter(typeof(ImagerStatusConverter))]
        [Description("Expand to see something")]
        public ImagerStatus ImagerStatus { get; set; }

        /// <summary>
        /// Get or set the status of the LSI.
        /// </summary>
        [TypeConverter(typeof(StatusConverter))]
        [Description("Expand to see something")]
        public Status Status { get; set; }

        #endregion

        #region Construction/Destruction

        /// <summary>
        /// Default initialization
        /// </summary>
        public PrintControllerStatusStructured()
        {
            // Both members start non-null, because Write and WriteXml call into them directly.
            ImagerStatus = new ImagerStatus();
            Status = new Status();
        }

        #endregion

        #region Write

        /// <summary>
        /// Write this class in binary format to the writer.
        /// </summary>
        /// <param name="writer">The writer to use.</param>
        /// <remarks>
        /// Removal of a value between versions is expected to be implemented
        /// as removal from the serialization. Consider it removed from the struct,
        /// and never serialize it again (or for a while).
        ///
        /// Adding a value between versions is expected to be implemented as having
        /// a new serialization version number. If not existing, use the default value.
        /// </remarks>
        public void Write(BrarimexBinaryWriter writer)
        {
            // Binary order is 64-byte name, IP, imager status, then status. Read mirrors this
            // sequence.
            writer.WriteAsciiFixedLength(ShortName, 64, '\0', true);
            writer.Write(IP);
            ImagerStatus.Write(writer);
            Status.Write(writer);
        }
        #endregion

        #region Read

        /// <summary>
        /// Read this class in binary format from the reader.
        /// </summary>
        /// <param name="reader">The reader to use.</param>
        /// <remarks>
        /// Removal of a value between versions is expected to be implemented
        /// as removal from the serialization. Consider it removed from the struct,
        /// and never serialize it again (or for a while).
        ///
        /// Adding a value between versions is expected to be implemented as having
        /// a new serialization version number. If not existing, use the default value.
        ///
        /// You can re-use a value in a new version.
        /// </remarks>
        public void Read(BrarimexBinaryReader reader)
        {
            // The 64-byte fixed width must equal the width Write uses, or every field after it
            // shifts.
            ShortName = reader.ReadAscii(64, true);
            IP = reader.ReadIPAddress();

            // Fresh instances prevent state from an earlier read from leaking into this one.
            ImagerStatus = new ImagerStatus();
            ImagerStatus.Read(reader);

            Status = new Status();
            Status.Read(reader);
        }
        #endregion

        #region Reading and Writing XML

        public void ReadXml(XmlElement cmdElement)
        {
            ShortName = cmdElement["ShortName"].InnerText;
            // IPAddress.Parse throws a FormatException on text that is not an IPv4 or IPv6
            // address.
            IP = IPAddress.Parse(cmdElement["IP"].InnerText);

            ImagerStatus = new ImagerStatus();
            ImagerStatus.ReadXml(cmdElement["ImagerStatus"]);

            Status = new Status();
            Status.ReadXml(cmdElement["Status"]);
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("PrintController");
            writer.WriteElementString("ShortName", ShortName);
            // IPAddress.ToString gives text that IPAddress.Parse in ReadXml accepts.
            writer.WriteElementString("IP", IP.ToString());
            ImagerStatus.WriteXml(writer);
            Status.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion
    }

    /// <summary>
    /// Structured job status object
    /// </summary>
    [TypeConverter(typeof(JobStatusConverter))]
    [Description("Expand to see something")]
    public class LineJobStatusStructured : IBinaryReadWrite, IXmlReadWrite
    {
        #region Properties

        /// <summary>
        /// Get or set the name of the job.
        /// </summary>
        public string jobName { get; set; }

        /// <summary>
        /// Get or set the name of the job used with TIPS.
        /// </summary>
        public JobFileInfo jobFileInfo { get; set; }

        /// <summary>
        /// Get or set whether or not a job is loaded.
        /// </summary>
        public bool jobLoaded { get; set; }

        /// <summary>
        /// Get or set the time the job was started.
        /// </summary>
        public DateTime startTime { get; set; }

        /// <summary>
        /// Get or set when the job was stopped.
        /// </summary>
        public DateTime stopTime { get; set; }

        /// <summary>
        /// Get or set why the job was stopped.
        /// </summary>
        public string stopReason { get; set; }

        /// <summary>
        /// Get or set the last compile time of the job.
        /// </summary>
        public DateTime jobCompileTime { get; set; }

        #endregion

        #region Construction/Destruction

        /// <summary>
        /// Default initialization
        /// </summary>
        public LineJobStatusStructured()
        {
            // jobFileInfo is created once here. Read and ReadXml fill its fields in place instead
            // of replacing it.
            jobFileInfo = new JobFileInfo();
        }

        #endregion

        #region Write

        /// <summary>
        /// Write this class in binary format to the writer.
        /// </summary>
        /// <param name="writer">The writer to use.</param>
        /// <remarks>
        /// Removal of a value between versions is expected to be implemented
        /// as removal from the serialization. Consider it removed from the struct,
        /// and never serialize it again (or for a while).
        ///
        /// Adding a value between versions is expected to be implemented as having
        /// a new serialization version number. If not existing, use the default value.
        /// </remarks>
        public void Write(BrarimexBinaryWriter writer)
        {
            // Every text field is a fixed 64 bytes, or Defines.DateTimeLength for times. Excluding
            // the boolean, a record is 5 × 64 = 320 bytes plus 3 × Defines.DateTimeLength.
            writer.WriteAsciiFixedLength(jobName, 64, '\0', true);
            writer.WriteAsciiFixedLength(jobFileInfo.JobName, 64, '\0', true);
            // The enum values are stored by name, so renaming a JobLocation or JobType member
            // makes older data unreadable by Read.
            writer.WriteAsciiFixedLength(jobFileInfo.Location.ToString(), 64, '\0', true);
            writer.WriteAsciiFixedLength(jobFileInfo.Type.ToString(), 64, '\0', true);

            writer.Write(jobLoaded);

            // Times are stored as DateTimeHelper text, and Read converts them back with
            // DateTimeHelper.ToDateTime. The two must agree on the format.
            writer.WriteAsciiFixedLength(DateTimeHelper.ToString(startTime), Defines.DateTimeLength, '\0', true);
            writer.WriteAsciiFixedLength(DateTimeHelper.ToString(stopTime), Defines.DateTimeLength, '\0', true);
            writer.WriteAsciiFixedLength(stopReason, 64, '\0', true);
            writer.WriteAsciiFixedLength(DateTimeHelper.ToString(jobCompileTime), Defines.DateTimeLength, '\0', true);
        }

        #endregion

        #region Read

        /// <summary>
        /// Read this class in binary format from the reader.
        /// </summary>
        /// <param name="reader">The reader to use.</param>
        /// <remarks>
        /// Removal of a value between versions is expected to be implemented
        /// as removal from the serialization. Consider it removed from the struct,
        /// and never serialize it again (or for a while).
        ///
        /// Adding a value between versions is expected to be implemented as having
        /// a new serialization version number. If not existing, use the default value.
        ///
        /// You can re-use a value in a new version.
        /// </remarks>
        public void Read(BrarimexBinaryReader reader)
        {
            // The order must match Write: four 64-byte strings, the boolean, two times, the stop
            // reason, then the compile time.
            jobName = reader.ReadAscii(64, true);

            jobFileInfo.JobName = reader.ReadAscii(64, true);
            // Enum.Parse is case-sensitive here. It throws an ArgumentException for a name that is
            // not a member, and it also accepts numeric text.
            jobFileInfo.Location = (JobFileInfo.JobLocation)Enum.Parse(typeof(JobFileInfo.JobLocation),
                reader.ReadAscii(64, true));
            jobFileInfo.Type = (JobFileInfo.JobType)Enum.Parse(typeof(JobFileInfo.JobType),
                reader.ReadAscii(64, true));

            jobLoaded = reader.ReadBoolean();

            startTime = DateTimeHelper.ToDateTime(reader.ReadAscii(Defines.DateTimeLength, true));
            stopTime = DateTimeHelper.ToDateTime(reader.ReadAscii(Defines.DateTimeLength, true));
            stopReason = reader.ReadAscii(64, true);
            jobCompileTime = DateTimeHelper.ToDateTime(reader.ReadAscii(Defines.DateTimeLength, true));
        }
        #endregion

        #region Reading and Writing XML

        public void ReadXml(XmlElement cmdElement)
        {
            // Element names contain dots, which are legal in XML names. They must match those
            // WriteXml emits.
            jobName = cmdElement["JobName"].InnerText;
            jobFileInfo.JobName = cmdElement["JobFileInfo.JobName"].InnerText;
            jobFileInfo.Location = (JobFileInfo.JobLocation)Enum.Parse(typeof(JobFileInfo.JobLocation),
                cmdElement["JobFileInfo.Location"].InnerText);
            jobFileInfo.Type = (JobFileInfo.JobType)Enum.Parse(typeof(JobFileInfo.JobType),
                cmdElement["JobFileInfo.Type"].InnerText);

            // The remote variables are rebuilt from the "JobFileInfo.RemoteVariables" element.
            // Each child's element name becomes the key and its text becomes the value.
            jobFileInfo.RemoteVariables.Clear();
            jobFileInfo.SetRemoteVariablesXML(cmdElement["JobFileInfo.RemoteVariables"].OuterXml);
            foreach (XmlNode var in cmdElement["JobFileInfo.RemoteVariables"].ChildNodes)
            {
                jobFileInfo.RemoteVariables.Add(var.Name, var.InnerText);
            }

            // Convert.ToBoolean accepts the "True" and "False" text produced by bool.ToString in
            // WriteXml.
            jobLoaded = Convert.ToBoolean(cmdElement["JobLoaded"].InnerText);
            startTime = DateTimeHelper.ToDateTime(cmdElement["StartTime"].InnerText);
            stopTime = DateTimeHelper.ToDateTime(cmdElement["StopTime"].InnerText);
            stopReason = cmdElement["StopReason"].InnerText;
            jobCompileTime = DateTimeHelper.ToDateTime(cmdElement["JobCompileTime"].InnerText);
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("LineJobStatus");
            writer.WriteElementString("JobName", jobName);
            writer.WriteElementString("JobFileInfo.JobName", jobFileInfo.JobName);
            writer.WriteElementString("JobFileInfo.Location", jobFileInfo.Location.ToString());
            writer.WriteElementString("JobFileInfo.Type", jobFileInfo.Type.ToString());

            writer.WriteStartElement("JobFileInfo.RemoteVariables");
            // Each key is written as an element name, so keys must be valid XML names for the
            // reader to recover them as keys.
            foreach (string key in jobFileInfo.RemoteVariables.Keys)
            {
                writer.WriteElementString(key, jobFileInfo.RemoteVariables[key]);
            }
            writer.WriteEndElement();

            writer.WriteElementString("JobLoaded", jobLoaded.ToString());
            writer.WriteElementString("StartTime", DateTimeHelper.ToString(startTime));
            writer.WriteElementString("StopTime", DateTimeHelper.ToString(stopTime));
            writer.WriteElementString("StopReason", stopReason);
            writer.WriteElementString("JobCompileTime", DateTimeHelper.ToString(jobCompileTime));
            writer.WriteEndElement();
        }

        #endregion
    }
}
