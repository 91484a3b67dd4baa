/*
 * Defines the library's own exception type, whose three constructors pass the message and inner
 * exception straight to Exception.
 */
using System;

namespace Brarimex
{
    public class BRARIMEXException : Exception
    {
        public BRARIMEXException()
            : base() {  }
        public BRARIMEXException(string message)
            : base(message) {  }
        public BRARIMEXException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
