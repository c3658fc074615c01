/*
 * Exposes read-only facts about the running application: its directory, file name, company,
 * application and product names, and Version.
 */
using System;

namespace IxriNo.Utilities.Environment
{
    public interface IApplicationInfo
    {
        string Directory { get; }
        string FileName { get; }
        string CompanyName { get; }
        string ApplicationName { get; }
        string ProductName { get; }
        Version Version { get; }
    }
}
