namespace Garvaren.Management.UI
{
    partial class UserDefinedVariableEditDialog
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserDefinedVariableEditDialog));
            this.u_cancel = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_ok = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.u_editableOnJobStartGroupBox = new System.Windows.Forms.GroupBox();
            this.u_editableOnJobStartEnabled = new System.Windows.Forms.CheckBox();
            this.u_prompt = new System.Windows.Forms.TextBox();
            this.u_minimum = new System.Windows.Forms.TextBox();
            this.u_maximum = new System.Windows.Forms.TextBox();
            this.u_maximumLabel = new System.Windows.Forms.Label();
            this.u_minimumLabel = new System.Windows.Forms.Label();
            this.u_promptLabel = new System.Windows.Forms.Label();
            this.u_name = new System.Windows.Forms.TextBox();
            this.u_defaultValue = new System.Windows.Forms.TextBox();
            this.u_dataType = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lblDecValue = new System.Windows.Forms.Label();
            this.lblDecName = new System.Windows.Forms.Label();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnDBFields = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuDisableUsingDBFields = new BindableToolStripMenuItem();
            this.u_global = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.u_editableOnJobStartGroupBox.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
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
            // No DialogResult here: u_ok_Click closes the dialog itself once the input is valid.
            // Mono closes a dialog whose OK button set DialogResult while the click showed a box.
            this.u_ok.Name = "u_ok";
            this.u_ok.UseVisualStyleBackColor = true;
            this.u_ok.Click += new System.EventHandler(this.u_ok_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // u_editableOnJobStartGroupBox
            // 
            this.u_editableOnJobStartGroupBox.Controls.Add(this.u_editableOnJobStartEnabled);
            this.u_editableOnJobStartGroupBox.Controls.Add(this.u_prompt);
            this.u_editableOnJobStartGroupBox.Controls.Add(this.u_minimum);
            this.u_editableOnJobStartGroupBox.Controls.Add(this.u_maximum);
            this.u_editableOnJobStartGroupBox.Controls.Add(this.u_maximumLabel);
            this.u_editableOnJobStartGroupBox.Controls.Add(this.u_minimumLabel);
            this.u_editableOnJobStartGroupBox.Controls.Add(this.u_promptLabel);
            resources.ApplyResources(this.u_editableOnJobStartGroupBox, "u_editableOnJobStartGroupBox");
            this.u_editableOnJobStartGroupBox.Name = "u_editableOnJobStartGroupBox";
            this.u_editableOnJobStartGroupBox.TabStop = false;
            // 
            // u_editableOnJobStartEnabled
            // 
            resources.ApplyResources(this.u_editableOnJobStartEnabled, "u_editableOnJobStartEnabled");
            this.u_editableOnJobStartEnabled.Name = "u_editableOnJobStartEnabled";
            this.u_editableOnJobStartEnabled.UseVisualStyleBackColor = true;
            this.u_editableOnJobStartEnabled.CheckedChanged += new System.EventHandler(this.u_editableOnJobStartEnabled_CheckedChanged);
            // 
            // u_prompt
            // 
            resources.ApplyResources(this.u_prompt, "u_prompt");
            this.u_prompt.Name = "u_prompt";
            // 
            // u_minimum
            // 
            resources.ApplyResources(this.u_minimum, "u_minimum");
            this.u_minimum.Name = "u_minimum";
            this.u_minimum.Validating += new System.ComponentModel.CancelEventHandler(this.VariableValue_Validating);
            // 
            // u_maximum
            // 
            resources.ApplyResources(this.u_maximum, "u_maximum");
            this.u_maximum.Name = "u_maximum";
            this.u_maximum.Validating += new System.ComponentModel.CancelEventHandler(this.VariableValue_Validating);
            // 
            // u_maximumLabel
            // 
            resources.ApplyResources(this.u_maximumLabel, "u_maximumLabel");
            this.u_maximumLabel.Name = "u_maximumLabel";
            // 
            // u_minimumLabel
            // 
            resources.ApplyResources(this.u_minimumLabel, "u_minimumLabel");
            this.u_minimumLabel.Name = "u_minimumLabel";
            // 
            // u_promptLabel
            // 
            resources.ApplyResources(this.u_promptLabel, "u_promptLabel");
            this.u_promptLabel.Name = "u_promptLabel";
            // 
            // u_name
            // 
            resources.ApplyResources(this.u_name, "u_name");
            this.u_name.Name = "u_name";
            this.u_name.KeyDown += new System.Windows.Forms.KeyEventHandler(this.u_name_KeyDown);
            // 
            // u_defaultValue
            // 
            resources.ApplyResources(this.u_defaultValue, "u_defaultValue");
            this.u_defaultValue.Name = "u_defaultValue";
            this.u_defaultValue.TextChanged += new System.EventHandler(this.u_defaultValue_TextChanged);
            this.u_defaultValue.Validating += new System.ComponentModel.CancelEventHandler(this.VariableValue_Validating);
            // 
            // u_dataType
            // 
            this.u_dataType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.u_dataType.FormattingEnabled = true;
            resources.ApplyResources(this.u_dataType, "u_dataType");
            this.u_dataType.Name = "u_dataType";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lblDecValue);
            this.groupBox2.Controls.Add(this.lblDecName);
            this.groupBox2.Controls.Add(this.toolStrip1);
            this.groupBox2.Controls.Add(this.u_global);
            this.groupBox2.Controls.Add(this.u_name);
            this.groupBox2.Controls.Add(this.u_dataType);
            this.groupBox2.Controls.Add(this.u_defaultValue);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.label1);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // lblDecValue
            // 
            this.lblDecValue.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.lblDecValue, "lblDecValue");
            this.lblDecValue.Name = "lblDecValue";
            // 
            // lblDecName
            // 
            resources.ApplyResources(this.lblDecName, "lblDecName");
            this.lblDecName.Name = "lblDecName";
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnDBFields});
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            // 
            // btnDBFields
            // 
            this.btnDBFields.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnDBFields.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1,
            this.mnuDisableUsingDBFields});
            resources.ApplyResources(this.btnDBFields, "btnDBFields");
            this.btnDBFields.Name = "btnDBFields";
            this.btnDBFields.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.btnDBFields_DropDownItemClicked);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // mnuDisableUsingDBFields
            // 
            this.mnuDisableUsingDBFields.Name = "mnuDisableUsingDBFields";
            resources.ApplyResources(this.mnuDisableUsingDBFields, "mnuDisableUsingDBFields");
            this.mnuDisableUsingDBFields.Click += new System.EventHandler(this.mnuDisableUsingDBFields_Click);
            // 
            // u_global
            // 
            resources.ApplyResources(this.u_global, "u_global");
            this.u_global.Name = "u_global";
            this.u_global.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // UserDefinedVariableEditDialog
            // 
            this.AcceptButton = this.u_ok;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.u_cancel;
            this.Controls.Add(this.u_ok);
            this.Controls.Add(this.u_cancel);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.u_editableOnJobStartGroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "UserDefinedVariableEditDialog";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.UserDefinedVariableEditDialog_Load);
            this.u_editableOnJobStartGroupBox.ResumeLayout(false);
            this.u_editableOnJobStartGroupBox.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private Garvaren.Management.UI.Controls.GARVARENButton u_cancel;
        private Garvaren.Management.UI.Controls.GARVARENButton u_ok;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox u_editableOnJobStartGroupBox;
        private System.Windows.Forms.Label u_maximumLabel;
        private System.Windows.Forms.Label u_minimumLabel;
        private System.Windows.Forms.Label u_promptLabel;
        private System.Windows.Forms.CheckBox u_editableOnJobStartEnabled;
        private System.Windows.Forms.TextBox u_maximum;
        private System.Windows.Forms.TextBox u_minimum;
        private System.Windows.Forms.TextBox u_prompt;
        private System.Windows.Forms.TextBox u_name;
        private System.Windows.Forms.TextBox u_defaultValue;
        private System.Windows.Forms.ComboBox u_dataType;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox u_global;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripDropDownButton btnDBFields;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private BindableToolStripMenuItem mnuDisableUsingDBFields;
        private System.Windows.Forms.Label lblDecValue;
        private System.Windows.Forms.Label lblDecName;
    }
}
