namespace Garvaren.Management.UI
{
    partial class ExternalDataVariableManagement
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExternalDataVariableManagement));
            this.deleteBtn = new System.Windows.Forms.Button();
            this.editBtn = new System.Windows.Forms.Button();
            this.addBtn = new System.Windows.Forms.Button();
            this.externalvariables = new System.Windows.Forms.ListView();
            this.type = new System.Windows.Forms.ColumnHeader();
            this.index = new System.Windows.Forms.ColumnHeader();
            this.name = new System.Windows.Forms.ColumnHeader();
            this.format = new System.Windows.Forms.ColumnHeader();
            this.notes = new System.Windows.Forms.ColumnHeader();
            this.cancelBtn = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.okBtn = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.SuspendLayout();
            // 
            // deleteBtn
            // 
            resources.ApplyResources(this.deleteBtn, "deleteBtn");
            this.deleteBtn.Name = "deleteBtn";
            this.deleteBtn.UseVisualStyleBackColor = true;
            this.deleteBtn.Click += new System.EventHandler(this.deleteBtn_Click);
            // 
            // editBtn
            // 
            resources.ApplyResources(this.editBtn, "editBtn");
            this.editBtn.Name = "editBtn";
            this.editBtn.UseVisualStyleBackColor = true;
            this.editBtn.Click += new System.EventHandler(this.editBtn_Click);
            // 
            // addBtn
            // 
            resources.ApplyResources(this.addBtn, "addBtn");
            this.addBtn.Name = "addBtn";
            this.addBtn.UseVisualStyleBackColor = true;
            this.addBtn.Click += new System.EventHandler(this.addBtn_Click);
            // 
            // externalvariables
            // 
            this.externalvariables.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.type,
            this.index,
            this.name,
            this.format,
            this.notes});
            this.externalvariables.FullRowSelect = true;
            this.externalvariables.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            new System.Windows.Forms.ListViewGroup("Dynamic_Vars", "Dynamic Names"),
            new System.Windows.Forms.ListViewGroup("Static_Vars", "Static Names")});
            this.externalvariables.HideSelection = false;
            this.externalvariables.LabelEdit = true;
            resources.ApplyResources(this.externalvariables, "externalvariables");
            this.externalvariables.MultiSelect = false;
            this.externalvariables.Name = "externalvariables";
            this.externalvariables.UseCompatibleStateImageBehavior = false;
            this.externalvariables.View = System.Windows.Forms.View.Details;
            this.externalvariables.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.externalvariables_ColumnClick);
            // 
            // type
            // 
            resources.ApplyResources(this.type, "type");
            // 
            // index
            // 
            resources.ApplyResources(this.index, "index");
            // 
            // name
            // 
            resources.ApplyResources(this.name, "name");
            // 
            // format
            // 
            resources.ApplyResources(this.format, "format");
            // 
            // notes
            // 
            resources.ApplyResources(this.notes, "notes");
            // 
            // cancelBtn
            // 
            resources.ApplyResources(this.cancelBtn, "cancelBtn");
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.UseVisualStyleBackColor = true;
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            // 
            // okBtn
            // 
            resources.ApplyResources(this.okBtn, "okBtn");
            this.okBtn.Name = "okBtn";
            this.okBtn.UseVisualStyleBackColor = true;
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
            // 
            // ExternalDataVariableManagement
            // 
            resources.ApplyResources(this, "$this");
            this.ControlBox = false;
            this.Controls.Add(this.okBtn);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.deleteBtn);
            this.Controls.Add(this.editBtn);
            this.Controls.Add(this.addBtn);
            this.Controls.Add(this.externalvariables);
            this.Name = "ExternalDataVariableManagement";
            this.ShowIcon = false;
            this.Load += new System.EventHandler(this.ExternalDataVariableManagement_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView externalvariables;
        private System.Windows.Forms.ColumnHeader type;
        private System.Windows.Forms.ColumnHeader index;
        private System.Windows.Forms.ColumnHeader name;
        private System.Windows.Forms.ColumnHeader format;
        private System.Windows.Forms.ColumnHeader notes;
        private System.Windows.Forms.Button addBtn;
        private System.Windows.Forms.Button editBtn;
        private System.Windows.Forms.Button deleteBtn;
        private Garvaren.Management.UI.Controls.GARVARENButton cancelBtn;
        private Garvaren.Management.UI.Controls.GARVARENButton okBtn;
    }
}
