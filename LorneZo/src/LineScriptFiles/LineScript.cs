using System.IO;
using System.Xml;

namespace LorneZo.LineScriptFiles
{
    /// <summary>
    /// The script file of a line (LineN.Script.xml in the user storage Scripts folder).
    /// </summary>
    public class LineScript
    {
        private XmlDocument m_document;

        public LineScript()
        {
            m_document = null;
        }

        /// <summary>
        /// False when the file is missing or is not XML.
        /// </summary>
        public bool Load(string path)
        {
            if (!File.Exists(path))
                return false;

            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(path);
                m_document = document;
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }
    }
}
