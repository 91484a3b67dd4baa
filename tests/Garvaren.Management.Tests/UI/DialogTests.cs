using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Garvaren.Interface;
using Garvaren.Management.UI;
using Garvaren.Variables;
using Xunit;

namespace Garvaren.Management.Tests.UI
{
    public class DialogTests
    {
        public DialogTests()
        {
            TestHost.EnsureInitialized();
        }

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static string Res(string name)
        {
            return new System.Resources.ResourceManager("Garvaren.Management.Properties.Resources", typeof(GarvarenManager).Assembly).GetString(name);
        }

        private static void Call(object owner, string method)
        {
            owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                 .Invoke(owner, new object[] { owner, EventArgs.Empty });
        }

        [Fact]
        public void EachDialogOpensWithItsControlsLaidOut()
        {
            var dialogs = new List<Tuple<Func<Form>, string>>
            {
                Tuple.Create<Func<Form>, string>(() => new SetupForm(), "u_configurationList"),
                Tuple.Create<Func<Form>, string>(() => new GARVARENMessageBox("Title", "Message", MessageBoxButtons.YesNoCancel), "u_yesToAll"),
                Tuple.Create<Func<Form>, string>(() => new CustomObjectManagementDialog(), "u_objectList"),
                Tuple.Create<Func<Form>, string>(() => new ExistingJobsDeleteDialog(null, "", ""), "u_jobSelectionList"),
                Tuple.Create<Func<Form>, string>(() => new ExistingJobsSelectionDialog(false, null, "", ""), "u_jobSelectionList"),
                Tuple.Create<Func<Form>, string>(() => new ExternalDataVariableEdit(new List<int>(), new List<int>()), "nameTextbox"),
                Tuple.Create<Func<Form>, string>(() => new ExternalDataVariableManagement(new Dictionary<int, VariableNames.VariableName>(),
                                                                                       new Dictionary<int, VariableNames.VariableName>()), "externalvariables"),
                Tuple.Create<Func<Form>, string>(() => new ImportComponentDialog(null, "", "Import"), "u_destinationCombo"),
                Tuple.Create<Func<Form>, string>(() => new ManageEmbeddedDatabases(), "u_databaseList"),
                Tuple.Create<Func<Form>, string>(() => new RestoreDialog(), "u_restoreList"),
                Tuple.Create<Func<Form>, string>(() => new SaveJobDialog(true), "u_saveAsCombo"),
                Tuple.Create<Func<Form>, string>(() => new SelectEmbeddedDatabase(), "u_databaseList"),
                Tuple.Create<Func<Form>, string>(() => new UserDefinedVariableEditDialog(null), "u_defaultValue"),
                Tuple.Create<Func<Form>, string>(() => new UserDefinedVariableManagement(""), "u_variableListControl"),
                Tuple.Create<Func<Form>, string>(() => new SubstringEditDialog(null, VariableManager.Current, ""), "u_source"),
                Tuple.Create<Func<Form>, string>(() => new OpenJob(), "u_jobList"),
                Tuple.Create<Func<Form>, string>(() => new DatabaseDescriptionDialog(), "u_description"),
                Tuple.Create<Func<Form>, string>(() => new LogViewerDialog(), "u_logFiles"),
                Tuple.Create<Func<Form>, string>(() => new DBConnectionDialog(), "u_server"),
                Tuple.Create<Func<Form>, string>(() => new AccessConnectionDialog(DB_Type.Excel), "u_file"),
                Tuple.Create<Func<Form>, string>(() => new FindRecordForm(), "u_column"),
                Tuple.Create<Func<Form>, string>(() => new VoideCodeFrm("", "", "", "", VariableManager.Current, ""), "u_gtin"),
            };
            var failures = new List<string>();
            using (new ModalBoxCloser())
            {
                foreach (var dialog in dialogs)
                {
                    Form form = dialog.Item1();
                    // Checked as Load starts and again once shown: a dialog that gives up in Load
                    // (no controller and no drive here) closes itself right after.
                    string seen = null;
                    RunFirstOnLoad(form, delegate { seen = Describe(form, dialog.Item2); });
                    form.Show();
                    Application.DoEvents();
                    if (form.Visible)
                    {
                        seen = Describe(form, dialog.Item2);
                        form.Close();
                    }
                    form.Dispose();
                    if (seen != "ok")
                        failures.Add(form.GetType().Name + ": " + seen);
                }
            }
            Assert.Empty(failures);
        }

