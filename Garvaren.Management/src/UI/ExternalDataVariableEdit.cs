using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VariableNames;

namespace Garvaren.Management.UI
{
    public partial class ExternalDataVariableEdit : GARVARENBaseDialog
    {
        #region private fields
        /// <summary>
        /// Slots run from 1 to this value, inclusive, for both static and dynamic variables.
        /// </summary>
        private const int maxStatc = 32;
        private List<int> m_staticIndexes;
        private List<int> m_dynamicIndexes;
        private VariableName m_newName;
        private VariableName m_selectedName;
        private bool m_editMode;
        #endregion

        public VariableName VariableName
        {
            get
            {
                return m_newName;
            }
        }
        /// <summary>
        /// Constructor used when editing variable details.
        /// </summary>
        /// <param name="selectedName">Name of variable to edit.</param>
        /// <param name="staticIndexes">List of static indexes to exclude from index dropdown.</param>
        /// <param name="dynamicIndexes">List of dynamic indexes to exclude from index dropdown.</param>
        public ExternalDataVariableEdit(VariableName selectedName, List<int> staticIndexes, List<int> dynamicIndexes)
        {
            // Each dialog builds a fresh VariableName. In edit mode, the selected instance is
            // never changed, and the caller swaps the old entry for the new one.
            m_newName = new VariableName();
            // These lists belong to the caller and are only read here.
            m_staticIndexes = staticIndexes;
            m_dynamicIndexes = dynamicIndexes;
            m_selectedName = selectedName;
            m_editMode = true;
            InitializeComponent();
        }

        /// <summary>
        /// Constructor used when adding new variables.
        /// </summary>
        /// <param name="staticIndexes">List of static indexes to exclude from index dropdown.</param>
        /// <param name="dynamicIndexes">List of dynamic indexes to exclude from index dropdown.</param>
        public ExternalDataVariableEdit(List<int> staticIndexes, List<int> dynamicIndexes)
        {
            m_newName = new VariableName();
            m_staticIndexes = staticIndexes;
            m_dynamicIndexes = dynamicIndexes;
            m_selectedName = null;
            m_editMode = false;
            InitializeComponent();
        }

        #region private methods
        private void OKbtn_Click(object sender, EventArgs e)
        {
            // The same two characters are rejected in the name, format and notes fields. The first
            // field that holds one shows its own message and keeps the dialog open.
            char[] invalidChars = "<>".ToCharArray();
            if (nameTextbox.Text.LastIndexOfAny(invalidChars) > -1)
            {
                MessageBox.Show(Garvaren.Management.Properties.Resources.InvalidCharInName, Garvaren.Management.Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (formatTextBox.Text.LastIndexOfAny(invalidChars) > -1)
            {
                MessageBox.Show(Garvaren.Management.Properties.Resources.InvalidCharInFormat, Garvaren.Management.Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (notesTextBox.Text.LastIndexOfAny(invalidChars) > -1)
            {
                MessageBox.Show(Garvaren.Management.Properties.Resources.InvalidCharInNotes, Garvaren.Management.Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            m_newName.Name = this.nameTextbox.Text;
            m_newName.Format = this.formatTextBox.Text;
            m_newName.Notes = this.notesTextBox.Text;
            m_newName.IsStatic = this.staticRadio.Checked;
            // The combo box is a DropDownList filled only with numbers, so this parse gets one of
            // its numeric entries. With all 32 slots taken it is empty, and the dialog stays open.
            if (indexComboBox.SelectedIndex < 0)
            {
                return;
            }
            m_newName.Index = Convert.ToInt32(this.indexComboBox.Text);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void ExternalDataVariableEdit_Load(object sender, EventArgs e)
        {
            // The radio button is set before resetIndexList runs. Checking the static radio can
            // also fire CheckedChanged, which rebuilds the list a second time.
            if (m_selectedName != null)
            {
                this.nameTextbox.Text = m_selectedName.Name;
                this.formatTextBox.Text = m_selectedName.Format;
                this.notesTextBox.Text = m_selectedName.Notes;
                if (m_selectedName.IsStatic)
                {
                    this.staticRadio.Checked = true;
                }
                else
                {
                    this.dynamicRadio.Checked = true;
                }
            }
            resetIndexList();
        }


        private void staticRadio_CheckedChanged(object sender, EventArgs e)
        {
            resetIndexList();
        }

        /// <summary>
        /// Reset the dropdown box for selecting index when static vs. dynamic changes.
        /// </summary>
        private void resetIndexList()
        {
            // The dropdown lists every slot from 1 to 32 that is not taken in the chosen type. For
            // example, with static slots 1, 2 and 5 taken, it shows 3, 4, 6, …, 32.
            indexComboBox.Items.Clear();
            for (int number = 1; number <= maxStatc; number++)
            {
                if (staticRadio.Checked)
                {
                    if (!m_staticIndexes.Contains(number))
                    {
                        indexComboBox.Items.Add(number.ToString());
                    }
                }
                else
                {
                    if (!m_dynamicIndexes.Contains(number))
                    {
                        indexComboBox.Items.Add(number.ToString());
                    }
                }
            }
            // Select the first free slot, if any. With all 32 taken, the list is empty and
            // nothing is selected here.
            if (indexComboBox.Items.Count > 0)
                indexComboBox.SelectedIndex = 0;
            if (m_editMode)
            {
                //if static is selected matches the selected item index type
                if ((staticRadio.Checked && m_selectedName.IsStatic) || (dynamicRadio.Checked && !m_selectedName.IsStatic))
                {
                    //place the name first in list and select
                    if (m_selectedName.Index == 1)
                    {
                        this.indexComboBox.Items.Insert(0, m_selectedName.Index.ToString());
                        indexComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        //find the right place to insert it and select
                        int insertIndex = 0;
                        bool exists = false;
                        int lookup = m_selectedName.Index;
                        // The loop walks down from the slot number to find the nearest lower
                        // listed slot and inserts the slot after it, which keeps the list in
                        // ascending order. For example, with free slots 1, 2 and 6 and an edited
                        // slot of 5, it finds 2 and inserts at position 2, giving 1, 2, 5, 6.
                        while (!exists)
                        {
                            insertIndex = indexComboBox.Items.IndexOf(lookup.ToString());
                            if (insertIndex > -1)
                            {
                                exists = true;
                                insertIndex++;  //add after this item
                            }
                            else
                            {
                                // The loop ends at 0 because 0 is never listed, so the search
                                // stops there and inserts the slot first.
                                if (lookup == 0)
                                {
                                    exists = true;
                                    insertIndex = 0;    //add first
                                }
                                else
                                {
                                    lookup--;
                                }
                            }
                        }
                        this.indexComboBox.Items.Insert(insertIndex, m_selectedName.Index.ToString());
                        indexComboBox.SelectedIndex = insertIndex;
                    }
                }
            }
        }
        #endregion
    }
}
