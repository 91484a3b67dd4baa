/*
 * Drives the job-designer plug-in's dialogs without a user. Each test builds a dialog and shows it
 * modelessly, then sets its private controls through reflection and invokes its private click
 * handlers. It checks DialogResult, the dialog's public properties and the texts of any message
 * boxes. The constructor calls TestHost.EnsureInitialized so GarvarenManager.Current and the
 * environment exist before any dialog is made. Field, Res and Call are the shared helpers, and
 * ModalBoxCloser gathers the texts of message boxes shown meanwhile into its Messages list.
 */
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
            // GetField returns null for a missing field, so a renamed control fails the test here
            // with a NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static string Res(string name)
        {
            // GetString looks the name up for the calling thread's current UI culture, so expected
            // texts follow the culture the host set.
            return new System.Resources.ResourceManager("Garvaren.Management.Properties.Resources", typeof(GarvarenManager).Assembly).GetString(name);
        }

        private static void Call(object owner, string method)
        {
            // Only handlers taking (object, EventArgs) fit; the owner itself is passed as sender
            // and EventArgs.Empty as the arguments.
            owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                 .Invoke(owner, new object[] { owner, EventArgs.Empty });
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

                // Both '/' and '.' become '_' in SaveAsName, while the error label shows the
                // illegal-character text.
                name.Text = "line/1.job";
                Assert.Equal("line_1_job", dialog.SaveAsName);
                Assert.Equal(Res("IDS_ILLEGAL_CHARACTER_IN_NAME"), error.Text);

                // "_LOCKED" marks read-only templates, so a job may not end in it.
                name.Text = "plan_locked";
                // The name comes back upper-cased and cut to "PLAN_LOCKE", one character short of
                // ending in "_LOCKED", and a box names the reserved suffix.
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
                // The Guid suffix gives each run a name differing from any variable saved earlier.
                Field<TextBox>(dialog, "u_name").Text = "Batch" + Guid.NewGuid().ToString("N");
                Field<CheckBox>(dialog, "u_editableOnJobStartEnabled").Checked = true;
                Field<TextBox>(dialog, "u_minimum").Text = "1";
                Field<TextBox>(dialog, "u_maximum").Text = "10";
                // 11 lies one above the range 1 to 10 set just before.
                Field<TextBox>(dialog, "u_defaultValue").Text = "11";

                // Only the boxes OK shows count (Load may ask about an unreachable preview database).
                int shownBefore = boxes.Messages.Count;
                Call(dialog, "u_ok_Click");

                // DialogResult stays None, so the dialog stays open; exactly one box with the
                // out-of-range text is shown, and the variable does not take 11.
                Assert.Equal(DialogResult.None, dialog.DialogResult);
                Assert.Equal(new[] { Res("IDS_VARIABLES_DEFAULT_OUT_OR_RANGE") }, boxes.Messages.GetRange(shownBefore, boxes.Messages.Count - shownBefore));
                Assert.NotEqual((object)11, dialog.Variable.DefaultValue);

                // 10 is the maximum itself, so the range check includes its upper end.
                Field<TextBox>(dialog, "u_defaultValue").Text = "10";
                Call(dialog, "u_ok_Click");
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
                Assert.Equal((object)10, dialog.Variable.DefaultValue);
            }
        }

        [Fact]
        public void HexVariableControlTakesAHexValue()
        {
            using (ModalBoxCloser boxes = new ModalBoxCloser())
            using (Garvaren.Controls.VariableControl control = new Garvaren.Controls.VariableControl())
            {
                // "1F" is valid hexadecimal: ValidateAndSave returns true without a box, and
                // GetDefaultValue gives the same text back.
                control.Initialize(GarvarenManager.Current, Garvaren.Interface.Enums.VariableType.Hex, "1F", "");
                Assert.True(control.ValidateAndSave());
                Assert.Empty(boxes.Messages);
                Assert.Equal("1F", control.GetDefaultValue());

                // 'G' is no hexadecimal digit, so validation fails.
                control.Text = "1G";
                Assert.False(control.ValidateAndSave());
            }
        }

        [Fact]
        public void RestoreDialogListsBackupsByTheNameBackupCEWritesAndSkipsBadNames()
        {
            string backupPath = GarvarenEnvironment.Current.BackupPath;
            Directory.CreateDirectory(backupPath);
            Guid ceId = Guid.NewGuid();
            // Month 2 and day 3 check that the name's fields are zero-padded: the good name holds
            // 2011_02_03_14_05_09.
            DateTime taken = new DateTime(2011, 2, 3, 14, 5, 9);
            // BackupCE's own name format: <name>_yyyy_MM_dd_HH_mm_ss_<guid>.zip in BackupPath.
            string good = string.Format("{0}{1}_{2:yyyy}_{3:MM}_{4:dd}_{5:HH}_{6:mm}_{7:ss}_{8}.zip",
                                        backupPath, "MY_LINE", taken, taken, taken, taken, taken, taken, ceId);
            // All three share the prefix MY_LINE, so the filter below would catch any of them that
            // got listed.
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
                // Exceptions thrown while the dialog loads go to Application.ThreadException
                // rather than to the test; the handler records them so the test can assert none
                // occurred, and it is removed right after Show.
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
                    // Only MY_LINE entries are kept, since BackupPath may hold other backups;
                    // Single then proves the three bad names were skipped.
                    foreach (ListViewItem item in list.Items)
                        if (((BackupInformation)item.Tag).m_ceName == "MY_LINE")
                            listed.Add((BackupInformation)item.Tag);
                    BackupInformation info = Assert.Single(listed);
                    Assert.Equal("MY_LINE", info.m_ceName);
                    Assert.Equal(ceId, info.m_ceIndentifier);
                    // The date parsed back from the name equals taken to the second.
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
            string job = "test_export";
            // An empty folder is enough for the dialog to list a job under the folder's name.
            Directory.CreateDirectory(GarvarenEnvironment.Current.JobsPath + job);
            // No controller and no drive: the dialog says so and closes, its list filled.
            using (new ModalBoxCloser())
            using (ExistingJobsSelectionDialog dialog = new ExistingJobsSelectionDialog(false, null, "", ""))
            {
                dialog.Show();
                // Cast<object> lets Assert.Contains search the non-generic item collection.
                Assert.Contains(job, Field<CheckedListBox>(dialog, "u_jobSelectionList").Items.Cast<object>());
            }
            Directory.Delete(GarvarenEnvironment.Current.JobsPath + job);
        }

        [Fact]
        public void FieldPickerKeepsItsDialogOpenOnOkUntilAFieldIsChosen()
        {
            using (SelectFieldNameFrm dialog = new SelectFieldNameFrm("StaticField %d", "S%d"))
            {
                dialog.Show();
                ComboBox fields = Field<ComboBox>(dialog, "lbStaticFields");
                Button ok = Field<Button>(dialog, "btnOk");
                // With nothing selected and text that names no field, OK must leave DialogResult
                // at None.
                fields.SelectedIndex = -1;
                fields.Text = "no such field";
                ok.PerformClick();
                Assert.Equal(DialogResult.None, dialog.DialogResult);

                // Index 2 is the third entry, and the "S%d" pattern gives it a name starting "S3",
                // so the fields are numbered from 1.
                fields.SelectedIndex = 2;
                ok.PerformClick();
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
                Assert.StartsWith("S3", dialog.SelectedField);
            }
        }

        [Fact]
        public void FieldNamesSitInTheirGroupsAndTheFocusedOneDeletes()
        {
            // Both groups hold a name at index 1, so only the group tells them apart.
            var statics = new Dictionary<int, VariableNames.VariableName> { { 1, new VariableNames.VariableName { Name = "Plant", IsStatic = true, Index = 1 } } };
            var dynamics = new Dictionary<int, VariableNames.VariableName> { { 1, new VariableNames.VariableName { Name = "Shift", Index = 1 } } };
            using (ExternalDataVariableManagement dialog = new ExternalDataVariableManagement(statics, dynamics))
            {
                dialog.Show();
                ListView list = Field<ListView>(dialog, "externalvariables");
                // The test takes Items[0] as the dynamic Shift and Items[1] as the static Plant.
                ListViewItem shift = list.Items[0], plant = list.Items[1];
                // Static Names is drawn below Dynamic Names.
                Assert.True(plant.Bounds.Top > shift.Bounds.Top);
                // deleteBtn_Click removes the focused item, and StaticNames loses Plant with it.
                plant.Focused = plant.Selected = true;
                Call(dialog, "deleteBtn_Click");
                Assert.Equal(new[] { shift }, list.Items.Cast<ListViewItem>());
                Assert.Empty(dialog.StaticNames);
            }
        }

        [Fact]
        public void FieldNameEditInAFullTypeKeepsItsOwnSlot()
        {
            // All 32 static slots are taken; the edited name holds slot 5.
            List<int> statics = Enumerable.Range(1, 32).ToList();
            // Slot 5 is among the 32 taken ones, yet the dialog must offer it, since it is the
            // edited name's own.
            var edited = new VariableNames.VariableName { Name = "Plant", IsStatic = true, Index = 5 };
            var loadErrors = new List<Exception>();
            // Load errors are recorded as in the restore test, so an exception in either dialog's
            // Load fails the asserts below.
            System.Threading.ThreadExceptionEventHandler onError = (sender, e) => loadErrors.Add(e.Exception);
            Application.ThreadException += onError;
            try
            {
                using (ExternalDataVariableEdit dialog = new ExternalDataVariableEdit(edited, statics, new List<int>()))
                {
                    dialog.Show();
                    Assert.Empty(loadErrors);
                    ComboBox index = Field<ComboBox>(dialog, "indexComboBox");
                    // Only "5" is offered, since every other static slot is taken.
                    Assert.Equal(new object[] { "5" }, index.Items.Cast<object>());
                    Assert.Equal("5", index.Text);
                    Call(dialog, "OKbtn_Click");
                    Assert.Equal(DialogResult.OK, dialog.DialogResult);
                    Assert.Equal(5, dialog.VariableName.Index);
                    Assert.True(dialog.VariableName.IsStatic);
                }
                // A new name has no free static slot: OK keeps the dialog open.
                using (ExternalDataVariableEdit dialog = new ExternalDataVariableEdit(statics, new List<int>()))
                {
                    dialog.Show();
                    Assert.Empty(loadErrors);
                    Call(dialog, "OKbtn_Click");
                    Assert.Equal(DialogResult.None, dialog.DialogResult);
                }
            }
            finally
            {
                // The handler is removed in finally, so a failed assert does not leave it attached
                // for later tests.
                Application.ThreadException -= onError;
            }
        }
    }
}
