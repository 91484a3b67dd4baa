using System;
using System.Drawing;
using System.Windows.Forms;
using Garvaren.Interface.Enums;
using Garvaren.Management.UI.Controls;
using Garvaren.Variables;

namespace Garvaren.Management.UI
{
    /// <summary>
    /// Picks the four parts of a voice code field: size, GTIN, lot code and date. Each part is
    /// typed text or a variable ("_v:name") picked from the list. GetFullString returns the
    /// field text, the four parts separated by commas in that order, as they come back to the
    /// constructor the next time.
    /// </summary>
    public class VoideCodeFrm : GARVARENBaseDialog
    {
        private VariableManager m_manager;
        private string m_jobFolder;
        private ComboBox u_size;
        private ComboBox u_gtin;
        private ComboBox u_lotCode;
        private ComboBox u_date;

        public VoideCodeFrm(string size, string gtin, string lotcode, string date, VariableManager manager, string jobFolder)
        {
            m_manager = manager;
            m_jobFolder = jobFolder;
            u_size = AddRow("u_size", "Size:", size, 0);
            u_gtin = AddRow("u_gtin", "GTIN:", gtin, 1);
            u_lotCode = AddRow("u_lotCode", "Lot code:", lotcode, 2);
            u_date = AddRow("u_date", "Date:", date, 3);

            GARVARENButton ok = LayOutDialog("Voice Code", new Size(324, 172), "OK", DialogResult.OK);

        }

        private ComboBox AddRow(string name, string caption, string value, int row)
        {
            Label label = new Label();
            label.Text = caption;
            label.Location = new Point(12, 15 + row * 30);
            label.Size = new Size(70, 20);
            ComboBox box = new ComboBox();
            box.Name = name;
            box.Location = new Point(86, 12 + row * 30);
            box.Size = new Size(226, 21);
            foreach (Variable variable in m_manager.GlobalVariables)
            {
                if (variable.Type != VariableType.Bitmap) box.Items.Add(variable.DisplayText);
            }
            foreach (Variable variable in m_manager.JobVariables)
            {
                if (variable.Type != VariableType.Bitmap) box.Items.Add(variable.DisplayText);
            }
            box.Text = value ?? "";
            Controls.Add(label);
            Controls.Add(box);
            return box;
        }

        public string GetFullString()
        {
            return string.Join(",", new string[] { u_size.Text, u_gtin.Text, u_lotCode.Text, u_date.Text });
        }
    }
}
