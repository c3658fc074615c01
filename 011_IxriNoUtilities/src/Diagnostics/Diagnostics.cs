/*
 * Turns each logging call into a single exception passed to Utilities.LogError, wrapping a message
 * in a new Exception with any given exception as its inner one.
 */
using System;


namespace IxriNo.Utilities.Diagnostics
{
	public class Diagnostics : IDiagnostics
	{
		public void LogInfo(string message)
		{
			// The cast picks the Exception overload, since a bare null would match both private
			// three-argument overloads ambiguously.
			Log(LogSeverity.Information, message, (Exception)null);
		}

		public void LogWarning(string message, Exception exception = null)
		{
			Log(LogSeverity.Warning, message, exception);
		}

		public void LogError(string message, params object[] args)
		{
			Log(LogSeverity.Error, message, args);
		}

		public void LogError(Exception exception)
		{
			Log(LogSeverity.Error, exception);
		}

		public void LogError(string message, Exception exception)
		{
			Log(LogSeverity.Error, message, exception);
		}


		private void Log(LogSeverity severity, string message, object[] args)
		{
			// For example, "Bad {0}" with args 5 becomes "Bad 5" before being wrapped.
			LogError(new Exception(String.Format(message, args)));
		}

		private void Log(LogSeverity severity, Exception exception)
		{
			Utilities.LogError(exception);
		}

		private void Log(LogSeverity severity, string message, Exception exception)
		{
			LogError(new Exception(message, exception));
		}
	}
}
