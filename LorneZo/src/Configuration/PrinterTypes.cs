/*
 * Holds a built-in table of pen stall types and a built-in table of printer types, and overlays
 * values read from XML files onto them. PenStallTypes and PrinterTypes each have one shared
 * instance, filled with hard-coded defaults the first time it is used. A PrinterType is a list of
 * PenStallAssemlby entries, each naming a stall ID and a pen count. Loading a file only overwrites
 * some fields of entries that already exist, and any ID missing from the defaults throws. Validate
 * then checks that each stall's hardware matches its printer's hardware.
 */
using System;
using System.Collections.Generic;
using Brarimex.Utilities;
using System.IO;

namespace LorneZo.Configuration
{
    /// <summary>
    /// One kind of pen stall with its leading edge delay and pen spacing; instances live in
    /// PenStallTypes, keyed by ID.
    /// </summary>
    public class PenStallType : ISerializer
    {
        public PenStallIDs ID { get; set; }
        public string Name { get; set; }
        public HardwareType Hardware { get; set; }
        public bool Browsable { get; set; }

        public float LeadingEdgeDelay { get; set; }
        public float PenSpacing { get; set; }

        public PenStallType()
        {
            // Browsable starts true; GenerateDefaults turns it off only for the Imager and
            // Afterburner stalls.
            Browsable = true;
        }
        public PenStallType(PenStallIDs id, HardwareType hardware, string name)
        {
            this.ID = id;
            this.Hardware = hardware;
            this.Name = name;
            Browsable = true;
        }
        #region ISerializer Members
        public void Save(Serializer serializer)
        {
            serializer.Write("ID", ID.ToString());
            serializer.Write("Name", Name);
            serializer.Write("Hardware", Hardware.ToString());
            // Browsable is written only when true, so false leaves no element, and Load does not
            // read it back either way.
            if (Browsable)
                serializer.Write("Browsable", Browsable);
            // "F03" writes three decimals, so 0.428f is saved as "0.428" and 3.682f as "3.682".
            serializer.Write("LeadingEdgeDelay", LeadingEdgeDelay.ToString("F03"));
            serializer.Write("PenSpacing", PenSpacing.ToString("F03"));
        }

        /// <summary>
        /// Only ID and the two measurements are read; Name, Hardware and Browsable keep their
        /// constructor values, because PenStallTypes.Load copies just the measurements onto its
        /// existing entry. A missing ID reads as Unknown, which is not among the defaults, so that
        /// merge throws.
        /// </summary>
        public void Load(Serializer serializer)
        {
            ID = (PenStallIDs)serializer.Read("ID", PenStallIDs.Unknown, typeof(PenStallIDs));

            // A missing value reads as 0.0 and is narrowed to float.
            LeadingEdgeDelay = (float)serializer.Read("LeadingEdgeDelay", 0.0);
            PenSpacing = (float)serializer.Read("PenSpacing", 0.0);
        }
        #endregion
    }

    /// <summary>
    /// One part of a PrinterType: a stall ID plus the number of pens fitted in that stall.
    /// </summary>
    public class PenStallAssemlby : ISerializer
    {
        public PenStallIDs StallID { get; set; }
        public int NumberOfPens { get; set; }

        public PenStallAssemlby()
        {
        }
        /// <summary>
        /// Unlike Load, this constructor does not check that the stall ID exists in
        /// PenStallTypes.Current.
        /// </summary>
        public PenStallAssemlby(PenStallIDs stallID, int numberOfPens)
        {
            this.StallID = stallID;
            this.NumberOfPens = numberOfPens;
        }

        public PenStallAssemlby(PenStallType stall, int numberOfPens)
        {
            this.StallID = stall.ID;
            this.NumberOfPens = numberOfPens;
        }

        #region ISerializer Members
        public void Save(Serializer serializer)
        {
            serializer.Write("ID", StallID.ToString());
            serializer.Write("NumberOfPens", NumberOfPens);
        }

