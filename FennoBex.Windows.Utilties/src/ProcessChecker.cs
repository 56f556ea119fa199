/*
 * Finds other running processes by name and brings to the front any of their top-level windows
 * whose title contains a given text, restoring them. Both public methods store that text in a
 * shared static field, then call EnumWindows with a process id. The callback compares each
 * window's owning process id and title against them. IsOnlyProcess also reports whether another
 * process with the application's product name is running.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace FennoBex.Windows.Utilties
{
    public static class ProcessChecker
    {
        public delegate bool EnumWindowsProcDel (IntPtr hWnd, int lParam);

        /// <summary>
        /// Title text the enumeration callback searches for; each public method sets it right
        /// before EnumWindows runs, because the callback receives only a window handle and the
        /// process id.
        /// </summary>
        static string _requiredString;

        public static class NativeMethods
        {
            public const int SW_RESTORE = 9;

            [DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
            public static extern bool ShowWindowAsync (IntPtr hWnd, int nCmdShow);

            [DllImport("user32.dll", EntryPoint = "ShowWindow")]
            public static extern bool ShowWindow (IntPtr hWnd, int nCmdShow);

            [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
            public static extern bool SetForegroundWindow (IntPtr hWnd);

            [DllImport("user32.dll", EntryPoint = "EnumWindows")]
            public static extern bool EnumWindows (EnumWindowsProcDel lpEnumFunc, int lParam);

            [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
            public static extern int GetWindowThreadProcessId (IntPtr hWnd, ref int lpdwProcessId);

            [DllImport("user32.dll", EntryPoint = "GetWindowText")]
            public static extern int GetWindowText (IntPtr hWnd, StringBuilder lpString, int nMaxCount);
        }

        /// <summary>
        /// Called once per top-level window, with lParam carrying the target process id that was
        /// passed to EnumWindows.
        /// </summary>
        static bool EnumWindowsProc (IntPtr hWnd, int lParam)
        {
            int processId = 0;
            NativeMethods.GetWindowThreadProcessId(hWnd, ref processId);
            StringBuilder sb = new StringBuilder(1024);
            NativeMethods.GetWindowText(hWnd, sb, 1024);
            // Title match is a case-insensitive substring search, so a title "My App - Main"
            // matches "main".
            if (processId == lParam && sb.ToString().IndexOf(_requiredString, StringComparison.OrdinalIgnoreCase) != -1)
            {
                NativeMethods.SetForegroundWindow(hWnd);
                NativeMethods.ShowWindow(hWnd, NativeMethods.SW_RESTORE);
            }
            // Returning true keeps the enumeration going, so every matching window of the process
            // is raised, not just the first.
            return true;
        }

        public static bool IsOnlyProcess(string forceTitle)
        {
            _requiredString = forceTitle;
            var processes = Process.GetProcessesByName(Application.ProductName);
            Thread.Sleep(1000);
            foreach (var p in processes)
            {
                var curProcess = Process.GetCurrentProcess();
                var curPid = curProcess.Id;
                if (p.Id != curPid)
                {
                    NativeMethods.EnumWindows(EnumWindowsProc, p.Id);
                    // Stops at the first process whose id differs from the current one, so only
                    // that instance's windows are raised.
                    return false;
                }
            }
            return true;
        }

        public static void BringForeground (string windowName)
        {
            _requiredString = windowName;
            // Returns without enumerating when no title is given.
            if (windowName == null || windowName.Equals(""))
            {
                return;
            }
            foreach (var p in Process.GetProcessesByName("CyleNo"))
            {
                NativeMethods.EnumWindows(EnumWindowsProc, p.Id);
            }
        }
    }
}
