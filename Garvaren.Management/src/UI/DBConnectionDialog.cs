/*
 * Collects SQL Server connection details and a table name, then builds the connection string with
 * SqlConnectionStringBuilder so values are escaped by the library. When the stored preview
 * connection is a non-empty SQL one, the constructor fills the fields back in from it. The
 * password is not filled back in.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using Garvaren.Interface;
using Garvaren.Management.UI.Controls;

namespace Garvaren.Management.UI
{
    /// <summary>
    /// Asks for a SQL Server preview database: server, optional instance, database, login (blank
    /// user means Windows authentication) and table. Opens with the values of the current SQL
    /// connection, if any.
    /// </summary>
    public class DBConnectionDialog : GARVARENBaseDialog, IDBConnectionFrm
    {
        private TextBox u_server;
        private TextBox u_instance;
        private TextBox u_database;
        private TextBox u_user;
        private TextBox u_password;
        private TextBox u_table;

        public string ConnectionString
        {
            get
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                // Server and instance are joined with a backslash: server "PRINTSRV" and instance
                // "SQLEXPRESS" give data source PRINTSRV\SQLEXPRESS. A blank instance uses the
                // server alone.
                builder.DataSource = u_instance.Text.Length > 0 ? u_server.Text + @"\" + u_instance.Text : u_server.Text;
                builder.InitialCatalog = u_database.Text;
                // A non-empty user selects SQL login with the typed password. A blank user sets
                // Integrated Security instead, and any typed password is then ignored.
                if (u_user.Text.Length > 0)
                {
                    builder.UserID = u_user.Text;
                    builder.Password = u_password.Text;
                }
                else
                {
                    builder.IntegratedSecurity = true;
                }
                return builder.ConnectionString;
            }
        }

        public string TableName
        {
            get { return u_table.Text; }
        }

        public DBConnectionDialog()
        {
            u_server = AddField("u_server", "Server:", 0);
            u_instance = AddField("u_instance", "Instance:", 1);
            u_database = AddField("u_database", "Database:", 2);
            u_user = AddField("u_user", "User (blank: Windows login):", 3);
            u_password = AddField("u_password", "Password:", 4);
            u_password.UseSystemPasswordChar = true;
            u_table = AddField("u_table", "Table:", 5);

            GARVARENButton ok = LayOutDialog("SQL Server Connection", new Size(364, 240), "OK", DialogResult.OK);


            DBCon current = GarvarenEnvironment.Current.PreviewDBConnection;
            // Pre-filling only happens for an existing SQL connection with a non-empty string;
            // Access and Excel connections leave the form blank.
            if (current != null && current.DBType == DB_Type.Sql && !String.IsNullOrEmpty(current.ConnectionString))
            {
                try
                {
                    SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(current.ConnectionString);
                    // The stored data source is split by PreviewDBHelper into the server and
                    // instance fields that ConnectionString joins again.
                    u_server.Text = PreviewDBHelper.GetServerName(builder.DataSource);
                    u_instance.Text = PreviewDBHelper.GetInstanceName(builder.DataSource);
                    u_database.Text = builder.InitialCatalog;
                    // A Windows-authenticated connection shows a blank user, which keeps
                    // Integrated Security when the dialog is confirmed again.
                    u_user.Text = builder.IntegratedSecurity ? "" : builder.UserID;
                    u_table.Text = current.TableName;
                }
                catch (ArgumentException)
                {
                    // A stored string that does not parse leaves the fields empty.
                }
            }
        }

        /// <summary>
        /// Each row sits 30 pixels below the previous one, with the caption on the left and the box
        /// at x 176.
        /// </summary>
        private TextBox AddField(string name, string caption, int row)
        {
            Label label = new Label();
            label.Text = caption;
            label.Location = new Point(12, 15 + row * 30);
            label.Size = new Size(160, 20);
            TextBox box = new TextBox();
            box.Name = name;
            box.Location = new Point(176, 12 + row * 30);
            box.Size = new Size(176, 20);
            Controls.Add(label);
            Controls.Add(box);
            return box;
        }
    }
}
