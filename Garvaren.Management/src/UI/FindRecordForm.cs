/*
 * Lets the user pick a preview database column and type a value, then scans the rows from the
 * first for an exact text match. The Load handler fills the column list from
 * PreviewDBHelper.Current. The Find button runs the search itself, and a hit stores the 1-based
 * row in RecordNumber and closes the dialog with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Garvaren.Management.UI.Controls;

namespace Garvaren.Management.UI
{
    /// <summary>
    /// Finds the first record of the preview database whose value in the chosen column equals the
    /// text typed; RecordNumber is 1-based.
    /// </summary>
    public class FindRecordForm : GARVARENBaseDialog
    {
        private ComboBox u_column;
        private TextBox u_value;

        public int RecordNumber { get; private set; }

        public FindRecordForm()
        {
            // -1 means no match. A caller reading RecordNumber after Cancel gets a value that no
            // 1-based record can have.
            RecordNumber = -1;
            Label columnLabel = new Label();
            columnLabel.Text = "Column:";
            columnLabel.Location = new Point(12, 15);
            columnLabel.Size = new Size(70, 20);
            u_column = new ComboBox();
            u_column.Name = "u_column";
            u_column.DropDownStyle = ComboBoxStyle.DropDownList;
            u_column.Location = new Point(86, 12);
            u_column.Size = new Size(226, 21);
            Label valueLabel = new Label();
            valueLabel.Text = "Value:";
            valueLabel.Location = new Point(12, 45);
            valueLabel.Size = new Size(70, 20);
            u_value = new TextBox();
            u_value.Name = "u_value";
            u_value.Location = new Point(86, 42);
            u_value.Size = new Size(226, 20);

            // DialogResult.None stops Find, and Enter as AcceptButton, from closing the dialog, so
            // a miss can report and leave the dialog open.
            GARVARENButton ok = LayOutDialog("Find Record", new Size(324, 112), "Find", DialogResult.None);
            ok.Click += new EventHandler(u_ok_Click);

            Controls.AddRange(new Control[] { columnLabel, u_column, valueLabel, u_value });
            Load += new EventHandler(FindRecordForm_Load);
        }

        private void FindRecordForm_Load(object sender, EventArgs e)
        {
            foreach (string column in PreviewDBHelper.Current.Columns)
            {
                u_column.Items.Add(column);
            }
            if (u_column.Items.Count > 0)
            {
                u_column.SelectedIndex = 0;
            }
        }

        private void u_ok_Click(object sender, EventArgs e)
        {
            if (u_column.SelectedItem == null)
            {
                return;
            }
            string column = u_column.SelectedItem.ToString();
            int count = PreviewDBHelper.Current.GetMaxRecordCount();
            for (int row = 0; row < count; row++)
            {
                // The == comparison is ordinal and case-sensitive. A match at row index 4 gives
                // RecordNumber 5.
                if (PreviewDBHelper.Current.LookupToString(column, row) == u_value.Text)
                {
                    RecordNumber = row + 1;
                    DialogResult = DialogResult.OK;
                    Close();
                    return;
                }
            }
            // This is reached only when none of the GetMaxRecordCount rows matched, and the dialog
            // stays open for another try.
            MessageBox.Show("No record matches.", Text);
        }
    }
}
