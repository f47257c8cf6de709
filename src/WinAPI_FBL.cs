using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace AddinExpress.AddIns.xlFindBrokenLinks
{
    /// <summary>
    /// The Windows calls the add-in makes itself: a WH_CALLWNDPROC hook on the current thread and
    /// the class name of a window.
    /// </summary>
    internal static class WinAPI_FBL
    {
        private const int WH_CALLWNDPROC = 4;

        public delegate IntPtr MessageHandler(Message msg);
        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        private struct CWPSTRUCT
        {
            public IntPtr lParam;
            public IntPtr wParam;
            public int message;
            public IntPtr hwnd;
        }

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();

        public static string GetWindowClassName(IntPtr hWnd)
        {
            StringBuilder className = new StringBuilder(256);
            GetClassName(hWnd, className, className.Capacity);
            return className.ToString();
        }

        /// <summary>
        /// Passes every message sent to a window of this thread to OnMessage, then to the next hook.
        /// </summary>
        public class CallWndProcHook : IDisposable
        {
            private readonly HookProc hookProc;
            private IntPtr hook;

            public event MessageHandler OnMessage;

            public CallWndProcHook()
            {
                // The delegate is kept in a field so that it lives as long as the hook.
                hookProc = new HookProc(HookCallback);
                hook = SetWindowsHookEx(WH_CALLWNDPROC, hookProc, IntPtr.Zero, GetCurrentThreadId());
            }

            private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
            {
                if (nCode >= 0 && OnMessage != null)
                {
                    CWPSTRUCT cwp = (CWPSTRUCT)Marshal.PtrToStructure(lParam, typeof(CWPSTRUCT));
                    OnMessage(Message.Create(cwp.hwnd, cwp.message, cwp.wParam, cwp.lParam));
                }
                return CallNextHookEx(hook, nCode, wParam, lParam);
            }

            public void Dispose()
            {
                if (hook != IntPtr.Zero)
                {
                    UnhookWindowsHookEx(hook);
                    hook = IntPtr.Zero;
                }
            }
        }
    }
}
