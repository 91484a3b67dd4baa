/*
 * Wraps WaitHandle.WaitAny so that a timeout is reported as -1 instead of WaitHandle.WaitTimeout,
 * and any negative timeout waits without limit.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Brarimex.Threading
{
    public class ThreadUtil
    {
        const int WAIT_FAILED = -1;
        const int WAIT_TIMEOUT = 258;
        const uint INFINITE = 0xFFFFFFFF;        

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern int WaitForMultipleObjects(
           uint nCount,
           IntPtr[] lpHandles,
           [MarshalAs(UnmanagedType.Bool)]
           bool fWaitAll,
           uint dwMilliseconds
        );

        /// <summary>
        /// Returns the index of the signaled handle, or -1 on timeout; for example, a 500 ms wait
        /// with nothing signaled gets 258 from WaitHandle.WaitAny and returns -1, while a signal on
        /// the third handle returns 2.
        /// </summary>
        public static int WaitAny(WaitHandle[] waitHandles, int millisecondsTimeout, bool exitContext)
        {
            int lastResult;
            int result;

            if (millisecondsTimeout < 0)
                lastResult = WaitHandle.WaitAny(waitHandles, -1);
            else
                lastResult = WaitHandle.WaitAny(waitHandles, millisecondsTimeout);

            if (lastResult == WAIT_TIMEOUT)
            {
                result = -1;
            }
            else
            {
                result = lastResult;
            }
            return result;
        }

        public static int WaitAny(WaitHandle[] waitHandles, TimeSpan timeout, bool exitContext)
        {
            // Fractional milliseconds are truncated, and a negative TimeSpan waits without limit.
            return ThreadUtil.WaitAny(waitHandles, (int)timeout.TotalMilliseconds, exitContext);
        }    

        public static int WaitAny(WaitHandle[] waitHandles)
        {
            return ThreadUtil.WaitAny(waitHandles, -1, false);
        }
    }
}
