/*
 * Every entry passes through the lazily created shared instance: the static AddLog overloads
 * format the text, Add filters it by level, stamps it and stores it in a bounded queue before
 * echoing it, and WriteLastNLogs copies that queue to a file. The queue is locked on itself, apart
 * from the lock that guards creation of the instance, so logging and saving from several threads
 * see a consistent queue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Brarimex.Utilities
{
    /// <summary>
    /// Process-wide log. Entries below LogLevel are dropped; the rest go to Trace and stderr, and the
    /// last 1000 lines are kept so WriteLastNLogs can save them.
    /// </summary>
    public class Logger
    {
        private const int MaxLines = 1000;

        /// <summary>
        /// Created on first use of Current under m_lock, so concurrent first calls still share one
        /// instance.
        /// </summary>
        private static Logger m_current;
        private static readonly object m_lock = new object();

        /// <summary>
        /// Compared by enum order in Add; the Debug default lets every type at or above Debug
        /// through.
        /// </summary>
        private LogType m_logLevel = LogType.Debug;
        private string m_filePathLastNLogs = "";
        private Queue<string> m_lastLines = new Queue<string>(MaxLines);

        public static Logger Current
        {
            get
            {
                lock (m_lock)
                {
                    if (m_current == null)
                        m_current = new Logger();
                    return m_current;
                }
            }
        }

        public LogType LogLevel
        {
            get { return m_logLevel; }
            set { m_logLevel = value; }
        }

        /// <summary>
        /// Set to a folder before WriteLastNLogs; afterwards it holds the file written.
        /// </summary>
        public string FilePathLastNLogs
        {
            get { return m_filePathLastNLogs; }
            set { m_filePathLastNLogs = value; }
        }

        public static void AddLog(LogType type, string source, string format, params object[] args)
        {
            // Without args the format is used verbatim, so text containing braces is not parsed as
            // placeholders.
            string text = (args != null && args.Length > 0) ? string.Format(format, args) : format;
            Current.Add(type, source, text);
        }

        public static void AddLog(Exception ex, string source, string format, params object[] args)
        {
            string text = (args != null && args.Length > 0) ? string.Format(format, args) : format;
            // Always logged as LogType.Exception, so it is still dropped when LogLevel is set
            // above Exception.
            Current.Add(LogType.Exception, source, text + " " + ex.ToString());
        }

        public static void AddLogBytes(LogType type, string source, byte[] bytes)
        {
            // BitConverter gives "0A-FF"; replacing the dashes yields "0A FF".
            Current.Add(type, source, BitConverter.ToString(bytes).Replace("-", " "));
        }

        public static void WriteLastNLogs()
        {
            Logger logger = Current;
            string[] lines;
            // Copies the queue under its lock, then writes the file outside it so logging is not
            // blocked by disk I/O.
            lock (logger.m_lastLines)
            {
                lines = logger.m_lastLines.ToArray();
            }

            // The name carries the local time down to seconds.
            string fileName = Path.Combine(logger.m_filePathLastNLogs, "DebugLog_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");
            File.WriteAllLines(fileName, lines, new UTF8Encoding(false));
            logger.m_filePathLastNLogs = fileName;
        }

        private void Add(LogType type, string source, string text)
        {
            if (type < m_logLevel)
                return;

            // Each line shows a millisecond timestamp, the level as its integer value, the source
            // and the text.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.Now, (int)type, source, text);
            lock (m_lastLines)
            {
                // Dropping the oldest line first keeps the queue at MaxLines.
                if (m_lastLines.Count >= MaxLines)
                    m_lastLines.Dequeue();
                m_lastLines.Enqueue(line);
            }

            // Written outside the lock, so lines from different threads may reach Trace and stderr
            // in another order than in the queue.
            Trace.WriteLine(line);
            Console.Error.WriteLine(line);
        }
    }
}