        [Fact]
        public void SaveJobDialogRefusesIllegalAndReservedNames()
        {
            using (ModalBoxCloser boxes = new ModalBoxCloser())
            using (SaveJobDialog dialog = new SaveJobDialog(true))
            {
                dialog.Show();
                ComboBox name = Field<ComboBox>(dialog, "u_saveAsCombo");
                Label error = Field<Label>(dialog, "u_saveAsErrorResults");

                name.Text = "line/1.job";
                Assert.Equal("line_1_job", dialog.SaveAsName);
                Assert.Equal(Res("IDS_ILLEGAL_CHARACTER_IN_NAME"), error.Text);

                // "_LOCKED" marks read-only templates, so a job may not end in it.
                name.Text = "plan_locked";
                Assert.Equal("PLAN_LOCKE", dialog.SaveAsName);
                Assert.Contains(string.Format(Res("IDS_RESERVED_NAME"), "_LOCKED"), boxes.Messages);
                dialog.Close();
            }
        }

        [Fact]
        public void UserVariableEditDialogRefusesDefaultOutsideItsRange()
        {
            using (ModalBoxCloser boxes = new ModalBoxCloser())
            using (UserDefinedVariableEditDialog dialog = new UserDefinedVariableEditDialog(null))
            {
                dialog.Show();
                Field<TextBox>(dialog, "u_name").Text = "Batch" + Guid.NewGuid().ToString("N");
                Field<CheckBox>(dialog, "u_editableOnJobStartEnabled").Checked = true;
                Field<TextBox>(dialog, "u_minimum").Text = "1";
                Field<TextBox>(dialog, "u_maximum").Text = "10";
                Field<TextBox>(dialog, "u_defaultValue").Text = "11";

                // Only the boxes OK shows count (Load may ask about an unreachable preview database).
                int shownBefore = boxes.Messages.Count;
                Call(dialog, "u_ok_Click");

                Assert.Equal(DialogResult.None, dialog.DialogResult);
                Assert.Equal(new[] { Res("IDS_VARIABLES_DEFAULT_OUT_OR_RANGE") }, boxes.Messages.GetRange(shownBefore, boxes.Messages.Count - shownBefore));
                Assert.NotEqual((object)11, dialog.Variable.DefaultValue);

                Field<TextBox>(dialog, "u_defaultValue").Text = "10";
                Call(dialog, "u_ok_Click");
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
                Assert.Equal((object)10, dialog.Variable.DefaultValue);
            }
        }

