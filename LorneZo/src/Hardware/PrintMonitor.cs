/*
 * Keeps per-job print progress for one print controller. PrintedPage records the last printed page
 * number. When page-sync checking is enabled, it also queues one encoder count per printed page,
 * and GetLastPageEncoderCount hands those counts back oldest first. Reset clears all of this, and
 * only InitializeToStartJob recreates the queue, so it must be called before a job's page events.
 * A separate per-colour list totals ink volumes across AddInkUsed calls and is left untouched by
 * Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using Garvaren.Interface;
using Brarimex.Utilities;
using Brarimex.Messaging;

namespace LorneZo.Hardware
{
    public class PrintMonitor
    {
        PrintController m_printController = null;

        // May be used now or later to compensate print progress.
        uint m_lastPagePrinted = 0;
        public uint LastPagePrinted
        {
            get
            {
                return m_lastPagePrinted;
            }
        }

        // Used to save encoder counts of printed pages for page sync stuff.
        Queue<uint> m_pageSyncEncoderCountQueue = null;
        /// <summary>
        /// Settable from outside and set back to 0 by every Reset.
        /// </summary>
        int m_pageSyncDelta = 0;
        public int PageSyncDelta
        {
            get { return m_pageSyncDelta; }
            set { m_pageSyncDelta = value; }
        }

        // If the bulk ink is emptied after each print,
        // this keeps track of the bulk volumes at the start of the
        // current print.  So we can calculate the volumes of
        // the current print.
        public List<double> BulkEmptyStartVolume { get; private set; }

        public PrintMonitor(PrintController pc)
        {
            m_printController = pc;
            // Leaves the encoder-count queue null, so no counts are kept until
            // InitializeToStartJob runs.
            Reset();
        }
        public void Startup()
        {
            Reset();
        }

        public void Shutdown()
        {
            EventManager.UnSubscribeAll(this);
            EventManager.Unregister(this);
        }

        public void Reset()
        {
            m_lastPagePrinted = 0;
            // A null queue makes HasEncoderCount false and GetLastPageEncoderCount return 0, and
            // it discards counts left from a previous job.
            m_pageSyncEncoderCountQueue = null;
            m_pageSyncDelta = 0;
        }
        public void InitializeToStartJob()
        {
            this.Reset();
            // Without page-sync checking the queue stays null, and PrintedPage only updates the
            // last page number.
            if ( m_printController.Configuration.LineConfig.IsPageSyncCheckingEnabled() )
            {
                m_pageSyncEncoderCountQueue = new Queue<uint>();
            }
        }

        public bool HasPrintedPage( uint pageNumber )
        {
            // Return normally if this page has printed.
            if (m_lastPagePrinted < pageNumber)
            {
                // Means the current page is partially printed.
                // Do not assume this page exists yet, even if not needed.
                return false;
            }
            return true;
        }

        // Page event arrived.
        public void PrintedPage(bool pagePrinted, uint pageNumber, uint encoderCount)
        {
            Logger.AddLog(Brarimex.Utilities.LogType.Debug, m_printController.Configuration.ShortName, string.Format("pageNumber {0}: encoderCount: {1}", pageNumber, encoderCount));
            // Events for unprinted pages are logged but change no state.
            if (!pagePrinted)
            {
                return;
            }

            // Save last page.
            m_lastPagePrinted = pageNumber;

            // save page start count
            if (m_pageSyncEncoderCountQueue != null)
            {
                // The queue object is its own lock, shared with GetLastPageEncoderCount and DumpQ.
                lock (m_pageSyncEncoderCountQueue)
                {
                    m_pageSyncEncoderCountQueue.Enqueue(encoderCount);
                }
            }
        }

        public bool HasEncoderCount()
        {
            return (m_pageSyncEncoderCountQueue != null) && (m_pageSyncEncoderCountQueue.Count > 0);
        }

        /// <summary>
        /// Dequeues the oldest stored count, so each count is returned once. After pages with
        /// counts 100 and 250, calls return 100, then 250, then 0.
        /// </summary>
        public ulong GetLastPageEncoderCount()
        {
            ulong encoderCount = 0;
            if ((m_pageSyncEncoderCountQueue != null) && (m_pageSyncEncoderCountQueue.Count > 0))
            {
                lock (m_pageSyncEncoderCountQueue)
                {
                    encoderCount = m_pageSyncEncoderCountQueue.Dequeue();
                }
            }
            return encoderCount;
        }

        internal void DumpQ()
        {
            // The controller index is logged as the configuration number minus one.
            Logger.AddLog(LogType.Debug, "PrintMonitor", "Dumping PageSyncEncoderCountQueue, pcIndex({0}), size({1}), lastPagePrinted({2})", m_printController.Configuration.Number - 1, m_pageSyncEncoderCountQueue.Count, m_lastPagePrinted);
            StringBuilder sb = new StringBuilder();
            lock (m_pageSyncEncoderCountQueue)
            {
                // Enumerates under the lock without removing entries, so dumping does not disturb
                // the queue.
                foreach (uint o in m_pageSyncEncoderCountQueue)
                {
                    UInt64 v = o;
                    sb.Append(v.ToString() + "\n");
                }
            }
            Logger.AddLog(LogType.Debug, "PrintMonitor", sb.ToString());
        }

        public void ResetBulkEmptyVolumes()
        {
            if (BulkEmptyStartVolume != null)
            {
                // Zeroes values but keeps the list length, which AddInkUsed later asserts against.
                for (int colorIndex = 0; colorIndex < BulkEmptyStartVolume.Count; colorIndex++)
                {
                    BulkEmptyStartVolume[colorIndex] = 0;
                }
            }
        }
        internal void AddInkUsed(List<double> inkUsedInML)
        {
            // The first call copies the incoming list and fixes its length. Later calls add
            // element-wise: {1.0, 2.0} then {0.5, 0.5} gives {1.5, 2.5}.
            if (BulkEmptyStartVolume == null)
            {
                BulkEmptyStartVolume = new List<double>();
                BulkEmptyStartVolume.AddRange(inkUsedInML);
            }
            else
            {
                Trace.Assert(BulkEmptyStartVolume.Count == inkUsedInML.Count);
                for (int i = 0; i < BulkEmptyStartVolume.Count; i++)
                {
                    BulkEmptyStartVolume[i] += (double)inkUsedInML[i];
                }
            }
        }

        public double MostInkUsed()
        {
            // Starting from 0 means an empty list, or one with no positive value, yields 0.
            Double maxVolume = 0;
            double[] bulkBulkUsedArray = BulkEmptyStartVolume.ToArray();

            foreach ( double eachVolume in bulkBulkUsedArray )
            {
                if ( eachVolume > maxVolume)
                {
                    maxVolume = eachVolume;
                }
            }

            return maxVolume;
        }
    }
}
