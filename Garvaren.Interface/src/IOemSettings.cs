/*
 * Read-only contract of product names, folder strings and a Bitmap, extended by IGarvarenGUI.
 */
using System.Drawing;


namespace Garvaren.Interface
{
    public interface IOemSettings
    {
        string ProductName { get; }
        string CeProductName { get; }
        string CeInstallFolder { get; }
        string CeRootFolder { get; }
        string CeStorageFolder { get; }
        Bitmap SplashScreen2 { get; }

    }
}
