/*
 * Dialog that lists user-defined variables and lets the user add, edit, delete and reorder them by
 * working directly on the global and job collections of VariableManager.Current. Edits reach those
 * collections at once. After each change ReloadVariables makes the list control show the
 * collections again. OK saves them through GarvarenManager and records the selected variable.
 * Cancel reloads both collections from their files to discard the edits. Reordering works only on
 * job variables.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Garvaren.Variables;
using Garvaren.Interface.Enums;

using Garvaren.Management.UI.Controls;

namespace Garvaren.Management.UI
{
	public partial class UserDefinedVariableManagement : GARVARENBaseDialog
	{
		#region Attributes

		/// <summary>
		/// Cancel reloads job variables from this path joined with the job variable file name; a
		/// null or empty path skips that reload.
		/// </summary>
		private string m_jobPath;
		/// <summary>
		/// Set only by the OK handler, so it stays null after Cancel.
		/// </summary>
		private Interface.IVariable m_selectedVariable;
		
		#endregion

		#region Properties

		public Interface.IVariable SelectedVariable
		{
			get { return m_selectedVariable; }
		}
		
		/// <summary>
		/// Defaults to true, so edit dialogs open with the global option disabled unless a caller
		/// sets this to false.
		/// </summary>
		private Boolean m_disableGlobalVariable=true;
		public Boolean disableGlobalVariable
		{
			set { m_disableGlobalVariable = value; }
			get { return m_disableGlobalVariable; }
		}

		
		#endregion

		#region ... Constructor & Destructor ...

        protected override void Dispose(bool disposing)
        {
            // Load attaches the double-click handler only outside design mode, so detaching here
            // uses the same test.
            if (!DesignMode)
            {
                u_variableListControl.DoubleClickPress -= new EventHandler(u_variableListControl_DoubleClick);
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// True only when the current process is named devenv; inside this class it replaces the
        /// inherited DesignMode check.
        /// </summary>
        public bool DesignMode
        {
            get
            {
                return System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("devenv");
            }
        }
        public UserDefinedVariableManagement(string jobPath)
		{
			InitializeComponent();

			m_jobPath = jobPath;
			m_selectedVariable = null;
		}

        /// <summary>
        /// Besides limiting the shown types, this sets the menu items. The substring item is
        /// enabled only when SubString is among the types, and the new-variable item only when it
        /// is not. For example, Integer | SubString enables mnuNewSubstring and disables
        /// mnuNewVariable.
        /// </summary>
        public UserDefinedVariableManagement(string jobPath,VariableType variableTypes)
        {
            InitializeComponent();
            m_jobPath = jobPath;
            m_selectedVariable = null;
            u_variableListControl.ViewableVariableTypes = variableTypes;
            mnuNewSubstring.Enabled = (variableTypes & VariableType.SubString) != 0;            
            mnuNewVariable.Enabled = (variableTypes & VariableType.SubString) == 0;
        }

		#endregion

		#region ... Private Methods ...

		private void ReloadVariables()
		{
			u_variableListControl.ReloadVariables();
		}

        #endregion
        /// <summary>
        /// The double-click handler is attached here rather than in the constructor, and only
        /// outside design mode.
        /// </summary>
        private void UserDefinedVariableManagement_Load(object sender, EventArgs e)
        {
            if (!DesignMode)
            {
                ReloadVariables();
                u_variableListControl.DoubleClickPress += new EventHandler(u_variableListControl_DoubleClick);
            }
        }

        private void u_ok_Click(object sender, EventArgs e)
        {
            // Saving happens in every case. The result is OK only when the selected variable
            // exists and is valid; otherwise it is None.
            GarvarenManager.Current.SaveVariables(m_jobPath);
            m_selectedVariable = u_variableListControl.GetSelectedItem();

            if (m_selectedVariable != null && m_selectedVariable.IsValid())
            {
                DialogResult = DialogResult.OK;
            }
            else
            {
                DialogResult = DialogResult.None;
            }

            Close();
        }

        private void u_cancel_Click(object sender, EventArgs e)
        {
            //Restore variables
            VariableManager.Current.LoadGlobalVariables(GarvarenEnvironment.Current.GlobalVariablesPath);
            if (!String.IsNullOrEmpty(m_jobPath))
            {
                // LoadJobVariables fills this ref flag, and this method ignores it.
                bool tempb = false;
                VariableManager.Current.LoadJobVariables(m_jobPath + GarvarenEnvironment.Current.JobVariableFileName, ref tempb);
            }

            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Opens the dialog that matches the selected variable's type. A change is applied only
        /// when that dialog returns OK with a variable, and nothing happens when no variable is
        /// selected.
        /// </summary>
        private void EditVariable()
        {
			Variable selectedVariable = u_variableListControl.GetSelectedItem();
            Variable variable = null;

            if(selectedVariable != null)
            {
				if (selectedVariable.Type == Interface.Enums.VariableType.SubString)
				{
					SubstringEditDialog substringEditDialog = new SubstringEditDialog(selectedVariable,VariableManager.Current,m_jobPath);
					if (substringEditDialog.ShowDialog() == DialogResult.OK)
					{
                        variable = substringEditDialog.Variable;
					}
				}
                else
			    {
					UserDefinedVariableEditDialog userVariableEditDialog = new UserDefinedVariableEditDialog(selectedVariable);
					userVariableEditDialog.enableGlobalVariable(!m_disableGlobalVariable);
					if (userVariableEditDialog.ShowDialog() == DialogResult.OK)
					{
						variable = userVariableEditDialog.Variable;
					}
				}
				if (variable != null)
				{
                    // These 3 blocks must be updated as a unit so that containers are never out of sync.
                    // If the user changes the variable to global while editing then copied global
                    // variable will be updated and be correct but job variable container would not be.
                    if (selectedVariable.Global == Interface.Enums.VariableScope.Global)
                    {
                        // Removal uses the scope from before the edit. A global variable is also
                        // removed from the job collection when one there has the same Id.
                        VariableManager.Current.GlobalVariables.Remove(selectedVariable);
                        if (VariableManager.Current.JobVariables.Contains(selectedVariable.Id))
                        {
                            VariableManager.Current.JobVariables.Remove(selectedVariable);
                        }
                    }
                    else
                    {
                        VariableManager.Current.JobVariables.Remove(selectedVariable);
                    }

					// After this copy, Global holds the edited scope. A job variable switched to
					// global is therefore removed from JobVariables and then added to
					// GlobalVariables. The object added is the dialog's variable, not
					// selectedVariable.
					selectedVariable.MakeSameAs(variable);

                    if (selectedVariable.Global == Interface.Enums.VariableScope.Global)
                    {
                        VariableManager.Current.GlobalVariables.Add(variable);
                    }
                    else
                    {
                        VariableManager.Current.JobVariables.Add(variable);
                    }
                    ReloadVariables();
				}
            }
        }

        private void u_editVariable_Click(object sender, EventArgs e)
        {
            EditVariable();
        }

        private void u_deleteVariable_Click(object sender, EventArgs e)
        {
            Variable selectedVariable = u_variableListControl.GetSelectedItem();

            if (selectedVariable != null)
            {
                // A global variable is removed from both collections. Remove on JobVariables runs
                // for every scope.
                if (selectedVariable.Global==Interface.Enums.VariableScope.Global)
                {
                    VariableManager.Current.GlobalVariables.Remove(selectedVariable);
                }
                VariableManager.Current.JobVariables.Remove(selectedVariable);
                ReloadVariables();
            }
        }

        void u_variableListControl_DoubleClick(object sender, EventArgs e)
        {
            EditVariable();
        }

        private void mnuNewVariable_Click(object sender, EventArgs e)
        {
            // Passing null opens the dialog for a new variable.
            UserDefinedVariableEditDialog userVariableEditDialog = new UserDefinedVariableEditDialog(null);
			userVariableEditDialog.enableGlobalVariable(!m_disableGlobalVariable);
			
			if (userVariableEditDialog.ShowDialog() == DialogResult.OK)
			{
				Variable variable = userVariableEditDialog.Variable;

                // The scope chosen in the dialog decides which collection receives the new
                // variable.
                if (variable.Global == Interface.Enums.VariableScope.Global)
                {
                    VariableManager.Current.GlobalVariables.Add(variable);
                }
                else
                {
                    VariableManager.Current.JobVariables.Add(variable);
                }

				ReloadVariables();
			}
            // The dialog is disposed here whether or not the user accepted it.
            userVariableEditDialog.Dispose();
            userVariableEditDialog = null;
		}

        private void mnuNewSubstring_Click(object sender, EventArgs e)
        {
			// Unlike the new-variable dialog, this one receives the manager and the job path, and
			// the global option setting does not apply to it.
			SubstringEditDialog substringEditDialog = new SubstringEditDialog(null,VariableManager.Current,m_jobPath);
			if (substringEditDialog.ShowDialog() == DialogResult.OK)
        	{
				Variable variable = substringEditDialog.Variable;

                if (variable.Global == Interface.Enums.VariableScope.Global)
                {
                    VariableManager.Current.GlobalVariables.Add(variable);
                }
                else
                {
                    VariableManager.Current.JobVariables.Add(variable);
                }

				ReloadVariables();
        	}
        }

        private void u_variableListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            
            // With nothing selected the buttons keep their previous enabled state.
            ListViewGroup group = u_variableListControl.GetSelectedItemGroup();
            if (group == null)
            {
                return;
            }

            
            // Only items in the job variable group can be moved up or down.
            if("Group_JobVar"==group.Name)
            {
                u_MoveUp.Enabled = true;
                u_MoveDown.Enabled = true ;
            }
            else
            {
                u_MoveUp.Enabled = false ;
                u_MoveDown.Enabled = false ;
            }
        }

        private void u_MoveDown_Click(object sender, EventArgs e)
        {
            ListViewGroup group = u_variableListControl.GetSelectedItemGroup();
            if (group == null)
            {
                return ;
            }

            // Repeats the group test because the buttons may still be enabled from an earlier
            // selection.
            if ("Group_JobVar" != group.Name)
            {
                return ;
            }

            Variable selectedVariable = u_variableListControl.GetSelectedItem();

            if (selectedVariable != null)
            {
                int jobVarcount = 0;
                int index = u_variableListControl.GetSelectedItemIndex_InJobVarGroup(ref jobVarcount)  ;
                // Moving down wraps around. With 4 job variables, index 1 becomes 2 and index 3
                // becomes 0.
                int newIndex = (index < jobVarcount - 1) ? index + 1 : 0;
                
                VariableManager.Current.JobVariables.Remove(selectedVariable);
                // The index within the job variable group is used as the position in JobVariables.
                // After the removal, 3 items remain, and inserting at 2 puts the item after its
                // former neighbour.
                VariableManager.Current.JobVariables.Insert(newIndex, selectedVariable);

                ReloadVariables();

            }
        }

        private void u_MoveUp_Click(object sender, EventArgs e)
        {
            ListViewGroup group = u_variableListControl.GetSelectedItemGroup();
            if (group == null)
            {
                return;
            }

            if ("Group_JobVar" != group.Name)
            {
                return;
            }

            Variable selectedVariable = u_variableListControl.GetSelectedItem();

            if (selectedVariable != null)
            {
                int jobVarcount = 0;
                int index = u_variableListControl.GetSelectedItemIndex_InJobVarGroup(ref jobVarcount);
                // Moving up wraps around. With 4 job variables, index 0 becomes 3 and index 2
                // becomes 1. After the removal, inserting at 3 appends the item at the end.
                int newIndex = (index == 0) ? jobVarcount - 1 : index - 1;
                
                VariableManager.Current.JobVariables.Remove(selectedVariable);
                VariableManager.Current.JobVariables.Insert(newIndex, selectedVariable);

                ReloadVariables();
            }
        }
	}
}
