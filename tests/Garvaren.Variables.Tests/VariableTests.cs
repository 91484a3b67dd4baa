/*
 * Tests the variable store against temporary files. Each test gets its own folder and resets the
 * one shared manager instance to empty, so tests share that instance but not its contents. The Add
 * helper builds a variable and puts it in the job or global list that matches its scope. The tests
 * then drive the manager's save and load, lookup, name-to-Guid substitution, compile and substring
 * methods, and check what comes back. A separate name manager is checked for its own file round
 * trip, including a load that fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brarimex.Constants;
using Garvaren.Interface;
using Garvaren.Interface.Enums;
using Garvaren.Variables;
using VariableNames;
using Xunit;

namespace Garvaren.Variables.Tests
{
    public class VariableTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, and the fresh Guid gives each one its own
        /// folder, so tests never read each other's files.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "garvaren-var-" + Guid.NewGuid().ToString("N"));
        private readonly VariableManager m_manager;

        public VariableTests()
        {
            Directory.CreateDirectory(m_dir);
            // The plug-in keeps one manager; each test starts it empty, as a missing global file does.
            VariableManager.CreateInstance();
            // The field holds the instance that CreateInstance has just made current, so the reset
            // lines below act on that instance.
            m_manager = VariableManager.Current;
            m_manager.LoadGlobalVariables(Path.Combine(m_dir, "missing.xml"));
            m_manager.ClearJobVariables();
        }

        public void Dispose()
        {
            // The delete is recursive because the tests leave saved XML files in the folder.
            Directory.Delete(m_dir, true);
        }

        private Variable Add(string name, VariableType type, object defaultValue, VariableScope scope)
        {
            // The scope is stored on the variable as well as choosing its list below, and after
            // the round trip the test checks the loaded scope.
            Variable variable = new Variable(type) { Name = name, DefaultValue = defaultValue, ValueOnJobStart = defaultValue, Global = scope };
            (scope == VariableScope.Job ? m_manager.JobVariables : m_manager.GlobalVariables).Add(variable);
            return variable;
        }

        [Fact]
        public void GlobalAndJobVariablesSaveAndLoadBackAndGlobalWinsAClash()
        {
            Variable lot = Add("Lot", VariableType.Integer, 42, VariableScope.Global);
            Variable batch = Add("Batch", VariableType.Alphanumeric, "B-7", VariableScope.Job);
            batch.EditableOnJobStart = true;
            // AutoArchive is a static setting: it is true when the files are saved and false
            // before they are loaded, so the later assertion shows that a load sets it again.
            VariableManager.AutoArchive = true;
            string compiled;
            // Batch is the only variable editable on job start, so compiling gives it prompt
            // number 1, which is checked after the load.
            m_manager.PrepareForCompile();
            Assert.True(m_manager.CompileVariables("_v:" + lot.Id + "/_v:" + batch.Id, null, 0, out compiled, false, 0));
            string globalPath = Path.Combine(m_dir, "GlobalVariables.xml");
            string jobPath = Path.Combine(m_dir, "JobVariables.xml");
            m_manager.SaveGlobalVariables(globalPath);
            m_manager.SaveJobVariables(jobPath);

            VariableManager.AutoArchive = false;
            m_manager.LoadGlobalVariables(globalPath);
            bool resolved = false;
            // resolved is passed by ref and stays false while no loaded job variable shares a name
            // with a global one.
            m_manager.LoadJobVariables(jobPath, ref resolved);
            Assert.False(resolved);
            Assert.True(VariableManager.AutoArchive);
            Assert.Equal(42, m_manager.Find("Lot").DefaultValue);
            IVariable loaded = m_manager.Find(batch.Id);
            Assert.Equal("B-7", loaded.DefaultValue);
            Assert.Equal(VariableScope.Job, loaded.Global);
            Assert.Equal(1, m_manager.GetVariableStaticLineNumber(batch.Id.ToString()));
            Assert.Single(m_manager.JobVariables);

            // A global variable has since taken the job variable's name: the global one stays.
            Add("Batch", VariableType.Alphanumeric, "G", VariableScope.Global);
            // Reloading the same job file now sets resolved and drops the job variable, leaving
            // the job list empty.
            m_manager.LoadJobVariables(jobPath, ref resolved);
            Assert.True(resolved);
            Assert.Empty(m_manager.JobVariables);
            Assert.Equal("G", m_manager.Find("Batch").DefaultValue);
        }

        [Fact]
        public void NamesAndGuidsReplaceEachOtherInFieldText()
        {
            Variable lot = Add("Lot", VariableType.Alphanumeric, "", VariableScope.Global);
            Variable lotNo = Add("LotNo", VariableType.Integer, 0, VariableScope.Job);

            // Names match whole words only: _v:LotNo is not read as Lot followed by "No", the "!"
            // ends the name Lot, and a name no variable has is left as written.
            string stored = m_manager.ReplaceNameWithGuid("A _v:LotNo and _v:Lot! _v:Nothing");
            Assert.Equal("A _v:" + lotNo.Id + " and _v:" + lot.Id + "! _v:Nothing", stored);
            Assert.Equal("A _v:LotNo and _v:Lot! _v:Nothing", m_manager.ReplaceGuidWithName(stored));
            // The list follows the order in which the variables appear in the text, so LotNo comes
            // before Lot.
            Assert.Equal(new List<IVariable> { lotNo, lot }, m_manager.GetVariableList(stored));
        }

        [Fact]
        public void CompilingAFieldGivesTheDefaultValuesAndNumbersPrompts()
        {
            Variable code = Add("Code", VariableType.Alphanumeric, "ABCDEF", VariableScope.Global);
            Variable count = Add("Count", VariableType.Integer, 7, VariableScope.Job);
            Variable left = Add("Left", VariableType.SubString, "[LEFT(_v:Code,2)]", VariableScope.Job);
            count.EditableOnJobStart = true;
            left.EditableOnJobStart = true;

            m_manager.PrepareForCompile();
            string compiled;
            // Trace: the field becomes "  n=7 c=AB  ", because Left's formula takes two characters
            // of "ABCDEF". The two whitespace options then strip both ends, giving "n=7 c=AB".
            bool ok = m_manager.CompileVariables("  n=_v:" + count.Id + " c=_v:" + left.Id + "  ", null, 0, out compiled, false,
                (ushort)(FieldOptions.removeLeadingWhitespace | FieldOptions.removeTrailingWhitespace));
            Assert.True(ok);
            Assert.Equal("n=7 c=AB", compiled);
            // Code is marked as used even though the field names it only inside Left's formula.
            Assert.True(code.UsedInJob);
            // Prompt numbers follow the order in which the editable variables appear in the field:
            // Count first, then Left.
            Assert.Equal(new[] { 1, 2 }, new[] { count.StaticFieldNumber, left.StaticFieldNumber });

            // A Guid that no variable has makes compile return false.
            Assert.False(m_manager.CompileVariables("x _v:" + Guid.NewGuid(), null, 0, out compiled, false, 0));
            // PrepareForCompile clears the used flags and prompt numbers that the earlier compile
            // set.
            m_manager.PrepareForCompile();
            Assert.False(count.UsedInJob);
            Assert.Equal(0, count.StaticFieldNumber);
        }

        [Fact]
        public void SubStringFunctionsCutTheSourceVariableAndRefuseBadText()
        {
            Variable code = Add("Code", VariableType.Alphanumeric, "ABCDEF", VariableScope.Job);
            Variable formula = new Variable(VariableType.SubString) { Name = "Sub", DefaultValue = "[MID2(_v:Code,1,3)]" };
            // The formula variable is bound to Code as its source. The bound variable keeps the
            // formula text as its default value, which is parsed on the next line.
            SubStringVariable bound = new SubStringVariable(formula, code);

            // MID2(src,1,3) takes three characters from zero-based index 1, so "ABCDEF" gives
            // "BCD".
            Assert.Equal("BCD", new SubStringFunc(bound.DefaultValue.ToString()).Run(bound.SrcVariable));
            // Run also accepts the manager, which finds _v:Code by name.
            Assert.Equal("AB", new SubStringFunc("[LEFT(_v:Code,2)]").Run(m_manager));
            // Spaces around the brackets, the name and the arguments are accepted.
            Assert.Equal("EF", new SubStringFunc("[ RIGHT ( _v:Code , 2 ) ]").Run(code));
            // MID with one number runs to the end: from index 2 of "ABCDEF" it gives "CDEF".
            Assert.Equal("CDEF", new SubStringFunc("[MID(_v:Code,2)]").Run(code));
            // Building from parts gives the same bracketed text that the parser reads.
            Assert.Equal("[MID2(_v:Code,1,3)]", new SubStringFunc(SSTYPE.MID2, "_v:Code", 1, 3).ToString());
            // A count out of range comes back as result text, not as an exception: LEFT of 7 is
            // more than the six characters, and MID2 from 4 for 3 would need index 6.
            Assert.Equal("invalid parameters", new SubStringFunc("[LEFT(_v:Code,7)]").Run(code));
            Assert.Equal("invalid parameters", new SubStringFunc("[MID2(_v:Code,4,3)]").Run(code));

            // Each string breaks one rule: it has no brackets, a source without _v:, a missing
            // third argument, a count that is not a number, or an unknown function. Each one
            // throws when it is constructed, before Run is called.
            foreach (string bad in new[] { "LEFT(_v:Code,2)", "[LEFT(Code,2)]", "[MID2(_v:Code,1)]", "[LEFT(_v:Code,x)]", "[UP(_v:Code,2)]" })
            {
                Assert.Throws<ArgumentException>(() => new SubStringFunc(bad));
            }
        }

        [Fact]
        public void VariableNamesSaveAndLoadBack()
        {
            VariableNameManager.CreateInstance();
            VariableNameManager names = VariableNameManager.Current;
            // The keys are list positions and Index is the field number, so the entry with Index
            // 40 is saved but cannot be looked up later.
            names.StaticNames = new Dictionary<int, VariableName> { { 0, new VariableName { Name = "Date", Index = 3 } }, { 1, new VariableName { Name = "Far", Index = 40 } } };
            names.DynamicNames = new Dictionary<int, VariableName> { { 0, new VariableName { Name = "Serial", Index = 3 } } };
            string path = Path.Combine(m_dir, "GlobalVariableNames.xml");
            names.SaveVariableNames(path);
            // The static names are cleared in memory, so a lookup after loading can only succeed
            // from the file.
            names.StaticNames = new Dictionary<int, VariableName>();

            Assert.True(names.LoadVariableNames(path));
            string name;
            // The bool picks the static table (true) or the dynamic one (false); both have a name
            // at field 3.
            Assert.True(names.GetVariableName(3, true, out name));
            Assert.Equal("Date", name);
            Assert.True(names.GetVariableName(3, false, out name));
            Assert.Equal("Serial", name);
            // Only fields 1 to 32 are kept.
            Assert.False(names.GetVariableName(40, true, out name));

            // A file that does not load is kept as it is.
            File.WriteAllText(path, "<VariableNames><StaticVariables>");
            // The XML is cut short, so the load reports false, and the next line shows the file
            // was neither rewritten nor moved.
            Assert.False(names.LoadVariableNames(path));
            Assert.Equal("<VariableNames><StaticVariables>", File.ReadAllText(path));
        }
    }
}
