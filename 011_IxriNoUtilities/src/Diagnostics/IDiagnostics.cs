/*
 * Declares info, warning and error logging; warnings and errors accept an optional exception.
 */
using System;
using System.Diagnostics;

namespace IxriNo.Utilities.Diagnostics
{
    public interface IDiagnostics
    {
        void LogInfo(string message);
        void LogWarning(string message, Exception exception = default);

        void LogError(Exception exception);
        void LogError(string message, Exception exception = default);
    }

    /// <summary>
    /// Values rise with severity from None (0) to Fatal (5); IDiagnostics itself takes no severity
    /// argument.
    /// </summary>
    public enum LogSeverity
    {
        None,
        Debug,
        Information,
        Warning,
        Error,
        Fatal
    }
}
