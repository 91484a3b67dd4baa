/*
 * Keeps a bounded in-memory list of protocol traffic, fed by three event subscriptions made when
 * the single shared instance is built, and writes that list to a text file on demand. Each handler
 * skips routine or high-volume messages and turns the rest into a DataLogItem. AddDataLog trims
 * the list, appends the item and re-publishes it as an event. SaveDataLogs takes everything
 * collected so far, empties the list and dumps it to a file. ShutDown removes the subscriptions,
 * so no more items arrive after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LorneZo.Hardware;
using LorneZo.Utilities;
using Garvaren.Interface;
using LorneZo.DynamicData;
using LorneZo.SimpleGarvaren;
using Garvaren;
using Brarimex.Messaging;


namespace LorneZo.Utilities
{
    // Collects protocol data log entries and dumps them to a file on request
    public class DataLog
    {
        public const int MAX_DATALOG_ITEMS = 1000;
        /// <summary>
        /// Used by the event handlers and by SaveDataLogs, so every access locks on the list
        /// itself.
        /// </summary>
        List<DataLogItem> Collection = new List<DataLogItem>();

        /// <summary>
        /// Private so that the static _instance is the only instance; its handlers are live from
        /// the moment the type is first used.
        /// </summary>
        private DataLog()
        {
            //SimpleGarvarenEvent    
            EventManager.Subscribe(Guid.Empty, typeof(SimpleGarvarenEvent), this, OnSimpleGarvarenEvent);

            //DDEvent
            EventManager.Subscribe(Guid.Empty, typeof(ddEvent), this, OnDDEvent);

            //SqlPushEvent
            EventManager.Subscribe(Guid.Empty, typeof(SqlPushEvent), this, OnSqlPushEvent);
        }

        /// <summary>
        /// Undoes the constructor's subscriptions; the static instance is never rebuilt, so after
        /// this call logging stays off for the life of the process.
        /// </summary>
        public void ShutDown()
        {
            // Unsubscribe to all tips events
            EventManager.UnSubscribeAll(this);

            //Unregister this object
            EventManager.Unregister(this);
        }

        /// <summary>
        /// Handle the SimpleGarvaren event
        /// </summary>
        /// <param name="eventData"></param>
        private void OnSimpleGarvarenEvent(object eventData)
        {
            SimpleGarvarenEvent evt = (SimpleGarvarenEvent)eventData;

            // Skipping acknowledgements and keep-alives stops routine traffic from pushing real
            // messages out of the bounded list.
            if ((!(evt.Message is AckCmd)) && (!(evt.Message is KeepAliveCmd)))
            {
                // The message's own source is used only for messages that implement the
                // SimpleGarvaren IToDirector interface; all others are labelled "local".
                AddDataLog(new DataLogItem()
                {
                    TimeStamp = evt.TimeStamp,
                    Protocol = DataLogItem.ProtocolEnum.sGARVAREN,
                    Source = (evt.Message is LorneZo.SimpleGarvaren.IToDirector)?evt.Message.Source.ToString():"local",
                    Text = evt.Message.Name,
                    Details = BaseCmd.SerializeToString(evt.Message)
                });
            }
        }

        /// <summary>
        /// Handle the DD event
        /// </summary>
        /// <param name="eventData"></param>
        private void OnDDEvent(object eventData)
        {
            ddEvent evt = (ddEvent)eventData;

            if (evt.Message.MessageID != (int)ddCommand.HostPrintData && 
                evt.Message.MessageID != (int)ddCommand.ImagerPrintData)
            {
                DataLogItem item = new DataLogItem()
                {
                    TimeStamp = evt.TimeStamp,
                    Protocol = DataLogItem.ProtocolEnum.DD,
                    Source = (evt.Message is LorneZo.DynamicData.IToDirector) ? evt.Message.Source.ToString() : "local",
                    Text = string.Format("Line {0}: {1}", evt.Proxy.LineIndex + 1, evt.Message.Name),
                    Details = evt.Message.ToByteString()
                };

                // Errors and warnings get a matching log type, and Details becomes "description
                // (code)", then a line break, then the raw byte dump.
                if (evt.Message.MessageID == (int)ddCommand.ImagerError)
                {
                    item.LogType = Brarimex.Utilities.LogType.Exception;
                    ImagerError err = evt.Message as ImagerError;
                    item.Details = string.Format("{0} ({1})\r\n{2}", ErrorAndWarningCodes.GetDescription2(ErrorType.Error, err.ErrorCode), err.ErrorCode, item.Details);
                }
                else if (evt.Message.MessageID == (int)ddCommand.ImagerWarning)
                {
                    item.LogType = Brarimex.Utilities.LogType.Warning;
                    ImagerWarning warning = evt.Message as ImagerWarning;
                    item.Details = string.Format("{0} ({1})\r\n{2}", ErrorAndWarningCodes.GetDescription2(ErrorType.Warning, warning.WarningCode), warning.WarningCode, item.Details);
                }

                // For an ImagerError that carries an exception, its message is added on a new
                // line; for PrintDynamicData, the message's own text replaces the byte dump
                // entirely.
                if (evt.Message.MessageID == (int)ddCommand.ImagerError)
                {
                    if ((evt.Message as ImagerError).Exception != null)
                    {
                        item.Details += "\n" + (evt.Message as ImagerError).Exception.Message;
                    }
                }
                else if (evt.Message.MessageID == (int)ddCommand.PrintDynamicData)
                {
                    item.Details = (evt.Message as PrintDynamicData).ToString();
                }

                AddDataLog(item);
            }
        }

        /// <summary>
        /// Handle the SqlPush event
        /// </summary>
        /// <param name="eventData"></param>
        private void OnSqlPushEvent(object eventData)
        {
            SqlPushEvent evt = (SqlPushEvent)eventData;

            AddDataLog(new DataLogItem()
                {
                    TimeStamp = DateTime.Now,
                    Protocol = DataLogItem.ProtocolEnum.xmlPush,
                    Source = string.IsNullOrEmpty(evt.Category)?"SQL":evt.Category,
                    Text = evt.Text
                });
        }

        /// <summary>
        /// Add a data log entry
        /// </summary>
        /// <param name="item"></param>
        private void AddDataLog(DataLogItem item)
        {
            lock (Collection)
            {
                // Trimming runs before the add, so the list peaks at MAX_DATALOG_ITEMS + 1
                // entries: at 1001 entries, the oldest is removed and the new item appended,
                // leaving 1001 again.
                while (Collection.Count > MAX_DATALOG_ITEMS)
                {
                    Collection.RemoveAt(0);
                }
                Collection.Add(item);
            }

            // fire the loggging event
            EventManager.FireEvent(Guid.Empty, item);
        }

        /// <summary>
        /// Save the data logs to a file and reset the log list
        /// </summary>
        public void SaveDataLogs()
        {
            // Month, day, hour, minute and second are padded to two digits and the year is written
            // as is, so file names sort by time.
            DateTime now = DateTime.Now;
            string fileName = string.Format("DLog_{0}_{1:00}_{2:00}_{3:00}_{4:00}_{5:00}.txt",
                now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);

            List<DataLogItem> LogsToDump = new List<DataLogItem>();
            // Copying and clearing happen in one locked step, so the file write runs outside the
            // lock and entries that arrive meanwhile start the next batch.
            lock (Collection)
            {
                LogsToDump.AddRange(Collection);
                Collection.Clear();
            }

            // The file name is appended to DataLogsPath with no separator added, and false
            // overwrites any existing file of the same name.
            using (StreamWriter sw = new StreamWriter(Hardware.TipsController.Current.DataLogsPath + fileName, false))
            {
                sw.WriteLine("DataLog Dump. Columns: TimeStamp, Protocol, Source, Text");
                foreach (DataLogItem item in LogsToDump)
                {
                    sw.WriteLine(item.ToString());
                    sw.Flush();
                }
            }
        }

        private static DataLog _instance = new DataLog();
        public static DataLog Current { get { return _instance; } }
        /// <summary>
        /// Does nothing beyond reading Current, which is enough to create the static instance and
        /// its subscriptions.
        /// </summary>
        public static void CreateInstance() { if (Current != null)return; }
    }

    public class DataLogItem
    {
        public DateTime TimeStamp { get; set; }
        public enum ProtocolEnum { sGARVAREN, xmlPush, DD };
        public ProtocolEnum Protocol { get; set; }
        public string Source { get; set; }
        public string Text { get; set; }
        public string Details { get; set; }
        public Brarimex.Utilities.LogType LogType { get; set; }

        public override string ToString()
        {
            // Writes six tab-separated fields, with the time of day to the second; error Details
            // contain line breaks, so one such item spans several lines in the dump.
            return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", TimeStamp.ToString("HH:mm:ss"), Protocol, Source, Text, Details, LogType);
        }
    }

    /// <summary>
    /// sql server counterpart of TipsControllerFault class
    /// </summary>
    public class SqlPushEvent
    {
        public string Text
        {
            get;
            set;
        }

        /// <summary>
        /// Used as the log entry's Source; a null or empty value gives "SQL".
        /// </summary>
        public string Category
        {
            get;
            set;
        }
    }
}
