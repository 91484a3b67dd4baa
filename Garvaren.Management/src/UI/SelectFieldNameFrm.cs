/*
 * Offers a choice among 32 numbered fields and returns the chosen field's tag text. The
 * constructor builds one entry per number from the display name and tag. VariableNameManager can
 * add a configured variable name to an entry. OK sets SelectedField only when an entry is
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using VariableNames;

namespace Garvaren.Management.UI
{
    public partial class SelectFieldNameFrm : Form
    {
        string _tag;
        string _displayName;
        List<SFItem> _items;

        internal class SFItem
        {
            public string DisplayValue { get; set; }
            public string Value { get; set; }
        }

        public SelectFieldNameFrm(string displayName, string tag )
        {
            _items = new List<SFItem>();
            bool useStatic = false;
            // Every "%d" is removed, and the number is appended to the end instead.
            _displayName = displayName.Replace("%d", "");
            _tag = tag.Replace("%d", "");

            InitializeComponent();

            // The match is exact, trailing space included: "StaticField %d" becomes "StaticField "
            // and switches to the static variable names.
            if( _displayName.CompareTo("StaticField ") == 0 )
            {
                useStatic = true;
            }

            // Load the preconfigured DisplayNames if avaliable
            string displayTag;
            for(int i = 1; i <= 32; i++ )
            {
                if( VariableNameManager.Current.GetVariableName(i, useStatic, out displayTag ))
                {
                    // With display "Field ", tag "F", i = 3 and the name "Speed", the entry shows
                    // "Field 3     Speed" and its value is "F3-  Speed"; without a name the entry
                    // is "Field 3" / "F3".
                    _items.Add(new SFItem() { DisplayValue = string.Format("{0}{1}     {2}", _displayName, i, displayTag), Value = string.Format("{0}{1}-  {2}", _tag, i, displayTag) });
                }
                else
                {
                    _items.Add(new SFItem() { DisplayValue = string.Format("{0}{1}", _displayName, i), Value = string.Format("{0}{1}", _tag, i) });
                }
            }

            // ValueMember makes SelectedValue return the entry's Value string, which Select
            // stores.
            lbStaticFields.DataSource = _items;
            lbStaticFields.DisplayMember = "DisplayValue";
            lbStaticFields.ValueMember = "Value";
        }

        public string SelectedField { get; private set; }

        private void SelectFieldNameFrm_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The OK button has no DialogResult of its own. When nothing is selected, the form stays
        /// open.
        /// </summary>
        private void Select(ComboBox cb)
        {
            // Short out if -1
            if (cb.SelectedIndex != -1)
            {
                SelectedField = cb.SelectedValue.ToString();
                DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            Select(lbStaticFields);
        }
    }
}
