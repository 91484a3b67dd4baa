namespace VariableNames {
    using System;
    using Brarimex.Utilities;

    /// <summary>
    /// Describes a named static or dynamic variable.
    /// </summary>
    public class VariableName : ISerializer {
        string m_name;
        string m_format;
        string m_notes;
        bool m_isStatic;
        int m_index;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <remarks>
        ///   The name.
        /// </remarks>
        /// <value>
        ///   The name.
        /// </value>
        public string Name {
            get {
                return m_name;
            }
            set {
                m_name = value;
            }
        }

        /// <summary>
        /// Gets or sets the format.
        /// </summary>
        /// <remarks>
        ///   The format.
        /// </remarks>
        /// <value>
        ///   The format.
        /// </value>
        public string Format {
            get {
                return m_format;
            }
            set {
                m_format = value;
            }
        }

        /// <summary>
        /// Gets or sets the notes.
        /// </summary>
        /// <remarks>
        ///   The notes.
        /// </remarks>
        /// <value>
        ///   The notes.
        /// </value>
        public string Notes {
            get {
                return m_notes;
            }
            set {
                m_notes = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is static.
        /// </summary>
        /// <remarks>
        ///   A value indicating whether this instance is static.
        /// </remarks>
        /// <value>
        ///   <c>true</c> if this instance is static; otherwise, <c>false</c>.
        /// </value>
        public bool IsStatic {
            get {
                return m_isStatic;
            }
            set {
                m_isStatic = value;
            }
        }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <remarks>
        ///   The index.
        /// </remarks>
        /// <value>
        ///   The index.
        /// </value>
        public int Index {
            get {
                return m_index;
            }
            set {
                m_index = value;
            }
        }

        /// <summary>
        /// Loads the serializer.
        /// </summary>
        /// <remarks>
        ///   The serializer.
        /// </remarks>
        /// <param name="serializer">
        ///   The serializer.
        /// </param>
        public void Load(Serializer serializer) {
            // Missing Name, Format and Notes elements load as empty strings, never null.
            m_name = serializer.Read("Name", "");
            m_format = serializer.Read("Format", "");
            m_notes = serializer.Read("Notes", "");
            // If the Index text is missing a "1" is parsed, but text that does not parse leaves
            // m_index at 0, because TryParse writes 0 on failure. The manager then drops that
            // entry, since it keeps only indices 1 to 32.
            int.TryParse(serializer.Read("Index", "1"), out m_index);
        }

        /// <summary>
        /// Saves the serializer.
        /// </summary>
        /// <remarks>
        ///   The serializer.
        /// </remarks>
        /// <param name="serializer">
        ///   The serializer.
        /// </param>
        public void Save(Serializer serializer) {
            // The fields written here mirror Load, and IsStatic is left out because the enclosing
            // section carries it.
            serializer.Write("Name", m_name);
            serializer.Write("Format", m_format);
            serializer.Write("Notes", m_notes);
            // Index is written as an int but read back as text and parsed, so the two sides must
            // stay compatible.
            serializer.Write("Index", m_index);
        }
    }
}
