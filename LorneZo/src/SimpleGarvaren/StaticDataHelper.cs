/*
 * Turns a string of sibling XML elements into a name-to-trimmed-text dictionary by hanging it
 * under a made-up root element. TryParse wraps Parse and reports any failure as false.
 */
using System;
using System.Net.Sockets;
using System.Xml;
using System.Collections.Generic;

using Brarimex.Communications;
using Brarimex.Utilities;

using LorneZo.Utilities;

namespace LorneZo.SimpleGarvaren
{
    public class StaticDataHelper
    {
        private static readonly string clsName = typeof( StaticDataHelper ).Name;

        public static Dictionary<string, string> Parse(string s)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.AppendChild(doc.CreateElement("root"));
            // A fragment accepts several top-level elements, which loading the string as a
            // document would reject.
            XmlDocumentFragment xmlFragment = doc.CreateDocumentFragment();
            xmlFragment.InnerXml = s;
            doc.DocumentElement.AppendChild(xmlFragment);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                // Repeated element names make Add throw. Loose top-level text becomes the key
                // "#text".
                dict.Add(node.Name, node.InnerText.Trim());
            }

            return dict;
        }

        public static bool TryParse(string s, out Dictionary<String, String> dict)
        {
            dict = new Dictionary<String, String>();

            bool success = true;

            try
            {
                // If Parse throws, dict stays the empty dictionary rather than null.
                dict = Parse(s);
            }
            catch (Exception)
            {
                success = false;
            }

            return success;
        }
    }
}
