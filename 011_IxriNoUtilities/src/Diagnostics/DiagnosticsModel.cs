using System;
using System.Text;
using System.Globalization;
using System.IO;
using IxriNo.Utilities.Environment;


namespace IxriNo.Utilities.Diagnostics
{
	/// <summary>
	/// Simple, threadsafe logging model that records messages to a log file in the current user's data directory.
	/// </summary>
	public class DiagnosticsModel : IDiagnostics
	{
		/// <summary>
		/// Every write to the log file takes this lock, so entries from concurrent callers never
		/// interleave within one instance. It only covers this instance, so other instances writing
		/// the same file are not serialised by it.
		/// </summary>
		private readonly object mLock = new object();
		private readonly IApplicationInfo mApplicationInfo;
		private readonly IApplicationPaths mApplicationPaths;


		/// <summary>
		/// Initialises an instance of the <see cref="DiagnosticsModel"/> class.
		/// </summary>
		/// <param name="applicationInfo">
		/// Application information provider.
		/// </param>
		/// <param name="applicationPaths">
		/// Application paths provider.
		/// </param>
		public DiagnosticsModel(IApplicationInfo applicationInfo, IApplicationPaths applicationPaths)
		{
			mApplicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
			mApplicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
		}


		/// <summary>
		/// Logs an informational message.
		/// </summary>
		/// <param name="message">
		/// Message to be logged.
		/// </param>
		public void LogInfo(string message)
		{
			// Informational entries never carry an exception, so only the severity tag and the
			// message are written.
			Log(LogSeverity.Information, message);
		}

		/// <summary>
		/// Logs a warning.
		/// </summary>
		/// <param name="message">
		/// Warning message to be logged.
		/// </param>
		/// <param name="exception">
		/// Optional exception to include in the log.
		/// </param>
		public void LogWarning(string message, Exception? exception = null)
		{
			Log(LogSeverity.Warning, message, exception);
		}

		/// <summary>
		/// Logs an exception.
		/// </summary>
		/// <param name="exception">
		/// Exception to be logged.
		/// </param>
		public void LogError(Exception exception)
		{
			if (exception == null)
			{
				throw new ArgumentNullException(nameof(exception));
			}

			// The message uses the invariant culture so the type name text does not change with
			// the user's locale. The exception itself is still passed on, so its details and stack
			// trace are written below this line.
			LogError(string.Format(CultureInfo.InvariantCulture, "An exception of type {0} occurred", exception.GetType()), exception);
		}

		/// <summary>
		/// Logs an error with an optional exception.
		/// </summary>
		/// <param name="message">
		/// Description of the error.
		/// </param>
		/// <param name="exception">
		/// Optional exception to include in the log.
		/// </param>
		public void LogError(string message, Exception? exception = null)
		{
			Log(LogSeverity.Error, message, exception);
		}


		/// <summary>
		/// Logs a message with the specified severity.
		/// </summary>
		/// <param name="severity">
		/// Severity of the log entry.
		/// </param>
		/// <param name="message">
		/// Message to be logged.
		/// </param>
		/// <param name="exception">
		/// Optional exception to include in the log entry.
		/// </param>
		protected virtual void Log(LogSeverity severity, string message, Exception? exception = null)
		{
			StringBuilder logBuilder = new StringBuilder();

			// Each entry starts with the severity in upper case, for example "[WARNING] Disk
			// nearly full".
			logBuilder.AppendLine("[" + severity.ToString().ToUpperInvariant() + "] " + message);

			if (exception != null)
			{
				logBuilder.AppendLine("    Exception (" + exception.GetType().Name + ") " + exception.Message);
				logBuilder.AppendLine();
				logBuilder.AppendLine("    Stack Trace;");
				// StackTrace is null for an exception that was never thrown, and Append then adds
				// nothing.
				logBuilder.Append(exception.StackTrace);

				// Walks the whole chain of inner exceptions, so each nested cause gets its own
				// type, message and stack trace section.
				for (Exception? innerEx = exception.InnerException; innerEx != null; innerEx = innerEx.InnerException)
				{
					logBuilder.AppendLine();
					logBuilder.AppendLine("    Inner Exception (" + innerEx.GetType().Name + ") " + innerEx.Message);
					logBuilder.AppendLine("    Stack Trace;");
					logBuilder.Append(innerEx.StackTrace);
				}
			}

			WriteToLogFile(logBuilder.ToString());
		}


		private void WriteToLogFile(string logMessage)
		{
			// The lock statement will cause execution threads to be blocked until all other currently executing threads within the
			// code block have finished executing.
			lock (mLock)
			{
				string logDir = mApplicationPaths.DocumentsDirectory;

				// The folder is created on every write, so logging still works after the documents
				// folder has been removed. This call does nothing when the folder already exists.
				Directory.CreateDirectory(logDir);

				// AppendText creates errors.log when it is missing and otherwise adds to its end,
				// so earlier entries are kept.
				using (StreamWriter logFile = File.AppendText(Path.Combine(logDir, "errors.log")))
				{
					logFile.WriteLine("--------------------------------------------------");
					// The timestamp is local time in a fixed invariant format, so log files read
					// the same on every locale.
					logFile.WriteLine(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
					// Version may be null, and the entry then shows only the file name after the
					// label.
					logFile.WriteLine("Application version: " + mApplicationInfo.Version?.ToString() + " " + mApplicationInfo.FileName);
					logFile.WriteLine("--------------------------------------------------");
					logFile.WriteLine();
					logFile.Write(logMessage);
					logFile.WriteLine();
					logFile.WriteLine();
				}
			}
		}
	}
}
