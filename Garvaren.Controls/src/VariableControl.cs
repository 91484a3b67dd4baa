/*
 * A Windows Forms control that pairs a text box with a dropdown button so a value can be typed as
 * a literal, picked as a variable by scope, or picked as one of 32 static fields. Text starting
 * with "_v:" is a variable reference and text starting with "_s:" is a static field; anything else
 * is a literal. Initialize hands over the manager, the expected type and the stored string, which
 * ParseAndSetVariable resolves into m_selectedVariable. The dropdown, its menu handlers,
 * ValidateAndSave and InsertString all read or replace that shared selection.
 * GetVariableStringWithGuid and GetDefaultValue turn the current state back into strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Garvaren.Interface;
using Garvaren.Interface.Enums;
using Garvaren.Controls.Properties;
using Brarimex.Validation;

namespace Garvaren.Controls
{
    public class VariableControl : UserControl
    {
        [Browsable(true)]
        /// <summary>
        /// Concat a ToolStripMenuItem to dropdown list
        /// </summary>
        public List<ToolStripMenuItem> CustomMenuItems
        {
            // Assigned once in the constructor, so the list is never null; callers fill it, and
            // each dropdown opening appends its items below a separator.
            get;
            private set;
        }

        /// <summary>
        /// Nothing in this class changes this value; it is passed as the second argument of
        /// VariableManagement when the user-defined variables entry is clicked.
        /// </summary>
        private bool m_disableGlobalVar = true;

        /// <summary>
        /// When false, the director submenu is still built and filled, but it is not added to the
        /// context menu.
        /// </summary>
        [Browsable(true), Description("This flag is defined to enable/disable director variables showing in control"), DefaultValue(true)]
        public bool WithDirectorVar
        {
            set { m_withDirectorVar = value; }
            get { return m_withDirectorVar; }
        }
        private bool m_withDirectorVar = true;

        /// <summary>
        /// Null until Initialize. The dropdown checks for null, but ParseAndSetVariable,
        /// ValidateAndSave and the user-defined menu entry call it directly.
        /// </summary>
        private IGarvarenManager m_iGarvarenManager;      // do not dispose
        /// <summary>
        /// Passed to GetVariables to filter the menu, and ANDed with a variable's Type in
        /// ValidateAndSave to test compatibility.
        /// </summary>
        private VariableType m_variableType;
        private IVariable m_selectedVariable;
        /// <summary>
        /// Prefix marking variable-reference text, followed by a Guid string or a name, for example
        /// "_v:" plus a Guid written by GetVariableStringWithGuid.
        /// </summary>
        private const string m_variableFormat = "_v:";
        /// <summary>
        /// Passed to VariableManagement when the user opens the variable manager from the menu.
        /// </summary>
        private string m_jobFolder;

        private IContainer components;
        public TextBox u_variableText;
        private Button u_dropdown;
        

        /// <summary>
        /// Get Selected variable
        /// </summary>
        public IVariable SelectedVariable
        {
            // Typing in the text box does not reset this value. It is re-resolved only by
            // ValidateAndSave, a menu pick, Initialize or the manager form, and InsertString
            // clears it.
            get { return m_selectedVariable; }
        }

        /// <summary>
        /// Gets or sets the string value of the control.
        /// </summary>
        public string Text
        {
            // Reads and writes the inner text box, not the text of the user control itself.
            get { return this.u_variableText.Text; }
            set { this.u_variableText.Text = value; }
        }

        /// <summary>
        /// Initialize variable control instance
        /// </summary>
        public VariableControl()
        {
            // Must come first because it creates u_variableText and u_dropdown, which later
            // members use.
            InitializeComponent();

            m_iGarvarenManager = null;
            m_variableType = VariableType.Undefined;
            m_selectedVariable = null;
            m_jobFolder = "";

            CustomMenuItems = new List<ToolStripMenuItem>();
        }

        /// <summary>
        /// Define variable control
        /// </summary>
        public void Initialize(IGarvarenManager iGarvarenManager, VariableType type, string data, string jobFolder)
        {
            // The manager and type are stored before parsing because ParseAndSetVariable calls the
            // manager to resolve "_v:" data.
            m_iGarvarenManager = iGarvarenManager;
            m_variableType = type;
            this.ParseAndSetVariable(data);
            m_jobFolder = jobFolder;
        }

        /// <summary>
        /// is variable parameter
        /// </summary>
        public static bool IsVariable(string data)
        {
            // A match counts only at index 0. "_v:X" gives true, "a_v:X" gives 1 and false, and ""
            // gives -1 and false. A null argument is not handled and throws.
            if (data.IndexOf(m_variableFormat) != 0)    // index is not the first element
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// this is variable parameter 
        /// </summary>
        public bool IsVariable()
        {
            // Applies the static check to whatever the text box currently holds.
            return IsVariable(u_variableText.Text);
        }

        /// <summary>
        /// is static field
        /// </summary>
        public static bool IsStaticField(string data)
        {
            // The same prefix that u_dropdown_Click writes into static-field item tags.
            string staticField = "_s:";

            if (data.IndexOf(staticField) != 0)         // index is not the first element
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Select variable from variable data
        /// </summary>
        private void ParseAndSetVariable(string data)
        {
            // Cleared first so that a reference that cannot be resolved leaves no earlier
            // selection behind.
            m_selectedVariable = null;
            if (data.IndexOf(m_variableFormat) == 0)        // index is the first element      
            {
                IVariable selectedVariable = null;
                try
                {
                    // Any exception is caught below, so this step is only the first attempt. For
                    // example, "_v:Counter" fails the Guid conversion and falls through to the
                    // name lookup.
                    string value = data.Substring(m_variableFormat.Length);
                    Guid varId = (Guid)TypeDescriptor.GetConverter(typeof(System.Guid)).ConvertFrom(value);
                    selectedVariable = m_iGarvarenManager.GetVariable(varId);
                }
                catch
                {
                    selectedVariable = null;
                }

                // The fallback treats everything after the prefix as a name. Unlike the Guid
                // attempt, it runs outside the try block.
                if (selectedVariable == null)//  perheps it's static variable
                {
                    string varName = data.Substring(m_variableFormat.Length);
                    selectedVariable = m_iGarvarenManager.GetVariable(varName);
                }

                // When neither lookup finds a variable, the text box keeps its previous text
                // rather than the raw data, and the selection stays null.
                if (selectedVariable != null)
                {
                    u_variableText.Text = selectedVariable.DisplayText;
                    m_selectedVariable = selectedVariable;
                    return;
                }
            }
            else
            {
                // default
                this.u_variableText.Text = data;
            }
        }

        /// <summary>
        /// Check if the variable or value is valid
        /// </summary>
        public bool ValidateAndSave()
        {
            // Three cases follow: variable text must resolve and match the type, static-field text
            // always passes, and literals are checked against m_variableType.
            bool validValue = true;

            // The first lookup uses the whole text, as placed there from DisplayText. If that
            // fails, ParseAndSetVariable strips the prefix and tries a Guid, then a name, and may
            // rewrite the text box with DisplayText.
            if (IsVariable(u_variableText.Text))
            {
                ///// Get the variable from the name
                m_selectedVariable = m_iGarvarenManager.GetVariable(u_variableText.Text);
                ///// If still not working
                if (m_selectedVariable == null)
                {
                    // Try to get variable by Guid.ToString
                    ParseAndSetVariable(u_variableText.Text);
                }
                ///// Check variable
                if (m_selectedVariable == null)
                {
                    // An unresolved reference shows an error, and the text is then focused and
                    // selected below.
                    MessageBox.Show(string.Format(Resources.VariableDoesNotExists, u_variableText.Text), Resources.VariableError);
                    validValue = false;
                }
                else if ((m_selectedVariable.Type & m_variableType) == VariableType.Undefined)
                {
                    string variableType = this.GetVariableTypeName(m_variableType);
                    MessageBox.Show(string.Format(Resources.InvalidVariableType, variableType), Resources.VariableError);
                    validValue = false;
                }
            }
            else if (IsStaticField(u_variableText.Text))
            {
                // Only the prefix is checked; the field number after "_s:" is not validated.
                validValue = true;
            }
            else
            {
                ///// Validate acording to the variable type. Show a message if not valid
                switch (m_variableType)
                {
                    case VariableType.Integer:
                        // Only Integer, Real and Hex literals are checked. Any other type leaves
                        // validValue true, so such literals always pass.
                        validValue = DataValidation.ValidateInteger(u_variableText.Text);
                        break;
                    case VariableType.Real:
                        validValue = DataValidation.ValidateDouble(u_variableText.Text);
                        break;
                    case VariableType.Hex:
                        // For example, " 1aF " passes, while "0x1A" fails because 'x' is not a hex
                        // digit.
                        validValue = IsHexValue(u_variableText.Text);
                        break;
                }

                if (validValue == false)
                {
                    string variableType = this.GetVariableTypeName(m_variableType);
                    MessageBox.Show(string.Format(Resources.InvalidValue, variableType), Resources.VariableError);
                }
            }

            ///// Select all
            if (validValue == false)
            {
                // Focusing and selecting the whole text lets the user retype the rejected value at
                // once.
                this.u_variableText.Focus();
                this.u_variableText.SelectAll();
            }

            return validValue;
        }

        /// <summary>
        /// Check that the text is a hexadecimal value
        /// </summary>
        private static bool IsHexValue(string text)
        {
            // Trimming comes first, so text made only of whitespace becomes empty and fails the
            // length test.
            string value = text.Trim();
            return value.Length > 0 && value.All(Uri.IsHexDigit);
        }

        /// <summary>
        /// Save variable data
        /// </summary>
        public string GetDefaultValue()
        {
            // For resolved variable text this returns the variable's DefaultValue as a string.
            // Unresolved variable text yields "". Literal and static-field text is returned
            // unchanged.
            string data = "";

            if (IsVariable(u_variableText.Text))    // is a variable
            {
                if (m_selectedVariable != null)
                {
                    data = m_selectedVariable.DefaultValue.ToString();
                }
            }
            else
            {
                data = u_variableText.Text;
            }

            return data;
        }

        /// <summary>
        /// Get variable string with id
        /// </summary>
        public string GetVariableStringWithGuid()
        {
            // Produces "_v:" plus the variable Id, which ParseAndSetVariable can resolve through
            // the Guid path. Unresolved or non-variable text is returned as-is.
            string data = "";

            if (IsVariable(u_variableText.Text) && m_selectedVariable != null)    // is a variable
            {
                data = string.Format("{0}{1}", m_variableFormat, m_selectedVariable.Id.ToString());
            }
            else
            {
                data = u_variableText.Text;
            }

            return data;
        }

        /// <summary>
        /// Show menu from button
        /// </summary>
        private void u_dropdown_Click(object sender, EventArgs e)
        {
            // A new menu is built on every click, so scope lists, static-field names and custom
            // items reflect the state at that moment.
            ContextMenuStrip contexMenu = new ContextMenuStrip();
            contexMenu.ShowImageMargin = false;                         //no icons
            contexMenu.ShowCheckMargin = false;                         //no checkMark
            contexMenu.ItemClicked += new ToolStripItemClickedEventHandler(contextMenu_ItemClicked);  // button item clicked

            /// Get variables
            List<IVariable> variables = null;
            // Without a manager the list stays null, so the scope submenus stay empty and are
            // disabled further down.
            if (m_iGarvarenManager != null)
            {
                variables = m_iGarvarenManager.GetVariables(m_variableType);
            }

            /// Add variable folders         
            ToolStripMenuItem itemDirector = new ToolStripMenuItem(Resources.DirectorVariables);   // director variables menu

            // itemDirector is created even when hidden because the loop below adds director-scope
            // variables to it regardless of this flag.
            if (m_withDirectorVar)
            {
                contexMenu.Items.Add(itemDirector);
                itemDirector.DropDownItemClicked += new ToolStripItemClickedEventHandler(item_DropDownItemClicked);
                itemDirector.DisplayStyle = ToolStripItemDisplayStyle.Text;
                contexMenu.Items.Add("-");
            }
            ToolStripMenuItem itemGlobal = new ToolStripMenuItem(Resources.GlobalVariables);        // global variables menu
            contexMenu.Items.Add(itemGlobal);
            itemGlobal.DropDownItemClicked += new ToolStripItemClickedEventHandler(item_DropDownItemClicked);
            itemGlobal.DisplayStyle = ToolStripItemDisplayStyle.Text;
            contexMenu.Items.Add("-");
            ToolStripMenuItem itemJob = new ToolStripMenuItem(Resources.JobVariables);              // job variables menu
            contexMenu.Items.Add(itemJob);
            itemJob.DropDownItemClicked += new ToolStripItemClickedEventHandler(item_DropDownItemClicked);
            itemJob.DisplayStyle = ToolStripItemDisplayStyle.Text;
            contexMenu.Items.Add("-");
            // A plain item with no handler of its own; contextMenu_ItemClicked identifies it by
            // comparing its text with this resource string.
            contexMenu.Items.Add(Resources.UserDefinedVariables);                                   // user defined variables menu
            contexMenu.Items.Add("-");
            ToolStripMenuItem itemField = new ToolStripMenuItem(Resources.StaticFields);            // stattic fields menu
            contexMenu.Items.Add(itemField);
            // Static fields get their own handler because their tags are strings, not IVariable
            // objects.
            itemField.DropDownItemClicked += new ToolStripItemClickedEventHandler(item_DropDownItemClicked_StaticField);
            itemField.DisplayStyle = ToolStripItemDisplayStyle.Text;

            if (variables != null)
            {
                /// Add folder items
                foreach (IVariable variable in variables)
                {
                    ToolStripItem item=null;
                    // The scope picks the submenu. Any scope other than Global, Job or Director
                    // throws and stops the menu from opening.
                    switch (variable.Global)
                    {
                        case VariableScope.Global:
                            item = itemGlobal.DropDownItems.Add(variable.DisplayText);
                            item.BackColor = Color.Honeydew;
                            break;
                        case VariableScope.Job:
                            item = itemJob.DropDownItems.Add(variable.DisplayText);
                            break;
                        case VariableScope.Director:
                            item = itemDirector.DropDownItems.Add(variable.DisplayText);
                            item.BackColor = Color.SeaShell;     
                            break;
                        default:
                            throw new InvalidOperationException("VariableControl.u_dropdown_Click: Unknown variable type");
                    }

                    // Holds the variable so that item_DropDownItemClicked can cast the tag back to
                    // IVariable.
                    item.Tag = variable;
                }
            }


            /// Add static field
            string fieldName;
            // Fields are numbered 1 to 32. For i = 5 with a registered name, the label is
            // StaticField + "5" + five spaces + name, and the tag is "_s:5"; without a name the
            // label is just StaticField + "5".
            for (int i = 1; i <= 32; i++)
            {
                if (VariableNames.VariableNameManager.Current.GetVariableName(i, false, out fieldName) )
                {
                    fieldName = string.Format("{0}{1}     {2}", Resources.StaticField, i, fieldName);        
                }
                else
                {
                    fieldName = string.Format("{0}{1}", Resources.StaticField, i);
                }

                string fieldID = string.Format("{0}{1}", "_s:", i);
                ToolStripMenuItem fieldItem=(ToolStripMenuItem)itemField.DropDownItems.Add( fieldName);
                fieldItem.Tag = fieldID;        // save value  
            }

            // Scope submenus with nothing in them are disabled. The static-field submenu always
            // gets its 32 items, so it is not checked.
            if (itemGlobal.DropDownItems.Count == 0)
            {
                itemGlobal.Enabled = false;
            }

            if (itemJob.DropDownItems.Count == 0)
            {
                itemJob.Enabled = false;
            }

            if (itemDirector.DropDownItems.Count == 0)
            {
                itemDirector.Enabled = false;
            }

            /// add custom menus
            if (CustomMenuItems != null)
            {
                // The tag lets a handler shared by several controls tell which control opened the
                // menu.
                CustomMenuItems.ForEach(item =>
                {
                    item.Tag = this;    // For keeping track of who activated.
                });
                contexMenu.Items.Add("-");
                contexMenu.Items.AddRange(CustomMenuItems.ToArray());
            }
            // Because the text box sits at the control's origin, its Bottom equals its height, so
            // the menu opens just under the text box.
            Point ptLowerLeft = new Point(0, u_variableText.Bottom);
            
            
            contexMenu.Show(this.u_variableText, ptLowerLeft);
        }
        

        /// <summary>
        /// Select a item from the variable dropdown
        /// </summary>
        private void item_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Every item in the scope submenus received an IVariable tag in u_dropdown_Click, so
            // this cast holds for items routed here.
            IVariable variable = (IVariable)e.ClickedItem.Tag;
            u_variableText.Text = variable.DisplayText;
            m_selectedVariable = variable;
        }

        /// <summary>
        /// Select a static field from the static field dropdown
        /// </summary>
        private void item_DropDownItemClicked_StaticField(object sender, ToolStripItemClickedEventArgs e)
        {
            // Writes "_s:N" into the box but leaves m_selectedVariable unchanged.
            u_variableText.Text = (string)e.ClickedItem.Tag;
        }

        /// <summary>
        /// set valiables
        /// </summary>
        private void contextMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            /// execute variable manager form
            if (Resources.UserDefinedVariables == e.ClickedItem.Text)
            {
                // The current reference is captured as a Guid string before the form opens, so it
                // can be re-resolved afterwards even if the variable's display text was changed
                // there.
                string varString = GetVariableStringWithGuid();     // remember variable
                // Re-parsing happens only when the form reports true; otherwise the text and
                // selection stay as they were.
                if (m_iGarvarenManager.VariableManagement(m_jobFolder, m_disableGlobalVar))            // show form
                {
                    ParseAndSetVariable(varString);
                }
            }
        }

        /// <summary>
        /// Insert some text in the text box
        /// </summary>
        public void InsertString(string data)
        {
            ///// check if variable. Clear all text if so
            if (IsVariable(u_variableText.Text))
            {
                // Selecting all makes the insertion below replace the whole variable reference
                // instead of merging text into it.
                u_variableText.SelectAll();
            }

            ///// Check if there are anything in text box
            if (u_variableText.Text.Length == 0)
            {
                //// Insert it and set the cursor at the posiont after inserted content.
                u_variableText.Text = data;
                // Empty box case: the data becomes the full text and the caret moves to its end.
                u_variableText.SelectionLength = 0;
                u_variableText.SelectionStart = u_variableText.Text.Length;    ///// Goto end            
            }
            else
            {
                //// Insert it and set the cursor at the first posiont in selected area.
                u_variableText.SelectedText = data;
            }

            ///// clear select variable
            m_selectedVariable = null;
            ///// Set focus after Inserted
            u_variableText.Focus();
        }

        /// <summary>
        /// Select all text if this is a variable
        /// </summary>
        private void u_variableText_Enter(object sender, EventArgs e)
        {
            // On entry, a variable reference is selected whole, so typing replaces it instead of
            // editing it.
            if (IsVariable(u_variableText.Text))
            {
                u_variableText.SelectAll();
            }
        }

        /// <summary>
        /// Select all text if this is a variable
        /// </summary>
        private void u_variableText_Click(object sender, EventArgs e)
        {
            // Same rule as on entry, applied again when the box is clicked after it already has
            // focus.
            if (IsVariable(u_variableText.Text))
            {
                u_variableText.SelectAll();
            }
        }

        /// <summary>
        /// get string of variable type
        /// </summary>
        public string GetVariableTypeName(VariableType type)
        {
            // Maps each known type to its resource string for error messages in ValidateAndSave.
            string typeName;
            switch (type)
            {
                case VariableType.Integer:
                    typeName = Resources.Integer;
                    break;
                case VariableType.Real:
                    typeName = Resources.Real;
                    break;
                case VariableType.Alphanumeric:
                    typeName = Resources.Alphanumeric;
                    break;
                case VariableType.Bitmap:
                    typeName = Resources.Bitmap;
                    break;
                case  VariableType.Hex:
                    typeName = Resources.Hex;
                    break;
                case VariableType.SubString:
                    typeName = Resources.SubString;
                    break;
                default:
                    // Types without a resource string, such as Undefined, are shown by their enum name.
                    typeName = type.ToString();
                    break;
            }
            return typeName;
             
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer component container when disposing managed resources, then
            // lets the base class dispose the child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout of the control
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(VariableControl));
            this.u_variableText = new TextBox();
            this.u_dropdown = new Button();
            this.SuspendLayout();
            // 
            // u_variableText
            // 
            this.u_variableText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.u_variableText.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.u_variableText.Location = new Point(0, 0);
            this.u_variableText.Name = "u_variableText";
            this.u_variableText.Size = new Size(208, 22);
            this.u_variableText.TabIndex = 0;
            this.u_variableText.Enter += new EventHandler(this.u_variableText_Enter);
            this.u_variableText.Click += new EventHandler(this.u_variableText_Click);
            // 
            // u_dropdown
            // 
            this.u_dropdown.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.u_dropdown.BackColor = SystemColors.ActiveBorder;
            this.u_dropdown.FlatStyle = FlatStyle.Flat;
            this.u_dropdown.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.u_dropdown.Image = ((Image)(resources.GetObject("u_dropdown.Image")));
            this.u_dropdown.Location = new Point(207, 0);
            this.u_dropdown.Name = "u_dropdown";
            this.u_dropdown.Size = new Size(25, 22);
            this.u_dropdown.TabIndex = 1;
            this.u_dropdown.TabStop = false;
            this.u_dropdown.UseVisualStyleBackColor = false;
            this.u_dropdown.Click += new EventHandler(this.u_dropdown_Click);
            // 
            // VariableControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.u_variableText);
            this.Controls.Add(this.u_dropdown);
            this.Name = "VariableControl";
            this.Size = new Size(232, 22);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
