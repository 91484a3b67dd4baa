namespace Garvaren.Management.UI
{
    partial class ExternalDataVariableEdit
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExternalDataVariableEdit));
            this.notesTextBox = new System.Windows.Forms.TextBox();
            this.notesLbl = new System.Windows.Forms.Label();
            this.formatTextBox = new System.Windows.Forms.TextBox();
            this.FormatLbl = new System.Windows.Forms.Label();
            this.nameTextbox = new System.Windows.Forms.TextBox();
            this.indexComboBox = new System.Windows.Forms.ComboBox();
            this.indexLbl = new System.Windows.Forms.Label();
            this.dynamicRadio = new System.Windows.Forms.RadioButton();
            this.staticRadio = new System.Windows.Forms.RadioButton();
            this.dataTypeLbl = new System.Windows.Forms.Label();
            this.nameLbl = new System.Windows.Forms.Label();
            this.OKbtn = new System.Windows.Forms.Button();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // notesTextBox
            // 
            resources.ApplyResources(this.notesTextBox, "notesTextBox");
            this.notesTextBox.Name = "notesTextBox";
            // 
            // notesLbl
            // 
            resources.ApplyResources(this.notesLbl, "notesLbl");
            this.notesLbl.Name = "notesLbl";
            // 
            // formatTextBox
            // 
            resources.ApplyResources(this.formatTextBox, "formatTextBox");
            this.formatTextBox.Name = "formatTextBox";
            // 
            // FormatLbl
            // 
            resources.ApplyResources(this.FormatLbl, "FormatLbl");
            this.FormatLbl.Name = "FormatLbl";
            // 
            // nameTextbox
            // 
            resources.ApplyResources(this.nameTextbox, "nameTextbox");
            this.nameTextbox.Name = "nameTextbox";
            // 
            // indexComboBox
            // 
            this.indexComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.indexComboBox, "indexComboBox");
            this.indexComboBox.FormattingEnabled = true;
            this.indexComboBox.Name = "indexComboBox";
            // 
            // indexLbl
            // 
            resources.ApplyResources(this.indexLbl, "indexLbl");
            this.indexLbl.Name = "indexLbl";
            // 
            // dynamicRadio
            // 
            resources.ApplyResources(this.dynamicRadio, "dynamicRadio");
            this.dynamicRadio.Name = "dynamicRadio";
            this.dynamicRadio.UseVisualStyleBackColor = true;
            // 
            // staticRadio
            // 
            resources.ApplyResources(this.staticRadio, "staticRadio");
            this.staticRadio.Checked = true;
            this.staticRadio.Name = "staticRadio";
            this.staticRadio.TabStop = true;
            this.staticRadio.UseVisualStyleBackColor = true;
            this.staticRadio.CheckedChanged += new System.EventHandler(this.staticRadio_CheckedChanged);
            // 
            // dataTypeLbl
            // 
            resources.ApplyResources(this.dataTypeLbl, "dataTypeLbl");
            this.dataTypeLbl.Name = "dataTypeLbl";
            // 
            // nameLbl
            // 
            resources.ApplyResources(this.nameLbl, "nameLbl");
            this.nameLbl.Name = "nameLbl";
            // 
            // OKbtn
            // 
            resources.ApplyResources(this.OKbtn, "OKbtn");
            this.OKbtn.Name = "OKbtn";
            this.OKbtn.UseVisualStyleBackColor = true;
            this.OKbtn.Click += new System.EventHandler(this.OKbtn_Click);
            // 
            // cancelBtn
            // 
            resources.ApplyResources(this.cancelBtn, "cancelBtn");
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.UseVisualStyleBackColor = true;
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            // 
            // ExternalDataVariableEdit
            // 
            resources.ApplyResources(this, "$this");
            this.ControlBox = false;
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.OKbtn);
            this.Controls.Add(this.notesTextBox);
            this.Controls.Add(this.notesLbl);
            this.Controls.Add(this.formatTextBox);
            this.Controls.Add(this.FormatLbl);
            this.Controls.Add(this.nameTextbox);
            this.Controls.Add(this.indexComboBox);
            this.Controls.Add(this.indexLbl);
            this.Controls.Add(this.dynamicRadio);
            this.Controls.Add(this.staticRadio);
            this.Controls.Add(this.dataTypeLbl);
            this.Controls.Add(this.nameLbl);
            this.Name = "ExternalDataVariableEdit";
            this.ShowIcon = false;
            this.Load += new System.EventHandler(this.ExternalDataVariableEdit_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label nameLbl;
        private System.Windows.Forms.Label dataTypeLbl;
        private System.Windows.Forms.RadioButton staticRadio;
        private System.Windows.Forms.RadioButton dynamicRadio;
        private System.Windows.Forms.Label indexLbl;
        private System.Windows.Forms.ComboBox indexComboBox;
        private System.Windows.Forms.TextBox nameTextbox;
        private System.Windows.Forms.Label FormatLbl;
        private System.Windows.Forms.TextBox formatTextBox;
        private System.Windows.Forms.Label notesLbl;
        private System.Windows.Forms.TextBox notesTextBox;
        private System.Windows.Forms.Button OKbtn;
        private System.Windows.Forms.Button cancelBtn;
    }
}
