/*
 * Holds a snapshot of the imager's status and of each of its pens. UpdateStatus fills it from a
 * received message and converts the raw values into friendlier types: epoch seconds become
 * DateTime values, numeric flags become booleans, and codes can be read as text. The snapshot can
 * be written to and read back from a binary stream with Write and Read, or from XML with WriteXml
 * and ReadXml, and each pair must stay in step. CopyStatus copies one instance into another field
 * by field, so a thread can work on its own copy. The nested PenStatus type repeats the same
 * pattern for a single pen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarimex.Ports;
using System.Diagnostics;
using Brarimex.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;


namespace V4Communications 
{
    /// <summary>
    /// Status fields change only through UpdateStatus, CopyStatus, Read, ReadXml and the
    /// WarningCode setter. The pen list and stack light array are created once in the constructor
    /// and reused, although Read and ReadXml replace the pen list's contents.
    /// </summary>
    public class ImagerStatus : IBinaryReadWrite, IXmlReadWrite
    {
        // Status members
        string jobName;
        /// <summary>
        /// Holds DateTime.MinValue when the last update reported a job start time of zero, meaning
        /// no job is running.
        /// </summary>
        DateTime jobStartTime;
        DateTime currentTime;
        ImagerState imagerState;
        uint pagesPrinted;          
        uint encoderRate;
        /// <summary>
        /// Not a moment in time: the reported seconds are added to the Unix epoch, so subtract the
        /// epoch to get the span. For example, 3600 seconds is stored as the epoch plus one hour.
        /// </summary>
        DateTime elapsedTimeSincePurge;
        uint warningCode;
        uint errorCode;
        uint spare1;
        uint spare2;
        uint spare3;
        uint spare4;
        /// <summary>
        /// Starts with four entries. UpdateStatus only refreshes entries that already exist, while
        /// Read and ReadXml rebuild the list with however many pens their source holds.
        /// </summary>
        List<PenStatus> penStausList;
        byte numberInputsReported;
        uint inputs;
        byte numberOutputsReported;
        uint outputs;
        /// <summary>
        /// Always four entries for the life of the object. Read asserts that the stored count
        /// matches, and ReadXml writes into the array by position.
        /// </summary>
        OutputState[] stackLightOutputs;

        public string JobName { get { return jobName; } }
        public DateTime JobStartTime { get { return jobStartTime; } }
        public DateTime CurrentTime { get { return currentTime; } }
        public ImagerState State { get { return imagerState; } }
        public uint PagesPrinted { get { return pagesPrinted; } }
        public uint EncoderRate { get { return encoderRate; } }
        public DateTime ElapsedTimeSincePurge { get { return elapsedTimeSincePurge; } }
        /// <summary>
        /// Warning code of the imager
        /// </summary>
        /// <value>This value is retrieved from the V4 imager payload.</value>
        public uint WarningCode { get { return warningCode; } set { warningCode = value; } }
        /// <summary>
        /// Warnign text of the imager
        /// </summary>
        /// <value>This value is determined from the Warning code. If the Warning Code is not understood then the
        /// code is returned without a warning message associated with it.</value>
        public string WarningText 
        { 
            get 
            {
                // A code smaller than the table length indexes the warning table directly. Any
                // other code, such as 250 when the table is shorter, is returned as its decimal
                // digits, "250".
                if(V4Messages.WARNING_MESSAGES.Length > warningCode)
                    return V4Messages.WARNING_MESSAGES[warningCode];
                return warningCode.ToString();
            } 
        }
        /// <summary>
        /// Error code of the imager
        /// </summary>
        /// <value>This value is retrieved the V4 imager payload.</value>
        public uint ErrorCode { get { return errorCode; } }
        /// <summary>
        /// Error text of the imager
        /// </summary>
        /// <value>This value is determined from the Error code. If the Error Code is not understood then the
        /// code is returned without an error message associated with it.</value>
        public string ErrorText 
        { 
            get 
            {
                // Uses the same lookup as WarningText, but against the error message table.
                if (V4Messages.ERROR_MESSAGES.Length > errorCode)
                    return V4Messages.ERROR_MESSAGES[errorCode];
                return errorCode.ToString();
            }
        }
        public uint Spare1 { get { return spare1; } }
        public uint Spare2 { get { return spare2; } }
        public uint Spare3 { get { return spare3; } }
        public uint Spare4 { get { return spare4; } }
        /// <summary>
        /// Returns the live list rather than a copy, so callers see later updates and can change
        /// its entries.
        /// </summary>
        public List<PenStatus> PenStatusList { get { return penStausList; } }
        public byte NumberInputsReported { get { return numberInputsReported; } }
        public uint Inputs { get { return inputs; } }
        public byte NumberOutputsReported { get { return numberOutputsReported; } }
        public uint Outputs { get { return outputs; } }
        /// <summary>
        /// Private, so only CopyStatus reads it, when it copies another instance's stack light
        /// states.
        /// </summary>
        private OutputState[] StackLightOutputs { get { return stackLightOutputs; } }

        /// <summary>
        /// Pre-creates four pen entries so that UpdateStatus, which only updates existing slots,
        /// has targets. The state starts as Unknown until the first update arrives.
        /// </summary>
        public ImagerStatus()
        {
            this.imagerState = ImagerState.Unknown;
            this.penStausList = new List<PenStatus>();
            for(int i = 0; i<4;i++)
                this.penStausList.Add(new PenStatus());
            this.stackLightOutputs = new OutputState[4];    // Always 4 outputs per V4
        }

        /// <summary>
        /// Updates the ImagerStatus object from the information sent by the V4 imager back to the PC.
        /// </summary>
        /// <param name="info">The V4Messages.ImagerStatus object received from the V4 imager</param>
        public void UpdateStatus(V4Messages.ImagerStatus info)
        {
            this.jobName = info.jobName;

            // Times arrive as whole seconds since the Unix epoch and become UTC DateTime values;
            // for example, 90 becomes the epoch plus 90 seconds.
            DateTime baseTime = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);

            //Job will have 0 start time if there is no current job printing, so return minimum date time
            if (info.jobStartTime > 0)
                this.jobStartTime = baseTime.AddSeconds(info.jobStartTime);
            else
                this.jobStartTime = DateTime.MinValue;

            this.currentTime = baseTime.AddSeconds(info.currentTime);
            this.elapsedTimeSincePurge = baseTime.AddSeconds(info.elapsedTimeSincePurge);
            // The raw number is cast without a range check, so a value with no matching
            // ImagerState member is kept as a plain number.
            this.imagerState = (ImagerState)info.imagerState;
            this.pagesPrinted = info.pagesPrinted;
            this.encoderRate = info.encoderRate;
            this.warningCode = info.imager_Warning_Code;
            this.errorCode = info.imager_Error_Code;
            this.spare1 = info.imager_Spare_1;
            this.spare2 = info.imager_Spare_2;
            this.spare3 = info.imager_Spare_3;
            this.spare4 = info.imager_Spare_4;

            // Updates pens pairwise up to the shorter of the two lists. Pens in the message beyond
            // this list's length are ignored, and local pens beyond the message's count keep their
            // old values.
            for (int i = 0; i < info.pens.Count && i < penStausList.Count; i++)
                this.penStausList[i].UpdateStatus(info.pens[i]);

            this.numberInputsReported = info.numberInputsReported;
            this.inputs = info.inputs;
            this.numberOutputsReported = info.numberOutputsReported;
            this.outputs = info.outputs;

            // Copies all four stack light states by index, so info.stackLightOutputs must hold at
            // least four values. Each number is cast to OutputState: 0 is OFF, 1 is SOLID and 2 is
            // FLASH.
            for (int i = 0; i < this.stackLightOutputs.Length; i++)
                this.stackLightOutputs[i] = (OutputState)info.stackLightOutputs[i];
        }

        /// <summary>
        /// Checks V4 inputs word to determine if the Bulk Ink is in the empty condition.
        /// </summary>
        /// <returns></returns>
        public bool IsBulkInkEmpty()
        {
            // Tests bit value 8 (bit 3) of the inputs word and reports empty when that bit is
            // clear. For example, inputs 0x0C has the bit set and returns false, while inputs 0x04
            // returns true.
            if ((inputs & 8u) == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Used for making a local copy of the status in a threaded application.
        /// </summary>
        /// <param name="statusCopy">The ImagerStatus object to copy.</param>
        public void CopyStatus(ImagerStatus statusCopy)
        {
            // Scalars are copied by value, but the pen entries and the stack light array remain
            // this instance's own objects, so later changes to the source do not show through.
            this.jobName = statusCopy.JobName;
            this.jobStartTime = statusCopy.JobStartTime;
            this.currentTime = statusCopy.CurrentTime;
            this.elapsedTimeSincePurge = statusCopy.ElapsedTimeSincePurge;
            this.imagerState = statusCopy.State;
            this.pagesPrinted = statusCopy.PagesPrinted;
            this.encoderRate = statusCopy.EncoderRate;
            this.warningCode = statusCopy.WarningCode;
            this.errorCode = statusCopy.ErrorCode;
            this.spare1 = statusCopy.Spare1;
            this.spare2 = statusCopy.Spare2;
            this.spare3 = statusCopy.Spare3;
            this.spare4 = statusCopy.Spare4;
            // Copies pen data into the existing PenStatus objects, pairwise up to the shorter
            // list, so this call never changes this instance's pen count.
            for (int i = 0; i < this.penStausList.Count && i < statusCopy.PenStatusList.Count; i++)
                this.penStausList[i].CopyStatus(statusCopy.penStausList[i]);
            this.numberInputsReported = statusCopy.NumberInputsReported;
            this.inputs = statusCopy.Inputs;
            this.numberOutputsReported = statusCopy.NumberOutputsReported;
            this.outputs = statusCopy.Outputs;
            // Applies the same shorter-of-the-two rule to the stack light states.
            for (int i = 0; i < this.stackLightOutputs.Length && i < statusCopy.stackLightOutputs.Length; i++)
                this.stackLightOutputs[i] = statusCopy.StackLightOutputs[i];
        }

        /// <summary>
        /// Strips the imager suffix from the job name. For imagerIndex 2, "Label_2.ijj" becomes
        /// "Label". If "_2.ijj" is absent, everything from the last ".ijj" in any case is cut, so
        /// "Label_1.IJJ" becomes "Label_1". A name with neither is returned unchanged. JobName must
        /// already be set by an update, copy or read, because the field starts out null.
        /// </summary>
        public string GetRawJobName(int imagerIndex)
        {
            string jobNameToReturn = "";
            string indexName = string.Format("_{0}.ijj",imagerIndex);
            jobNameToReturn = JobName;
            // This first search is case-sensitive, unlike the fallback below, which ignores case.
            int index = jobNameToReturn.LastIndexOf(indexName);
            if(index != -1)
            {
                jobNameToReturn = jobNameToReturn.Substring(0,index);
            }
            else
            {
                // may have pages of the same jobs. Just find the ijj and cut that off
                index = jobNameToReturn.LastIndexOf(".ijj", StringComparison.OrdinalIgnoreCase);
                if(index != -1)
                    jobNameToReturn = jobNameToReturn.Substring(0,index);
            }
            return jobNameToReturn;
        }

        #region IBinaryReadWrite Members

        /// <summary>
        /// Read must consume this layout in exactly this order. The job name goes as 64 ASCII bytes
        /// padded with '\0', times as fixed-length text from DateTimeHelper, and the state as its
        /// enum name in 64 bytes. Then come the numeric fields, a pen count followed by each pen,
        /// the input and output fields, and a stack light count followed by each state name in 64
        /// bytes.
        /// </summary>
        public void Write(BrarimexBinaryWriter writer)
        {
            writer.WriteAsciiFixedLength(this.jobName, 64, '\0', true);
            writer.WriteAsciiFixedLength(DateTimeHelper.ToString(this.jobStartTime), Defines.DateTimeLength, '\0', true);
            writer.WriteAsciiFixedLength(DateTimeHelper.ToString(this.currentTime), Defines.DateTimeLength, '\0', true);
            writer.WriteAsciiFixedLength(this.imagerState.ToString(), 64, '\0', true);
            writer.Write(this.pagesPrinted);
            writer.Write(this.encoderRate);
            writer.WriteAsciiFixedLength(DateTimeHelper.ToString(this.elapsedTimeSincePurge), Defines.DateTimeLength, '\0', true);
            writer.Write(this.warningCode);
            writer.Write(this.errorCode);
            writer.Write(this.spare1);
            writer.Write(this.spare2);
            writer.Write(this.spare3);
            writer.Write(this.spare4);
            // The count prefix lets Read rebuild a pen list of any size rather than assume four.
            writer.Write(penStausList.Count);
            foreach (PenStatus status in penStausList)
                status.Write(writer);
            writer.Write(this.numberInputsReported);
            writer.Write(this.inputs);
            writer.Write(this.numberOutputsReported);
            writer.Write(this.outputs);
            writer.Write(stackLightOutputs.Length);
            foreach (OutputState state in stackLightOutputs)
                writer.WriteAsciiFixedLength(state.ToString(), 64, '\0', true);
        }

        /// <summary>
        /// Enum names are read back with Enum.Parse, which throws on text that names no member. A
        /// failure partway through leaves the fields read so far already overwritten.
        /// </summary>
        public void Read(BrarimexBinaryReader reader)
        {
            this.jobName = reader.ReadAscii(64, true);
            this.jobStartTime = reader.ReadAscii(Defines.DateTimeLength, true).ToDateTime();
            this.currentTime = reader.ReadAscii(Defines.DateTimeLength, true).ToDateTime();
            this.imagerState = (ImagerState)Enum.Parse(typeof(ImagerState), reader.ReadAscii(64, true));
            this.pagesPrinted = reader.ReadUInt32();
            this.encoderRate = reader.ReadUInt32();
            this.elapsedTimeSincePurge = reader.ReadAscii(Defines.DateTimeLength, true).ToDateTime();
            this.warningCode = reader.ReadUInt32();
            this.errorCode = reader.ReadUInt32();
            this.spare1 = reader.ReadUInt32();
            this.spare2 = reader.ReadUInt32();
            this.spare3 = reader.ReadUInt32();
            this.spare4 = reader.ReadUInt32();
            // Clears the list first, so the pens afterwards are exactly those stored in the
            // stream.
            this.penStausList.Clear();
            int numberPenStatus = reader.ReadInt32();
            for (int i = 0; i < numberPenStatus; i++)
            {
                PenStatus status = new PenStatus();
                status.Read(reader);
                this.penStausList.Add(status);
            }
            this.numberInputsReported = reader.ReadByte();
            this.inputs = reader.ReadUInt32();
            this.numberOutputsReported = reader.ReadByte();
            this.outputs = reader.ReadUInt32();

            // The same local now holds the stack light count, which must equal the array's fixed
            // length of four, as the next line asserts.
            numberPenStatus = reader.ReadInt32();
            Trace.Assert(numberPenStatus == stackLightOutputs.Length);
            for (int i = 0; i < numberPenStatus; i++)
                this.stackLightOutputs[i] = (OutputState)Enum.Parse(typeof(OutputState), reader.ReadAscii(64, true));
        }

        #endregion

        #region IXmlReadWrite Members

        /// <summary>
        /// Returns null; no schema is offered for this XML form.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// Reads the elements WriteXml produces, looking each one up by name. Every child is
        /// required, because a missing one gives a null lookup and the InnerText access then fails.
        /// Numeric text must parse within the target type's range, or Convert throws.
        /// </summary>
        public void ReadXml(System.Xml.XmlElement cmdElement)
        {
            this.jobName = cmdElement["JobName"].InnerText;
            this.jobStartTime = cmdElement["JobStartTime"].InnerText.ToDateTime();
            this.currentTime = cmdElement["CurrentTime"].InnerText.ToDateTime();
            this.imagerState = (ImagerState)Enum.Parse(typeof(ImagerState), cmdElement["ImagerState"].InnerText);
            this.pagesPrinted = Convert.ToUInt32(cmdElement["PagesPrinted"].InnerText);
            this.encoderRate = Convert.ToUInt32(cmdElement["EncoderRate"].InnerText);
            this.elapsedTimeSincePurge = cmdElement["ElapsedTimeSincePurge"].InnerText.ToDateTime();
            this.warningCode = Convert.ToUInt32(cmdElement["WarningCode"].InnerText);
            this.errorCode = Convert.ToUInt32(cmdElement["ErrorCode"].InnerText);
            this.spare1 = Convert.ToUInt32(cmdElement["Spare1"].InnerText);
            this.spare2 = Convert.ToUInt32(cmdElement["Spare2"].InnerText);
            this.spare3 = Convert.ToUInt32(cmdElement["Spare3"].InnerText);
            this.spare4 = Convert.ToUInt32(cmdElement["Spare4"].InnerText);

            this.penStausList.Clear();
            // GetElementsByTagName searches every descendant of PenStatusList, and each match
            // becomes a new pen, so the pen count follows the XML rather than staying at four.
            XmlNodeList statusNodeList = cmdElement["PenStatusList"].GetElementsByTagName("PenStatus");
            foreach (XmlNode node in statusNodeList)
            {
                PenStatus status = new PenStatus();
                // GetElementsByTagName returns only elements, so this cast yields a usable
                // XmlElement.
                status.ReadXml(node as XmlElement);
                this.penStausList.Add(status);
            }
            this.numberInputsReported = Convert.ToByte(cmdElement["NumberInputsReported"].InnerText);
            this.inputs = Convert.ToUInt32(cmdElement["Inputs"].InnerText);
            this.numberOutputsReported = Convert.ToByte(cmdElement["NumberOutputsReported"].InnerText);
            this.outputs = Convert.ToUInt32(cmdElement["Outputs"].InnerText);

            statusNodeList = cmdElement["StackLightOutputs"].GetElementsByTagName("OutputState");
            // Writes states by position. The list may hold at most four entries, since the array
            // length is fixed; with fewer, the remaining entries keep their previous values.
            for (int i = 0; i < statusNodeList.Count; i++)
                this.stackLightOutputs[i] = (OutputState)Enum.Parse(typeof(OutputState), statusNodeList[i].InnerText);
        }

        /// <summary>
        /// Wraps all fields in an ImagerStatus element. ReadXml looks scalars up by name, so their
        /// order here does not matter, but every element name must match exactly. Numbers and enum
        /// names are written with ToString so that Convert and Enum.Parse can read them back.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("ImagerStatus");

            writer.WriteElementString("JobName", this.jobName);
            writer.WriteElementString("JobStartTime", DateTimeHelper.ToString(this.jobStartTime));
            writer.WriteElementString("CurrentTime", DateTimeHelper.ToString(this.currentTime));
            writer.WriteElementString("ImagerState", this.imagerState.ToString());
            writer.WriteElementString("PagesPrinted", this.pagesPrinted.ToString());
            writer.WriteElementString("EncoderRate", this.encoderRate.ToString());
            writer.WriteElementString("ElapsedTimeSincePurge", DateTimeHelper.ToString(this.elapsedTimeSincePurge));
            writer.WriteElementString("WarningCode", this.warningCode.ToString());
            writer.WriteElementString("ErrorCode", this.errorCode.ToString());

            writer.WriteElementString("Spare1", this.spare1.ToString());
            writer.WriteElementString("Spare2", this.spare2.ToString());
            writer.WriteElementString("Spare3", this.spare3.ToString());
            writer.WriteElementString("Spare4", this.spare4.ToString());

            // Each pen writes its own PenStatus element inside this wrapper, and ReadXml finds
            // them by that tag.
            writer.WriteStartElement("PenStatusList");
            foreach (PenStatus status in penStausList)
                status.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteElementString("NumberInputsReported", this.numberInputsReported.ToString());
            writer.WriteElementString("Inputs", this.inputs.ToString());
            writer.WriteElementString("NumberOutputsReported", this.numberOutputsReported.ToString());
            writer.WriteElementString("Outputs", this.outputs.ToString());

            writer.WriteStartElement("StackLightOutputs");
            foreach (OutputState state in stackLightOutputs)
                writer.WriteElementString("OutputState", state.ToString());
            writer.WriteEndElement();
     
            writer.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// FLASH has no explicit value, so it follows SOLID and is 2.
        /// </summary>
        public enum OutputState
        {
            OFF = 0,
            SOLID = 1,
            FLASH
        }
        
        /// <summary>
        /// Holds one pen's status. It is filled from a message by UpdateStatus, copied by
        /// CopyStatus, and saved in binary or XML, with each write/read pair using the same fields.
        /// </summary>
        public class PenStatus : IBinaryReadWrite, IXmlReadWrite
        {
            bool enableStatus;
            bool inkLevelLow;
            bool inkLevelEmpty;
            bool testStatusOK;
            ulong pixelsPrinted;
            uint goodNozzles;
            bool driverNotResponding;
            uint spare1;
            uint spare2;
            uint spare3;
            uint spare4;
            public bool EnableStatus { get { return enableStatus; } }
            /// <summary>
            /// InkLevelLow status for this pen
            /// </summary>
            /// <value>This value is determined by the InkLevelLow word sent from the V4.</value>
            public bool InkLevelLow { get { return inkLevelLow; } set { inkLevelLow = value; } }
            /// <summary>
            /// InkLevelEmpty status for this pen
            /// </summary>
            /// <value>This value is determined by the InkLevelEmpty word sent from the V4.</value>
            public bool InkLevelEmpty { get { return inkLevelEmpty; } set { inkLevelEmpty = value; } }
            public bool TestStatusOK { get { return testStatusOK; } }
            public ulong PixelsPrinted { get { return pixelsPrinted; } }
            /// <summary>
            /// Number of good nozzles reported for the pens
            /// </summary>
            /// <value>This value is retrieved from the V4 imager.</value>
            public uint GoodNozzles { get { return goodNozzles; } }
            /// <summary>
            /// Pen Driver Not Responding flag.
            /// </summary>
            /// <value>This value is retrieved from the V4 imager. It is set when the pen driver is not responding.</value>
            public bool DriverNotResponding { get { return driverNotResponding; } }
            /// <summary>
            /// Spare 1 reported from the V4.
            /// </summary>
            /// <value>This value is received from the V4.</value>
            public uint Spare1 { get { return spare1; } }
            /// <summary>
            /// Spare 2 reported from the V4.
            /// </summary>
            /// <value>This value is received from the V4.</value>
            public uint Spare2 { get { return spare2; } }
            /// <summary>
            /// Spare 3 reported from the V4.
            /// </summary>
            /// <value>This value is received from the V4.</value>
            public uint Spare3 { get { return spare3; } }
            /// <summary>
            /// Spare 4 reported from the V4.
            /// </summary>
            /// <value>This value is received from the V4.</value>
            public uint Spare4 { get { return spare4; } }

            #region IBinaryReadWrite Members

            /// <summary>
            /// The field order must match Read exactly, because the binary form carries no names.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(this.enableStatus);
                writer.Write(this.inkLevelLow);
                writer.Write(this.inkLevelEmpty);
                writer.Write(this.testStatusOK);
                writer.Write(this.pixelsPrinted);
                writer.Write(this.goodNozzles);
                writer.Write(this.driverNotResponding);
                writer.Write(this.spare1);
                writer.Write(this.spare2);
                writer.Write(this.spare3);
                writer.Write(this.spare4);
            }

            public void Read(BrarimexBinaryReader reader)
            {
                this.enableStatus = reader.ReadBoolean();
                this.inkLevelLow = reader.ReadBoolean();
                this.inkLevelEmpty = reader.ReadBoolean();
                this.testStatusOK = reader.ReadBoolean();
                this.pixelsPrinted = reader.ReadUInt64();
                this.goodNozzles = reader.ReadUInt32();
                this.driverNotResponding = reader.ReadBoolean();
                this.spare1 = reader.ReadUInt32();
                this.spare2 = reader.ReadUInt32();
                this.spare3 = reader.ReadUInt32();
                this.spare4 = reader.ReadUInt32();
            }

            #endregion

            /// <summary>
            /// All fields stay at their defaults, false and zero, until an update, copy or read
            /// fills them.
            /// </summary>
            public PenStatus()
            {
            }

            /// <summary>
            /// Any nonzero flag becomes true, except test_Status, whose meaning is inverted: zero
            /// means the test passed, so TestStatusOK is true only for zero.
            /// </summary>
            public void UpdateStatus(V4Messages.PenStatus info)
            {
                this.enableStatus = (info.enableStatus == 0) ? false : true;
                this.inkLevelLow = (info.ink_Level_Low == 0) ? false : true;
                // The ink_Level_Error flag drives InkLevelEmpty.
                this.inkLevelEmpty = (info.ink_Level_Error == 0) ? false : true;
                this.testStatusOK = (info.test_Status == 0) ? true : false;
                // Rebuilds the 64-bit pixel count from two 32-bit halves; for example, high 1 and
                // low 5 give 4294967296 + 5 = 4294967301.
                this.pixelsPrinted = ((ulong)info.pixelsPrinted_H << 32) + (ulong)info.pixelsPrinted_L;
                this.goodNozzles = info.good_Nozzles;

                // The pen driver not responding flag is 1 for not responding
                this.driverNotResponding = (info.penDriverNotResponding == 0) ? false : true;

                this.spare1 = info.spare_1;
                this.spare2 = info.spare_2;
                this.spare3 = info.spare_3;
                this.spare4 = info.spare_4;
            }

            /// <summary>
            /// Internal use for copying status
            /// </summary>
            /// <param name="statusCopy"></param>
            internal void CopyStatus(PenStatus statusCopy)
            {
                this.enableStatus = statusCopy.EnableStatus;
                this.inkLevelLow = statusCopy.InkLevelLow;
                this.inkLevelEmpty = statusCopy.InkLevelEmpty;
                this.testStatusOK = statusCopy.TestStatusOK;
                this.pixelsPrinted = statusCopy.PixelsPrinted;
                this.goodNozzles = statusCopy.GoodNozzles;
                this.driverNotResponding = statusCopy.DriverNotResponding;
                this.spare1 = statusCopy.Spare1;
                this.spare2 = statusCopy.Spare2;
                this.spare3 = statusCopy.Spare3;
                this.spare4 = statusCopy.Spare4;
            }

            #region IXmlReadWrite Members

            /// <summary>
            /// Expects every child element WriteXml emits. Boolean text must be something
            /// Convert.ToBoolean accepts, such as the True or False produced by bool.ToString.
            /// </summary>
            public void ReadXml(System.Xml.XmlElement cmdElement)
            {
                this.enableStatus = Convert.ToBoolean(cmdElement["EnableStatus"].InnerText);
                this.inkLevelLow = Convert.ToBoolean(cmdElement["InkLevelLow"].InnerText);
                this.inkLevelEmpty = Convert.ToBoolean(cmdElement["InkLevelEmpty"].InnerText);
                this.testStatusOK = Convert.ToBoolean(cmdElement["TestStatusOK"].InnerText);
                this.pixelsPrinted = Convert.ToUInt64(cmdElement["PixelsPrinted"].InnerText);
                this.goodNozzles = Convert.ToUInt32(cmdElement["GoodNozzles"].InnerText);
                this.driverNotResponding = Convert.ToBoolean(cmdElement["DriverNotResponding"].InnerText);
                this.spare1 = Convert.ToUInt32(cmdElement["Spare1"].InnerText);
                this.spare2 = Convert.ToUInt32(cmdElement["Spare2"].InnerText);
                this.spare3 = Convert.ToUInt32(cmdElement["Spare3"].InnerText);
                this.spare4 = Convert.ToUInt32(cmdElement["Spare4"].InnerText);
            }

            /// <summary>
            /// Emits one PenStatus element whose child names match those ReadXml looks up.
            /// </summary>
            public void WriteXml(System.Xml.XmlWriter writer)
            {
                writer.WriteStartElement("PenStatus");

                writer.WriteElementString("EnableStatus", this.enableStatus.ToString());
                writer.WriteElementString("InkLevelLow", this.inkLevelLow.ToString());
                writer.WriteElementString("InkLevelEmpty", this.inkLevelEmpty.ToString());
                writer.WriteElementString("TestStatusOK", this.testStatusOK.ToString());
                writer.WriteElementString("PixelsPrinted", this.pixelsPrinted.ToString());
                writer.WriteElementString("GoodNozzles", this.goodNozzles.ToString());
                writer.WriteElementString("DriverNotResponding", this.driverNotResponding.ToString());
                writer.WriteElementString("Spare1", this.spare1.ToString());
                writer.WriteElementString("Spare2", this.spare2.ToString());
                writer.WriteElementString("Spare3", this.spare3.ToString());
                writer.WriteElementString("Spare4", this.spare4.ToString());

                writer.WriteEndElement();
            }

            #endregion
        }
    }
}
