/*
 * Collects an Access or Excel file path and a table or sheet name, and builds the OleDb connection
 * string for them. The dialog type chosen at construction sets the labels, the title, the browse
 * filter and the connection string extras.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Garvaren.Interface;
using Garvaren.Management.UI.Controls;

namespace Garvaren.Management.UI
{
    /// <summary>
    /// Asks for an Access database or Excel workbook and the table (or sheet, e.g. "Sheet1$") to
    /// preview; both are opened through the OleDb provider.
    /// </summary>
    public class AccessConnectionDialog : GARVARENBaseDialog, IDBConnectionFrm
    {
        /// <summary>
        /// Fixed by the constructor; only DB_Type.Excel changes behaviour here, and any other value
        /// is treated as Access.
        /// </summary>
        private DB_Type m_dbType;
        private TextBox u_file;
        private TextBox u_table;

        public string ConnectionString
        {
            get
            {
                // The path typed or browsed is placed unquoted after Data Source, and the same ACE
                // provider opens both file kinds.
                string connectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + u_file.Text + ";";
                if (m_dbType == DB_Type.Excel)
                {
                    // For workbooks, HDR=YES makes the first sheet row the column names, so
                    // preview columns are named from that header row.
                    connectionString += "Extended Properties=\"Excel 12.0;HDR=YES\";";
                }
                return connectionString;
            }
        }

        public string TableName
        {
            get { return u_table.Text; }
        }

        public AccessConnectionDialog(DB_Type dbType)
        {
            m_dbType = dbType;

            Label fileLabel = new Label();
            fileLabel.Text = m_dbType == DB_Type.Excel ? "Excel workbook:" : "Access database:";
            fileLabel.Location = new Point(12, 15);
            fileLabel.Size = new Size(100, 20);
            u_file = new TextBox();
            u_file.Name = "u_file";
            u_file.Location = new Point(116, 12);
            u_file.Size = new Size(236, 20);
            Button browse = new Button();
            browse.Name = "u_browse";
            browse.Text = "...";
            browse.Location = new Point(358, 11);
            browse.Size = new Size(30, 22);
            browse.Click += new EventHandler(u_browse_Click);
            Label tableLabel = new Label();
            tableLabel.Text = m_dbType == DB_Type.Excel ? "Sheet:" : "Table:";
            tableLabel.Location = new Point(12, 45);
            tableLabel.Size = new Size(100, 20);
            u_table = new TextBox();
            u_table.Name = "u_table";
            u_table.Location = new Point(116, 42);
            u_table.Size = new Size(236, 20);

            GARVARENButton ok = LayOutDialog(m_dbType == DB_Type.Excel ? "Excel Connection" : "Access Connection", new Size(400, 116), "OK", DialogResult.OK);

            Controls.AddRange(new Control[] { fileLabel, u_file, browse, tableLabel, u_table });
        }

        private void u_browse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                // The file box is only updated when the user confirms a file; cancelling keeps
                // whatever was typed.
                dlg.Filter = m_dbType == DB_Type.Excel ? "Excel workbooks|*.xls;*.xlsx" : "Access databases|*.mdb;*.accdb";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    u_file.Text = dlg.FileName;
                }
            }
        }
    }
}
