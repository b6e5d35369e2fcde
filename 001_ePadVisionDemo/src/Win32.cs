using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ePad_VisionDemo
{
    /// <summary>
    /// The Win32 event calls the flow makes, written on .NET's own wait handles so that they run
    /// where kernel32 and user32 cannot be called. A handle stands for an EventWaitHandle.
    /// </summary>
    public class Win32
    {
        public static IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset,
                                         bool bInitialState, string lpName)
        {
            EventWaitHandle wait = new EventWaitHandle(bInitialState,
                bManualReset ? EventResetMode.ManualReset : EventResetMode.AutoReset);
            return GCHandle.ToIntPtr(GCHandle.Alloc(wait));
        }

        private static EventWaitHandle ToEvent(IntPtr hEvent)
        {
            return (EventWaitHandle)GCHandle.FromIntPtr(hEvent).Target;
        }

        public static bool SetEvent(IntPtr hEvent)
        {
            return ToEvent(hEvent).Set();
        }

        public static bool ResetEvent(IntPtr hEvent)
        {
            return ToEvent(hEvent).Reset();
        }

        public static bool CloseHandle(IntPtr hObject)
        {
            GCHandle handle = GCHandle.FromIntPtr(hObject);
            ((EventWaitHandle)handle.Target).Close();
            handle.Free();
            return true;
        }

        /// <summary>
        /// Returns the index of the handle that fired. Window messages cannot be watched here, so
        /// after a short slice with none fired it returns nCount, as for waiting input, and the
        /// caller pumps messages and waits again.
        /// </summary>
        public static int MsgWaitForMultipleObjects(int nCount, IntPtr[] pHandles, bool bWaitAll,
                                                    uint dwMilliseconds, int dwWakeMask)
        {
            WaitHandle[] waits = new WaitHandle[nCount];
            for (int ii = 0; ii < nCount; ii++)
            {
                waits[ii] = ToEvent(pHandles[ii]);
            }
            int nFired = WaitHandle.WaitAny(waits, (int)Math.Min(dwMilliseconds, 10));
            return nFired == WaitHandle.WaitTimeout ? nCount : nFired;
        }
    }
}
