using System;
using System.Drawing;
using System.Windows.Forms;
using Garvaren.Interface.Enums;
using Garvaren.Variables;

namespace Garvaren.Management.UI.Controls
{
    /// <summary>
    /// Lists the global and job variables of the types in ViewableVariableTypes, in two groups
    /// named "Group_GlobalVar" and "Group_JobVar". The job group lists JobVariables in list order,
    /// so a position in it is a JobVariables index. Each item's Tag is its Variable.
    /// </summary>
    public class VariableListControl : UserControl
    {
        private ListView u_list;
        private ListViewGroup m_globalGroup;
        private ListViewGroup m_jobGroup;
        private bool m_viewAllInformation;

        public event EventHandler SelectedIndexChanged;
        public event EventHandler DoubleClickPress;

        /// <summary>
        /// Mask of the variable types listed; all types by default.
        /// </summary>
        public VariableType ViewableVariableTypes { get; set; }

        /// <summary>
        /// Adds the default value and prompt columns to the name and type.
        /// </summary>
        public bool ViewAllInformation
        {
            get { return m_viewAllInformation; }
            set
            {
                m_viewAllInformation = value;
                SetColumns();
            }
        }

        public VariableListControl()
        {
            ViewableVariableTypes = VariableType.Integer | VariableType.Real | VariableType.Alphanumeric |
                                    VariableType.Bitmap | VariableType.Hex | VariableType.SubString;
            u_list = new ListView();
            u_list.Name = "u_list";
            u_list.Dock = DockStyle.Fill;
            u_list.View = View.Details;
            u_list.FullRowSelect = true;
            u_list.MultiSelect = false;
            u_list.HideSelection = false;
            m_globalGroup = new ListViewGroup("Group_GlobalVar", "Global Variables");
            m_jobGroup = new ListViewGroup("Group_JobVar", "Job Variables");
            u_list.Groups.Add(m_globalGroup);
            u_list.Groups.Add(m_jobGroup);
            u_list.SelectedIndexChanged += new EventHandler(u_list_SelectedIndexChanged);
            u_list.DoubleClick += new EventHandler(u_list_DoubleClick);
            Controls.Add(u_list);
            SetColumns();
        }

        private void SetColumns()
        {
            u_list.Columns.Clear();
            u_list.Columns.Add("Name", 150);
            u_list.Columns.Add("Type", 90);
            if (m_viewAllInformation)
            {
                u_list.Columns.Add("Default value", 120);
                u_list.Columns.Add("Prompt", 150);
            }
        }

        /// <summary>
        /// Rebuilds the list from VariableManager.Current.
        /// </summary>
        public void ReloadVariables()
        {
            u_list.BeginUpdate();
            u_list.Items.Clear();
            m_globalGroup.Items.Clear();
            m_jobGroup.Items.Clear();
            foreach (Variable variable in VariableManager.Current.GlobalVariables)
            {
                AddItem(variable, m_globalGroup);
            }
            foreach (Variable variable in VariableManager.Current.JobVariables)
            {
                AddItem(variable, m_jobGroup);
            }
            u_list.EndUpdate();
        }

        private void AddItem(Variable variable, ListViewGroup group)
        {
            if ((variable.Type & ViewableVariableTypes) == 0)
            {
                return;
            }
            ListViewItem item = new ListViewItem(variable.Name);
            item.SubItems.Add(TypeName(variable.Type));
            if (m_viewAllInformation)
            {
                item.SubItems.Add(variable.DefaultValue != null ? variable.DefaultValue.ToString() : "");
                item.SubItems.Add(variable.Prompt ?? "");
            }
            item.Tag = variable;
            u_list.Items.Add(item);
            item.Group = group;
        }

        private static string TypeName(VariableType type)
        {
            switch (type)
            {
                case VariableType.Integer: return Properties.Resources.Integer;
                case VariableType.Real: return Properties.Resources.Real;
                case VariableType.Alphanumeric: return Properties.Resources.Alphanumeric;
                case VariableType.Bitmap: return Properties.Resources.Bitmap;
                case VariableType.Hex: return Properties.Resources.Hex;
                case VariableType.SubString: return Properties.Resources.SubString;
                default: return type.ToString();
            }
        }

        /// <summary>
        /// The selected variable, or null.
        /// </summary>
        public Variable GetSelectedItem()
        {
            if (u_list.SelectedItems.Count > 0)
            {
                return (Variable)u_list.SelectedItems[0].Tag;
            }
            return null;
        }

        /// <summary>
        /// The group of the selected variable, or null.
        /// </summary>
        public ListViewGroup GetSelectedItemGroup()
        {
            if (u_list.SelectedItems.Count > 0)
            {
                return u_list.SelectedItems[0].Group;
            }
            return null;
        }

        /// <summary>
        /// The position of the selected variable within the job group (-1 when it is not there),
        /// with the number of variables in that group returned through jobVarCount.
        /// </summary>
        public int GetSelectedItemIndex_InJobVarGroup(ref int jobVarCount)
        {
            jobVarCount = m_jobGroup.Items.Count;
            if (u_list.SelectedItems.Count > 0)
            {
                return m_jobGroup.Items.IndexOf(u_list.SelectedItems[0]);
            }
            return -1;
        }

        private void u_list_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, e);
            }
        }

        private void u_list_DoubleClick(object sender, EventArgs e)
        {
            if (DoubleClickPress != null)
            {
                DoubleClickPress(this, e);
            }
        }
    }
}