        public void Load(Serializer serializer)
        {
            PenStallIDs id = (PenStallIDs)serializer.Read("ID", PenStallIDs.Unknown, typeof(PenStallIDs));
            // A stall ID that is not among the shared table's entries throws here, which aborts
            // the whole PrinterTypes load that is reading this collection.
            if (PenStallTypes.Current.ContainsKey(id))
                StallID = id;
            else
                throw new InvalidProgramException("Printer Types database is invalid: pen stall collection does not contain type" + id);
            
            // A missing pen count reads as 0.
            NumberOfPens = serializer.Read("NumberOfPens", 0);
        }
        #endregion

    }

    public class PrinterType :  ISerializer
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public HardwareType Hardware { get; set; }
        public bool ReadOnly { get; set; }
        public List<PenStallAssemlby> StallInfo { get; set; }
        /// <summary>
        /// ID -1 and Unknown hardware mark an instance not yet given values by Load or by the other
        /// constructors.
        /// </summary>
        public PrinterType()
        {
            ID = -1;
			Hardware = HardwareType.Unknown;
            StallInfo = new List<PenStallAssemlby>();
        }

        public PrinterType(int id, string name, HardwareType hardware, PenStallType stall, int numberOfPens)
        {
            ID = id;
            Name = name;
			Hardware = hardware;
            StallInfo = new List<PenStallAssemlby>();
            StallInfo.Add(new PenStallAssemlby(stall, numberOfPens));
        }

        public PrinterType(int id, string name, HardwareType hardware)
        {
            ID = id;
            Name = name;
			Hardware = hardware;
            StallInfo = new List<PenStallAssemlby>();
        }

        public void AddStall(PenStallIDs stallID, int numberOfPens)
        {
            StallInfo.Add(new PenStallAssemlby(stallID, numberOfPens));
        }

        #region ISerializer Members
        public void Save(Serializer serializer)
        {
            serializer.Write("ID", ID);
            serializer.Write("Name", Name);
            serializer.Write("Hardware", Hardware.ToString());
            // Like Browsable on stalls, ReadOnly is written only when true.
            if(ReadOnly)
                serializer.Write("ReadOnly", ReadOnly);

            serializer.WriteCollection("Stalls", "Stall", StallInfo.GetEnumerator());

        }

