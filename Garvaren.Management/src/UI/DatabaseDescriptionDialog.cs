/*
 * Shows a labelled multiline text box for a database description, with OK and Cancel added by the
 * base dialog, and hands back the typed text through DatabaseDescription.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Garvaren.Management.UI.Controls;

namespace Garvaren.Management.UI
{
    /// <summary>
    /// Asks for the free-text description stored with a new embedded database.
    /// </summary>
    public class DatabaseDescriptionDialog : GARVARENBaseDialog
    {
        private TextBox u_description;
        private GARVARENButton u_ok;

        public string DatabaseDescription
        {
            get { return u_description.Text; }
        }

        public DatabaseDescriptionDialog()
        {
            Label label = new Label();
            label.Text = "Database description:";
            label.Location = new Point(12, 12);
            label.AutoSize = true;
            u_description = new TextBox();
            u_description.Name = "u_description";
            u_description.Multiline = true;
            u_description.Location = new Point(12, 32);
            u_description.Size = new Size(320, 80);
            // OK closes with DialogResult.OK and no checks. At a client height of 160 the buttons
            // sit at y 124, just below the text box, which ends at y 112.
            u_ok = LayOutDialog("Database Description", new Size(344, 160), "OK", DialogResult.OK);

            Controls.AddRange(new Control[] { label, u_description });
        }
    }
}
