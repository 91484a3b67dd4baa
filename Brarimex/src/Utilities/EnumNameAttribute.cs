/*
 * Attribute that attaches a single string name to a field; it is allowed once per field, is not
 * inherited, is set in the constructor and is read back through EnumName.
 */
using System;

namespace Brarimex.Utilities
{
    [AttributeUsage(
                AttributeTargets.Field,
                AllowMultiple = false,
                Inherited = false)]
    public class EnumNameAttribute : Attribute
    {
        public EnumNameAttribute(string enumName)
        {
            m_enumName = enumName;
        }

        public string EnumName
        {
            get
            {
                return m_enumName;
            }
        }

        private string m_enumName;
    }
}
