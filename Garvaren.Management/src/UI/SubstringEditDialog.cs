/*
 * Edits a copy of a SubString variable. The constructor copies the given variable, or starts a new
 * job-scoped one, and builds five labelled rows. On Load, the source list gets the alphanumeric
 * variable names and the function list gets every SSTYPE value, then an existing DefaultValue is
 * parsed back into the controls. OK checks the name, builds a SubStringFunc from the controls and
 * writes its text into the copy. The caller reads the copy after DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Brarimex.Constants;
using Garvaren.Interface;
using Garvaren.Interface.Enums;
using Garvaren.Management.UI.Controls;
using Garvaren.Variables;

namespace Garvaren.Management.UI
{
    /// <summary>
    /// Creates or edits a SubString variable: a name and the part of an alphanumeric source
    /// variable it takes, stored as the variable's DefaultValue in SubStringFunc text, e.g.
    /// "[LEFT(_v:src,3)]".
    /// </summary>
    public class SubstringEditDialog : GARVARENBaseDialog
    {
        private VariableManager m_manager;
        private string m_jobPath;
        private TextBox u_name;
        private ComboBox u_source;
        private ComboBox u_function;
        private NumericUpDown u_value1;
        private NumericUpDown u_value2;

        /// <summary>
        /// The edited copy; the caller's variable is not changed.
        /// </summary>
        public Variable Variable { get; private set; }

        public SubstringEditDialog(Variable variable, VariableManager manager, string jobPath)
        {
            m_manager = manager;
            m_jobPath = jobPath;
            // A new variable gets a new Guid. When editing, MakeSameAs below overwrites it with
            // the original's Id, so the duplicate-name check in u_ok_Click treats the edited
            // variable as itself.
            Variable = new Variable(VariableType.SubString);
            // Job scope applies only to a new variable; MakeSameAs replaces it when editing.
            Variable.Global = VariableScope.Job;
            if (variable != null)
            {
                Variable.MakeSameAs(variable);
            }

            u_name = new TextBox();
            u_name.Name = "u_name";
            u_source = new ComboBox();
            u_source.Name = "u_source";
            u_source.DropDownStyle = ComboBoxStyle.DropDownList;
            u_function = new ComboBox();
            u_function.Name = "u_function";
            u_function.DropDownStyle = ComboBoxStyle.DropDownList;
            u_function.SelectedIndexChanged += new EventHandler(u_function_SelectedIndexChanged);
            u_value1 = new NumericUpDown();
            u_value1.Name = "u_value1";
            // Both spinners run from 0 to 256. Load clamps parsed values into this range because
            // setting Value outside Minimum..Maximum throws.
            u_value1.Maximum = 256;
            u_value2 = new NumericUpDown();
            u_value2.Name = "u_value2";
            u_value2.Maximum = 256;
            AddRow("Name:", u_name, 0);
            AddRow("Source variable:", u_source, 1);
            AddRow("Function:", u_function, 2);
            AddRow("Position / count:", u_value1, 3);
            AddRow("Count (MID2):", u_value2, 4);

            // DialogResult.None lets u_ok_Click refuse bad input and keep the dialog open.
            GARVARENButton ok = LayOutDialog("SubString Variable", new Size(324, 208), "OK", DialogResult.None);
            ok.Click += new EventHandler(u_ok_Click);

            Load += new EventHandler(SubstringEditDialog_Load);
        }

        private void AddRow(string caption, Control control, int row)
        {
            Label label = new Label();
            label.Text = caption;
            // Rows are 30 pixels apart, with each label 3 pixels below its control. Row 2 puts the
            // label at y 75 and the control at y 72.
            label.Location = new Point(12, 15 + row * 30);
            label.Size = new Size(110, 20);
            control.Location = new Point(126, 12 + row * 30);
            control.Size = new Size(186, 20);
            Controls.Add(label);
            Controls.Add(control);
        }

        private void SubstringEditDialog_Load(object sender, EventArgs e)
        {
            // Only alphanumeric variables can be cut.
            foreach (Variable source in m_manager.GlobalVariables)
            {
                if (source.Type == VariableType.Alphanumeric) u_source.Items.Add(source.Name);
            }
            foreach (Variable source in m_manager.JobVariables)
            {
                // Global names are listed first, and a job variable with the same name isn't added
                // a second time.
                if (source.Type == VariableType.Alphanumeric && !u_source.Items.Contains(source.Name)) u_source.Items.Add(source.Name);
            }
            foreach (SSTYPE function in Enum.GetValues(typeof(SSTYPE)))
            {
                u_function.Items.Add(function);
            }
            // This is set before parsing, so a missing or unparsable default still leaves a
            // function selected for the cast in u_ok_Click. Setting it also raises
            // SelectedIndexChanged, which sets whether the second spinner is enabled.
            u_function.SelectedIndex = 0;

            u_name.Text = Variable.Name;
            if (Variable.DefaultValue != null && Variable.DefaultValue.ToString().Length > 0)
            {
                try
                {
                    SubStringFunc func = new SubStringFunc(Variable.DefaultValue.ToString());
                    // A source name that isn't in the list leaves the selection empty, and OK
                    // won't save until a source is picked.
                    u_source.SelectedItem = func.SrcVariable;
                    u_function.SelectedItem = func.Function;
                    u_value1.Value = Math.Min(Math.Max(func.Value1, 0), 256);
                    u_value2.Value = Math.Min(Math.Max(func.Value2, 0), 256);
                }
                catch (ArgumentException)
                {
                    // A default that does not parse opens with the first function selected.
                }
            }
        }

        private void u_function_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only MID2 uses the second count. For every other function, u_ok_Click sends 0 in its
            // place.
            u_value2.Enabled = u_function.SelectedItem is SSTYPE && (SSTYPE)u_function.SelectedItem == SSTYPE.MID2;
        }

        private void u_ok_Click(object sender, EventArgs e)
        {
            string name = u_name.Text;
            foreach (char c in name)
            {
                // Only letters, digits and '_' are accepted. "lot-no" is rejected at the '-'.
                if (!(char.IsLetterOrDigit(c) || c == '_'))
                {
                    GARVARENMessageBox.ShowGARVARENMessageBox(Properties.Resources.IDS_INVALID_CHARACTERS);
                    return;
                }
            }
            // Another variable of the same name blocks saving; the edited variable keeps its own.
            foreach (IVariable other in m_manager.VariablesByName(name))
            {
                if (other.Id != Variable.Id)
                {
                    GARVARENMessageBox.ShowGARVARENMessageBox(Properties.Resources.IDS_VARIABLES_NAME_IS_ALREADY_USED);
                    return;
                }
            }
            // An empty name or no source variable returns without a message, leaving the dialog
            // open.
            if (name.Length == 0 || u_source.SelectedItem == null)
            {
                return;
            }

            SSTYPE function = (SSTYPE)u_function.SelectedItem;
            SubStringFunc func = new SubStringFunc(function, u_source.SelectedItem.ToString(), (int)u_value1.Value,
                                                   function == SSTYPE.MID2 ? (int)u_value2.Value : 0);
            Variable.Name = name;
            Variable.Type = VariableType.SubString;
            Variable.DefaultValue = func.ToString();
            // The copy is changed only here, on a successful save. Cancel leaves it as Load filled
            // it.
            Variable.LastEditTime = DateTime.Now;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
