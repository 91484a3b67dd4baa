using System;
using System.Collections.Generic;

namespace Brarimex.Utilities
{
    /// <summary>
    /// Context this data is passed throw all methods in BLL.
    /// Contains list of errors appered in BLL method during processing of a call.
    /// </summary>
    public class CallContext
    {
        #region Properties
        /// <summary>
        /// Returns the currecn list of errors in call context.
        /// </summary>
        public List<string> Errors
        {
            // Returns the live list, so callers that add or remove through it change this context
            // directly.
            get { return m_errors; }
        }

        /// <summary>
        /// true, if no errors in call context currently.
        /// </summary>
        public bool Valid
        {
            // Depends only on the count, so even an empty error string makes the context invalid.
            get { return m_errors.Count == 0; }
        }
        #endregion Properties

        #region Constructor
        /// <summary>
        /// Creates instance of the class.
        /// </summary>
        public CallContext()
        {
            // 16 is only the initial capacity; the list grows past it.
            m_errors = new List<string>(16);
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Clears call context from errors.
        /// </summary>
        public void Clear()
        {
            m_errors.Clear();
        }

        /// <summary>
        /// Adds error with a given text in the call context.
        /// </summary>
        /// <param name="format">Format of error message.</param>
        /// <param name="args">Additional format arguments if any.</param>
        public void AddError(string format, params object[] args)
        {
            // Braces in format are parsed even when no args are passed. A placeholder with no
            // matching argument throws FormatException.
            m_errors.Add(String.Format(format, args));
        }

        /// <summary>
        /// Adds error message of given exception in call context.
        /// </summary>
        /// <param name="ex">Exception to convert to error and add to call context.</param>
        public void AddError(System.Exception ex)
        {
            // Only the message is kept; the stack trace and inner exceptions are dropped.
            m_errors.Add(ex.Message);
        }

        /// <summary>
        ///  Appends all errors from given call context to the current one.
        /// </summary>
        /// <param name="callContext">CallContext to get errors from.</param>
        public void AppendErrors(CallContext callContext)
        {
            // Copies in order and keeps duplicates. Appending a context to itself changes the list
            // while it is enumerated and throws.
            foreach (string s in callContext.m_errors)
                m_errors.Add(s);
        }

        #endregion Public Methods

        #region Member Variables
        /// <summary>
        /// List of accumulated (during single call) error messages.
        /// </summary>
        private List<string> m_errors;
        #endregion Member Variables
    }
}
