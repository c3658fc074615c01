/*
 * Forwards the launcher's log messages to Sentry as well as to the base logger. Messages at Error
 * severity or higher become captured events, and lower severities become breadcrumbs. Initialise
 * starts the SDK only when the user has opted in, but it attaches the unhandled-exception handler
 * either way. Dispose releases the SDK handle that Initialise created.
 */
using System;
using Sentry;
using IxriNo.Launcher.Configuration;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Environment;

namespace IxriNo.Launcher.Diagnostics
{
	internal sealed class SentryDiagnostics : DiagnosticsModel, IDisposable
	{
		public const string cEnableErrorReportsSettingKey = "diagnostics:sendErrorReports";

		private readonly IApplicationInfo mApplicationInfo;
		private readonly IUserSettings mUserSettings;
		private IDisposable mSentrySdk;

		public SentryDiagnostics(IApplicationInfo applicationInfo, IApplicationPaths applicationPaths, IUserSettings userSettings)
			: base(applicationInfo, applicationPaths)
		{
			mApplicationInfo = applicationInfo;
			mUserSettings = userSettings ?? throw new ArgumentNullException(nameof(userSettings));
		}

		internal void Initialise()
		{
			// Reporting is opt-in. False is passed as the fallback, so the SDK stays uninitialised
			// unless the user has turned the setting on.
			if (mUserSettings.GetSetting(cEnableErrorReportsSettingKey, false))
			{
				mSentrySdk = SentrySdk.Init(options =>
				{
					options.Dsn = "https://public-key@sentry.example/0";
					// Cancellations are filtered out, so cancelled operations are not sent as
					// error reports.
					options.AddExceptionFilterForType<OperationCanceledException>();
				});
			}

			// This handler is attached whether or not Sentry was initialised. If ExceptionObject
			// is not an Exception, the cast yields null and only the message is logged.
			AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
			{
				LogError("Unhandled exception handler invoked!", args.ExceptionObject as Exception);
			};
		}

		public void Dispose()
		{
			// The handle is null when reporting was off. Clearing it afterwards makes a second
			// Dispose call a no-op.
			mSentrySdk?.Dispose();
			mSentrySdk = null;
		}

		protected override void Log(LogSeverity severity, string message, Exception exception = null)
		{
			if (severity >= LogSeverity.Error)
			{
				var ex = exception;

				// Nested aggregates are unwrapped down to their first inner exception. For
				// example, an AggregateException wrapping an AggregateException that wraps an
				// IOException is reported as the IOException.
				while (ex is AggregateException ae)
				{
					ex = ae.InnerException;
				}

				SentrySdk.CaptureEvent(new SentryEvent(ex)
				{
					Message = message,
					Level = SeverityToSentryLevel(severity),
					Release = mApplicationInfo.Version.ToString(),
				});
			}
			else
			{
				SentrySdk.AddBreadcrumb(message, level: SeverityToSentryBreadcrumbLevel(severity));
			}

			// The base logger always runs after the Sentry step, whichever branch was taken.
			base.Log(severity, message, exception);
		}

		private static SentryLevel SeverityToSentryLevel(LogSeverity severity)
		{
			switch (severity)
			{
				case LogSeverity.Debug: return SentryLevel.Debug;
				case LogSeverity.Information: return SentryLevel.Info;
				case LogSeverity.Warning: return SentryLevel.Warning;
				case LogSeverity.Fatal: return SentryLevel.Fatal;
				// Error, and any value not listed, maps to the Error level.
				default: return SentryLevel.Error;
			}
		}

		private static BreadcrumbLevel SeverityToSentryBreadcrumbLevel(LogSeverity severity)
		{
			switch (severity)
			{
				case LogSeverity.Debug: return BreadcrumbLevel.Debug;
				case LogSeverity.Information: return BreadcrumbLevel.Info;
				case LogSeverity.Warning: return BreadcrumbLevel.Warning;
				case LogSeverity.Fatal: return BreadcrumbLevel.Fatal;
				default: return BreadcrumbLevel.Error;
			}
		}
	}
}
