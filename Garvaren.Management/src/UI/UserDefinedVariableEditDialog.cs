/*
 * Edits one Variable in a modal dialog. The constructor gives the dialog its own Variable
 * instance, fills it from the passed variable when editing, and binds controls to two BooleanEx
 * flags: one says whether a database column supplies the variable, the other whether it is of Hex
 * type. On Load the type combo, text boxes and column menu are filled from Variable, and only then
 * is the type-change handler attached. Changing the type, ticking the job-start box or picking a
 * column writes into Variable at once and then calls LoadVariableData, which calls ShowHidePrompts
 * to enable and show the matching controls. OK runs ValidateData on the name, then parses the
 * range and default for the current type, and stores them, sets DialogResult.OK and closes only
 * when they pass; callers read the result from the Variable property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Garvaren.Management.UI.Controls;
using System.Text.RegularExpressions;
using Garvaren.Interface;
using Garvaren.Variables;
using System.Diagnostics;
using Brarimex;
using Brarimex.Messaging;
using Garvaren.Interface.Enums;


namespace Garvaren.Management.UI
{
    public partial class UserDefinedVariableEditDialog : GARVARENBaseDialog
    {
        #region Class members

        /// <summary>
        /// True when the constructor received an existing variable. It keeps the name text
        /// unselected on load and makes LoadDatabaseFields list only columns whose type matches the
        /// variable's type.
        /// </summary>
        private bool m_forEdit;

        #endregion

        #region Properties
        /// <summary>
        /// Gets the variable being edited
        /// </summary>
        public Variable Variable { get; private set; }

        /// <summary>
        /// True when running inside the Visual Studio designer
        /// </summary>
        public bool DesignMode
        {
            get
            {
                // Decided from the host process name alone. When true,
                // UserDefinedVariableEditDialog_Load fills no controls and attaches no type-change
                // handler.
                return Process.GetCurrentProcess().ProcessName.Equals("devenv");
            }
        }
        #endregion

        /// <summary>
        /// Enable/disable global variable function for specific case
        /// </summary>
        /// <param name="enableGlobalVar">true/false</param>
        public void enableGlobalVariable(bool enableGlobalVar)
        { 
            // Only the checkbox's enabled state changes. u_ok_Click still reads its Checked value,
            // so a disabled box still sets Variable.Global from whatever it shows.
            u_global.Enabled = enableGlobalVar;        
        }

        #region Constructors

        /// <summary>
        /// Set while a database column supplies the variable. Through the bindings, Value checks
        /// the job-start box. ValueInverted enables the name box, checks the disable menu item and,
        /// for a new variable, enables the type combo.
        /// </summary>
        private BooleanEx _linksDbField = new BooleanEx();
        /// <summary>
        /// Set while the variable is of Hex type; its Value drives the visibility of the
        /// decimal-equivalent label pair.
        /// </summary>
        private BooleanEx _linksHexType = new BooleanEx();

        public UserDefinedVariableEditDialog(Variable workingVariable)
        {
            // The controls must exist before the bindings below can reference them.
            InitializeComponent();

            // The dialog always edits its own Variable instance. For a new variable it starts as
            // Integer until the type handler replaces that.
            this.Variable = new Variable(VariableType.Integer);
            m_forEdit = false;

            u_name.DataBindings.Add("Enabled", _linksDbField, "ValueInverted");
            // With DataSourceUpdateMode.Never, changes in these controls are never written back to
            // the flags. The flags change only in code: in the constructor, on a column pick and
            // from the disable menu item.
            mnuDisableUsingDBFields.DataBindings.Add("Checked", _linksDbField, "ValueInverted", false, DataSourceUpdateMode.Never);
            // When the binding pushes true, picking a database column checks the job-start box,
            // and the box's CheckedChanged then stores EditableOnJobStart.
            u_editableOnJobStartEnabled.DataBindings.Add("Checked", _linksDbField, "Value", false, DataSourceUpdateMode.Never);
            lblDecName.DataBindings.Add("Visible", _linksHexType, "Value", false, DataSourceUpdateMode.Never);
            lblDecValue.DataBindings.Add("Visible", _linksHexType, "Value", false, DataSourceUpdateMode.Never);

            // A null argument means a new variable.
            if (workingVariable != null)
            {
                // Fills the dialog's instance from the passed variable. Later edits go to this
                // instance, which callers read back through the Variable property.
                this.Variable.MakeSameAs(workingVariable);
                m_forEdit = true;
                _linksDbField.Value = workingVariable.DatabasePreview;
                // The type of an existing variable is fixed. The combo is disabled outright rather
                // than bound, so picking or clearing a database column cannot re-enable it.
                u_dataType.Enabled = false;
                _linksHexType.Value = workingVariable.Type == VariableType.Hex;

            }
            else
            {
                // Only for a new variable does the combo follow the database flag, staying locked
                // while a column supplies the type.
                u_dataType.DataBindings.Add("Enabled", _linksDbField, "ValueInverted");
            }
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// On load of the Dialog read the variable data into the controls
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserDefinedVariableEditDialog_Load(object sender, EventArgs e)
        {
            if (!DesignMode)
            {
               
                // SubString, Undefined and the controller's runtime types are never offered, so a
                // SubString variable gets no matching item and the selection stays empty.
                u_dataType.Items.Clear();
                // Enum.GetValues returns values ordered by their underlying numbers, so the combo
                // lists the types in that order, under resource names rather than enum names.
                foreach (VariableType value in Enum.GetValues(typeof(VariableType)))
                {
                    if (value != VariableType.Undefined)
                    {
                        string str = "";
                        switch (value)
                        {
                            case VariableType.SubString:
                            case VariableType.JobVariable:
                            case VariableType.InlineSubStringJobRuntime:
                                continue;
                            case VariableType.Integer:
                                str = Properties.Resources.Integer;
                                break;
                            case VariableType.Real:
                                str = Properties.Resources.Real;
                                break;
                            case VariableType.Alphanumeric:
                                str = Properties.Resources.Alphanumeric;
                                break;
                            case VariableType.Hex:
                                str = Properties.Resources.Hex;
                                break;   
                            case VariableType.Bitmap:
                                str = Properties.Resources.Bitmap;
                                break;
                            default: //default case, never hit, by design
                                str = value.ToString();
                                break;
                        }
                        // Each item is the display string itself. Load, SelectDataType and the
                        // type handler all match the selection against these same resource
                        // strings.
                        u_dataType.Items.Add(str);
                    }
                }
                #region selecteddatatype
                string selectedIndexText = "";
                switch (Variable.Type)
                {
                    case VariableType.Integer:
                        selectedIndexText = Properties.Resources.Integer;
                        break;
                    case VariableType.Real:
                        selectedIndexText = Properties.Resources.Real;
                        break;
                    case VariableType.Alphanumeric:
                        selectedIndexText = Properties.Resources.Alphanumeric;
                        break;
                    case VariableType.Bitmap:
                        selectedIndexText = Properties.Resources.Bitmap;
                        break;
                    case VariableType.Hex:
                        selectedIndexText = Properties.Resources.Hex;
                        break;
                    case VariableType.SubString:
                        selectedIndexText = Properties.Resources.SubString;
                        break;
                    default:
                        selectedIndexText = Variable.Type.ToString(); //default case, never hit, by design
                        break;
                }
                #endregion
                // LoadVariableData runs before the stored type is selected in the combo. The
                // handler that resets range and default is attached further down, after that
                // selection, so restoring the stored type does not overwrite the stored values.
                LoadVariableData();

                //populate the data type
                u_dataType.SelectedItem = selectedIndexText;
                // A hex default is stored as a number but shown as uppercase hex digits with no
                // prefix, so 255 becomes FF and 26 becomes 1A. The cast needs the stored default
                // to be a boxed int.
                if (Variable.Type == VariableType.Hex)
                {
                    u_defaultValue.Text = ((int)Variable.DefaultValue).ToString("X");
                }
                else
                {
                    u_defaultValue.Text = Variable.DefaultValue.ToString();
                }
                // Only VariableScope.Global checks the box; u_ok_Click maps an unchecked box back
                // to VariableScope.Job.
                u_global.Checked = Variable.Global == VariableScope.Global;

                u_name.Text = this.Variable.Name;
                // When the value differs, setting Checked raises CheckedChanged. That writes the
                // same flag back to Variable and runs LoadVariableData again.
                u_editableOnJobStartEnabled.Checked = Variable.EditableOnJobStart;
                if (!m_forEdit)
                {
                    // Only a new variable has its name selected, so typing replaces it.
                    u_name.SelectAll();
                }
                // Pre-checks the column whose name matches Variable.Name, not the text in the name
                // box.
                LoadDatabaseFields();

                //NOTE: The method needs to be assigned even when DataType.Enabled = false because BindingSource uses it when DataType is changed by Database Fields UI.
                u_dataType.SelectedIndexChanged += new EventHandler(u_dataType_SelectedIndexChanged);

                #region Hex Conversion
                // The result of variable in Hex and Decimal mode
                ShowHexValue(Variable);
                #endregion
            }
        }

        void LoadVariableData()
        {

            //populate the minium and maximum values

           

            u_minimum.Text = Variable.MinValue.ToString();
            // Range values use default ToString formatting. For Alphanumeric they are
            // character-length bounds, as the labels set in ShowHidePrompts say.
            u_maximum.Text = Variable.MaxValue.ToString();
            u_prompt.Text = Variable.Prompt;
            
         
            //based on the type of the variable, the controls for the minimum, maximum and prompt will be enabled
            //not bitmap for type
            u_editableOnJobStartEnabled.Enabled = Variable.Type != VariableType.Bitmap && Variable.Type != VariableType.Hex;

            //populate the default value
            //cannot use a bitmap as a default value for a bitmap
            u_defaultValue.Enabled = !(Variable.Type == VariableType.Bitmap);

            //force editable on job start if bitmap, never if hex
            if (Variable.Type == VariableType.Bitmap)
            {
                // Setting Checked here can raise CheckedChanged, which calls this method again. On
                // that second pass the value already matches, so no further event fires and the
                // recursion stops after one level.
                u_editableOnJobStartEnabled.Checked = true;
            }
            else if (Variable.Type == VariableType.Hex)
            {
                // With the flag forced off, a hex variable never shows the prompt and range boxes.
                u_editableOnJobStartEnabled.Checked = false;

            }

            //Set the label depending on the type selected
            ShowHidePrompts();

        }

        /// <summary>
        /// Load the database fields information if details are present in database and table. 
        /// Add the value to Drop Down of the Variable name name
        /// </summary>
        private void LoadDatabaseFields()
        {
            // If the preview connection, its connection string or its table name is missing, the
            // column list is left untouched and no error is shown.
            if (GarvarenEnvironment.Current.PreviewDBConnection == null || string.IsNullOrEmpty(GarvarenEnvironment.Current.PreviewDBConnection.ConnectionString) || string.IsNullOrEmpty(GarvarenEnvironment.Current.PreviewDBConnection.TableName))
            {
                //no need to load database fields
                return;
            }

            try
            {
                // Earlier column buttons sit at the front of the list. Removing from index 0 stops
                // at the separator, the first item without a ColumnInfo tag, so reloading does not
                // duplicate them.
                while (btnDBFields.DropDownItems[0] != null && btnDBFields.DropDownItems[0].Tag is ColumnInfo)
                {
                    btnDBFields.DropDownItems.RemoveAt(0);
                }

                IConnectionBuilder builder = PreviewDBHelper.Current.Builder;
                List<ColumnInfo> columns = builder.GetColumns(GarvarenEnvironment.Current.PreviewDBConnection.TableName);

                // When editing an existing variable we are filtering out Incompatible database columns - having different dataType than the Variable type
                if (m_forEdit)
                {
                    // Compares the raw type from ConvertFromDatabaseType, not the widened one from
                    // DbTypeToGarvarenType. Only columns reported exactly as int, double or string
                    // survive, and Hex or Bitmap variables get no columns at all.
                    columns = columns.FindAll(delegate(ColumnInfo item)
                    {
                        Type garvarenType = builder.ConvertFromDatabaseType(item.DATA_TYPE);
                        if ((garvarenType == typeof(int) && Variable.Type == VariableType.Integer) ||
                            (garvarenType == typeof(double) && Variable.Type == VariableType.Real) ||
                            (garvarenType == typeof(string) && Variable.Type == VariableType.Alphanumeric))
                        {
                            return true;
                        }
                        return false;
                    });
                }

                // Matches names made only of ASCII letters, digits and underscore, which is
                // stricter than ValidateData's check. Columns that fail it are skipped, as are
                // columns whose type conversion throws.
                Regex objNotPattern = new Regex("^[a-zA-Z0-9_]*$");
                int field = -1;
                foreach (ColumnInfo column in columns)
                {
                    Type garvarenType;
                    if (objNotPattern.IsMatch(column.COLUMN_NAME) && DbTypeToGarvarenType(column.DATA_TYPE, out garvarenType))
                    {
                        // Pre-incrementing field puts the columns at positions 0, 1, 2 and so on,
                        // in column order ahead of the separator and the disable item.
                        btnDBFields.DropDownItems.Insert(++field, new ToolStripButton(column.COLUMN_NAME));
                        ToolStripButton item = btnDBFields.DropDownItems[field] as ToolStripButton;
                        item.Tag = column;
                        item.DisplayStyle = ToolStripItemDisplayStyle.Text;
                        // CheckOnClick lets a clicked button toggle itself, and
                        // btnDBFields_DropDownItemClicked clears the others.
                        item.CheckOnClick = true;
                        if (item.Text == Variable.Name)
                        {
                            item.Checked = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading columns is logged under an empty Guid, and the user
                // may then choose to delete the preview connection.
                EventManager.FireEvent(Guid.Empty, new LogMessageToGUIEvent(GUILogType.LOG_LEVEL_ERROR, "Database", ex.Message));
                if (GARVARENMessageBox.ShowGARVARENMessageBox(Garvaren.Management.Properties.Resources.IDS_DB_REMOVE_CONNECTION, Garvaren.Management.Properties.Resources.IDS_DB_ERROR, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    Garvaren.Management.GarvarenManager.Current.DeleteDatabaseConnection();
                }
            }
        }

        /// <summary>
        /// Store the value in the Prompt Label for different type selected
        /// </summary>
        private void ShowHidePrompts()
        {
            // Bitmap keeps the labels from the previous type; its range boxes are disabled below.
            switch (Variable.Type)
            {
                case VariableType.Alphanumeric:
                    u_minimumLabel.Text = Garvaren.Management.Properties.Resources.IDS_MINIMUM_AS_CHARACTERS;
                    u_maximumLabel.Text = Garvaren.Management.Properties.Resources.IDS_MAXIMUM_AS_CHARACTER;
                    break;
                case VariableType.Integer:
                    u_minimumLabel.Text = Garvaren.Management.Properties.Resources.IDS_MINIMUM_AS_VALUE;
                    u_maximumLabel.Text = Garvaren.Management.Properties.Resources.IDS_MAXIMUM_AS_VALUE;
                    break;
                case VariableType.Real:
                    u_minimumLabel.Text = Garvaren.Management.Properties.Resources.IDS_MINIMUM_AS_VALUE;
                    u_maximumLabel.Text = Garvaren.Management.Properties.Resources.IDS_MAXIMUM_AS_VALUE;
                    break;
                case VariableType.Hex:
                    u_minimumLabel.Text = Garvaren.Management.Properties.Resources.IDS_MINIMUM_AS_VALUE;
                    u_maximumLabel.Text = Garvaren.Management.Properties.Resources.IDS_MAXIMUM_AS_VALUE;
                    break;
                case VariableType.Bitmap:
                    //do nothing
                    break;
            }
            //show or hide prompt based on type and whether the editableOnJobStart is enabled
            bool enabled = Variable.Type == VariableType.Bitmap || Variable.Type == VariableType.Hex ? false : true;
            // These enabled states override the ones LoadVariableData set just before this call.
            u_editableOnJobStartEnabled.Enabled = enabled;
            u_prompt.Enabled = enabled;
            u_maximum.Enabled = enabled;
            u_minimum.Enabled = enabled;


            // For the IXVEVO OEM the job-start group is always hidden, whatever the variable's
            // setting.
            if (Variable.EditableOnJobStart && GarvarenEnvironment.Current.Oem != Oem.OEM_HP)
            {
                // The prompt and range controls show only while the variable is editable on job
                // start. A hex variable has that flag forced off, so it never shows them.
                u_promptLabel.Show();
                u_prompt.Show();
                u_maximum.Show();
                u_maximumLabel.Show();
                u_minimum.Show();
                u_minimumLabel.Show();
            }
            else
            {
                u_promptLabel.Hide();
                u_prompt.Hide();
                u_maximum.Hide();
                u_maximumLabel.Hide();
                u_minimum.Hide();
                u_minimumLabel.Hide();
            }

            // This second check also hides the checkbox itself, on top of the prompt and range
            // controls hidden above.
            if (GarvarenEnvironment.Current.Oem == Oem.OEM_HP)
            {
                u_editableOnJobStartEnabled.Hide();
                u_editableOnJobStartGroupBox.Hide();
            }
        }

        /// <summary>
        /// Validate the entered data
        /// </summary>
        /// <returns></returns>
        private bool ValidateData()
        {
            // Returns false after showing a message. The character check stops at the first bad
            // character, but the duplicate check shows its message once for each other variable
            // with that name.
            bool retVal = true;

            // Check if the name contains illegal characters
            for (int i = 0; i < u_name.TextLength; ++i)
            {
                // char.IsLetterOrDigit accepts letters and digits in any script. For example,
                // job_1 passes and job-1 fails on the hyphen. An empty name passes this loop.
                char c = u_name.Text[i];
                if (!(char.IsLetterOrDigit(c) || c == '_'))
                {
                    GARVARENMessageBox.ShowGARVARENMessageBox(Garvaren.Management.Properties.Resources.IDS_INVALID_CHARACTERS);
                    return false;
                }
            }

            // Whether the variable's Id is already registered decides between the edit check and
            // the new-variable check, whatever m_forEdit says.
            if (Garvaren.Variables.VariableManager.Current.Contains(Variable.Id))
            {
                // Edit existing variable, check if variable with same name exists
                List<IVariable> allVariables = Garvaren.Variables.VariableManager.Current.VariablesByName(u_name.Text);

                foreach (IVariable variable in allVariables)
                {
                    // The variable's own entry is skipped, so keeping an existing name is allowed.
                    if (variable.Id != Variable.Id)
                    {
                        retVal = false;
                        GARVARENMessageBox.ShowGARVARENMessageBox(Garvaren.Management.Properties.Resources.IDS_VARIABLES_NAME_IS_ALREADY_USED);
                        u_name.Focus();
                    }
                }
            }
            else
            {
                // Check if a variable with the same name already exists
                retVal = !Garvaren.Variables.VariableManager.Current.Contains(u_name.Text);
                // For a new variable, Contains is called with the name text, so any registered
                // variable with that name blocks it.
                if (!retVal)
                {
                    u_name.SelectAll();
                    GARVARENMessageBox.ShowGARVARENMessageBox(Garvaren.Management.Properties.Resources.IDS_VARIABLES_NAME_IS_ALREADY_USED);
                    u_name.Focus();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Click event of the OK button to close the dialog. Performs validations
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void u_ok_Click(object sender, EventArgs e)
        {
            bool okToClose = true;

            // The name is checked before any field is written; if it fails, the variable is left
            // untouched.
            okToClose = ValidateData();

            if (okToClose)
            {
                // From here on, the scope, name and prompt are written even if the range check
                // below fails and the dialog stays open.
                Variable.Global = u_global.Checked ? VariableScope.Global : VariableScope.Job;
                Variable.Name = u_name.Text;
                Variable.Prompt = u_prompt.Text;

                //check minimum and maximum values, if enabled
                bool minSuccessfulParse = true;
                bool maxSuccessfulParse = true;
                bool defaultSuccessfulParse = true;

                // The numeric branches parse all three boxes but check the range and default only
                // while the job-start box is checked. Otherwise the parsed values are stored as
                // they are, which is 0 for any text that does not parse.
                switch (Variable.Type)
                {
                    case VariableType.Integer:
                        int min = 0;
                        int max = 0;
                        int defaultVal = 0;
                        //valid input as well as a valid range
                        minSuccessfulParse = int.TryParse(u_minimum.Text, out min);
                        maxSuccessfulParse = int.TryParse(u_maximum.Text, out max);
                        defaultSuccessfulParse = int.TryParse(u_defaultValue.Text, out defaultVal);

                        if (!u_editableOnJobStartEnabled.Checked)
                        {
                            okToClose = true;
                        }
                        else if (!maxSuccessfulParse || !minSuccessfulParse || max < min)
                        {
                            // Example: min 1 and max 10 pass this check, and a default of 11 then
                            // fails the next one with the out-of-range message.
                            GARVARENMessageBox.ShowGARVARENMessageBox(Garvaren.Management.Properties.Resources.IDS_VARIABLES_INVALID_RANGE);
                            okToClose = false;
                        }
                        else if (!defaultSuccessfulParse || defaultVal < min || defaultVal > max)
                        {
                            GARVARENMessageBox.ShowGARVARENMessageBox(Garvaren.Management.Properties.Resources.IDS_VARIABLES_DEFAULT_OUT_OR_RANGE);
                            okToClose = false;
                        }

                        if (okToClose)
                        {
                            Variable.MinValue = min;
                            Variable.MaxValue = max;
                            Variable.DefaultValue = defaultVal;
                        }
                        break;
                    case VariableType.Real:
                        double minDouble = 0.0;
                        double maxDouble = 0.0;
                        double defaultValDouble = 0.0;
                        //valid input as well as a valid range
                        minSuccessfulParse = double.TryParse(u_minimum.Text, out minDouble);
                        maxSuccessfulParse = double.TryParse(u_maximum.Text, out maxDouble);
                        defaultSuccessfulParse = double.TryParse(u_defaultValue.Text, out defaultValDouble);

                        if (!u_editableOnJobStartEnabled.Checked)
                        {
                            okToClose = true;
                        }
                        else if (!maxSuccessfulParse || !minSuccessfulParse || maxDouble < minDouble)
                        {
                            GARVARENMessageBox.ShowGARVARENMessageBox(Garvaren.Management.Properties.Resources.IDS_VARIABLES_INVALID_RANGE);
                            okToClose = false;
                        }
                        else if (!defaultSuccessfulParse || defaultValDouble < minDouble || defaultValDouble > maxDouble)
                        {
                            // Same rules as Integer, but with doubles. For example, min -5, max 5
                            // and default 7.5 fail here on the default.
                            GARVARENMessageBox.ShowGARVARENMessageBox(Garvaren.Management.Properties.Resources.IDS_VARIABLES_DEFAULT_OUT_OR_RANGE);
                            okToClose = false;
                        }

                        if (okToClose)
                        {
                            Variable.MinValue = minDouble;
                            Variable.MaxValue = maxDouble;
                            Variable.DefaultValue = defaultValDouble;
                        }
                        break;
                    case VariableType.Alphanumeric:
                        int minNum = 0;
                        int maxNum = 0;
                        //valid input as well as a valid range
                        minSuccessfulParse = int.TryParse(u_minimum.Text, out minNum);
                        maxSuccessfulParse = int.TryParse(u_maximum.Text, out maxNum);
                        // The default is not parsed; only its length is checked against the range.
                        string defaultValue = u_defaultValue.Text;

                        if (!u_editableOnJobStartEnabled.Checked)
                        {
                            okToClose = true;
                        }
                        else if (maxNum < minNum || minNum <= 0)
                        {
                            // Besides the order check, the minimum length must be at least 1.
                            GARVARENMessageBox.ShowGARVARENMessageBox(Garvaren.Management.Properties.Resources.IDS_VARIABLES_INVALID_RANGE);
                            okToClose = false;
                        }
                        else if (defaultValue.Length < minNum || defaultValue.Length > maxNum)
                        {
                            // Example: min 2 and max 5 accept abc (3 characters) and reject abcdef
                            // (6).
                            GARVARENMessageBox.ShowGARVARENMessageBox(Garvaren.Management.Properties.Resources.IDS_VARIABLES_DEFAULT_OUT_OR_RANGE);
                            okToClose = false;
                        }

                        if (okToClose)
                        {
                            Variable.MinValue = minNum;
                            Variable.MaxValue = maxNum;
                            Variable.DefaultValue = u_defaultValue.Text;
                        }
                        break;
                    case VariableType.Hex:
                        // Hex ignores the range boxes and always stores 0 to 255, before the
                        // default is even checked.
                        Variable.MinValue = 0;
                        Variable.MaxValue = 255;
                        int defVal = 0;

                        try
                        {
                            //Valid input as well as a valid range
                            defVal = Convert.ToInt32(u_defaultValue.Text, 16);

                        }
                        catch
                        {
                            // Convert.ToInt32 with base 16 throws on text that is not valid hex,
                            // and any exception marks the default invalid.
                            defaultSuccessfulParse = false;
                        }

                        // Examples: FF gives 255 and passes, and 100 gives 256 and fails. FFFFFFFF
                        // gives -1, because base-16 conversion reads the bits as a signed int, so
                        // it fails the lower bound.
                        if (!defaultSuccessfulParse || (defVal < 0 || defVal > 255))
                        {
                            GARVARENMessageBox.ShowGARVARENMessageBox(Garvaren.Management.Properties.Resources.IDS_VARIABLES_DEFAULT_OUT_OR_RANGE);
                            okToClose = false;
                        }
                        if (okToClose)
                        {
                            Variable.DefaultValue = defVal;
                        }
                        break;
                    case VariableType.Bitmap:
                        // Bitmap has nothing to validate, so okToClose stays true and fixed empty
                        // values are stored.
                        Variable.MinValue = 0;
                        Variable.MaxValue = 0;
                        Variable.DefaultValue = "";
                        break;
                }

                if (okToClose)
                {
                    Variable.Prompt = u_prompt.Text;
                    Variable.EditableOnJobStart = u_editableOnJobStartEnabled.Checked;
                    Variable.LastEditTime = DateTime.Now;
                    // Records whether a database column supplies the variable.
                    Variable.DatabasePreview = _linksDbField.Value;
                    // The job-start value starts as the default that was just stored.
                    Variable.ValueOnJobStart = Variable.DefaultValue;

                    // DialogResult is set before Close so that ShowDialog returns OK.
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    // Clearing DialogResult keeps the dialog open.
                    DialogResult = DialogResult.None;
                    // Focus moves to the minimum box whichever field failed.
                    u_minimum.Focus();
                }
            }
            else
            {
                // The name check failed, and its message has already been shown.
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Click event of the Cancel button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void u_cancel_Click(object sender, EventArgs e)
        {
            // The designer also gives the button DialogResult.Cancel; Close makes ShowDialog
            // return it.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Store the editable on job start state and reload the controls.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void u_editableOnJobStartEnabled_CheckedChanged(object sender, EventArgs e)
        {
            // The flag is stored before the reload because ShowHidePrompts reads
            // Variable.EditableOnJobStart, not the checkbox, to decide visibility.
            Variable.EditableOnJobStart = u_editableOnJobStartEnabled.Checked;
            LoadVariableData();
        }

        /// <summary>
        /// Set the variable type and its default range from the selected data type
        /// </summary>
        private void u_dataType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is null when nothing is selected, for example for a SubString variable,
            // which has no item in the list. In that case nothing changes.
            if (u_dataType.SelectedItem != null)
            {
                //set the data type based on what is selected
                string selectedDataType = (string)u_dataType.SelectedItem;
                // Matching uses the same resource strings the Load loop added. Any other text maps
                // to Undefined, which the switch below gives no defaults.
                if (selectedDataType == Properties.Resources.Integer)
                {
                    Variable.Type = VariableType.Integer;
                }
                else if (selectedDataType == Properties.Resources.Real)
                {
                    Variable.Type = VariableType.Real;
                }
                else if (selectedDataType == Properties.Resources.Alphanumeric)
                {
                    Variable.Type = VariableType.Alphanumeric;
                }
                else if (selectedDataType == Properties.Resources.Bitmap)
                {
                    Variable.Type = VariableType.Bitmap;
                }
                else if (selectedDataType == Properties.Resources.Hex)
                {
                    Variable.Type = VariableType.Hex;
                }
                else
                {
                    Variable.Type = VariableType.Undefined;
                }

                // Every type change resets range and default to fixed per-type values and drops
                // what the variable held. For example, Real gets -1000000.0 to 1000000.0 with a
                // default of 0.0.
                switch (Variable.Type)
                {
                    case VariableType.Integer:
                        Variable.MinValue = int.MinValue;
                        Variable.MaxValue = int.MaxValue;
                        Variable.DefaultValue = 0;
                        Variable.CompiledDefaultValue = 0;
                        break;
                    case VariableType.Real:
                        Variable.MinValue = -1000000.0;
                        Variable.MaxValue = 1000000.0;
                        Variable.DefaultValue = 0.0;
                        Variable.CompiledDefaultValue = 0.0;
                        break;
                    case VariableType.Alphanumeric:
                        Variable.MinValue = 1;
                        Variable.MaxValue = 256;
                        Variable.DefaultValue = "";
                        Variable.CompiledDefaultValue = "";
                        break;
                    case VariableType.Hex:
                        Variable.MinValue = 0;
                        Variable.MaxValue = 255;
                        Variable.DefaultValue = 0;
                        Variable.CompiledDefaultValue = 0;
                        break;
                    case VariableType.Bitmap:
                        //bitmap not supported at this time
                        Variable.MinValue = 0;
                        Variable.MaxValue = 0;
                        Variable.DefaultValue = "";
                        Variable.CompiledDefaultValue = "";
                        // Bitmap also clears the prompt and forces job-start editing, and
                        // LoadVariableData then checks the box to match.
                        Variable.Prompt = "";

                        //Always EOS for bitmap
                        Variable.EditableOnJobStart = true;
                        break;
                }
                //reload all the variable data
                _linksHexType.Value = Variable.Type == VariableType.Hex;
                // LoadVariableData refreshes the min, max and prompt boxes but not the default
                // box, so u_defaultValue keeps its previous text. The hex flag set just above
                // shows or hides the decimal label pair.
                LoadVariableData();
            }
        }

        /// <summary>
        /// Validate the number/alphabet pressed for variable name
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void u_name_KeyDown(object sender, KeyEventArgs e)
        {

            // Only key codes are tested, so Shift with a letter or digit still passes. OemMinus is
            // let through so an underscore can be typed. Pasted text skips this handler, and
            // ValidateData checks the name again either way.
            if ((e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z) ||
                (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9) ||
                (e.KeyCode == Keys.Back) ||
                (e.KeyCode == Keys.Left) ||
                (e.KeyCode == Keys.Right) ||
                (e.KeyCode == Keys.Tab) ||
                (e.KeyCode == Keys.Shift) ||
                (e.KeyCode == Keys.ShiftKey) ||
                (e.KeyCode == Keys.Enter) ||
                (e.KeyCode == Keys.Return) ||
                (e.KeyCode == Keys.Escape) ||
                (e.KeyCode == Keys.Home) ||
                (e.KeyCode == Keys.End) ||
                (e.KeyCode == Keys.ControlKey) ||
                (e.KeyCode == Keys.Control) ||
                (e.KeyCode == Keys.OemMinus) ||
                (e.KeyCode == Keys.Delete) ||
                (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9))
            {
                e.SuppressKeyPress = false;
            }
            else
            {
                // SuppressKeyPress also blocks the matching KeyPress, so characters such as space
                // never reach the box.
                e.SuppressKeyPress = true;
            }
        }

        # region DbField Features
        /// <summary>
        /// On selection of the DB Field assign value to Variable after validation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDBFields_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Only column buttons carry a ColumnInfo tag. The separator and the disable item are
            // ignored here; the disable item has its own Click handler.
            if (e.ClickedItem.Tag is ColumnInfo)
            {
                Type garvarenType;

                // Uncheck other Db items
                foreach (ToolStripItem dbField in btnDBFields.DropDownItems)
                {
                    // Keeps at most one column checked and leaves the clicked button's state to
                    // CheckOnClick.
                    if ((dbField is ToolStripButton) && (dbField != e.ClickedItem))
                    {
                        (dbField as ToolStripButton).Checked = false;
                    }
                }

                // Select valid variable type if the DbField is being used. Otherwise set it the Variable Type to Alphanumeric if the DbField is null. 
                _linksDbField.Value = true;
                // The return value is ignored: on failure garvarenType is null and the column falls
                // through to Alpha.
                DbTypeToGarvarenType((e.ClickedItem.Tag as ColumnInfo).DATA_TYPE, out garvarenType);
                // SelectDataType changes the combo's selection, which runs
                // u_dataType_SelectedIndexChanged and resets range and default for the mapped
                // type. For example, a column the builder reports as short maps to int and selects
                // Integer, while one reported as long maps to string and selects Alphanumeric.
                if (garvarenType == typeof(int))
                {
                    SelectDataType(VariableType.Integer);
                }
                else if (garvarenType == typeof(double))
                {
                    SelectDataType(VariableType.Real);
                }
                else if (garvarenType == typeof(Bitmap))
                {
                    SelectDataType(VariableType.Bitmap);
                }
                else
                {
                    SelectDataType(VariableType.Alphanumeric);
                }

                // The column name becomes the variable name. The bound name box stays disabled
                // while a column is in use, so this text cannot be typed over.
                u_name.Text = e.ClickedItem.Text;
                u_name.Focus();
                u_name.SelectAll();
            }
        }

        /// <summary>
        /// Select the databind data type based on the type recived from the Database
        /// </summary>
        /// <param name="variableType"></param>
        private void SelectDataType(VariableType variableType)
        {
            // A type with no branch here, such as SubString, leaves the selection unchanged.
            if (variableType == VariableType.Integer)
            {
                u_dataType.SelectedItem = Properties.Resources.Integer;
            }
            if (variableType == VariableType.Real)
            {
                u_dataType.SelectedItem = Properties.Resources.Real;
            }
            if (variableType == VariableType.Alphanumeric)
            {
                u_dataType.SelectedItem = Properties.Resources.Alphanumeric;
            }
            if (variableType == VariableType.Hex)
            {
                u_dataType.SelectedItem = Properties.Resources.Hex;
            }
            if (variableType == VariableType.Bitmap)
            {
                u_dataType.SelectedItem = Properties.Resources.Bitmap;
            }
        }

        /// <summary>
        /// Check for the Database connection type is supported for GARVAREN. Options are int, double, Drawing Bitmap. Otherwise return it as String type
        /// </summary>
        /// <param name="dbDataType"></param>
        /// <param name="garvarenType"></param>
        /// <returns></returns>
        private bool DbTypeToGarvarenType(string dbDataType, out Type garvarenType)
        {
            try
            {
                // Types reported by the builder are widened as follows: short, int, ushort and
                // byte become int; float and double become double; Bitmap stays Bitmap; anything
                // else, such as long or decimal, becomes string.
                Type type = PreviewDBHelper.Current.Builder.ConvertFromDatabaseType(dbDataType);
                if (type == typeof(short) || type == typeof(int) || type == typeof(ushort) || type == typeof(byte))
                {
                    garvarenType = typeof(int);
                }
                else if (type == typeof(float) || type == typeof(double))
                {
                    garvarenType = typeof(double);
                }
                else if (type == typeof(Bitmap))
                {
                    garvarenType = typeof(Bitmap);
                }
                else
                {
                    garvarenType = typeof(string);
                }
                return true;
            }
            catch (Exception)
            {
                garvarenType = null;
                // Returns false with a null type only when the builder throws.
                return false;
            }
        }

        /// <summary>
        /// Function to clear state of Database checkbox.
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">EventArgs e</param>
        private void mnuDisableUsingDBFields_Click(object sender, EventArgs e)
        {
            // Clearing the flag re-enables the name box, and for a new variable also the type
            // combo, through the bindings. The current name and type stay as they are.
            _linksDbField.Value = false;

            // Uncheck other Db items
            foreach (ToolStripItem dbField in btnDBFields.DropDownItems)
            {
                // Unchecks every column button, leaving no column marked as used.
                if ((dbField is ToolStripButton))
                {
                    (dbField as ToolStripButton).Checked = false;
                }
            }
        }
        #endregion


        #region Hex Convertion
        /// <summary>
        /// For a Hex variable, shows the decimal value of the default text; for example, 1A gives
        /// 26. Text that does not parse leaves the label as it was. HexNumber allows leading and
        /// trailing white space but no 0x prefix.
        /// </summary>
        private void ShowHexValue(Variable var)
        {
            // To convert Hex Value into Decimal Value. This conversion is helpful while matching the results on Host Side            

            if (var.Type == VariableType.Hex)
            {
                int iDecimalValue;
                // With int and HexNumber, FFFFFFFF parses to -1 here, the same value u_ok_Click
                // rejects.
                if (int.TryParse(u_defaultValue.Text, System.Globalization.NumberStyles.HexNumber, null, out iDecimalValue))
                    lblDecValue.Text = iDecimalValue.ToString();
            }
            else
            {
                lblDecValue.Text = "";
            }


        }

        /// <summary>
        /// Show decimal value of initial Data Value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void u_defaultValue_TextChanged(object sender, EventArgs e)
        {
            // Runs on every text change, so the decimal label follows the typing.
            ShowHexValue(Variable);
        }

        /// <summary>
        /// Validate the Control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VariableValue_Validating(object sender, CancelEventArgs e)
        {
            // Shared by the default, minimum and maximum boxes. Only Integer and Real are checked,
            // so Alphanumeric, Hex and Bitmap input always passes. Cancelling keeps focus in the
            // box until its text parses; 12a in an Integer box is an example that fails.
            TextBox textBox = sender as TextBox;
            switch (this.Variable.Type)
            {
                case VariableType.Integer:
                    int value;
                    if (!Int32.TryParse(textBox.Text, out value))
                    {
                        e.Cancel = true;
                    }
                    break;
                case VariableType.Real:
                    double valuedouble;
                    if (!Double.TryParse(textBox.Text, out valuedouble))
                    {
                        e.Cancel = true;
                    }
                    break;

            }
            if (e.Cancel)
            {
                // The same out-of-range message is shown for any parse failure, including a bad
                // minimum or maximum.
                GARVARENMessageBox.ShowGARVARENMessageBox(Garvaren.Management.Properties.Resources.IDS_VARIABLES_DEFAULT_OUT_OR_RANGE);
            }
        }
        #endregion

        #endregion

    }
}
