using System;

namespace Brarimex.Utilities
{
    /// <summary>
    /// Gives an enum member a resource key. The converter tries it after the Type_Value key. With
    /// no resource manager, the key itself is the display text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field,
        AllowMultiple = false)]
    public class HumanReadableAttribute : Attribute
    {
        /// <summary>
        /// Creates new entity of the class with resourceName equal to <value>ResourceName</value>
        /// </summary>
        /// <param name="ResourceName">ResourceName of resource to read human readable string from</param>
        public HumanReadableAttribute(string ResourceName)
        {
            resourceName = ResourceName;
        }

        /// <summary>
        /// Name of resource in resource string to read human readable string from
        /// </summary>
        public string ResourceName
        {
            get { return resourceName; }
        }

        /// <summary>
        /// Overwritten by the constructor; it holds null if null is passed.
        /// </summary>
        private string resourceName = string.Empty;

    }
}
