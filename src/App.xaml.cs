/*
 * Keeps the application to one running copy and moves its main window up or down the Z order
 * through Win32 calls. OnStartup compares the current process name with every running process, and
 * the window helpers are static so other classes such as the main window can call them directly.
 */
namespace OSDiag
{
    using OSDiag.Properties;
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Resources;
    using System.Windows;
    using System.Runtime.InteropServices;
    using System.Runtime;

    public partial class App : Application
    {
        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("USER32.DLL")]
        public static extern IntPtr SetWindowPos(IntPtr hWnd,
            Int32    hWndInsertAfter,
            Int32    x,
            Int32    Y,
            Int32    cx,
            Int32    cy,
            Int32    wFlags);

        /// <summary>
        /// HWND_BOTTOM (1) and HWND_TOPMOST (-1) go into the insert-after argument of SetWindowPos,
        /// and the SWP flags below are OR-ed into its wFlags.
        /// </summary>
        public const int HWND_BOTTOM   = 0x00000001;
        public const int HWND_TOPMOST  = -0x00000001;
        public const int SWP_NOSIZE    = 0x00000001;
        public const int SWP_NOMOVE    = 0x00000002;
        public const int SWP_NOACTIVATE= 0x00000010;
        public const int SWP_SHOWWINDOW= 0x00000040;

        public static void MoveAppToBackground()
        {
            Process pCurrent = Process.GetCurrentProcess();
            // With SWP_NOSIZE and SWP_NOMOVE the zero position and size arguments are ignored, so
            // only the Z order changes, and SWP_NOACTIVATE leaves focus where it is.
            SetWindowPos(pCurrent.MainWindowHandle,
                    HWND_BOTTOM,
                    0, 0, 0, 0,
                    SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE
                );
        }
        
        public static void MoveAppToForeground()
        {

            Process pCurrent = Process.GetCurrentProcess();
            // The topmost window stays above ordinary windows until it is moved again, and
            // SWP_SHOWWINDOW makes it visible if it was hidden.
            SetWindowPos(pCurrent.MainWindowHandle,
                    HWND_TOPMOST,
                    0, 0, 0, 0,
                    SWP_NOSIZE | SWP_NOMOVE | SWP_SHOWWINDOW
                );
        }

        protected override void OnStartup(StartupEventArgs e)
        {

            //	get Reference to the current Process
            Process thisProc = Process.GetCurrentProcess();
            //	Check whether another process has the same name as the current one
            if (Process.GetProcessesByName(thisProc.ProcessName).Any(p => p.Id != thisProc.Id))
                //	If there is one, then it is already running.
            {
                // With a null class name FindWindow matches on the window title alone, so the
                // other copy is found only if its title equals the process name; if nothing is
                // found, this copy keeps running.
                IntPtr handle = FindWindow(null, thisProc.ProcessName);
                if (handle != IntPtr.Zero)
                {
                    SetForegroundWindow(handle);
                    App.Current.Shutdown();
                }
            }
        }
    }
}
