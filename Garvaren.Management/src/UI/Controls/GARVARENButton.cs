using System.Windows.Forms;

namespace Garvaren.Management.UI.Controls
{
    /// <summary>
    /// The button used on every management dialog. It behaves as a plain Button.
    /// </summary>
    public class GARVARENButton : Button
    {
    }
}
