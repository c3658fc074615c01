using System;
using System.Diagnostics;

namespace IxriNo.Utilities.Helpers
{
    public static class UriHelper
    {
        /// <summary>
        /// Opens the uri in the user's default browser through the shell.
        /// </summary>
        public static void OpenInBrowser(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));

            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true })?.Dispose();
        }
    }
}
