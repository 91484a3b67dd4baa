/*
 * Keeps one list of alpha codes per unit (hours, minutes, days, days of year, dates, weeks, months
 * and years), filled with defaults on construction. Load reads a file and copies its codes over
 * the matching default entries by index. Save writes every list back as one section per unit.
 * GetAlphaCodeList hands out the live lists, so edits made through them are what Save writes.
 * Loading only replaces codes in place, so the defaults must exist before Load runs, and the
 * constructor ensures this.
 */
namespace LorneZo.Configuration
{
    using System.Collections.Generic;
    using LorneZo.Utilities;
    using FenleZo.UI.CE;
    using Brarimex.Utilities;
    using System;

    /// <summary>
    /// Used to load up the default, and manage the individual alpha codes.
    /// </summary>
    public class AlphaCodeManager
    {
        /// <summary>
        /// LoadList treats an entry's Index as its position in these lists.
        /// </summary>
        private List<IAlphaCode> m_alphaHours;
        private List<IAlphaCode> m_alphaMinutes;
        private List<IAlphaCode> m_alphaDays;
        private List<IAlphaCode> m_alphaDaysOfYear;
        private List<IAlphaCode> m_alphaDates;
        private List<IAlphaCode> m_alphaWeeks;
        private List<IAlphaCode> m_alphaMonths;
        private List<IAlphaCode> m_alphaYears;

        /// <summary>
        /// Constructor
        /// </summary>
        public AlphaCodeManager()
        {
            // This must run first, because LoadList only overwrites existing entries and needs the
            // default lists to index into.
            LoadDefaultValues();
        }

        private void LoadDefaultValues()
        {

            m_alphaHours = new AlphaHour().GetDefaultCodes();
            m_alphaMinutes = new AlphaMinute().GetDefaultCodes();
            m_alphaDays = new AlphaDay().GetDefaultCodes();
            m_alphaDaysOfYear = new AlphaDayOfYear().GetDefaultCodes();
            m_alphaDates = new AlphaDate().GetDefaultCodes();
            m_alphaWeeks = new AlphaWeek().GetDefaultCodes();
            m_alphaMonths = new AlphaMonth().GetDefaultCodes();
            m_alphaYears = new AlphaYear().GetDefaultCodes();
        }

        /// <summary>
        /// Loads the specified alpha codes file.
        /// </summary>
        /// <param name="alphaCodesFilePath">The alpha codes file path.</param>
        public void Load(string alphaCodesFilePath)
        {
            try
            {
                var loader = new Serializer(alphaCodesFilePath, "tips.ui.alphaCodes", false);

            
                    // Each call pairs the section name that Save writes with the per-entry section
                    // name and the type used to build entries. Lists are updated in place one
                    // after another, so a failure part way through leaves the earlier lists
                    // holding their loaded codes.
                    LoadList(loader,
								   "alphaHours",
								   "alphaHour",
								   typeof(AlphaHour),
                                   m_alphaHours);
                    LoadList(loader,
								   "alphaMinutes",
								   "alphaMinute",
								   typeof(AlphaMinute),
                                   m_alphaMinutes);
                    LoadList(loader,
								   "alphaDays",
								   "alphaDay",
								   typeof(AlphaDay),
                                   m_alphaDays);
                    LoadList(loader,
								   "alphaDaysOfYear",
								   "alphaDayOfYear",
								   typeof(AlphaDayOfYear),
                                   m_alphaDaysOfYear);
                    LoadList(loader,
								   "alphaDates",
								   "alphaDate",
								   typeof(AlphaDate),
                                   m_alphaDates);
                    LoadList(loader,
								   "alphaWeeks",
								   "alphaDayOfYear", // the item name AlphaWeek.Save writes
								   typeof(AlphaWeek),
                                   m_alphaWeeks);
                    LoadList(loader,
								   "alphaMonths",
								   "alphaMonth",
								   typeof(AlphaMonth),
                                   m_alphaMonths);
                    LoadList(loader,
								   "alphaYears",
								   "alphaYear",
								   typeof(AlphaYear),
                                   m_alphaYears);
            }
            catch (System.Xml.XmlException error)
            {
                // Only XML exceptions are caught here. Any other exception, such as an index
                // outside a list in LoadList, reaches the caller.
                CustomMessageBox.Show(string.Format("Alpha Code Load Error: {0}\nNothing was loaded.", error.Message));
            }
        }

