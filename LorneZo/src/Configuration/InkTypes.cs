/*
 * Loads ink type definitions from a file in a given folder into a dictionary keyed by ink id, and
 * answers lookups by id or PresetInk value. The parameterless Load decrypts the file with
 * XmlHelper, re-saves the XML into a memory stream for the Serializer, then calls the subclass's
 * Load(Serializer) to fill the dictionary and its Validate. File and parse errors are shown in a
 * message box, not thrown. InkTypes is the concrete subclass, a single shared instance that
 * CreateInstance builds and loads and Current returns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.IO;

using Brarimex.Utilities;
using FenleZo.Database;

namespace LorneZo.Configuration
{
    public abstract class InkTypesBase
    {
        protected readonly string _inkFile;
        protected readonly string _rootTag;
        protected readonly string _folderName;

        protected Dictionary<int, InkType> m_inkTypesList;

        protected abstract void Validate();
        public abstract void Load(Serializer serializer);

        /// <summary>
        /// Sets only the root tag; the folder, the file name and the dictionary stay null, unlike
        /// with the protected constructor.
        /// </summary>
        public InkTypesBase()
        {
            _rootTag = "inkParameters";
        }

        protected InkTypesBase(string folderName, string inkFile, string rootTag)
        {
            _inkFile = inkFile;
            _rootTag = rootTag;
            _folderName = folderName;
            m_inkTypesList = new Dictionary<int, InkType>();
        }

        public string GetCustomInkTypesFilePath()
        {
            return Path.Combine(_folderName, _inkFile);
        }

        /// <summary>
        /// Clearing first means a missing file, or a failure before the subclass replaces the
        /// dictionary, leaves the set empty, and GetInkType then returns null for every id.
        /// </summary>
        public void Load()
        {
            m_inkTypesList.Clear();
            string xmlfile = Path.Combine(_folderName, _inkFile);

            if (!File.Exists(xmlfile))
            {
                FenleZo.UI.CE.CustomMessageBox.Show(
                    String.Format(LorneZo.Properties.Resources.LoadingDefaultInkConfig, xmlfile) +
                    "\r\nERROR: File does not exitst.");
                return;
            }

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, the document does not fetch external resources such as DTDs
                // referenced by the file.
                xmlDocument.XmlResolver = null;

                // Decrypting file contents and feed in the BRARIMEX Seralizer did not work, so load the XML file,
                // decrypt the content, write to a memory stream and pass the memory stream to the serailizer.
                XmlHelper xmlHelper = new XmlHelper();
                String decryptedContent = xmlHelper.DecryptXml(xmlfile, false);

                xmlDocument.LoadXml(decryptedContent);

                using (MemoryStream stream = new MemoryStream())
                {
                    xmlDocument.Save(stream);
                    // After Save the stream position sits at the end; rewinding lets the
                    // Serializer read the document from its start.
                    stream.Seek(0, SeekOrigin.Begin);

                    Serializer serializer = new Serializer(stream, _rootTag, false);

                    Load(serializer);
                }

                // Runs only when loading succeeded; an exception skips it and goes to the catch
                // below.
                Validate();
            }
            catch (Exception ex)
            {
                FenleZo.UI.CE.CustomMessageBox.Show(
                    String.Format(LorneZo.Properties.Resources.LoadingDefaultInkConfig, xmlfile) +
                    "\r\nERROR: " + ex.Message);
            }
        }

        public void Save(Serializer serializer)
        {
        }

        /// <summary>
        /// Reads the given path straight into a Serializer with no XmlHelper step. An absent path
        /// is ignored, the dictionary is not cleared first, and Validate is not run.
        /// </summary>
        public void Load(string inkfile)
        {
            if (File.Exists(inkfile))
            {
                Serializer serializer = new Serializer(inkfile, _rootTag, false);
                Load(serializer);
            }
        }

        public InkType GetInkType(int cartridgeTypeId)
        {
            InkType inkType;

            if (!m_inkTypesList.TryGetValue(cartridgeTypeId, out inkType))
            {
                inkType = null;
            }

            return inkType;
        }

        public InkType GetInkType(PresetInk cartridgeTypeID)
        {
            return GetInkType((int)cartridgeTypeID);
        }

        /// <summary>
        /// An unknown id gives an empty string rather than null.
        /// </summary>
        internal string GetCartridgeName(int cartridgeTypeId)
        {
            string cartName = "";

            InkType it = GetInkType(cartridgeTypeId);
            if (it != null)
            {
                cartName = it.Description;
            }
            return cartName;
        }

        /// <summary>
        /// Repeats Load's read and decrypt steps but returns the XML text without touching the
        /// dictionary. A missing file or any error gives an empty string after the message box.
        /// </summary>
        public string ReadContents()
        {
            string xmlfile = Path.Combine(_folderName, _inkFile);

            if (!File.Exists(xmlfile))
            {
                FenleZo.UI.CE.CustomMessageBox.Show(
                    String.Format(LorneZo.Properties.Resources.LoadingDefaultInkConfig, xmlfile) +
                    "\r\nERROR: File does not exitst.");
                return string.Empty;
            }

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;

                XmlHelper xmlHelper = new XmlHelper();
                String decryptedContent = xmlHelper.DecryptXml(xmlfile, false);

                xmlDocument.LoadXml(decryptedContent);

                return xmlDocument.OuterXml;
            }
            catch (Exception ex)
            {
                FenleZo.UI.CE.CustomMessageBox.Show(
                    String.Format(LorneZo.Properties.Resources.LoadingDefaultInkConfig, xmlfile) +
                    "\r\nERROR: " + ex.Message);

                return string.Empty;
            }
        }

    }

    public class InkTypes : InkTypesBase
    {
        //Create as singleton because it is used by many parts of the system.
        protected static InkTypes m_inkTypes;

        /// <summary>
        /// Only the first call creates and loads the instance; later calls keep it and ignore their
        /// folderName.
        /// </summary>
        public static void CreateInstance(string folderName)
        {
            if (m_inkTypes == null)
            {
                m_inkTypes = new InkTypes(folderName);
                m_inkTypes.Load();
            }
        }

        public static InkTypes Current
        {
            get
            {
                if (m_inkTypes == null)
                {
                    throw (new ApplicationException("InkTypes shold be initialized first"));
                }
                return m_inkTypes;
            }
        }

        public string Revision { get; private set; }


        public InkTypes(string folderName)
            : base(folderName, "InkTypes", "inkParameters")
        {
        }

        public override void Load(Serializer serializer)
        {
            Revision = serializer.Read("REVISION", string.Empty);

            ArrayList inkTypesList = serializer.ReadCollection("inkTypes", "inkType", typeof(InkType));

            // A new dictionary replaces the old one. A repeated Id makes Add throw, and the
            // parameterless Load reports that in its message box.
            m_inkTypesList = new Dictionary<int, InkType>(inkTypesList.Count);
            foreach (InkType it in inkTypesList)
            {
                m_inkTypesList.Add(it.Id, it);
            }
        }

        /// <summary>
        /// Fills in only unset values: the default non-managed ink gets true for both modes and the
        /// default managed ink gets false. Values read from the file are kept, and a preset that is
        /// not loaded is skipped.
        /// </summary>
        protected override void Validate()
        {
            InkType inkType = GetInkType(PresetInk.DefaultNonManaged);

            if (inkType != null)
            {
                if (!inkType.HighSpeedMode.HasValue)
                    inkType.HighSpeedMode = true;

                if (!inkType.SingleColumnMode.HasValue)
                    inkType.SingleColumnMode = true;
            }

            inkType = GetInkType(PresetInk.DefaultManaged);

            if (inkType != null)
            {
                if (!inkType.HighSpeedMode.HasValue)
                    inkType.HighSpeedMode = false;

                if (!inkType.SingleColumnMode.HasValue)
                    inkType.SingleColumnMode = false;
            }
        }

        /// <summary>
        /// Ids that are not loaded are skipped; if none of the three is present, the result is an
        /// empty string.
        /// </summary>
        public string GenerateDefaultInkTypes4()
        {
            int[] inkIndexes = new int[] 
            { 
                1, 
                2,
                1024
            };

            List<InkType> inkTypes = new List<InkType>();
            InkType inkType;

            foreach (int i in inkIndexes)
            {
                inkType = GetInkType(i);

                if (inkType != null) inkTypes.Add(inkType);
            }

            if (inkTypes.Count > 0)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // Each found type is written in its own inkType section inside inkTypes, after
                    // a fixed REVISION value, mirroring what InkTypes.Load reads.
                    Serializer serializer = new Serializer(stream, _rootTag, true);

                    serializer.Write("REVISION", "0.0.0.Default");

                    serializer.BeginSection("inkTypes");
                    foreach (InkType inkType1 in inkTypes)
                    {
                        serializer.BeginSection("inkType");
                        inkType1.SaveAsUserDefined(serializer);
                        serializer.EndSection();
                    }
                    serializer.EndSection();
                    serializer.Save();

                    // ToArray copies the whole stream regardless of its current position, so no
                    // rewind is needed before decoding.
                    return Encoding.Default.GetString(stream.ToArray(), 0, (int)stream.Length);
                }
            }
            else return string.Empty;
        }

    }
}
