/*
 * m_current is the cursor that every Read, Write and lookup acts on, and m_sections holds the
 * enclosing elements so EndSection can step back out; BeginSection and EndSection must be paired.
 * A reading instance walks the loaded tree and the typed Read overloads turn element text into
 * values, falling back to the caller's default. A writing instance appends new elements beneath
 * the cursor, and the typed Write overloads format values with the invariant culture so the text
 * reads back the same anywhere. Objects take part through ISerializer, whose Save and Load are
 * called with the cursor already inside their section.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Brarimex.Utilities
{
    /// <summary>
    /// Settings as XML: the root element is named by the caller, each value is an element
    /// &lt;name&gt;text&lt;/name&gt; and sections are nested elements. Names are looked up among the
    /// direct children of the current section only. A reading serializer loads the whole document
    /// at once; a writing one builds it and Save puts it on disk (or on the stream).
    /// </summary>
    public class Serializer
    {
        private XmlDocument m_document;
        /// <summary>
        /// Starts at the root element and moves in and out with the sections.
        /// </summary>
        private XmlElement m_current;
        /// <summary>
        /// Parents of m_current; an unbalanced EndSection empties it and Pop throws.
        /// </summary>
        private Stack<XmlElement> m_sections = new Stack<XmlElement>();
        /// <summary>
        /// Only one of m_path and m_stream is set; Save uses the stream when present.
        /// </summary>
        private string m_path;
        private Stream m_stream;
        /// <summary>
        /// Fixed at construction; it selects between BeginSection's write and read behaviour.
        /// </summary>
        private bool m_write;

        public Serializer(string path, string rootName, bool write)
        {
            m_path = path;
            m_write = write;
            if (write)
            {
                Create(rootName);
            }
            else
            {
                // A missing file is an error when reading, not an empty settings set.
                if (!File.Exists(path))
                    throw new FileNotFoundException("Settings file not found", path);
                m_document = new XmlDocument();
                m_document.Load(path);
                CheckRoot(rootName);
            }
        }

        public Serializer(Stream stream, string rootName, bool write)
        {
            m_stream = stream;
            m_write = write;
            if (write)
            {
                Create(rootName);
            }
            else
            {
                m_document = new XmlDocument();
                // Reads from the stream's current position and leaves the stream open.
                m_document.Load(stream);
                CheckRoot(rootName);
            }
        }

        private void Create(string rootName)
        {
            m_document = new XmlDocument();
            m_document.AppendChild(m_document.CreateXmlDeclaration("1.0", "utf-8", null));
            m_current = m_document.CreateElement(rootName);
            m_document.AppendChild(m_current);
        }

        private void CheckRoot(string rootName)
        {
            m_current = m_document.DocumentElement;
            // A document whose root is named otherwise throws XmlException.
            if (m_current == null || m_current.Name != rootName)
                throw new XmlException(string.Format("Expected root element '{0}'", rootName));
        }

        /// <summary>
        /// Writes the document as UTF-8 without a byte order mark. A stream is flushed and left open.
        /// </summary>
        public void Save()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            settings.Indent = true;
            // Disposing the XmlWriter leaves the target open; the file is closed by its own using
            // block, and a caller's stream stays open.
            settings.CloseOutput = false;

            if (m_stream != null)
            {
                using (XmlWriter writer = XmlWriter.Create(m_stream, settings))
                {
                    m_document.Save(writer);
                }
                m_stream.Flush();
            }
            else
            {
                // FileMode.Create truncates an existing file before writing.
                using (FileStream file = new FileStream(m_path, FileMode.Create, FileAccess.Write))
                using (XmlWriter writer = XmlWriter.Create(file, settings))
                {
                    m_document.Save(writer);
                }
            }
        }

        #region Sections
        private XmlElement FindChild(string name)
        {
            // Only direct children are searched and the first element with the name wins, so any
            // later duplicates are ignored when reading.
            foreach (XmlNode node in m_current.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && node.Name == name)
                    return (XmlElement)node;
            }
            return null;
        }

        /// <summary>
        /// Writing: opens a new section. Reading: the first section of that name, or an empty one.
        /// </summary>
        public void BeginSection(string name)
        {
            // In write mode a new element is always created, even if one of the same name exists,
            // which lets collections hold repeated items.
            XmlElement section = m_write ? null : FindChild(name);
            if (section == null)
            {
                section = m_document.CreateElement(name);
                // When reading a missing section, the new element is never attached, so reads
                // inside it return defaults and writes to it are not kept.
                if (m_write)
                    m_current.AppendChild(section);
            }
            m_sections.Push(m_current);
            m_current = section;
        }

        public void EndSection()
        {
            m_current = m_sections.Pop();
        }

        public bool IsSectionExists(string name)
        {
            return FindChild(name) != null;
        }

        public string GetValue(string name)
        {
            XmlElement element = FindChild(name);
            // An empty element yields "", not null, so string reads return "" rather than the
            // default.
            return element == null ? null : element.InnerText;
        }
        #endregion

        #region Write
        public void Write(string name, string value)
        {
            XmlElement element = m_document.CreateElement(name);
            element.InnerText = value;
            m_current.AppendChild(element);
        }

        public void Write(string name, int value)
        {
            Write(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public void Write(string name, bool value)
        {
            // Booleans are stored as "1" or "0"; Read accepts these and true/false.
            Write(name, value ? "1" : "0");
        }

        public void Write(string name, double value)
        {
            // "R" keeps enough digits for the double to parse back to the same value.
            Write(name, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public void Write(string name, DateTime value)
        {
            // "o" keeps the DateTimeKind, which the RoundtripKind read restores.
            Write(name, value.ToString("o", CultureInfo.InvariantCulture));
        }

        public void Write(string name, Guid value)
        {
            Write(name, value.ToString());
        }
        #endregion

        #region Read
        public string Read(string name, string defaultValue)
        {
            string value = GetValue(name);
            return value ?? defaultValue;
        }

        private bool ReadNumber(string name, out double number)
        {
            number = 0;
            string value = GetValue(name);
            // Every numeric read goes through double with the invariant culture, so "1e3" gives
            // 1000 and empty or malformed text makes the caller return its default.
            return value != null && double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }

        public int Read(string name, int defaultValue)
        {
            double number;
            // A value outside the int range gives the default; an in-range fraction is truncated
            // toward zero, so "3.7" reads as 3 and "-3.7" as -3.
            if (!ReadNumber(name, out number) || number < int.MinValue || number > int.MaxValue)
                return defaultValue;
            return (int)number;
        }

        public uint Read(string name, uint defaultValue)
        {
            double number;
            // Negative text such as "-1" is below uint.MinValue and gives the default.
            if (!ReadNumber(name, out number) || number < uint.MinValue || number > uint.MaxValue)
                return defaultValue;
            return (uint)number;
        }

        public byte Read(string name, byte defaultValue)
        {
            double number;
            if (!ReadNumber(name, out number) || number < byte.MinValue || number > byte.MaxValue)
                return defaultValue;
            return (byte)number;
        }

        public double Read(string name, double defaultValue)
        {
            double number;
            if (!ReadNumber(name, out number))
                return defaultValue;
            return number;
        }

        public bool Read(string name, bool defaultValue)
        {
            string value = GetValue(name);
            if (value == null)
                return defaultValue;
            value = value.Trim();
            if (value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase))
                return true;
            if (value == "0" || string.Equals(value, "false", StringComparison.OrdinalIgnoreCase))
                return false;
            // Any other text, such as "yes", gives the default.
            return defaultValue;
        }

        public DateTime Read(string name, DateTime defaultValue)
        {
            string value = GetValue(name);
            DateTime result;
            if (value == null || !DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result))
                return defaultValue;
            return result;
        }

        public Guid Read(string name, Guid defaultValue)
        {
            string value = GetValue(name);
            Guid result;
            if (value == null || !Guid.TryParse(value, out result))
                return defaultValue;
            return result;
        }

        /// <summary>
        /// Reads an enum value written by name (case ignored); an absent or unknown name gives the default.
        /// </summary>
        public object Read(string name, object defaultValue, Type enumType)
        {
            string value = GetValue(name);
            if (value == null)
                return defaultValue;
            value = value.Trim();
            foreach (string enumName in Enum.GetNames(enumType))
            {
                // Only names match; numeric text like "2" matches no name and gives the default.
                if (string.Equals(enumName, value, StringComparison.OrdinalIgnoreCase))
                    return Enum.Parse(enumType, enumName);
            }
            return defaultValue;
        }
        #endregion

        #region Objects and collections
        public void WriteObject(string section, ISerializer obj)
        {
            BeginSection(section);
            obj.Save(this);
            EndSection();
        }

        public void ReadObject(string section, ISerializer obj)
        {
            // When the section is absent, Load is never called and obj keeps the values it already
            // has.
            if (!IsSectionExists(section))
                return;
            BeginSection(section);
            obj.Load(this);
            EndSection();
        }

        public void WriteCollection(string collection, string item, IEnumerator items)
        {
            BeginSection(collection);
            while (items.MoveNext())
            {
                BeginSection(item);
                ((ISerializer)items.Current).Save(this);
                EndSection();
            }
            EndSection();
        }

        /// <summary>
        /// Creates and loads one object per item of the collection. With no type given, each item
        /// names its own class in its "_type" value.
        /// </summary>
        public ArrayList ReadCollection(string collection, string item, Type type)
        {
            ArrayList list = new ArrayList();
            if (!IsSectionExists(collection))
                return list;

            BeginSection(collection);
            List<XmlNode> nodes = new List<XmlNode>();
            // The children are copied first so the loop is not disturbed if a Load call changes
            // this element's child list.
            foreach (XmlNode node in m_current.ChildNodes)
                nodes.Add(node);
            foreach (XmlNode node in nodes)
            {
                if (node.NodeType != XmlNodeType.Element || node.Name != item)
                    continue;

                // Entering the node directly instead of through BeginSection reads this exact
                // item; BeginSection would find only the first one of the same name.
                m_sections.Push(m_current);
                m_current = (XmlElement)node;
                try
                {
                    // A type passed in overrides any _type value stored in the items.
                    Type itemType = type ?? FindType(GetValue("_type"));
                    // Passing true allows a non-public parameterless constructor.
                    ISerializer obj = (ISerializer)Activator.CreateInstance(itemType, true);
                    obj.Load(this);
                    list.Add(obj);
                }
                finally
                {
                    // Restores the cursor and stack for this item even when creation or Load
                    // throws.
                    m_current = m_sections.Pop();
                }
            }
            EndSection();
            return list;
        }

        private static Type FindType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                throw new XmlException("Collection item has no _type");

            // Type.GetType with a name that has no assembly qualifier only searches the calling
            // assembly and mscorlib, so every loaded assembly is searched next and the first match
            // wins; a type from an assembly that is not loaded yet throws TypeLoadException.
            Type type = Type.GetType(typeName);
            if (type != null)
                return type;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName);
                if (type != null)
                    return type;
            }
            throw new TypeLoadException("Unknown type " + typeName);
        }
        #endregion
    }
}
