/*
 * Base class for backend models that fetch data by posting to one API method and hand the response
 * stream to the subclass. A refresh starts on demand through BeginRefresh or RefreshAsync, or from
 * a one-shot timer that is re-armed after every tick when an interval is set. BeginRefresh cancels
 * the refresh it started before, so only the newest one is left uncancelled. Network and handler
 * errors are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.Backend;
using IxriNo.Backend.Models;
using IxriNo.Utilities.Diagnostics;

namespace IxriNo.Common
{
	public abstract class RefreshableBackendModel
		: BackendApiModel,
		IDisposable
	{
		/// <summary>
		/// Seconds between timer ticks; 0 means no timer, so refreshes happen only on demand.
		/// </summary>
		public uint RefreshInterval
		{
			get;
			private set;
		}

		protected bool IsDisposed
		{
			get;
			private set;
		}

		private readonly Uri mApiMethodUrl;
		private readonly Timer mRefreshTimer;
		private readonly object mRefreshLock = new object();

		private object mCurrentRequest;

		protected RefreshableBackendModel(IBackendWebClient webClient, IBackendConfiguration backendConfiguration, IDiagnostics diagnostics, string apiName, uint apiVersion, string apiMethod)
			: this(webClient, backendConfiguration, diagnostics, apiName, apiVersion, apiMethod, 0)
		{
		}

		protected RefreshableBackendModel(IBackendWebClient webClient, IBackendConfiguration backendConfiguration, IDiagnostics diagnostics, string apiName, uint apiVersion, string apiMethod, uint refreshInterval)
			: base(webClient, backendConfiguration, diagnostics, apiName, apiVersion)
		{
			mApiMethodUrl = CreateApiMethodUri(apiMethod);
			RefreshInterval = refreshInterval;
			
			if (RefreshInterval > 0)
			{
				// The timer is created without a due time and fires only after SetRefreshTimer
				// arms it. BeginRefresh returns before the request finishes, so the next tick
				// comes one interval after this tick, not after the response. With an interval of
				// 30, a request still pending after 30 seconds is cancelled by the next
				// BeginRefresh.
				mRefreshTimer = new Timer((o) =>
				{
					BeginRefresh();
					if (!IsDisposed)
					{
						SetRefreshTimer();
					}
				});
				SetRefreshTimer();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Stops the timer only; a refresh already in flight keeps running.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				IsDisposed = true;

				if (disposing)
				{
					mRefreshTimer?.Dispose();
				}
			}
		}

		/// <summary>
		/// The returned string is sent as the single form field "data".
		/// </summary>
		protected abstract string CreateRefreshRequestParameters();
		protected abstract void RefreshFailed(string errorReason);
		/// <summary>
		/// Receives the raw response stream on a thread-pool thread. Any exception it throws is
		/// logged, except cancellation.
		/// </summary>
		protected abstract void RefreshCompleted(Stream responseStream);

		private CancellationTokenSource mRefreshCancellationSource;

		protected void BeginRefresh()
		{
			CancellationToken localToken;

			// The lock makes cancel-and-replace atomic when a timer tick and a direct call race.
			// The token is copied out so this run keeps its own token after a later swap.
			lock (mRefreshLock)
			{
				mRefreshCancellationSource?.Cancel();
				mRefreshCancellationSource = new CancellationTokenSource();
				localToken = mRefreshCancellationSource.Token;
			}

			// Avoid unhandled exceptions
			RefreshAsync(localToken)
				.ContinueWith(
				t => Diagnostics.LogError("An error occurred during a refresh of " + GetType().Name, t.Exception),
				CancellationToken.None,
				TaskContinuationOptions.OnlyOnFaulted,
				TaskScheduler.Default
			);
		}

		/// <summary>
		/// Can be called directly with its own token, outside BeginRefresh's cancellation. It
		/// completes normally after logging a failed post, and throws only on cancellation.
		/// </summary>
		public async Task RefreshAsync(CancellationToken ct = default(CancellationToken))
		{
			var parameters = new Dictionary<string, string>
			{
				{ "data", CreateRefreshRequestParameters() }
			};

			Stream response;

			try
			{
				response = await WebClient.PostAsync(
					url: mApiMethodUrl,
					parameters: parameters,
					ct: ct
				).ConfigureAwait(continueOnCapturedContext: false);
			}
			catch (OperationCanceledException)
			{
				// Rethrow the exception if the token has been cancelled, and bail out
				throw;
			}
			catch (Exception exception)
			{
				Diagnostics.LogError("Failed to refresh " + GetType().Name + " from backend", exception);
				return;
			}

			// A cancellation that arrives after the response keeps that response from reaching
			// RefreshCompleted.
			ct.ThrowIfCancellationRequested();

			try
			{
				RefreshCompleted(response);
			}
			catch (OperationCanceledException)
			{
				// Rethrow the exception if the token has been cancelled, and bail out
				throw;
			}
			catch (Exception exception)
			{
				Diagnostics.LogError("An unhandled exception escaped from " + GetType().Name + ".RefreshCompleted", exception);
			}
		}

		private void SetRefreshTimer()
		{
			if (RefreshInterval > 0)
			{
				// A period of -1 makes the timer one-shot, so ticks never overlap; the callback
				// re-arms it.
				mRefreshTimer?.Change(TimeSpan.FromSeconds(RefreshInterval), TimeSpan.FromMilliseconds(-1));
			}
		}
	}
}
