/*
 * Lets a menu item take part in Windows Forms data binding by supplying the binding context and
 * bindings collection that a ToolStripMenuItem does not have; each is created on first read.
 */
using System.Windows.Forms;

namespace Garvaren.Management.UI
{
    public class BindableToolStripMenuItem : ToolStripMenuItem, IBindableComponent
    {
        private BindingContext bindingContext;
        private ControlBindingsCollection dataBindings;

        public BindingContext  BindingContext
        {
            get
            {
                if (this.bindingContext == null)
                {
                    this.bindingContext = new BindingContext();
                }
                return this.bindingContext;

            }
            set
            {
                this.bindingContext = value;
            }
        }

        public ControlBindingsCollection DataBindings
        {
            get
            {
                if (this.dataBindings == null)
                {
                    // The collection is tied to this item, so bindings added to it target this
                    // item's properties.
                    this.dataBindings = new ControlBindingsCollection(this);
                }
                return this.dataBindings;
            }
        }
    }
}
