using System.Windows.Forms;

namespace Garvaren.Management.UI
{
    /// <summary>
    /// Common base of the management dialogs. Each dialog sets its own layout, so the base adds
    /// nothing to Form.
    /// </summary>
    public class GARVARENBaseDialog : Form
    {
    }
}
