namespace Garvaren.Management.UI
{
	partial class UserDefinedVariableManagement
	{
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserDefinedVariableManagement));
            this.u_cancel = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_ok = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_editVariable = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_deleteVariable = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_variableListControl = new Garvaren.Management.UI.Controls.VariableListControl();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuNewVariable = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuNewSubstring = new System.Windows.Forms.ToolStripMenuItem();
            this.btnAddVariable = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.btnAddSubString = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_MoveUp = new System.Windows.Forms.Button();
            this.u_MoveDown = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.contextMenuStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // u_cancel
            // 
            resources.ApplyResources(this.u_cancel, "u_cancel");
            this.u_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.u_cancel.Name = "u_cancel";
            this.u_cancel.UseVisualStyleBackColor = true;
            this.u_cancel.Click += new System.EventHandler(this.u_cancel_Click);
            // 
            // u_ok
            // 
            resources.ApplyResources(this.u_ok, "u_ok");
            this.u_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.u_ok.Name = "u_ok";
            this.u_ok.UseVisualStyleBackColor = true;
            this.u_ok.Click += new System.EventHandler(this.u_ok_Click);
            // 
            // u_editVariable
            // 
            resources.ApplyResources(this.u_editVariable, "u_editVariable");
            this.u_editVariable.Name = "u_editVariable";
            this.u_editVariable.UseVisualStyleBackColor = true;
            this.u_editVariable.Click += new System.EventHandler(this.u_editVariable_Click);
            // 
            // u_deleteVariable
            // 
            resources.ApplyResources(this.u_deleteVariable, "u_deleteVariable");
            this.u_deleteVariable.Name = "u_deleteVariable";
            this.u_deleteVariable.UseVisualStyleBackColor = true;
            this.u_deleteVariable.Click += new System.EventHandler(this.u_deleteVariable_Click);
            // 
            // u_variableListControl
            // 
            resources.ApplyResources(this.u_variableListControl, "u_variableListControl");
            this.u_variableListControl.Name = "u_variableListControl";
            this.u_variableListControl.ViewableVariableTypes = Garvaren.Interface.Enums.VariableType.Integer | Garvaren.Interface.Enums.VariableType.Real | Garvaren.Interface.Enums.VariableType.Alphanumeric | Garvaren.Interface.Enums.VariableType.Bitmap | Garvaren.Interface.Enums.VariableType.Hex | Garvaren.Interface.Enums.VariableType.SubString;
            this.u_variableListControl.ViewAllInformation = true;
            this.u_variableListControl.SelectedIndexChanged += new System.EventHandler(this.u_variableListControl_SelectedIndexChanged);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuNewVariable,
            this.mnuNewSubstring});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            // 
            // mnuNewVariable
            // 
            this.mnuNewVariable.Name = "mnuNewVariable";
            resources.ApplyResources(this.mnuNewVariable, "mnuNewVariable");
            this.mnuNewVariable.Click += new System.EventHandler(this.mnuNewVariable_Click);
            // 
            // mnuNewSubstring
            // 
            this.mnuNewSubstring.Name = "mnuNewSubstring";
            resources.ApplyResources(this.mnuNewSubstring, "mnuNewSubstring");
            this.mnuNewSubstring.Click += new System.EventHandler(this.mnuNewSubstring_Click);
            // 
            // btnAddVariable
            // 
            resources.ApplyResources(this.btnAddVariable, "btnAddVariable");
            this.btnAddVariable.Name = "btnAddVariable";
            this.btnAddVariable.UseVisualStyleBackColor = true;
            this.btnAddVariable.Click += new System.EventHandler(this.mnuNewVariable_Click);
            // 
            // btnAddSubString
            // 
            resources.ApplyResources(this.btnAddSubString, "btnAddSubString");
            this.btnAddSubString.Name = "btnAddSubString";
            this.btnAddSubString.UseVisualStyleBackColor = true;
            this.btnAddSubString.Click += new System.EventHandler(this.mnuNewSubstring_Click);
            // 
            // u_MoveUp
            // 
            resources.ApplyResources(this.u_MoveUp, "u_MoveUp");
            this.u_MoveUp.Name = "u_MoveUp";
            this.u_MoveUp.UseVisualStyleBackColor = true;
            this.u_MoveUp.Click += new System.EventHandler(this.u_MoveUp_Click);
            // 
            // u_MoveDown
            // 
            resources.ApplyResources(this.u_MoveDown, "u_MoveDown");
            this.u_MoveDown.Name = "u_MoveDown";
            this.u_MoveDown.UseVisualStyleBackColor = true;
            this.u_MoveDown.Click += new System.EventHandler(this.u_MoveDown_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.u_MoveUp);
            this.groupBox1.Controls.Add(this.u_MoveDown);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // UserDefinedVariableManagement
            // 
            this.AcceptButton = this.u_ok;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.u_cancel;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnAddSubString);
            this.Controls.Add(this.btnAddVariable);
            this.Controls.Add(this.u_variableListControl);
            this.Controls.Add(this.u_deleteVariable);
            this.Controls.Add(this.u_editVariable);
            this.Controls.Add(this.u_cancel);
            this.Controls.Add(this.u_ok);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "UserDefinedVariableManagement";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.UserDefinedVariableManagement_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private Controls.GARVARENButton u_cancel;
        private Controls.GARVARENButton u_ok;
        private Controls.GARVARENButton u_editVariable;
        private Controls.GARVARENButton u_deleteVariable;
        private System.ComponentModel.IContainer components;
        private Controls.VariableListControl u_variableListControl;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem mnuNewVariable;
		private System.Windows.Forms.ToolStripMenuItem mnuNewSubstring;
        private Controls.GARVARENButton btnAddVariable;
        private Controls.GARVARENButton btnAddSubString;
        private System.Windows.Forms.Button u_MoveUp;
        private System.Windows.Forms.Button u_MoveDown;
        private System.Windows.Forms.GroupBox groupBox1;
	}
}
