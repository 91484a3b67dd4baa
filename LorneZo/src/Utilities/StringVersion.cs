namespace LorneZo.Utilities
{
    /// <summary>
    /// A version given as text (e.g. an ink database revision); ToString gives the text back.
    /// </summary>
    public class StringVersion
    {
        private string m_text;

        private StringVersion(string text)
        {
            m_text = text;
        }

        /// <summary>
        /// Never throws: null or empty text gives false and a null version.
        /// </summary>
        public static bool TryParse(string text, out StringVersion version)
        {
            version = string.IsNullOrEmpty(text) ? null : new StringVersion(text.Trim());
            return version != null;
        }

        public override string ToString()
        {
            return m_text;
        }
    }
}
