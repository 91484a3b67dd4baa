/*
 * Lets the user view, add, edit and delete static and dynamic external data variable names,
 * working on copies of the two dictionaries passed in. Each dictionary is paired with a list of
 * the Index values it holds. Add, edit and delete keep each dictionary and its list in step, and
 * the lists go to ExternalDataVariableEdit so its dropdown offers only free slots. After an add or
 * edit the ListView is rebuilt from the dictionaries by ReloadVariables, while delete removes just
 * the selected row. Sorting by column uses the nested comparer, which orders numeric cells as
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VariableNames;

namespace Garvaren.Management.UI
{
    public partial class ExternalDataVariableManagement : GARVARENBaseDialog
    {
        #region private fields
        /// <summary>
        /// Working copy of the static names, keyed by each variable's Index; add and edit key new
        /// entries by name.Index.
        /// </summary>
        IDictionary<int, VariableName> m_staticNames;
        /// <summary>
        /// Index values in use by static names, kept in step with m_staticNames and handed to the
        /// edit dialog so that taken slots are left out of its dropdown.
        /// </summary>
        List<int> m_staticIndexes;
        IDictionary<int, VariableName> m_dynamicNames;
        List<int> m_dynamicIndexes;
        /// <summary>
        /// Column last used for sorting; a click on the same column flips the order, while any
        /// other column starts ascending.
        /// </summary>
        int m_sortColumn;
        #endregion

        public ExternalDataVariableManagement(IDictionary<int, VariableName> staticNames, IDictionary<int, VariableName> dynamicNames)
        {
            InitializeComponent();
            m_sortColumn = 0;
            // Copies the entries so that changes touch only this form's dictionaries; the caller
            // reads the result back through StaticNames and DynamicNames.
            m_staticNames = new Dictionary<int, VariableName>(staticNames);
            m_staticIndexes = new List<int>();
            // Built from each value's Index rather than from the key; delete and edit look names
            // up by that index, so keys are expected to match it.
            foreach (KeyValuePair<int, VariableName> item in staticNames)
            {
                VariableName vn = item.Value;
                m_staticIndexes.Add(vn.Index);
            }

            m_dynamicNames = new Dictionary<int, VariableName>(dynamicNames);
            m_dynamicIndexes = new List<int>();
            foreach (KeyValuePair<int, VariableName> item in dynamicNames)
            {
                VariableName vn = item.Value;
                m_dynamicIndexes.Add(vn.Index);
            }
        }

        #region public properties
        /// <summary>
        /// Pass Back the updated list of static names.
        /// </summary>
        public IDictionary<int, VariableName> StaticNames
        {
            // Returns the working copy, which holds every add, edit and delete made in this form,
            // whichever button closed the dialog.
            get
            {
                return m_staticNames;
            }
        }

        /// <summary>
        /// Pass back the updated list of dynamic names.
        /// </summary>
        public IDictionary<int, VariableName> DynamicNames
        {
            get
            {
                return m_dynamicNames;
            }
        }
        #endregion

        #region private methods
        private void ExternalDataVariableManagement_Load(object sender, EventArgs e)
        {
            ReloadVariables();
        }

        /// <summary>
        /// Rebuilds the whole list from the two dictionaries. The group names and headers are set
        /// on each reload, and the groups themselves come from the designer, so at least two
        /// groups must exist there.
        /// </summary>
        private void ReloadVariables()
        {
            externalvariables.Items.Clear();
            foreach (ListViewGroup group in externalvariables.Groups)
            {
                group.Items.Clear();
            }

            externalvariables.Groups[0].Name = "Dynamic_Vars";
            externalvariables.Groups[0].Header = Garvaren.Management.Properties.Resources.ResourceManager.GetString("DynamicNames");
            foreach (KeyValuePair<int, VariableName> item in m_dynamicNames)
            {
                VariableName name = item.Value;
                // Group 0 holds dynamic rows and group 1 static rows; the first cell, Dynamic or
                // Static, is the text that delete and edit read back to pick the dictionary, and
                // the second cell holds the index they use as the key.
                ListViewItem listitem = new ListViewItem(
                    new string[]{   "Dynamic", 
                                        name.Index.ToString(), 
                                        name.Name, 
                                        name.Format, 
                                        name.Notes});
                externalvariables.Items.Add(listitem);
                listitem.Group = externalvariables.Groups[0];
            }

            externalvariables.Groups[1].Name = "Static_Vars";
            externalvariables.Groups[1].Header = Garvaren.Management.Properties.Resources.ResourceManager.GetString("StaticNames");
            foreach (KeyValuePair<int, VariableName> item in m_staticNames)
            {
                VariableName name = item.Value;
                ListViewItem listitem = new ListViewItem(
                    new string[]{    "Static", 
                                            name.Index.ToString(), 
                                            name.Name, 
                                            name.Format, 
                                            name.Notes});
                externalvariables.Items.Add(listitem);
                listitem.Group = externalvariables.Groups[1];
            }
        }

        /// <summary>
        /// Add an external variable to the list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void addBtn_Click(object sender, EventArgs e)
        {
            // The dialog leaves the indexes in these lists out of its dropdown, so the returned
            // Index is free for its type and the Add below gets a new key.
            ExternalDataVariableEdit editVbl = new ExternalDataVariableEdit(m_staticIndexes, m_dynamicIndexes);
            if (editVbl.ShowDialog() == DialogResult.OK)
            {
                VariableName name = editVbl.VariableName;
                if (name.IsStatic)
                {
                    // Dictionary and list are updated together; if the list missed the index, a
                    // later dialog could offer it again and Add on the dictionary would throw on
                    // the duplicate key.
                    m_staticNames.Add(new KeyValuePair<int, VariableName>(name.Index, name));
                    m_staticIndexes.Add(name.Index);
                }
                else
                {
                    m_dynamicNames.Add(new KeyValuePair<int, VariableName>(name.Index, name));
                    m_dynamicIndexes.Add(name.Index);
                
                }
                ReloadVariables();
            }
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here
            // after its VariableName has been read.
            editVbl.Dispose();
            editVbl = null;
        }

        /// <summary>
        /// Sort the list by column when the column header is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void externalvariables_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // m_sortColumn starts at 0 while Sorting starts as None, so a first click on column 0
            // takes the else branch and sets Ascending; a click on column 2 sets Ascending, and a
            // second click on it gives Descending.
            if (e.Column != m_sortColumn)
            {
                m_sortColumn = e.Column;
                externalvariables.Sorting = SortOrder.Ascending;
            }
            else
            {
                if (externalvariables.Sorting == SortOrder.Ascending)
                {
                    externalvariables.Sorting = SortOrder.Descending;
                }
                else
                {
                    externalvariables.Sorting = SortOrder.Ascending;
                }
            }
            externalvariables.Sort();
            // Assigning ListViewItemSorter makes the ListView sort again, so the rows end up in
            // the new comparer's order for this column and direction.
            this.externalvariables.ListViewItemSorter = new ListViewItemComparer(e.Column, externalvariables.Sorting);
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void deleteBtn_Click(object sender, EventArgs e)
        {
            if (externalvariables.Items.Count > 0 && externalvariables.SelectedItems.Count > 0)
            {
                ListViewItem item = externalvariables.SelectedItems[0];
                // Reads the index and type back from the row text written by ReloadVariables; the
                // index serves as the dictionary key.
                int index = Convert.ToInt32(item.SubItems[1].Text);
                int indexInCollection=-1;

                if (item.SubItems[0].Text.CompareTo("Static") == 0)
                {
                    indexInCollection = m_staticIndexes.IndexOf(index);
                    // If the index is not in the list, the dictionary is left as it is, yet the
                    // row below is still removed.
                    if (indexInCollection >= 0)
                    {
                        m_staticNames.Remove(index);
                        m_staticIndexes.RemoveAt(indexInCollection);
                    }
                }
                else
                {
                    indexInCollection = m_dynamicIndexes.IndexOf(index);
                    if (indexInCollection >= 0)
                    {
                        m_dynamicNames.Remove(index);
                        m_dynamicIndexes.RemoveAt(indexInCollection);
                    }
                }
                // Only this row goes; the other rows still match the dictionaries, so no reload is
                // needed.
                externalvariables.SelectedItems[0].Remove();
            }   
        }

        private void editBtn_Click(object sender, EventArgs e)
        {
            if (externalvariables.Items.Count > 0 && externalvariables.SelectedItems.Count > 0)
            {
                ListViewItem item = externalvariables.SelectedItems[0];
                VariableName vblName;

                string varType = item.SubItems[0].Text;
                int index = Convert.ToInt32(item.SubItems[1].Text);
                if(varType.CompareTo("Static") == 0)
                {
                    m_staticNames.TryGetValue(index, out vblName);
                }
                else
                {
                    m_dynamicNames.TryGetValue(index, out vblName);
                }
                // In edit mode the dialog adds the variable's current index back into the
                // dropdown, even though the shared lists still contain it.
                ExternalDataVariableEdit editVbl = new ExternalDataVariableEdit(vblName, m_staticIndexes, m_dynamicIndexes);
                if (editVbl.ShowDialog() == DialogResult.OK)
                {
                    int indexInCollection;
                    // The old entry is removed before the new one is added, so the variable can
                    // keep its index or move between static and dynamic without a duplicate key.
                    if (vblName.IsStatic)
                    {
                        indexInCollection = m_staticIndexes.IndexOf(vblName.Index);
                        m_staticNames.Remove(vblName.Index);
                        m_staticIndexes.RemoveAt(indexInCollection);
                    }
                    else
                    {
                        indexInCollection = m_dynamicIndexes.IndexOf(vblName.Index);
                        m_dynamicNames.Remove(vblName.Index);
                        m_dynamicIndexes.RemoveAt(indexInCollection);
                    }
                    externalvariables.SelectedItems[0].Remove();

                    VariableName name = editVbl.VariableName;
                    if (name.IsStatic)
                    {
                        m_staticNames.Add(new KeyValuePair<int, VariableName>(name.Index, name));
                        m_staticIndexes.Add(name.Index);
                    }
                    else
                    {
                        m_dynamicNames.Add(new KeyValuePair<int, VariableName>(name.Index, name));
                        m_dynamicIndexes.Add(name.Index);

                    }
                    ReloadVariables();
                }
                editVbl.Dispose();
                editVbl = null;
            }
        }
        #endregion

        private class ListViewItemComparer : System.Collections.IComparer
        {
            private int col;
            private SortOrder order;
            /// <summary>
            /// Defaults to column 0 ascending; the form itself only uses the two-argument
            /// constructor.
            /// </summary>
            public ListViewItemComparer()
            {
                col = 0;
                order = SortOrder.Ascending;
            }
            public ListViewItemComparer(int column, SortOrder order)
            {
                col = column;
                this.order = order;
            }
            public int Compare(object x, object y)
            {
                // Anything other than two ListViewItems counts as equal.
                if (!(x is ListViewItem) || !(y is ListViewItem))
                    return 0;

                ListViewItem item1 = (ListViewItem)x;
                ListViewItem item2 = (ListViewItem)y;
                // Both cells in column col must parse as int for a numeric compare; otherwise both
                // are compared as strings. For index cells 9 and 10, numeric order puts 9 first,
                // where string order would put 10 first.
                int value1;
                int value2;

                //check if the values are an integer
                if (int.TryParse(item1.SubItems[col].Text, out value1) &&
                    int.TryParse(item2.SubItems[col].Text, out value2))
                {
                    //compare as integer
                    if (order == SortOrder.Ascending)
                        return value1.CompareTo(value2);
                    else
                        return value2.CompareTo(value1);
                }
                else
                {
                    //compare by string
                    string str1 = item1.SubItems[col].Text;
                    string str2 = item2.SubItems[col].Text;
                    // Descending swaps the operands instead of negating the result.
                    if (order == SortOrder.Ascending)
                        return str1.CompareTo(str2);
                    else
                        return str2.CompareTo(str1);
                }
            }
        }
    }
}
