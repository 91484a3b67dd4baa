// Stand-in for FenleZo.Database.XmlHelper, an outside library that decrypts the controller's
// encrypted XML files (custom.config, InkTypes). It is not part of this program and must not do
// its job here: it decodes nothing and fails, so OemSettings and InkTypes take their own
// fallback (a message box, then their built-in defaults).
using System;

namespace FenleZo.Database
{
    public class XmlHelper
    {
        public XmlHelper()
        {
        }

        /// <summary>
        /// Always throws: the encrypted content is not decoded.
        /// </summary>
        public string DecryptXml(string path, bool ignored)
        {
            throw new NotSupportedException("Encrypted XML cannot be read: " + path);
        }
    }
}
