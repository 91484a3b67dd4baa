/*
 * Holds the settings passed when starting a job, plus an ExitCode slot for its outcome that starts
 * as Unknown.
 */
namespace LorneZo.Hardware
{
    public class StartJobParams
    {
        public ISender Sender
        { get; set; }
        public bool QuietMode
        { get; set; }
        public bool DynamicDataMode
        { get; set; }
        public Jobs.LineJob BatchJob
        { get; set; }

        public enum EXITCODE
        {
            Unknown,
            Success,
            UserCancel,
            Error
        }
        public EXITCODE ExitCode
        { get; set; }

        /// <summary>
        /// Sender is not set here, so it stays null until a caller assigns it.
        /// </summary>
        public StartJobParams()
        {
            QuietMode = false;
            DynamicDataMode = false;
            BatchJob = null;
            ExitCode = EXITCODE.Unknown;
        }
    }
}
