/*
 * Sends GET and form-encoded POST requests through WebRequest, sharing one CookieContainer that is
 * loaded from a cookiedata file in the local app-data directory on construction and written back
 * on Dispose. Each public request method checks its arguments and then runs on the thread pool: it
 * builds the request, waits for the response, checks the status code, and copies the body into a
 * new MemoryStream or into a stream the caller supplies. Byte counts pass from the stream copy
 * through a chain of progress adapters into WebRequestProgress, and for RequestAsync into
 * BackendRequestProgressEventArgs. RequestAsync uses POST when parameters are given and GET
 * otherwise, and it reports the outcome through a completion callback rather than through a task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Interfaces.Web;
using IxriNo.Utilities.IO;

namespace IxriNo.Backend
{
	public class BackendWebClient : IWebClient, IBackendWebClient
	{
		public BackendWebClient(IApplicationInfo applicationInfo, IApplicationPaths applicationPaths, IDiagnostics diagnostics)
		{
			mApplicationInfo = applicationInfo ?? throw new ArgumentNullException("applicationInfo");
			mDiagnostics = diagnostics ?? throw new ArgumentNullException("diagnostics");
			// LoadCookies stores this path even when the file is missing or unreadable, so Dispose
			// still writes the container to it.
			LoadCookies(Path.Combine(applicationPaths.LocalAppDataDirectory, "cookiedata"));
		}

		public bool IsDisposed
		{
			get;
			private set;
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the first call does any work, because the flag is set before saving and later calls
		/// return at once. Cookies are saved only on the disposing path.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (IsDisposed)
			{
				return;
			}

			IsDisposed = true;

			if (disposing)
			{
				if (mCookieFilePath != null)
				{
					SaveCookies(mCookieFilePath);
				}
			}
		}

		/// <summary>
		/// Non-empty postParameters select POST, which writes the body straight into
		/// responseStream. Otherwise GET buffers the body in memory and then copies it into
		/// responseStream. completeHandler runs on a thread-pool thread and receives the url, null
		/// on success or the failure exception, and userState. Argument errors are thrown at once
		/// and never reach the handler.
		/// </summary>
		public void RequestAsync(Uri url, Stream responseStream, IReadOnlyDictionary<string, string> postParameters, BackendRequestComplete completeHandler, BackendRequestProgressEvent progressHandler = null, object userState = null)
		{
			if (null == url)
			{
				throw new ArgumentNullException("url");
			}

			if (completeHandler == null)
			{
				throw new ArgumentNullException("completeHandler");
			}

			// Progress<T> captures the caller's SynchronizationContext here, so progressHandler
			// runs on that context when there is one and on the thread pool otherwise.
			Progress<WebRequestProgress> progressCallback = null;
			if (progressHandler != null)
			{
				progressCallback = new Progress<WebRequestProgress>(p =>
				{
					progressHandler(this, new BackendRequestProgressEventArgs { Uri = url, BytesRecieved = p.BytesRecieved, BytesTotalSize = p.BytesTotalSize, BytesRequested = p.BytesRequested, UserState = userState });
				});
			}

			if (postParameters != null && postParameters.Count > 0)
			{
				PostAsync(url, postParameters, responseStream, null, progressCallback, userState, CancellationToken.None).ContinueWith(t =>
				{
					if (t.IsFaulted || t.IsCanceled)
					{
						// t.Exception is an AggregateException that wraps the failure. A canceled
						// task has no exception, so a TaskCanceledException built from the task is
						// passed instead.
						completeHandler(url, t.Exception ?? (Exception)new TaskCanceledException(t), userState);
					}
					else
					{
						completeHandler(url, null, userState);
					}
				}, TaskScheduler.Default);
			}
			else
			{
				GetAsync(url, progressCallback, userState).ContinueWith(t =>
				{
					if (t.IsFaulted || t.IsCanceled)
					{
						completeHandler(url, t.Exception ?? (Exception)new TaskCanceledException(t), userState);
					}
					else
					{
						// Result is read only on this branch, where the task completed, so reading
						// it does not throw. The copy starts at the beginning because the buffered
						// stream was rewound.
						t.Result.CopyTo(responseStream);
						completeHandler(url, null, userState);
					}
				}, TaskScheduler.Default);
			}
		}

		public Task<Stream> GetAsync(Uri resource)
		{
			return GetAsync(resource, CancellationToken.None);
		}

		public Task<Stream> GetAsync(Uri resource, CancellationToken cancellationToken)
		{
			return GetAsync(resource, null, cancellationToken);
		}

		public Task<Stream> GetAsync(Uri resource, IProgress<WebRequestProgress> progressCallback, object userState = null)
		{
			return GetAsync(resource, progressCallback, CancellationToken.None, userState);
		}

		/// <summary>
		/// Because the token is passed to Task.Run, a token that is already canceled produces a
		/// canceled task without running the body. Inside the body the token is checked again after
		/// the response arrives and during the copy.
		/// </summary>
		public Task<Stream> GetAsync(Uri resource, IProgress<WebRequestProgress> progressCallback, CancellationToken cancellationToken, object userState = null)
		{
			if (resource == null)
			{
				throw new ArgumentNullException(nameof(resource));
			}

			return Task.Run(async () =>
			{
				// The response is disposed once its body has been copied into the returned
				// MemoryStream, so the caller is left holding only that buffer.
				using (var response = await CreateRequest(resource).GetResponseAsync().ConfigureAwait(false))
				{
					cancellationToken.ThrowIfCancellationRequested();

					var responeProgress = CreateResponseProgress(progressCallback, resource, userState);

					cancellationToken.ThrowIfCancellationRequested();

					return await ReadHttpResponseAsync(response, cancellationToken, responeProgress).ConfigureAwait(false);
				}
			}, cancellationToken);
		}

		/// <summary>
		/// A contentRange adds a Range header and requires 206 PartialContent. Without one, only
		/// 200 OK is accepted, and any other status throws.
		/// </summary>
		public Task<Stream> PostAsync(Uri resource, IReadOnlyDictionary<string, string> parameters, Tuple<long, long> contentRange = null, IProgress<WebRequestProgress> progressCallback = null, object userState = null, CancellationToken cancellationToken = default)
		{
			if (resource == null)
			{
				throw new ArgumentNullException(nameof(resource));
			}

			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			return Task.Run(async () =>
			{
				var postData = EncodePostParameters(parameters);
				using (var response = await CreatePostRequest(resource, postData, contentRange: contentRange).GetResponseAsync().ConfigureAwait(false))
				{
					var responeProgress = CreateResponseProgress(progressCallback, resource, userState);
					return await ReadHttpResponseAsync(response, cancellationToken, responeProgress, contentRange != null ? HttpStatusCode.PartialContent : HttpStatusCode.OK).ConfigureAwait(false);
				}
			}, cancellationToken);
		}

		/// <summary>
		/// Works like the buffering overload, but copies the body directly into responseStream
		/// instead of a new MemoryStream.
		/// </summary>
		public Task PostAsync(Uri resource, IReadOnlyDictionary<string, string> parameters, Stream responseStream, Tuple<long, long> contentRange = null, IProgress<WebRequestProgress> progressCallback = null, object userState = null, CancellationToken cancellationToken = default)
		{
			if (resource == null)
			{
				throw new ArgumentNullException(nameof(resource));
			}

			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			if (responseStream == null)
			{
				throw new ArgumentNullException(nameof(responseStream));
			}

			return Task.Run(async () =>
			{
				var postData = EncodePostParameters(parameters);
				using (var response = await CreatePostRequest(resource, postData, contentRange: contentRange).GetResponseAsync().ConfigureAwait(false))
				{
					var responeProgress = CreateResponseProgress(progressCallback, resource, userState);
					await ReadHttpResponseAsync(response, responseStream, cancellationToken, responeProgress, contentRange != null ? HttpStatusCode.PartialContent : HttpStatusCode.OK).ConfigureAwait(false);
				}
			}, cancellationToken);
		}

		/// <summary>
		/// Deserializes through CookieSerializationBinder, which throws for any type outside its
		/// allowed set. That error, or any read error, is logged, and the client continues with an
		/// empty container.
		/// </summary>
		private void LoadCookies(string filename)
		{
			mCookieFilePath = filename;
			if (File.Exists(mCookieFilePath))
			{
				try
				{
					using (var file = File.Open(filename, FileMode.Open))
					{
						var cookieFormatter = new BinaryFormatter { Binder = new CookieSerializationBinder() };
						mCookies = (CookieContainer)cookieFormatter.Deserialize(file);
					}
					return;
				}
				catch (Exception ex)
				{
					mDiagnostics.LogError("Failed to load cookies from file", ex);
				}
			}
			mCookies = new CookieContainer();
		}

		/// <summary>
		/// Creates the parent directory if it is needed and truncates any existing file. Failures
		/// are logged rather than thrown, so Dispose finishes even when the write fails.
		/// </summary>
		private void SaveCookies(string filename)
		{
			try
			{
				var directoryName = Path.GetDirectoryName(filename);
				if (directoryName != null && !Directory.Exists(directoryName))
				{
					Directory.CreateDirectory(directoryName);
				}

				using (var file = File.Open(filename, FileMode.Create))
				{
					var cookieFormatter = new BinaryFormatter();
					cookieFormatter.Serialize(file, mCookies);
				}
			}
			catch (Exception ex)
			{
				mDiagnostics.LogError("Failed to save cookies to file", ex);
			}
		}

		/// <summary>
		/// Moves the expiry of each matching cookie to one day before now, so each one reports
		/// Expired. The cookies are not removed from the container.
		/// </summary>
		public void EraseCookies(Uri domain)
		{
			foreach (Cookie cookie in mCookies.GetCookies(domain))
			{
				cookie.Expires = DateTime.Now.Subtract(TimeSpan.FromDays(1));
			}
		}

		/// <summary>
		/// Joins pairs as key=value separated by '&amp;', dropping the trailing '&amp;'; {a:1, b:2}
		/// becomes "a=1&amp;b=2". Keys and values are URL-encoded.
		/// </summary>
		private byte[] EncodePostParameters(IReadOnlyDictionary<string, string> values)
		{
			if (values == null)
			{
				throw new ArgumentNullException("values");
			}

			var postParameters = string.Empty;

			foreach (var value in values)
			{
				postParameters += WebUtility.UrlEncode(value.Key) + "=" + WebUtility.UrlEncode(value.Value) + "&";
			}

			return !string.IsNullOrEmpty(postParameters)
				? Encoding.UTF8.GetBytes(postParameters.Substring(0, postParameters.Length - 1))
				: Array.Empty<byte>();
		}

		/// <summary>
		/// Every request gets no-cache/no-store caching and a content type with a charset, which is
		/// text/plain; charset=UTF-8 by default, even for GET. HTTP requests also get the shared
		/// cookie container and a user agent such as "Company Product v1.0", built from the
		/// application info.
		/// </summary>
		private WebRequest CreateRequest(Uri uri, string method = "GET", string contentType = "text/plain", string encoding = "UTF-8", Tuple<long, long> contentRange = null)
		{
			var request = WebRequest.Create(uri);
			request.Method = method.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
			request.ContentType = $"{contentType}; charset={encoding}";
			if(request is HttpWebRequest httpWebRequest)
			{
				httpWebRequest.UserAgent = $"{mApplicationInfo.CompanyName} {mApplicationInfo.ProductName} v{mApplicationInfo.Version}";
				httpWebRequest.CookieContainer = mCookies;

				if (contentRange != null)
				{
					// AddRange(0, 1023) sends the header Range: bytes=0-1023, and both ends are
					// inclusive.
					httpWebRequest.AddRange(contentRange.Item1, contentRange.Item2);
				}
			}

			return request;
		}

		/// <summary>
		/// The body is written synchronously before the request is returned, so the caller only
		/// needs GetResponseAsync. Write failures are logged and then rethrown to that caller.
		/// </summary>
		private WebRequest CreatePostRequest(Uri uri, byte[] postData, string contentType = "application/x-www-form-urlencoded", string encoding = "UTF-8", Tuple<long, long> contentRange = null)
		{
			var request = CreateRequest(uri, "POST", contentType, encoding, contentRange);

			try
			{
				var postStream = request.GetRequestStream();
				postStream.Write(postData, 0, postData.Length);
				postStream.Close();
			}
			catch (Exception ex)
			{
				mDiagnostics.LogError("An error occurred writing the post data into the request stream", ex);
				throw;
			}

			return request;
		}

		/// <summary>
		/// Buffers the whole body in a new MemoryStream and rewinds it. On any failure the buffer
		/// is disposed before the exception propagates, so callers never receive a partial stream.
		/// </summary>
		private async Task<Stream> ReadHttpResponseAsync(WebResponse response, CancellationToken cancellationToken, IProgress<(long DownloadedCount, long TotalCount)> progressCallback = null, HttpStatusCode expectedStatusCode = HttpStatusCode.OK)
		{
			var responseStream = new MemoryStream();

			try
			{
				await ReadHttpResponseAsync(response, responseStream, cancellationToken, progressCallback, expectedStatusCode).ConfigureAwait(false);
				responseStream.Seek(0, SeekOrigin.Begin);
				return responseStream;
			}
			catch (Exception)
			{
				responseStream.Dispose();
				throw;
			}
		}

		/// <summary>
		/// The status check runs before any byte is copied. HttpWebRequest already throws
		/// WebException for error statuses when the response is fetched, so this check mostly
		/// rejects unexpected success codes, for example 200 when a range asked for 206.
		/// </summary>
		private async Task ReadHttpResponseAsync(WebResponse response, Stream responseStream, CancellationToken cancellationToken, IProgress<(long DownloadedCount, long TotalCount)> progressCallback = null, HttpStatusCode expectedStatusCode = HttpStatusCode.OK)
		{
			if (responseStream == null)
			{
				throw new ArgumentNullException(nameof(responseStream));
			}

			var httpResponse = response as HttpWebResponse;
			if (httpResponse == null)
			{
				throw new Exception("HTTP response is null?!");
			}

			cancellationToken.ThrowIfCancellationRequested();

			if (httpResponse.StatusCode != expectedStatusCode)
			{
				throw new Exception($"Web request failed with status code {httpResponse.StatusCode} (expected {expectedStatusCode})");
			}

			Progress<long> downloadProgress = null;
			if (progressCallback != null)
			{
				// have to capture the length since the return response won't report it in the progress callback
				var expectedLength = response.ContentLength;
				// ContentLength is -1 when the response declares no length, and that -1 is
				// reported unchanged as the total alongside each copied count.
				downloadProgress = new Progress<long>(p =>
				{
					progressCallback.Report((p, expectedLength));
				});
			}

			await response.GetResponseStream().CopyToAsync(responseStream, downloadProgress, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Turns tuple progress into WebRequestProgress and writes the total to both BytesRequested
		/// and BytesTotalSize. For a 1000-byte body, an update after 400 bytes reports 400, 1000,
		/// 1000. It returns null when there is no callback, and the read then reports nothing.
		/// </summary>
		private Progress<(long DownloadedCount, long TotalCount)> CreateResponseProgress(IProgress<WebRequestProgress> webProgress, Uri requestUri, object userState)
		{
			if(webProgress == null)
			{
				return null;
			}

			var responseProgress = new Progress<(long DownloadedCount, long TotalCount)>();
			responseProgress.ProgressChanged += (sender, update) =>
			{
				webProgress.Report(new WebRequestProgress { Uri = requestUri, BytesRecieved = update.DownloadedCount, BytesRequested = update.TotalCount, BytesTotalSize = update.TotalCount, UserState = userState });
			};
			return responseProgress;
		}

		/// <summary>
		/// Limits the types the cookie file may create. The assembly must be mscorlib or System and
		/// the type must pass IsAllowedType; anything else throws a SerializationException that
		/// ends the load.
		/// </summary>
		private sealed class CookieSerializationBinder : SerializationBinder
		{
			private static readonly HashSet<string> AllowedSystemTypes = new HashSet<string>
			{
				"System.Object", "System.String", "System.Uri", "System.DateTime", "System.TimeSpan",
				"System.Int32", "System.Int64", "System.Boolean", "System.Version"
			};

			public override Type BindToType(string assemblyName, string typeName)
			{
				var assembly = new AssemblyName(assemblyName).Name;
				if ((assembly == "mscorlib" || assembly == "System") && IsAllowedType(typeName))
				{
					return Type.GetType(typeName + ", " + assemblyName, true);
				}

				throw new SerializationException($"Type '{typeName}' is not allowed in the cookie data");
			}

			/// <summary>
			/// Names containing a backtick, which marks a generic type, are refused outright.
			/// Otherwise array markers are stripped and a nested type is judged by its outer type.
			/// For example, "System.Net.Cookie[]" becomes "System.Net.Cookie" with namespace
			/// "System.Net", which is allowed. "System.String" has namespace "System", which is not
			/// listed, but it passes through the exact-name set.
			/// </summary>
			private static bool IsAllowedType(string typeName)
			{
				if (typeName.IndexOf('`') >= 0)
				{
					return false;
				}

				var name = typeName.Replace("[]", string.Empty);
				var outerName = name.Split('+')[0];
				var separator = outerName.LastIndexOf('.');
				var typeNamespace = separator < 0 ? string.Empty : outerName.Substring(0, separator);
				return typeNamespace == "System.Net" || typeNamespace == "System.Collections" || typeNamespace == "System.Globalization" || AllowedSystemTypes.Contains(name);
			}
		}

		private readonly IApplicationInfo mApplicationInfo;
		private readonly IDiagnostics mDiagnostics;
		private string mCookieFilePath;
		/// <summary>
		/// Every request shares this container through CreateRequest, so cookies set by one
		/// response are sent on later requests and saved on Dispose.
		/// </summary>
		private CookieContainer mCookies;
	}
}
