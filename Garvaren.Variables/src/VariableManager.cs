/*
 * Keeps one shared VariableManager that holds the global and job variable collections, reads and
 * writes them through Serializer, and rewrites field text that refers to variables as "_v:"
 * followed by a 36-character Guid or a name. Rewrite scans for the prefix and MatchAt resolves
 * each reference, while each caller decides what a reference becomes: a name, a Guid, nothing
 * while collecting the list, or the variable's value. A compile pass starts with
 * PrepareForCompile, because CompileVariables then sets UsedInJob and StaticFieldNumber on the
 * variables it meets, and SaveJobVariables writes only the global variables marked as used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Brarimex.Utilities;
using Garvaren.Interface;
using Garvaren.Interface.Enums;

namespace Garvaren.Variables
{
    /// <summary>
    /// Keeps the global variables (with the export and database flags, in the global file) and
    /// the variables of the open job, and compiles field text that refers to them as "_v:" plus
    /// a Guid or a name.
    /// </summary>
    public class VariableManager : IVariableFinder
    {
        /// <summary>
        /// Three characters long; every match length and resume position in Rewrite and MatchAt
        /// counts it.
        /// </summary>
        const string variableFormat = "_v:";
        /// <summary>
        /// CompileStaticFields counts this prefix only when a digit follows it.
        /// </summary>
        const string staticFieldFormat = "_s:";
        const string globalRootName = "garvaren.globalVariables";
        const string jobRootName = "garvaren.jobVariables";
        /// <summary>
        /// A Guid in hyphenated form is 36 characters: 32 hex digits and 4 hyphens. MatchAt reads
        /// exactly this many characters after the prefix.
        /// </summary>
        const int guidLength = 36;

        static VariableManager m_variableManager;

        /// <summary>
        /// Later calls keep the first instance, so the collections others hold are not replaced.
        /// </summary>
        public static void CreateInstance()
        {
            if (m_variableManager == null)
            {
                m_variableManager = new VariableManager();
            }
        }

        public static VariableManager Current
        {
            get { return m_variableManager; }
        }

        /// <summary>
        /// These three settings are static and are stored in the global file beside the global
        /// variables.
        /// </summary>
        public static int LastExportedJobSuffix { get; set; }
        public static bool AutoArchive { get; set; }
        public static bool AutoDelete { get; set; }

        /// <summary>
        /// The setters are private, and the load methods clear and refill these collections in
        /// place, so references to them stay valid across loads.
        /// </summary>
        public VariableCollection GlobalVariables { get; private set; }
        public VariableCollection JobVariables { get; private set; }

        VariableManager()
        {
            GlobalVariables = new VariableCollection();
            JobVariables = new VariableCollection();
        }

        #region Files

        /// <summary>
        /// A missing file leaves no global variables.
        /// </summary>
        public void LoadGlobalVariables(string filePath)
        {
            // A missing file returns before the three settings are read, so they keep their
            // earlier values while the global variables end up empty.
            GlobalVariables.Clear();
            Serializer serializer;
            try
            {
                serializer = new Serializer(filePath, globalRootName, false);
            }
            catch (IOException)
            {
                return;
            }
            LastExportedJobSuffix = serializer.Read("lastExportedJobSuffix", 0);
            AutoArchive = serializer.Read("autoArchive", false);
            AutoDelete = serializer.Read("autoDelete", false);
            GlobalVariables.Load(serializer);
        }

        public void SaveGlobalVariables(string filePath)
        {
            Serializer serializer = new Serializer(filePath, globalRootName, true);
            serializer.Write("lastExportedJobSuffix", LastExportedJobSuffix);
            serializer.Write("autoArchive", AutoArchive);
            serializer.Write("autoDelete", AutoDelete);
            GlobalVariables.Save(serializer);
            serializer.Save();
        }

        /// <summary>
        /// The job file also holds the global and director variables the job uses. On a clash
        /// with a global variable (a job variable taking a global's name or Id, or a global saved
        /// with the job that has since changed) the global variable wins and the flag is set.
        /// A global variable this machine lacks is added to the global variables.
        /// </summary>
        public void LoadJobVariables(string filePath, ref bool variableConflictsResolved)
        {
            // The collection is cleared before the file is opened, so a missing job file leaves no
            // job variables.
            JobVariables.Clear();
            Serializer serializer;
            try
            {
                serializer = new Serializer(filePath, jobRootName, false);
            }
            catch (IOException)
            {
                return;
            }
            // The file is loaded into a separate collection so each entry can be checked against
            // the globals before it goes anywhere.
            VariableCollection variables = new VariableCollection();
            variables.Load(serializer);

            // Entries are handled in file order, and a global added from this file counts in later
            // checks: a later job variable with the same name is dropped and sets the flag.
            foreach (Variable variable in variables)
            {
                Variable global = GlobalVariables.Find(variable.Id);
                bool nameTaken = GlobalVariables.Find(variable.Name) != null;
                if (variable.Global == VariableScope.Job)
                {
                    // A global with the same Id or the same name wins and the job variable is
                    // dropped. The flag is only ever set here and never reset.
                    if (global != null || nameTaken)
                    {
                        variableConflictsResolved = true;
                    }
                    else
                    {
                        JobVariables.Add(variable);
                    }
                }
                else if (global == null && !nameTaken)
                {
                    // A global or director variable that is unknown here by both Id and name joins
                    // the global variables with its saved values.
                    GlobalVariables.Add(variable);
                }
                else if (global == null || global.Name != variable.Name || global.Type != variable.Type || global.LastEditTime != variable.LastEditTime)
                {
                    // This is reached when the name belongs to a global with another Id, or when
                    // the same Id now differs in name, type or LastEditTime; the local global is
                    // kept either way. For example, a job copy edited at T1 against a local copy
                    // edited at T2 sets the flag, while an identical copy is skipped silently.
                    variableConflictsResolved = true;
                }
            }
        }

        public void SaveJobVariables(string filePath)
        {
            // Job variables are written first, then the used globals; LoadJobVariables reads them
            // back in this order.
            VariableCollection variables = new VariableCollection();
            variables.AddRange(JobVariables);
            // CompileVariables sets UsedInJob and PrepareForCompile clears it, so without a
            // compile pass since the last reset no global variable is written.
            variables.AddRange(GlobalVariables.FindAll(v => v.UsedInJob));

            Serializer serializer = new Serializer(filePath, jobRootName, true);
            serializer.Write("jobCompileTime", DateTime.Now);
            variables.Save(serializer);
            serializer.Save();
        }

        public void ClearJobVariables()
        {
            JobVariables.Clear();
        }

        /// <summary>
        /// Works out each substring variable's value from its source variable.
        /// </summary>
        public void ResolveSubStringVariable()
        {
            foreach (Variable variable in AllVariables())
            {
                if (variable.Type == VariableType.SubString)
                {
                    ResolveSubString(variable);
                }
            }
        }

        private IVariable ResolveSubString(Variable variable)
        {
            try
            {
                // The default value holds the substring function's text, and Run gets this manager
                // so it can look up the source variable.
                SubStringFunc func = new SubStringFunc(variable.DefaultValue.ToString());
                variable.CompiledDefaultValue = func.Run(this);
                // Returns the source variable so that CompileVariables can mark it used.
                return Find(func.SrcVariable);
            }
            catch (ArgumentException)
            {
                // An ArgumentException leaves CompiledDefaultValue as it was and yields no source.
                return null;
            }
        }

        #endregion

        #region Lookup

        /// <summary>
        /// Builds a new list with globals before job variables, so callers never iterate the live
        /// collections, and in MatchAt a global wins a tie between names of equal length.
        /// </summary>
        private List<Variable> AllVariables()
        {
            List<Variable> variables = new List<Variable>(GlobalVariables);
            variables.AddRange(JobVariables);
            return variables;
        }

        public IVariable Find(Guid variableGuid)
        {
            return (IVariable)GlobalVariables.Find(variableGuid) ?? JobVariables.Find(variableGuid);
        }

        /// <summary>
        /// Finds by name (the "_v:" prefix is allowed), else by Guid text.
        /// </summary>
        public IVariable Find(string variableName)
        {
            // Names are looked up first, globals before job variables; VariableCollection.Find
            // strips a leading "_v:".
            IVariable variable = GlobalVariables.Find(variableName) ?? JobVariables.Find(variableName);
            Guid variableGuid;
            // This runs only when no name matches: every "_v:" is removed and the rest is tried as
            // Guid text, so "_v:" plus a Guid finds the variable by Id.
            if (variable == null && Guid.TryParse(variableName.Replace(variableFormat, ""), out variableGuid))
            {
                variable = Find(variableGuid);
            }
            return variable;
        }

        public bool Contains(Guid variableGuid)
        {
            return Find(variableGuid) != null;
        }

        /// <summary>
        /// Matches the exact name only; unlike Find(string), it does no "_v:" stripping and has no
        /// Guid fallback.
        /// </summary>
        public bool Contains(string variableName)
        {
            return VariablesByName(variableName).Count > 0;
        }

        public List<IVariable> VariablesByName(string variableName)
        {
            // The result can hold several variables with one name, globals first.
            return AllVariables().FindAll(v => v.Name == variableName).ConvertAll(v => (IVariable)v);
        }

        public List<IVariable> VariablesByType(VariableType types)
        {
            // Types are compared as bit flags: a variable matches when its type shares any bit
            // with types, so a type whose value is 0 never matches.
            return AllVariables().FindAll(v => (v.Type & types) != 0).ConvertAll(v => (IVariable)v);
        }

        /// <summary>
        /// The variable referred to at pos (where "_v:" starts): a known Guid, else the longest
        /// known name. length covers the prefix and the reference.
        /// </summary>
        private Variable MatchAt(string data, int pos, out int length, out bool byGuid)
        {
            int start = pos + variableFormat.Length;
            Guid variableGuid;
            byGuid = true;
            // The length is preset for the Guid case: 3 + 36 = 39 characters.
            length = variableFormat.Length + guidLength;
            // At least 36 characters must remain; Guid text whose Id no variable has falls through
            // to name matching.
            if (data.Length - start >= guidLength && Guid.TryParse(data.Substring(start, guidLength), out variableGuid))
            {
                Variable variable = (Variable)Find(variableGuid);
                if (variable != null)
                {
                    return variable;
                }
            }

            byGuid = false;
            Variable match = null;
            foreach (Variable variable in AllVariables())
            {
                // A name matches when the text at start begins with it, and nothing is required
                // after it. The longest name wins, and an equal length keeps the earlier one. For
                // example, with "Lot" and "Lot2", "_v:Lot2x" picks "Lot2" (length 7) and leaves
                // "x" as text.
                if (variable.Name.Length > 0 && string.CompareOrdinal(data, start, variable.Name, 0, variable.Name.Length) == 0
                    && (match == null || variable.Name.Length > match.Name.Length))
                {
                    match = variable;
                }
            }
            // With no match the length is 3, the prefix alone.
            length = variableFormat.Length + (match == null ? 0 : match.Name.Length);
            return match;
        }

        /// <summary>
        /// Rewrites each "_v:" reference with the text given for its variable (null when none is
        /// known); null text keeps the reference as it is.
        /// </summary>
        private string Rewrite(string data, Func<Variable, bool, string> replace)
        {
            StringBuilder result = new StringBuilder();
            int pos = 0;
            int found;
            // The ordinal search starts just after the last consumed reference.
            while ((found = data.IndexOf(variableFormat, pos, StringComparison.Ordinal)) >= 0)
            {
                int length;
                bool byGuid;
                Variable variable = MatchAt(data, found, out length, out byGuid);
                // The callback is called for every reference, known or not, so a caller can react
                // to unknown ones.
                string text = replace(variable, byGuid);
                // Only the prefix is copied and the scan resumes after it, so the reference text
                // stays as it was.
                if (variable == null || text == null)
                {
                    length = variableFormat.Length;
                    text = variableFormat;
                }
                result.Append(data, pos, found - pos).Append(text);
                // Each step consumes at least 3 characters, so the loop ends. For example, "Lot
                // _v:Lot2!" with Lot2 giving "A7" becomes "Lot A7!".
                pos = found + length;
            }
            result.Append(data, pos, data.Length - pos);
            return result.ToString();
        }

        public string ReplaceGuidWithName(string data)
        {
            // Only references written as a Guid change; references by name stay as they are.
            return Rewrite(data, (variable, byGuid) => variable != null && byGuid ? variableFormat + variable.Name : null);
        }

        public string ReplaceNameWithGuid(string data)
        {
            // Only references by name change, to "_v:" plus the Id; a reference that matched by Id
            // stays as it is.
            return Rewrite(data, (variable, byGuid) => variable != null && !byGuid ? variableFormat + variable.Id.ToString() : null);
        }

        public List<IVariable> GetVariableList(string data)
        {
            List<IVariable> variables = new List<IVariable>();
            // Rewrite is used only to scan: the callback returns null so nothing changes, and the
            // result is discarded. A variable already in the list is not added again, so order
            // follows first appearance.
            Rewrite(data, (variable, byGuid) =>
            {
                if (variable != null && !variables.Contains(variable))
                {
                    variables.Add(variable);
                }
                return null;
            });
            return variables;
        }

        #endregion

        #region Compile

        /// <summary>
        /// Starts a compile pass: no variable is used and none has a static line.
        /// </summary>
        public void PrepareForCompile()
        {
            // A StaticFieldNumber of 0 means none is assigned; CompileVariables numbers the
            // variables from this state.
            foreach (Variable variable in AllVariables())
            {
                variable.UsedInJob = false;
                variable.StaticFieldNumber = 0;
            }
        }

        /// <summary>
        /// Counts the static fields ("_s:" plus a number) in the text, which passes unchanged.
        /// </summary>
        public int CompileStaticFields(string data, out string compiledData)
        {
            int count = 0;
            int pos = 0;
            // Only the first character after "_s:" is checked, so "_s:12" counts once, and "_s:"
            // at the end or before a non-digit counts as none.
            while ((pos = data.IndexOf(staticFieldFormat, pos, StringComparison.Ordinal)) >= 0)
            {
                pos += staticFieldFormat.Length;
                if (pos < data.Length && char.IsDigit(data[pos]))
                {
                    count++;
                }
            }
            compiledData = data;
            return count;
        }

        /// <summary>
        /// Replaces each variable reference with its value: from the preview database in preview
        /// mode for a variable linked to it, else its default value (a substring's worked out
        /// from its source). Marks the variables used, and gives prompted and director variables
        /// the next free static line. False if a reference names no variable.
        /// </summary>
        public bool CompileVariables(string data, IPreviewDB previewDB, int pageIndex, out string compiledData, bool previewMode, ushort options)
        {
            // The callback sets this flag. One unknown reference makes the result false, but the
            // rest is still compiled and the unknown reference stays as text.
            bool compiledOk = true;
            string compiled = Rewrite(data, (variable, byGuid) =>
            {
                if (variable == null)
                {
                    compiledOk = false;
                    return null;
                }
                // The variable is marked even in preview mode, so a global referenced here is
                // saved with the job.
                variable.UsedInJob = true;
                // Prompted and director variables each get one number, kept until
                // PrepareForCompile. The number is the highest held by any variable plus one: with
                // two already numbered 1 and 2, the next gets 3, so numbers follow the order of
                // first reference.
                if ((variable.EditableOnJobStart || variable.Global == VariableScope.Director) && variable.StaticFieldNumber == 0)
                {
                    int staticFieldNumber = 0;
                    foreach (Variable other in AllVariables())
                    {
                        staticFieldNumber = Math.Max(staticFieldNumber, other.StaticFieldNumber);
                    }
                    variable.StaticFieldNumber = staticFieldNumber + 1;
                }

                // A linked variable whose column is in the preview database is looked up by name
                // and page index; this path skips updating CompiledDefaultValue.
                if (previewMode && variable.DatabasePreview && previewDB != null && previewDB.ContainsColumn(variable))
                {
                    return previewDB.LookupToString(variable.Name, pageIndex);
                }
                if (variable.Type == VariableType.SubString)
                {
                    // The substring is recomputed at each reference, and its source is marked used
                    // so that a global source is saved with the job.
                    IVariable srcVariable = ResolveSubString(variable);
                    if (srcVariable != null)
                    {
                        srcVariable.UsedInJob = true;
                    }
                }
                else
                {
                    variable.CompiledDefaultValue = variable.DefaultValue;
                }
                // Convert.ToString turns a null value into an empty string, so the reference is
                // removed rather than kept.
                return Convert.ToString(variable.CompiledDefaultValue);
            });
            // Options are applied after every reference is replaced, so whitespace that comes from
            // values is trimmed too.
            compiledData = ApplyFieldOptions(compiled, (FieldOptions)options);
            return compiledOk;
        }

        private static string ApplyFieldOptions(string text, FieldOptions options)
        {
            // CRLF is first turned into LF, lines are split at LF, and they are rejoined with
            // CRLF, so LF-only input comes back with CRLF. For example, "  A \n \nB" with
            // leading-line trim and blank removal gives "A \r\nB".
            if ((options & (FieldOptions.removeLeadingLineWhitespace | FieldOptions.removeTrailingLineWhitespace | FieldOptions.removeBlankLines)) != 0)
            {
                List<string> lines = new List<string>();
                foreach (string line in text.Replace("\r\n", "\n").Split('\n'))
                {
                    string trimmed = line;
                    if ((options & FieldOptions.removeLeadingLineWhitespace) != 0)
                    {
                        trimmed = trimmed.TrimStart();
                    }
                    if ((options & FieldOptions.removeTrailingLineWhitespace) != 0)
                    {
                        trimmed = trimmed.TrimEnd();
                    }
                    // Trim() here makes a whitespace-only line count as blank even without the
                    // trim options.
                    if ((options & FieldOptions.removeBlankLines) == 0 || trimmed.Trim().Length > 0)
                    {
                        lines.Add(trimmed);
                    }
                }
                text = string.Join("\r\n", lines.ToArray());
            }
            if ((options & FieldOptions.removeLeadingWhitespace) != 0)
            {
                text = text.TrimStart();
            }
            if ((options & FieldOptions.removeTrailingWhitespace) != 0)
            {
                text = text.TrimEnd();
            }
            return text;
        }

        public int GetVariableStaticLineNumber(string variableGuid)
        {
            // Takes text, so a name or Guid, with or without "_v:", works; 0 means the variable is
            // unknown or has no number.
            IVariable variable = Find(variableGuid);
            return variable == null ? 0 : ((Variable)variable).StaticFieldNumber;
        }

        #endregion
    }
}