        [Fact]
        public void RestoreDialogListsBackupsByTheNameBackupCEWritesAndSkipsBadNames()
        {
            string backupPath = GarvarenEnvironment.Current.BackupPath;
            Directory.CreateDirectory(backupPath);
            Guid ceId = Guid.NewGuid();
            DateTime taken = new DateTime(2011, 2, 3, 14, 5, 9);
            // BackupCE's own name format: <name>_yyyy_MM_dd_HH_mm_ss_<guid>.zip in BackupPath.
            string good = string.Format("{0}{1}_{2:yyyy}_{3:MM}_{4:dd}_{5:HH}_{6:mm}_{7:ss}_{8}.zip",
                                        backupPath, "MY_LINE", taken, taken, taken, taken, taken, taken, ceId);
            string[] bad =
            {
                backupPath + "MY_LINE_2011_02_30_14_05_09_" + ceId + ".zip",   // no 30 February
                backupPath + "MY_LINE_2011_xx_03_14_05_09_" + ceId + ".zip",   // month not a number
                backupPath + "MY_LINE_2011_02_03_14_05_09_not-a-guid.zip",
            };
            foreach (string file in bad)
                File.WriteAllText(file, "");
            File.WriteAllText(good, "");
            try
            {
                var loadErrors = new List<Exception>();
                System.Threading.ThreadExceptionEventHandler onError = (sender, e) => loadErrors.Add(e.Exception);
                Application.ThreadException += onError;
                using (RestoreDialog dialog = new RestoreDialog())
                {
                    dialog.Show();
                    Application.ThreadException -= onError;
                    Assert.Empty(loadErrors);
                    ListView list = Field<ListView>(dialog, "u_restoreList");

                    var listed = new List<BackupInformation>();
                    foreach (ListViewItem item in list.Items)
                        if (((BackupInformation)item.Tag).m_ceName == "MY_LINE")
                            listed.Add((BackupInformation)item.Tag);
                    BackupInformation info = Assert.Single(listed);
                    Assert.Equal("MY_LINE", info.m_ceName);
                    Assert.Equal(ceId, info.m_ceIndentifier);
                    Assert.Equal(taken, info.m_backupDate);
                    Assert.Equal(Path.GetFileName(good), Path.GetFileName(info.m_fileName));
                    dialog.Close();
                }
            }
            finally
            {
                File.Delete(good);
                foreach (string file in bad)
                    File.Delete(file);
            }
        }

        [Fact]
        public void ExportListNamesEachLocalJobByItsFolderName()
        {
            string job = "h004u_export";
            Directory.CreateDirectory(GarvarenEnvironment.Current.JobsPath + job);
            // No controller and no drive: the dialog says so and closes, its list filled.
            using (new ModalBoxCloser())
            using (ExistingJobsSelectionDialog dialog = new ExistingJobsSelectionDialog(false, null, "", ""))
            {
                dialog.Show();
                Assert.Contains(job, Field<CheckedListBox>(dialog, "u_jobSelectionList").Items.Cast<object>());
            }
            Directory.Delete(GarvarenEnvironment.Current.JobsPath + job);
        }

        [Fact]
        public void FieldNamesSitInTheirGroupsAndTheFocusedOneDeletes()
        {
            var statics = new Dictionary<int, VariableNames.VariableName> { { 1, new VariableNames.VariableName { Name = "Plant", IsStatic = true, Index = 1 } } };
            var dynamics = new Dictionary<int, VariableNames.VariableName> { { 1, new VariableNames.VariableName { Name = "Shift", Index = 1 } } };
            using (ExternalDataVariableManagement dialog = new ExternalDataVariableManagement(statics, dynamics))
            {
                dialog.Show();
                ListView list = Field<ListView>(dialog, "externalvariables");
                ListViewItem shift = list.Items[0], plant = list.Items[1];
                // Static Names is drawn below Dynamic Names.
                Assert.True(plant.Bounds.Top > shift.Bounds.Top);
                plant.Focused = plant.Selected = true;
                Call(dialog, "deleteBtn_Click");
                Assert.Equal(new[] { shift }, list.Items.Cast<ListViewItem>());
                Assert.Empty(dialog.StaticNames);
            }
        }

        /// <summary>
        /// Puts handler before the dialog's own Load handlers, so it sees the dialog laid out even
        /// when the dialog's Load closes it again.
        /// </summary>
        private static void RunFirstOnLoad(Form form, EventHandler handler)
        {
            object key = typeof(Form).GetField("LoadEvent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var events = (System.ComponentModel.EventHandlerList)typeof(System.ComponentModel.Component)
                .GetProperty("Events", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            Delegate own = events[key];
            events.RemoveHandler(key, own);
            events.AddHandler(key, handler);
            events.AddHandler(key, own);
        }

        private static string Describe(Form form, string controlName)
        {
            Control[] found = form.Controls.Find(controlName, true);
            if (found.Length == 0)
                return "no " + controlName;
            Control control = found[0];
            if (!control.Visible || control.Width <= 0 || control.Height <= 0 || form.Text.Length == 0)
                return string.Format("{0} visible={1} size={2} title='{3}'", controlName, control.Visible, control.Size, form.Text);
            return "ok";
        }
    }
}
