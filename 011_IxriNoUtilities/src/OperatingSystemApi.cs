using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using IxriNo.Utilities.Environment;

namespace IxriNo.Utilities
{
    /// <summary> Miscellaneous methods that wrap API calls to the operating system. </summary>
    public static class OperatingSystemApi
    {
        /// <summary> Returns a list of supported display resolutions. </summary>
        /// <returns> A list of resolutions, with width and height as tuples. </returns>
        public static List<Tuple<int, int>> EnumerateDisplayResolutions()
        {
            var resolutions = new List<Tuple<int, int>>();

            try
            {
                var devMode = default(NativeMethods.DisplayDeviceMode);
                devMode.dmSize = (short)Marshal.SizeOf<NativeMethods.DisplayDeviceMode>();
                // Mode indexes start at 0 and the loop stops at the first index the call rejects.
                for (int i = 0; NativeMethods.EnumDisplaySettings(null, i, ref devMode); ++i)
                {
                    var res = new Tuple<int, int>(devMode.dmPelsWidth, devMode.dmPelsHeight);
                    // Modes that differ only in other fields, such as refresh rate or colour
                    // depth, share a width and height, so duplicates are skipped.
                    if (!resolutions.Contains(res))
                    {
                        resolutions.Add(res);
                    }
                }
            }
            catch (Exception)
            {
                // Don't care
            }

            return resolutions;
        }

        /// <summary> Returns the application's folder in the user's documents. </summary>
        public static string GetDocumentsFolder()
        {
            return new ApplicationPaths(new ApplicationInfo()).DocumentsDirectory;
        }

        /// <summary>
        /// Safe wrapper around GetTemporaryFileName() which falls back to a random
        /// filename in current working directory.
        /// </summary>
        /// <returns>
        /// The full path to the temporary file (which has been created and is empty)
        /// </returns>
        /// <remarks>Caller is responsible for deleting the file when finished</remarks>
        public static string GetTemporaryFileName()
        {
            try
            {
                return Path.GetTempFileName();
            }
            catch (IOException)
            {
                // Windows may fail to create a temp file under messed up user profiles...
                // In that case, fall back to a random, temporary file
                string filename;

                // A new GUID is drawn until the name is not taken, so an existing file is never
                // overwritten.
                do
                {
                    // The path is relative to the current working directory, so the fallback file
                    // lands wherever the process is running.
                    filename = Path.GetFullPath("./" + Guid.NewGuid() + ".tmp");
                } while (File.Exists(filename));

                // The empty file is created here, just as Path.GetTempFileName does.
                File.WriteAllText(filename, string.Empty);
                return filename;
            }
        }

        internal static partial class NativeMethods
        {
            /// <summary> Returns information about a display device. </summary>
            /// <param name="lpszDeviceName"> Device to return the settings of. </param>
            /// <param name="iModeNum">
            /// Index of the settings to enumerate. The first mode has index 0.
            /// </param>
            /// <param name="lpDevMode"> Receives device mode description. </param>
            /// <param name="dwFlags"> Ignored. Must be zero. </param>
            /// <returns>
            /// True if the function succeeds. False if there are no more display settings
            /// </returns>
            [DllImport("user32.dll", CallingConvention = CallingConvention.Winapi)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool EnumDisplaySettings([MarshalAs(UnmanagedType.LPTStr)] string? lpszDeviceName, [MarshalAs(UnmanagedType.I4)] int iModeNum, ref DisplayDeviceMode lpDevMode, uint dwFlags = 0);

            /// <summary> The DEVMODE structure that EnumDisplaySettings fills; dmSize must be set before the call. </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
            public struct DisplayDeviceMode
            {
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string dmDeviceName;
                public short dmSpecVersion;
                public short dmDriverVersion;
                public short dmSize;
                public short dmDriverExtra;
                public int dmFields;
                public int dmPositionX;
                public int dmPositionY;
                public int dmDisplayOrientation;
                public int dmDisplayFixedOutput;
                public short dmColor;
                public short dmDuplex;
                public short dmYResolution;
                public short dmTTOption;
                public short dmCollate;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string dmFormName;
                public short dmLogPixels;
                public int dmBitsPerPel;
                public int dmPelsWidth;
                public int dmPelsHeight;
                public int dmDisplayFlags;
                public int dmDisplayFrequency;
                public int dmICMMethod;
                public int dmICMIntent;
                public int dmMediaType;
                public int dmDitherType;
                public int dmReserved1;
                public int dmReserved2;
                public int dmPanningWidth;
                public int dmPanningHeight;
            }
        }
    }
}
