/*
 * Imports the shell32 call that sets the process's explicit AppUserModelID, which Windows uses to
 * group taskbar windows.
 */
using System.Runtime.InteropServices;

namespace IxriNo.Launcher
{
    static class NativeMethods
    {
        [DllImport("shell32.dll", SetLastError = true)]
        internal static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string appId);
    }
}