        /// <summary>
        /// Saves the specified alpha codes file.
        /// </summary>
        /// <param name="alphaCodesFilePath">The alpha codes file path.</param>
        public void Save(string alphaCodesFilePath)
        {
            try
            {
                // Sections are added in the same order Load reads them, and saver.Save() is called
                // once, after all of them.
                var saver = new Serializer(alphaCodesFilePath, "tips.ui.alphaCodes", true);
                
                SaveList(saver, "alphaHours", m_alphaHours);
                SaveList(saver, "alphaMinutes", m_alphaMinutes);
                SaveList(saver, "alphaDays", m_alphaDays);
                SaveList(saver, "alphaDaysOfYear", m_alphaDaysOfYear);
                SaveList(saver, "alphaDates", m_alphaDates);
                SaveList(saver, "alphaWeeks", m_alphaWeeks);
                SaveList(saver, "alphaMonths", m_alphaMonths);
                SaveList(saver, "alphaYears", m_alphaYears);
				
				saver.Save();
            }
            catch (Exception error)
            {
                // Any exception during saving is shown in a message box and not rethrown, so the
                // method returns normally either way.
                CustomMessageBox.Show(string.Format("Alpha Code Save Error: {0}", error.Message));
            }
        }

        /// <summary>
        /// Loads the list.
        /// </summary>
        /// <param name="serializer">The serializer.</param>
        /// <param name="collectionName">Name of the collection.</param>
        /// <param name="individualName">Name of the individual.</param>
        /// <param name="type">The type.</param>
        /// <param name="alphaCodes">The alpha codes.</param>
        public void LoadList(Serializer serializer, string collectionName, string individualName, Type type, List<IAlphaCode> alphaCodes)
        {
            // ReadCollection's result is converted to an ISerializer array, and each item is then
            // treated as an IAlphaCode. The given type must therefore implement both interfaces,
            // as AlphaHour and AlphaMinute do.
            List<ISerializer> list = new List<ISerializer>((ISerializer[])serializer.ReadCollection(collectionName, individualName, type).ToArray(typeof(ISerializer)));

            foreach (IAlphaCode item in list)
            {
                // Only Code is copied onto the default entry at the loaded Index, so entries
                // missing from the file keep their default code and a repeated index ends with the
                // last one read. An index below zero, such as the -1 that AlphaHour and
                // AlphaMinute read by default, or one past the end of the list throws
                // ArgumentOutOfRangeException.
                alphaCodes[item.Index].Code = item.Code;
            }
        }

        /// <summary>
        /// Saves the list.
        /// </summary>
        /// <param name="serializer">The serializer.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="alphaCodes">The alpha codes.</param>
        public void SaveList(Serializer serializer, string sectionName, List<IAlphaCode> alphaCodes)
        {
            // Wraps all entries of one unit in a single section. Each entry's Save adds its own
            // nested section, such as alphaHour, so every entry must also implement ISerializer.
            serializer.BeginSection(sectionName);
            foreach (IAlphaCode alphaCode in alphaCodes)
            {
                ((ISerializer)alphaCode).Save(serializer); 
            }
            serializer.EndSection();
        }


        /// <summary>
        /// Gets the alpha code list.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public List<IAlphaCode> GetAlphaCodeList(AlphaCodeType type)
        {
            List<IAlphaCode> list;

            // Returns the manager's own list, not a copy, so changing an entry's Code changes what
            // Save writes. An unrecognised type gets a new empty list that the manager does not
            // keep.
            switch (type)
            {
                case AlphaCodeType.Hour:
                    list = m_alphaHours;
                    break;
                case AlphaCodeType.Minute:
                    list = m_alphaMinutes;
                    break;
                case AlphaCodeType.Day:
                    list = m_alphaDays;
                    break;
                case AlphaCodeType.DayOfYear:
                    list = m_alphaDaysOfYear;
                    break;
                case AlphaCodeType.Date:
                    list = m_alphaDates;
                    break;
                case AlphaCodeType.Week:
                    list = m_alphaWeeks;
                    break;
                case AlphaCodeType.Month:
                    list = m_alphaMonths;
                    break;
                case AlphaCodeType.Year:
                    list = m_alphaYears;
                    break;
                default:
                    list = new List<IAlphaCode>();
                    break;
            }
            return list;
        }
    }
}
