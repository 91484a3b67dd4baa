/*
 * Translates the visible text of Windows Forms at run time from satellite resource assemblies
 * chosen by a language code. A language name is mapped to a code once, at construction. Localize
 * then finds the form's assembly, loads and caches every string table from its satellite DLL, and
 * picks the table named after the form type and language. It copies matching entries onto the form
 * caption and its child controls. The cache belongs to the instance, so a shared instance reached
 * through CreateInstance and Current reads each assembly's satellite at most once.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Resources;

namespace Brarimex.Resources
{
    public class Localizer
    {
        /// <summary>
        /// Process-wide instance, which is null until CreateInstance runs.
        /// </summary>
        static Localizer m_localizer;
        /// <summary>
        /// Culture code such as "de-DE", used both as the satellite folder name and as the suffix
        /// of the table name.
        /// </summary>
        string m_languageCode = "";
        /// <summary>
        /// Cache keyed by assembly simple name, then by manifest resource name, then by resource
        /// key, giving the translated string.
        /// </summary>
        Dictionary<string, Dictionary<string, Dictionary<string, string>>> m_resourceList;

        public static void CreateInstance(string languageName)
        {
            // Only the first call creates the instance; later calls with another language are
            // ignored, so the language cannot be switched this way.
            if (m_localizer == null)
            {
                m_localizer = new Localizer(languageName);
            }
        }

        public static Localizer Current
        {
            get 
            {
                // Returns null when CreateInstance has not been called.
                return m_localizer;
            }
        }

        public string LanguageCode
        {
            get 
            {
                return m_languageCode;
            }
        }

        //////////////////////////////////////////////////////////////////////

        public Localizer(string languageName)
        {
            m_languageCode = Localizer.GetLanguageCode(languageName);
            m_resourceList = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
        }

        public static string GetLanguageCode(string languageName)
        {
            // Any name not matched below, including null, falls back to "en-US".
            string language = "en-US";
            // The comparison ignores case, so "french" and "FRENCH" both give "fr-FR".
            if (String.Compare(languageName, "English", true) == 0)
            {
                language = "en-US";
            }
            else if (String.Compare(languageName, "Chinese (Simplified)", true) == 0)
            {
                language = "zh-CHS";
            }
            else if (String.Compare(languageName, "Chinese (Traditional)", true) == 0)
            {
                language = "zh-CHT";
            }
            else if (String.Compare(languageName, "French", true) == 0)
            {
                language = "fr-FR";
            }
            else if (String.Compare(languageName, "German", true) == 0)
            {
                language = "de-DE";
            }
            else if (String.Compare(languageName, "Italian", true) == 0)
            {
                language = "it-IT";
            }
            else if (String.Compare(languageName, "Spanish", true) == 0)
            {
                language = "es-ES";
            }
            return language;
        }

        #region Utility functions

        /// <summary>
        /// Reads every string table from the satellite DLL at assemblyPath, language code folder,
        /// then assemblyName.resources.dll; for assembly "Brarimex" and code "de-DE" that is
        /// de-DE\Brarimex.resources.dll under assemblyPath. When the file is absent, an empty
        /// dictionary is returned rather than null.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> LoadResourcesFromAssembly(string assemblyName, string assemblyPath)
        {
            Dictionary<string, Dictionary<string, string>> resourceList = new Dictionary<string, Dictionary<string, string>>();
            string resourceDllName = String.Format("{0}.resources.dll", assemblyName);
            string absoluteResourceDllPath = Path.Combine(assemblyPath, m_languageCode);
            absoluteResourceDllPath = Path.Combine(absoluteResourceDllPath, resourceDllName);
            if (File.Exists(absoluteResourceDllPath))
            {
                System.Reflection.Assembly resourceDll = System.Reflection.Assembly.LoadFrom(absoluteResourceDllPath);
                string[] manifestResourceNames = resourceDll.GetManifestResourceNames();
                foreach (string resourceFileName in manifestResourceNames)
                {
                    // Each manifest resource becomes one inner table; a name that yields no stream
                    // is skipped.
                    System.IO.Stream resourceFileStream = resourceDll.GetManifestResourceStream(resourceFileName);
                    if (resourceFileStream != null)
                    {
                        ResourceReader reader = new ResourceReader(resourceFileStream);
                        IDictionaryEnumerator enumerator = reader.GetEnumerator();
                        Dictionary<string, string> resourcePairs = new Dictionary<string, string>();
                        while (enumerator.MoveNext())
                        {
                            // Only string values are kept; non-string resources such as images
                            // are skipped.
                            string value = enumerator.Value as string;
                            if (value != null)
                            {
                                resourcePairs.Add((string)enumerator.Key, value);
                            }
                        }
                        reader.Close();
                        // Keyed by manifest name, e.g. "Brarimex.MainForm.fr-FR.resources", which
                        // Localize rebuilds to find a form's table.
                        resourceList.Add(resourceFileName, resourcePairs);
                    }
                }
            }
            return resourceList;
        }

        #endregion

        #region Localize methods for Control

        /// <summary>
        /// Localizes a Form. Caches resulting dictionary for same languages.
        /// </summary>
        public void Localize(Form form)
        {
            // Get the caller's full type name
            Type t = form.GetType();

            // Get assembly name, directory and filename without the extension.
            string assemblyFullName = t.Assembly.GetName().Name;
            Dictionary<string, Dictionary<string, string>> dllResource = null;
            // The cache is keyed by simple assembly name and an empty result is cached too, so a
            // satellite DLL that appears after the first call for that assembly is not read by
            // this instance.
            if (!m_resourceList.TryGetValue(assemblyFullName, out dllResource))
            {
                System.Reflection.Module[] modules = t.Assembly.GetModules();

                // The satellite folder is looked up beside the file of the first module returned
                // for the assembly.
                string assemblyPath = Path.GetDirectoryName(modules[0].FullyQualifiedName);
                dllResource = this.LoadResourcesFromAssembly(assemblyFullName, assemblyPath);
                m_resourceList.Add(assemblyFullName, dllResource);
            }
            if (dllResource != null)
            {
                // Matches the designer's naming: form type full name plus language code, e.g.
                // "Brarimex.MainForm.de-DE.resources".
                string fileName = String.Format("{0}.{1}.resources", t.FullName, m_languageCode);
                Dictionary<string, string> resourcePairs;
                if (dllResource.TryGetValue(fileName, out resourcePairs))
                {
                    // Designer key for the form's own caption.
                    string fieldName = "$this.Text";
                    string resourceText;
                    if (resourcePairs.TryGetValue(fieldName, out resourceText))
                    {
                        form.Text = resourceText;
                    }
                    // Only the form's own table is used, and controls are matched by their Name
                    // within it.
                    LocalizeControls(resourcePairs, form.Controls);
                }
            }
        }

        /// <summary>
        /// Walks the collection recursively, setting Text from the "Name.Text" key, for example
        /// "okButton.Text", on labels, buttons, check boxes and radio buttons; a missing key leaves
        /// the current text unchanged.
        /// </summary>
        void LocalizeControls(Dictionary<string, string> resourcePairs, Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                // Label is tested first, so a LinkLabel, which derives from Label, takes this
                // branch.
                if (control is Label)
                {
                    string fieldName = String.Format("{0}.{1}", control.Name, "Text");
                    string resourceText;
                    if (resourcePairs.TryGetValue(fieldName, out resourceText))
                    {
                        Label label = (Label)control;
                        label.Text = resourceText;
                    }
                    continue;
                }
                // Only children of Panel and UserControl types are descended into; controls nested
                // inside any other container type are not visited.
                if ((control is Panel) || (control is UserControl))
                {
                    LocalizeControls(resourcePairs, control.Controls);
                    continue;
                }
                if (control is Button)
                {
                    string fieldName = String.Format("{0}.{1}", control.Name, "Text");
                    string resourceText;
                    if (resourcePairs.TryGetValue(fieldName, out resourceText))
                    {
                        Button button = (Button)control;
                        button.Text = resourceText;
                    }
                    continue;
                }
                if (control is CheckBox)
                {
                    string fieldName = String.Format("{0}.{1}", control.Name, "Text");
                    string resourceText;
                    if (resourcePairs.TryGetValue(fieldName, out resourceText))
                    {
                        CheckBox checkBox = (CheckBox)control;
                        checkBox.Text = resourceText;
                    }
                    continue;
                }
                if (control is RadioButton)
                {
                    string fieldName = String.Format("{0}.{1}", control.Name, "Text");
                    string resourceText;
                    if (resourcePairs.TryGetValue(fieldName, out resourceText))
                    {
                        RadioButton radiobutton = (RadioButton)control;
                        radiobutton.Text = resourceText;
                    }
                    continue;
                }

            }
        }

        #endregion

    }
}
