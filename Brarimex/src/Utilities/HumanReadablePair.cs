using System;

namespace Brarimex.Utilities
{
    /// <summary>
    /// Represents association between enum value and human readable(may be localized) string
    /// </summary>
    public class HumanReadablePair
    {
        /// <summary>
        /// Enum member value
        /// </summary>
        public object Value
        {
            // The boxed enum value from FieldInfo.GetValue; its ToString gives the member name.
            get { return this.value; }
            set { this.value = value; }

        }

        /// <summary>
        /// Human readable name
        /// </summary>
        public string HumanReadableName
        {
            get { return humanReadableName; }
            set { humanReadableName = value; }
        }
        
        // members
        private object value;
        /// <summary>
        /// The converter always fills this, falling back to the member name.
        /// </summary>
        private string humanReadableName;
    }
}