        /// <summary>
        /// Reads only the ID and the stall list; PrinterTypes.Load uses the ID to find its existing
        /// entry and takes the stalls from here. A missing ID reads as 0, which is not a default
        /// ID, so that load throws.
        /// </summary>
        public void Load(Serializer serializer)
        {
            ID = serializer.Read("ID", 0);
            // Clearing first keeps a repeated Load on the same object from appending to stalls
            // read earlier.
            StallInfo.Clear();
            foreach (PenStallAssemlby stall in serializer.ReadCollection("Stalls", "Stall", typeof(PenStallAssemlby)))
                StallInfo.Add(stall);
        }
        #endregion
    }

    /// <summary>
    /// The shared table of pen stall types. The private constructor fills it with six defaults, so
    /// Current holds them before any file is read.
    /// </summary>
    public class PenStallTypes : Dictionary<PenStallIDs, PenStallType>, ISerializer
    {
        static PenStallTypes instance = new PenStallTypes();
        private static readonly string Version = "2.1";

        public static PenStallTypes Current { get { return instance; } }

        private PenStallTypes()
        {
            GenerateDefaults();
        }

        /// <summary>
        /// If the folder has no PenStallTypes.xml, the current entries are written there so the
        /// file starts out with the defaults. Otherwise the file is loaded over the entries already
        /// in the table.
        /// </summary>
        public void MergeWithFile(string folder)
        {
            string fileName = Path.Combine(folder, "PenStallTypes.xml");

            if (!File.Exists(fileName))
            {
                Serializer s = new Serializer(fileName, "root", true);
                Current.Save(s);
                s.Save();
                return;
            }
            else
            {
                Serializer s = new Serializer(fileName, "root", false);
                Current.Load(s);
            }
        }

        private void GenerateDefaults()
        {
            this[PenStallIDs.HP_OEM_Plastic] = new PenStallType(PenStallIDs.HP_OEM_Plastic, HardwareType.HP, "OEM Plastic")
            { LeadingEdgeDelay = 0.428f, PenSpacing = 1.008f };

            this[PenStallIDs.HP_Industrial] = new PenStallType(PenStallIDs.HP_Industrial, HardwareType.HP, "Industrial")
            { LeadingEdgeDelay = 0.71f, PenSpacing = 1.563f };

            this[PenStallIDs.HP_Low_Profile] = new PenStallType(PenStallIDs.HP_Low_Profile, HardwareType.HP, "Low Profile")
            { LeadingEdgeDelay = 0.705f, PenSpacing = 1.563f };

            this[PenStallIDs.HP_All_Metal] = new PenStallType(PenStallIDs.HP_All_Metal, HardwareType.HP, "All Metal")
            { LeadingEdgeDelay = 0.428f, PenSpacing = 1.2f };

            this[PenStallIDs.HP_Imager] = new PenStallType(PenStallIDs.HP_Imager, HardwareType.HP, "Imager (HP)")
            { LeadingEdgeDelay = 0.539f, PenSpacing = 0.93f };
            // Imager and Afterburner are hidden from browsing; the AC and MC Imager printer types
            // in PrinterTypes use them.
            this[PenStallIDs.HP_Imager].Browsable = false;

            this[PenStallIDs.HP_Afterburner] = new PenStallType(PenStallIDs.HP_Afterburner, HardwareType.HP, "Afterburner (HP)")
            { LeadingEdgeDelay = 3.682f, PenSpacing = 1.325f };
            this[PenStallIDs.HP_Afterburner].Browsable = false;
        }

        #region ISerializer Members

        public void Save(Serializer serializer)
        {
            serializer.Write("Version", Version);
            serializer.WriteCollection("PenStallTypes", "PenStall", this.Values.GetEnumerator());
        }

        /// <summary>
        /// Entries are matched by ID, and only LeadingEdgeDelay and PenSpacing change, so the table
        /// never gains or loses entries. On an unknown ID, the entries before it have already been
        /// updated when the exception is thrown.
        /// </summary>
        public void Load(Serializer serializer)
        {
            foreach (PenStallType stall in serializer.ReadCollection("PenStallTypes", "PenStall", typeof(PenStallType)))
            {
                if (ContainsKey(stall.ID))
                {
                    this[stall.ID].LeadingEdgeDelay = stall.LeadingEdgeDelay;
                    this[stall.ID].PenSpacing = stall.PenSpacing;
                }
                else
                    throw new InvalidProgramException("Printer Types database is invalid: pen stall collection does not contain pen stall " + stall.ID);
            }
        }

        /// <summary>
        /// The Unknown engine type has no default stall. Every other engine type gets OEM Plastic.
        /// </summary>
        internal PenStallIDs GetDefaultID(V4Communications.JetEngineHardwareType jetEngineHardwareType)
        {
            switch (jetEngineHardwareType)
            {
                case V4Communications.JetEngineHardwareType.Unknown:
                    return PenStallIDs.Unknown;
                default:
                    return PenStallIDs.HP_OEM_Plastic;
            }
        }

        #endregion
    }

    /// <summary>
    /// The shared table of printer types, keyed by int ID, with defaults built in the private
    /// constructor.
    /// </summary>
    public class PrinterTypes : Brarimex.Utilities.ISerializer
    {
        public static readonly string Version = "1.2";

        /// <summary>
        /// Keys are PrinterType IDs. The indexer and Contains cast JetHW to int, so a key is found
        /// only when it equals a JetHW numeric value.
        /// </summary>
        public Dictionary<int, PrinterType> _dict = new Dictionary<int, PrinterType>();
        private PrinterTypes()
        {
            GenerateDefaults();
        }

        public void GenerateDefaults()
        {
            // Each AddStall call adds one assembly, so AC Imager ends with two: the Imager stall
            // with 3 pens and the Afterburner stall with 1 pen.
            PrinterType pt = new PrinterType(1000, "AC Imager", HardwareType.HP);

            pt.AddStall(PenStallIDs.HP_Imager, 3);
            pt.AddStall(PenStallIDs.HP_Afterburner, 1);

            pt.ReadOnly = true;
            _dict[pt.ID] = pt;


            pt = new PrinterType(1001, "MC Imager", HardwareType.HP);
            pt.AddStall(PenStallIDs.HP_Imager, 3);
            pt.AddStall(PenStallIDs.HP_Afterburner, 1);

            pt.ReadOnly = true;
            _dict[pt.ID] = pt;


            // IDs 1002 to 1004 start with no stalls and are not read-only; only a loaded file
            // gives them stalls.
            _dict[1002] = new PrinterType(1002, "Print Controller", HardwareType.HP);
            _dict[1003] = new PrinterType(1003, "Satellite Controller", HardwareType.HP);
            _dict[1004] = new PrinterType(1004, "OEM", HardwareType.HP);
			
            // Reading PenStallTypes.Current here initialises that table if it is not yet built.
            // The stall object is used only for its ID.
            _dict[1005] = new PrinterType(1005, "HP Low Profile", HardwareType.HP, PenStallTypes.Current[PenStallIDs.HP_Low_Profile], 4);
            _dict[1005].ReadOnly = true;

			_dict[1006] = new PrinterType(1006, "HP Core - 2\"", HardwareType.HP, PenStallTypes.Current[PenStallIDs.HP_OEM_Plastic], 4);
			_dict[1006].ReadOnly = true;

			_dict[1007] = new PrinterType(1007, "HP Core - 1\"", HardwareType.HP, PenStallTypes.Current[PenStallIDs.HP_OEM_Plastic], 2);
			_dict[1007].ReadOnly = true;
		}

        #region Accessors

        /// <summary>
        /// An unknown value throws KeyNotFoundException from the dictionary; call Contains first
        /// when unsure.
        /// </summary>
        public PrinterType this[JetHW jetHardwareType]
        {
            get { return _dict[(int)jetHardwareType]; }
        }

        public bool Contains(JetHW jetHardwareType)
        {
            return _dict.ContainsKey((int)jetHardwareType);
        }

        #endregion

        #region ISerializer Members

        public void Save(Serializer serializer)
        {
            serializer.Write("Version", Version);
            serializer.WriteCollection("PrinterTypes", "PrinterType", _dict.Values.GetEnumerator());
        }

        /// <summary>
        /// Only StallInfo is taken from the file. Name, Hardware and ReadOnly stay as the defaults
        /// set them, including on read-only types. On an unknown ID, earlier entries have already
        /// been changed when the exception is thrown.
        /// </summary>
        public void Load(Serializer serializer)
        {
            foreach (PrinterType printerType in serializer.ReadCollection("PrinterTypes", "PrinterType", typeof(PrinterType)))
            {
                if (_dict.ContainsKey(printerType.ID))
                {
                    // The whole list is replaced, so a file entry with an empty Stalls collection
                    // leaves that printer type with no stalls.
                    _dict[printerType.ID].StallInfo = printerType.StallInfo;
                }
                else
                    throw new InvalidProgramException("Printer Types database is invalid: collection does not contain printer type " + printerType.ID);
            }
        }
        #endregion

        /// <summary>
        /// This static field runs when the type is first used, and its GenerateDefaults call reads
        /// PenStallTypes.Current.
        /// </summary>
        private static PrinterTypes instance = new PrinterTypes();

        public static PrinterTypes Current { get { return instance; } }

        /// <summary>
        /// To ensure printer types and pen stall types match correctly.
        /// </summary>
        public void Validate()
        {
            // Each stall's type is looked up in the shared stall table. For example, an HP printer
            // type listing a stall whose Hardware is not HP throws. Loading has already ensured
            // that every stall ID exists, and all defaults are HP, so the defaults pass.
            foreach (PrinterType type in _dict.Values)
                foreach (PenStallAssemlby pen in type.StallInfo)
                    if (PenStallTypes.Current[pen.StallID].Hardware != type.Hardware)
                        throw new ApplicationException("PrinterTypes configuration file is invalid. Please review it");
        }
    }
}
