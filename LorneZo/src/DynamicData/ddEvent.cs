namespace LorneZo.DynamicData
{
    using System;
    using LorneZo.Configuration;
    using LorneZo.Hardware;
    using LorneZo.Utilities;
    using Brarimex.Messaging;
    using Brarimex.Utilities;

    /// <summary>
    /// Dynamic Data Message.
    /// </summary>
    public class ddEvent:ISender
    {

        /// <summary>
        /// Gets the proxy.
        /// </summary>
        public IDDProxy Proxy
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the message to send.
        /// </summary>
        public IddCommand Message
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        public DateTime TimeStamp
        {
            get;
            private set;
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref = "ddEvent" /> class.
        /// </summary>
        /// <param name = "cmd">The cmd.</param>
        /// <param name = "proxy">The proxy.</param>
        public ddEvent(IddCommand cmd, IDDProxy proxy)
        {
            // Stamped when the event is created, not when it is answered.
            TimeStamp = DateTime.Now;
            Message = cmd;
            Proxy = proxy;
        }

        /// <summary>
        /// Reports a result for one line: logs it, raises an alert unless hidden, and on failure
        /// tells the sending host through Proxy.
        /// </summary>
        public void SendMessageBack(int lineIndex, bool success, ErrorType errorType, int code, string text)
        {
            // Only error and warning types are logged; any other ErrorType skips the log but still
            // reaches the alert and the host reply below.
            if (errorType == ErrorType.Error || errorType == ErrorType.InkError)
                Logger.AddLog(LogType.Error, "DD", ErrorAndWarningCodes.GetDescription2(errorType, (uint)code));
            else if( errorType == ErrorType.Warning || errorType == ErrorType.InkWarning)
                Logger.AddLog(LogType.Warning, "DD", ErrorAndWarningCodes.GetDescription2(errorType, (uint)code));

            // lineIndex must be a valid index into LineControllers; it is read even when the
            // on-screen alert is hidden.
            LineController lineController = TipsController.Current.LineControllers[lineIndex];
            // HideDDErrors only suppresses the on-screen alert; logging and the reply to the host
            // still happen.
            if (!TipsController.Current.Configuration.HideDDErrors)
                EventManager.FireEvent(Guid.Empty, new ErrorEvent(code, errorType, lineController.Configuration.ShortName, lineController.Configuration.Guid, false));

            // Send a message back to the DD Host
            if (!success)
            {
                // Replies go to the host only on failure. Error and InkError map to ImagerError,
                // and every other type, including non-warnings, is sent as ImagerWarning.
                if (errorType == ErrorType.Error || errorType == ErrorType.InkError)
                    Proxy.SendMessage(new ImagerError((uint)code));
                else
                    Proxy.SendMessage(new ImagerWarning((uint)code));
            }

        }
    }
}
