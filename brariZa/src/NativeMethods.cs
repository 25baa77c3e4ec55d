/*
 * Wraps a few window functions of the operating system for the library's controls. Each call that
 * exists on both systems is declared twice, against coredll and against user32, and its public
 * wrapper checks mcTools.IsMobileDevice on every call to choose one. GetForegroundWindow and
 * GetWindowRect are declared against user32 alone.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace brariZa
{
    /// <summary>
    /// Window calls of the operating system: coredll on the device, user32 on the desktop.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The delegate is marshalled as a function pointer, so whoever passes it to SetWindowLong
        /// must keep a reference for as long as the window uses it, or the collector may free it.
        /// </summary>
        public delegate int Win32WndProc(IntPtr hWnd, int msg, int wParam, int lParam);

        public const int GWL_WNDPROC = -4;
        public const int WM_MOUSEMOVE = 0x0200;
        private const int WM_SETREDRAW = 0x000B;

        /// <summary>
        /// Right and Bottom lie one past the last pixel, so Left 0 and Right 240 give a width of
        /// 240 when read through Rectangle.FromLTRB.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT rect);

        [DllImport("coredll.dll", EntryPoint = "RegisterWindowMessageW", CharSet = CharSet.Unicode)]
        static extern int RegisterWindowMessageCE(string name);
        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessageW", CharSet = CharSet.Unicode)]
        static extern int RegisterWindowMessageWin(string name);

        [DllImport("coredll.dll", EntryPoint = "SetWindowLongW")]
        static extern IntPtr SetWindowLongCE(IntPtr hWnd, int index, Win32WndProc proc);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
        static extern IntPtr SetWindowLongWin(IntPtr hWnd, int index, Win32WndProc proc);

        [DllImport("coredll.dll", EntryPoint = "CallWindowProcW")]
        static extern int CallWindowProcCE(IntPtr prevProc, IntPtr hWnd, int msg, int wParam, int lParam);
        [DllImport("user32.dll", EntryPoint = "CallWindowProcW")]
        static extern int CallWindowProcWin(IntPtr prevProc, IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("coredll.dll", EntryPoint = "SendMessageW")]
        static extern int SendMessageCE(IntPtr hWnd, int msg, int wParam, int lParam);
        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        static extern int SendMessageWin(IntPtr hWnd, int msg, int wParam, int lParam);

        public static int RegisterWindowMessage(string name)
        {
            return mcTools.IsMobileDevice ? RegisterWindowMessageCE(name) : RegisterWindowMessageWin(name);
        }

        /// <summary>
        /// With GWL_WNDPROC this puts proc in place of the window's procedure and returns the one
        /// replaced, which CallWindowProc needs to pass on what proc leaves alone.
        /// </summary>
        public static IntPtr SetWindowLong(IntPtr hWnd, int index, Win32WndProc proc)
        {
            return mcTools.IsMobileDevice ? SetWindowLongCE(hWnd, index, proc) : SetWindowLongWin(hWnd, index, proc);
        }

        public static int CallWindowProc(IntPtr prevProc, IntPtr hWnd, int msg, int wParam, int lParam)
        {
            return mcTools.IsMobileDevice ? CallWindowProcCE(prevProc, hWnd, msg, wParam, lParam) : CallWindowProcWin(prevProc, hWnd, msg, wParam, lParam);
        }

        /// <summary>
        /// Stops the control's painting until ResumeRedraw.
        /// </summary>
        public static void SuspendRedraw(Control control)
        {
            // A wParam of 0 turns drawing off.
            SendMessage(control.Handle, WM_SETREDRAW, 0, 0);
        }

        /// <summary>
        /// Restarts the control's painting and repaints it.
        /// </summary>
        public static void ResumeRedraw(Control control)
        {
            SendMessage(control.Handle, WM_SETREDRAW, 1, 0);
            // Turning drawing back on does not repaint by itself, so the control and its children
            // are invalidated to show what changed meanwhile.
            control.Invalidate(true);
        }

        static int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam)
        {
            return mcTools.IsMobileDevice ? SendMessageCE(hWnd, msg, wParam, lParam) : SendMessageWin(hWnd, msg, wParam, lParam);
        }
    }
}
