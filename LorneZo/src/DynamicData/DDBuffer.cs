/*
 * Keeps a page queue for dynamic data printing that a line's print controllers share, tracking for
 * each printer which pages were sent and printed and how many print buffers it has free. Add
 * numbers each page and sizes its flag arrays to the current printer count, so Activate must come
 * before Add. SendNextPage gives a printer the oldest page it has not yet received, and
 * MarkPrintedAndPurge drops a page once every printer reports it printed. Most operations lock the
 * buffer instance and raise a DebugUpdateEvent keyed by the line's Guid, but only while activated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace LorneZo.DynamicData
{
    /// <summary>
    /// One queued page; both flag arrays hold one slot per printer and stay null until Init runs.
    /// </summary>
    public class DDQueueItem
    {
        public bool[] HasPrinted { get; private set; }
        public bool[] HasSent { get; private set; }
        public byte[] Data { get; set; }
        public uint PageNumber { get; set; }

        public void Init(int numPrinters, uint pageNumber)
        {
            HasPrinted = new bool[numPrinters];
            HasSent = new bool[numPrinters];
            PageNumber = pageNumber;
        }

        public void MarkPrinted(int index)
        {
            HasPrinted[index] = true;
        }

        /// <summary>
        /// The slot is the controller's configured Number minus one, so Number 1 sets HasSent[0],
        /// whereas MarkPrinted takes the zero-based index directly.
        /// </summary>
        public void MarkSent(Hardware.PrintController printController)
        {
            HasSent[printController.Configuration.Number - 1] = true;
        }

        /// <summary>
        /// True when no slot is still false; with zero printers the empty array also gives true.
        /// </summary>
        public bool IsPrintedByAll()
        {
            return Array.IndexOf(HasPrinted, false) == -1;
        }
    }

    public class DDBuffer : List<DDQueueItem>
    {
        #region properties

        public uint NextPageNumber { get; private set; }
        /// <summary>
        /// One counter per printer, starting at 1 after Activate or Reset; SendNextPage decrements
        /// it and IncrementNumBuffersAvailable adds one back.
        /// </summary>
        public int[] NumBuffersRemaining { get; private set; }
        public bool IsActivated { get; private set; }
        public int TotalPrinters { get; private set; }
        #endregion


        public DDBuffer(Hardware.LineController lineController)
        {
            _line = lineController;
            // Deactivate runs first so that Reset sees TotalPrinters 0, builds an empty counter
            // array and raises no event.
            Deactivate();
            Reset();
        }

        /// <summary>
        /// Rebuilds the counters for the new printer count but leaves queued items as they are, so
        /// pages added earlier keep flag arrays sized for the old count.
        /// </summary>
        internal void Activate(int totalPrinters)
        {
            TotalPrinters = totalPrinters;
            NumBuffersRemaining = new int[TotalPrinters];
            for (int i = 0; i < NumBuffersRemaining.Length; i++)
                NumBuffersRemaining[i] = 1;

            IsActivated = true;
            FireChangedEvent(null);
        }

        internal void Deactivate()
        {
            TotalPrinters = 0;
            IsActivated = false;
        }

        /// <summary>
        /// Restarts page numbering at 1, sets every printer's counter back to 1 and empties the
        /// queue.
        /// </summary>
        public void Reset()
        {
            lock (this)
            {
                NextPageNumber = 1;
                NumBuffersRemaining = new int[TotalPrinters];
                for (int i = 0; i < NumBuffersRemaining.Length; i++)
                    NumBuffersRemaining[i] = 1;

                Clear();
                FireChangedEvent(null);
            }
        }

        /// <summary>
        /// This hides List.Add rather than overriding it, so only calls through a DDBuffer
        /// reference assign page numbers; after Reset the first page is 1, then 2, and so on.
        /// </summary>
        public void Add(DDQueueItem item)
        {
            Trace.Assert(IsActivated);
            lock (this)
            {
                item.Init(TotalPrinters, NextPageNumber++);
                base.Add(item);
                FireChangedEvent(null);
            }
        }

        public bool HasAvailablePage(Hardware.PrintController printControler)
        {
            int printControllerIndex = printControler.Configuration.Number - 1;
            lock (this)
            {
                // True if at least one queued page has not been sent to this printer.
                return Exists(item => !item.HasSent[printControllerIndex]);
            }
        }

        public bool HasAvailablePage()
        {
            lock (this)
            {
                // True if any page is still unsent to at least one printer; with no printers the
                // flag arrays are empty and this is false.
                return Exists(item => Array.IndexOf(item.HasSent, false) != -1);
            }
        }

        public int GetNumOfAvailablePages(Hardware.PrintController printController)
        {
            int printControllerIndex = printController.Configuration.Number - 1;
            lock (this)
            {
                return FindAll(item => !item.HasSent[printControllerIndex]).Count;
            }
        }

        /// <summary>
        /// Returns the index of the oldest page not yet sent to this printer, or -1, copying its
        /// data and page number out under the lock so the send can run without holding it.
        /// </summary>
        private int GetNextPageToSend(Hardware.PrintController printControler, ref byte[] data, ref uint pageNumber)
        {
            int printControllerIndex = printControler.Configuration.Number - 1;

            int index;
            lock (this)
            {
                index = FindIndex(item => !item.HasSent[printControllerIndex]);
                if (index != -1)
                {
                    data = this[index].Data;
                    pageNumber = this[index].PageNumber;
                }
            }
            return index;
        }

        public void SendNextPage(Hardware.PrintController printController)
        {
            byte[] data = null;
            uint pageNumber = 0;
            int index = GetNextPageToSend(printController, ref data, ref pageNumber);
            // A printer with Number 2 uses slot 1.
            int printControllerIndex = printController.Configuration.Number - 1;

            if (index != -1)
            {
                Brarimex.Utilities.Logger.AddLog(Brarimex.Utilities.LogType.Debug, printController.Configuration.ShortName, 
                    "Sending PRINT_RECORD for page({0}), buf({1})", pageNumber, 0);

                // Sent outside the lock with buffer number 0, the same 0 that the log line shows.
                printController.SendPrintRecord(0, pageNumber, data);
                DecrementNumBuffersAvailable(printControllerIndex);
                // The page is looked up again by number because the lock was released and the list
                // may have shifted or the page been purged, in which case nothing is marked.
                lock (this)
                {
                    DDQueueItem sentItem = Find(item => item.PageNumber == pageNumber);
                    if (sentItem != null)
                        sentItem.MarkSent(printController);
                }
                FireChangedEvent(printController);
            }
        }

        /// <summary>
        /// Takes a zero-based printer index and returns true only when this mark completes the page
        /// for every printer and the page is removed; an unknown page number, or a page still
        /// waiting on other printers, gives false.
        /// </summary>
        public bool MarkPrintedAndPurge(int printControllerIndex, uint pageNumber)
        {
            lock (this)
            {
                int index = FindIndex(item => item.PageNumber == pageNumber);
                if (index != -1)
                {
                    this[index].MarkPrinted(printControllerIndex);
                    if (this[index].IsPrintedByAll())
                    {
                        RemoveAt(index);
                        FireChangedEvent(_line.PrintControllers[printControllerIndex]);
                        return true;
                    }
                }
            }
            return false;
        }

        internal void IncrementNumBuffersAvailable(int printControllerIndex)
        {
            lock (this)
            {
                NumBuffersRemaining[printControllerIndex]++;
            }
            FireChangedEvent(_line.PrintControllers[printControllerIndex]);
        }

        internal void DecrementNumBuffersAvailable(int printControllerIndex)
        {
            lock (this)
            {
                  NumBuffersRemaining[printControllerIndex]--;
            }
            FireChangedEvent(_line.PrintControllers[printControllerIndex]);
        }

        /// <summary>
        /// Read without the lock; returns 0 while the counter array is null or too short for the
        /// printer number, as it is after construction when the array is empty.
        /// </summary>
        public int GetNumBuffersAvailable(Hardware.PrintController printController)
        {
            int printControllerIndex = printController.Configuration.Number - 1;
            if (NumBuffersRemaining == null || printControllerIndex >= NumBuffersRemaining.Length)
                return 0;
            return NumBuffersRemaining[printControllerIndex];
        }

        public void FireChangedEvent(Hardware.PrintController printController)
        {
            // No event is raised while deactivated, which also keeps the constructor's Reset
            // silent.
            if (IsActivated)
            {
                Brarimex.Messaging.EventManager.FireEvent(_line.Configuration.Guid,
                    new DebugUpdateEvent { Printer = printController });
            }
        }

        #region Private/Protected

        Hardware.LineController _line;
        #endregion
    }

    public class DebugUpdateEvent
    {
        public Hardware.PrintController Printer { get; set; }
    }
}
