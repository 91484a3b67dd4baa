namespace VariableNames {
    using System;
    using System.Collections.Generic;
    using Brarimex.Utilities;

    /// <summary>
    /// Provides a common object to manage variable names.
    /// </summary>
    public class VariableNameManager {
        static VariableNameManager m_variableNameManager;

        IDictionary<int, VariableName> m_staticNames;
        IDictionary<int, VariableName> m_dynamicNames;

        /// <summary>
        /// Gets or sets the static variable names, keyed by index.
        /// </summary>
        public IDictionary<int, VariableName> StaticNames {
            get {
                return m_staticNames;
            }
            set {
                // The incoming dictionary's keys are ignored and entries are re-keyed by each
                // VariableName.Index. Two values with the same Index make Add throw, and the
                // entries copied before the throw stay in the dictionary.
                List<KeyValuePair<int, VariableName>> source = new List<KeyValuePair<int, VariableName>>(value);
                this.m_staticNames.Clear();
                foreach (KeyValuePair<int, VariableName> item in source) {
                    VariableName variableName = item.Value;
                    this.m_staticNames.Add(variableName.Index, variableName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the dynamic variable names, keyed by index.
        /// </summary>
        public IDictionary<int, VariableName> DynamicNames {
            get {
                return m_dynamicNames;
            }
            set {
                // Like the StaticNames setter, this re-keys by Index, and a duplicate Index throws
                // after a partial copy.
                List<KeyValuePair<int, VariableName>> source = new List<KeyValuePair<int, VariableName>>(value);
                this.m_dynamicNames.Clear();
                foreach (KeyValuePair<int, VariableName> item in source) {
                    VariableName variableName = item.Value;
                    this.m_dynamicNames.Add(variableName.Index, variableName);
                }
            }
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <remarks>
        ///   The instance.
        /// </remarks>
        public static void CreateInstance() {
            // This null check is not locked, so concurrent first calls can each construct an
            // instance. Current stays null until this has run once.
            if (m_variableNameManager == null) {
                m_variableNameManager = new VariableNameManager();
            }
        }

        /// <summary>
        /// Gets the current.
        /// </summary>
        /// <remarks>
        ///   The current.
        /// </remarks>
        /// <value>
        ///   The current.
        /// </value>
        public static VariableNameManager Current {
            get {
                return m_variableNameManager;
            }
        }

        VariableNameManager() {
            this.m_staticNames = new Dictionary<int, VariableName>();
            this.m_dynamicNames = new Dictionary<int, VariableName>();
        }

        /// <summary>
        /// Loads the variable names.
        /// </summary>
        /// <remarks>
        ///   The variable names.
        /// </remarks>
        /// <param name="filePath">
        ///   The file path.
        /// </param>
        /// <returns>
        ///   The variable names.
        /// </returns>
        public bool LoadVariableNames(string filePath) {
            return LoadVariableNamesXml(filePath);
        }

        private bool LoadVariableNamesXml(string filePath) {
            Serializer serializer = null;
            bool loadSuccessful = true;

            // Clear out existing variable names
            this.m_staticNames.Clear();
            // Both dictionaries are cleared before the file is opened, so a failed load leaves
            // them empty rather than holding the previous names.
            this.m_dynamicNames.Clear();

            // Any exception in this block, including a duplicate Index inside one section, is
            // caught and false is returned; the file is kept. Names added before the failure
            // stay in the dictionaries.
            try {
                serializer = new Serializer(filePath, "VariableNames", false);

                // Load Static Variables
                object[] objects1 = serializer.ReadCollection("StaticVariables", "variable", typeof(VariableName)).ToArray();
                foreach (VariableName variableName in objects1) {
                    // Only indices 1 to 32 are kept; others are dropped without error. For
                    // example, Index 0 from an unparsable value is skipped.
                    if (variableName.Index > 0 && variableName.Index <= 32) {
                        variableName.IsStatic = true;
                        // Add throws on a second entry with the same Index. That sends control to
                        // the catch.
                        this.m_staticNames.Add(variableName.Index, variableName);
                    }
                }

                // Load Dynamic Variables
                object[] objects2 = serializer.ReadCollection("DynamicVariables", "variable", typeof(VariableName)).ToArray();
                foreach (VariableName variableName in objects2) {
                    // This uses the same 1 to 32 range as the static section.
                    if (variableName.Index > 0 && variableName.Index <= 32) {
                        variableName.IsStatic = false;
                        this.m_dynamicNames.Add(variableName.Index, variableName);
                    }
                }
            } catch {
                loadSuccessful = false;
            }

            return loadSuccessful;
        }

        /// <summary>
        /// Saves the variable names.
        /// </summary>
        /// <remarks>
        ///   The variable names.
        /// </remarks>
        /// <param name="filePath">
        ///   The file path.
        /// </param>
        public void SaveVariableNames(string filePath) {
            SaveVariableNamesXml(filePath);
        }

        private void SaveVariableNamesXml(string filePath) {
            // The Serializer takes true here and false when loading.
            Serializer serializer = new Serializer(filePath, "VariableNames", true);

            // Save Static Variables
            serializer.BeginSection("StaticVariables");
            foreach (KeyValuePair<int, VariableName> item in this.m_staticNames) {
                VariableName variableName = item.Value;
                serializer.BeginSection("variable");
                variableName.Save(serializer);
                serializer.EndSection();
            }
            // Each variable sits in its own "variable" section inside its group, matching the
            // element names ReadCollection reads on load.
            serializer.EndSection();

            // Save Dynamic Variables
            serializer.BeginSection("DynamicVariables");
            foreach (KeyValuePair<int, VariableName> item in this.m_dynamicNames) {
                VariableName variableName = item.Value;
                serializer.BeginSection("variable");
                variableName.Save(serializer);
                serializer.EndSection();
            }
            serializer.EndSection();

            // Nothing is written to the file until this call, so an exception earlier leaves the
            // existing file untouched.
            serializer.Save();
        }

        /// <summary>
        /// Gets the name of the variable.
        /// </summary>
        /// <remarks>
        ///   The name of the variable.
        /// </remarks>
        /// <param name="index">
        ///   The index.
        /// </param>
        /// <param name="isStatic">
        ///   The is static.
        /// </param>
        /// <param name="variableName">
        ///   Name of the variable.
        /// </param>
        /// <returns>
        ///   The Get Variable Name.
        /// </returns>
        public bool GetVariableName(int index, bool isStatic, out string variableName) {
            bool variableNameFound = false;
            variableName = null;
            VariableName variableNameObject;

            // The static and dynamic collections are separate, so the same index can carry a
            // different name in each.
            if (isStatic) {

                // The null checks cannot fail, since the constructor creates both dictionaries and
                // the setters only refill them.
                if (this.m_staticNames != null && this.m_staticNames.TryGetValue(index, out variableNameObject)) {
                    variableName = variableNameObject.Name;
                    variableNameFound = true;
                }
            } else if (this.m_dynamicNames != null && this.m_dynamicNames.TryGetValue(index, out variableNameObject)) {
                variableName = variableNameObject.Name;
                variableNameFound = true;
            }

            // On a miss this returns false with variableName null. A hit can still give null if
            // the Name property was set to null.
            return variableNameFound;
        }
    }
}
