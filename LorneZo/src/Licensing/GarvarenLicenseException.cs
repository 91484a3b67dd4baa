using System;
using LorneZo;
using Brarimex;

namespace LorneZo.Licensing
{
    /// <summary>
    /// This class represents an exception in reading license files
    /// </summary>
    public class GarvarenLicenseException : BRARIMEXException
    {
        /// <summary>
        /// Create the exception.
        /// </summary>
        public GarvarenLicenseException() : base() { }

        /// <summary>
        /// Create the exception.
        /// </summary>
        /// <param name="message">The data denoting why this exception was thrown.</param>
        public GarvarenLicenseException(string message) : base(message) { }

        /// <summary>
        /// Create the exception.
        /// </summary>
        /// <param name="message">The data denoting why this exception was thrown.</param>
        /// <param name="innerException">The inner exception of this exception.</param>
        public GarvarenLicenseException(string message, Exception innerException) : base(message, innerException) { }
    }
}
