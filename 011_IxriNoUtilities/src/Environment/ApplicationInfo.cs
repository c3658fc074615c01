using System;

namespace IxriNo.Utilities.Environment
{
    /// <summary>
    /// Identity of the running executable, as <see cref="CurrentApplication"/> reads it.
    /// </summary>
    public class ApplicationInfo : IApplicationInfo
    {
        public string Directory => CurrentApplication.Directory;
        public string FileName => CurrentApplication.Filename;
        public string CompanyName => CurrentApplication.CompanyName;
        public string ApplicationName => CurrentApplication.AppName;
        public string ProductName => CurrentApplication.ProductName;
        public Version Version => CurrentApplication.Version;
    }
}
