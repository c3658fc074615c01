/*
 * Sends HTTP GET and form-encoded POST requests through WebRequest, each run on the thread pool
 * with Task.Run. Every request is built by CreateRequestAsync, which turns off caching and sets
 * the content type, an optional bearer token, the user agent and an optional byte range; POST
 * requests then write their encoded body. Responses go through ReadHttpResponseAsync, which
 * requires one exact status code and copies the body into either the caller's stream or a rewound
 * MemoryStream. Failures reach the caller with the request Uri added to the exception's Data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.IO;
using IxriNo.Utilities.Interfaces.Web;
using IxriNo.Utilities.Threading;

namespace IxriNo.Backend
{
    public class WebClientImplementation : IWebClient
    {
        private readonly IApplicationInfo mApplicationInfo;
        private readonly IDiagnostics mDiagnostics;


        /// <summary>
        /// The paths argument is only checked for null and is not kept.
        /// </summary>
        public WebClientImplementation(IApplicationInfo applicationInfo, IApplicationPaths applicationPaths, IDiagnostics diagnostics)
        {
            mApplicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
            mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
            if (applicationPaths == null)
                throw new ArgumentNullException(nameof(applicationPaths));
        }


        public Task<Stream> GetAsync(Uri resource, ITokenProvider tokenProvider = null,
            IProgress<WebRequestProgress> progressCallback = null, CancellationToken cancellationToken = default)
        {
            if (resource == null)
                throw new ArgumentNullException(nameof(resource));

            // The token given to Task.Run only stops work that has not started. Once the work is
            // running, the token is checked after the response arrives and before the body is
            // copied.
            return Task.Run(async () =>
            {
                try
                {
                    var request = await CreateRequestAsync(resource, tokenProvider: tokenProvider).ConfigureAwait(false);
                    using (var response = await request.GetResponseAsync().ConfigureAwait(false))
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        return await ReadHttpResponseAsync(resource, response, cancellationToken, progressCallback).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    // Tags the exception with the requested Uri and rethrows the same exception
                    // with its stack intact.
                    ex.Data.Add("uri", resource);
                    throw;
                }
            }, cancellationToken);
        }


        public Task<Stream> PostAsync(Uri resource, IReadOnlyDictionary<string, string> parameters, Tuple<long, long> contentRange = null, ITokenProvider tokenProvider = null,
            IProgress<WebRequestProgress> progressCallback = null, CancellationToken cancellationToken = default)
        {
            if (resource == null)
                throw new ArgumentNullException(nameof(resource));
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            return Task.Run(async () =>
            {
                try
                {
                    var content = EncodePostParameters(parameters);

                    var request = await CreatePostRequestAsync(resource, content, contentRange: contentRange, tokenProvider: tokenProvider).ConfigureAwait(false);
                    using (var response = await request.GetResponseAsync().ConfigureAwait(false))
                    {
                        // When a range is requested, the reply must be 206 Partial Content; a full
                        // 200 reply then counts as a failure. Without a range, only 200 is
                        // accepted.
                        var expectedStatusCode = contentRange != null ? HttpStatusCode.PartialContent : HttpStatusCode.OK;
                        return await ReadHttpResponseAsync(resource, response, cancellationToken, progressCallback, expectedStatusCode).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    ex.Data.Add("uri", resource);
                    throw;
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Works like the other POST but copies the body straight into responseStream, leaving its
        /// position and disposal to the caller.
        /// </summary>
        public Task PostAsync(Uri resource, IReadOnlyDictionary<string, string> parameters, Stream responseStream, Tuple<long, long> contentRange = null, ITokenProvider tokenProvider = null,
            IProgress<WebRequestProgress> progressCallback = null, CancellationToken cancellationToken = default)
        {
            if (resource == null)
                throw new ArgumentNullException(nameof(resource));
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));
            if (responseStream == null)
                throw new ArgumentNullException(nameof(responseStream));

            return Task.Run(async () =>
            {
                try
                {
                    var content = EncodePostParameters(parameters);

                    var request = await CreatePostRequestAsync(resource, content, contentRange: contentRange, tokenProvider: tokenProvider).ConfigureAwait(false);
                    using (var response = await request.GetResponseAsync().ConfigureAwait(false))
                    {
                        var expectedStatusCode = contentRange != null ? HttpStatusCode.PartialContent : HttpStatusCode.OK;
                        await ReadHttpResponseAsync(resource, response, responseStream, cancellationToken, progressCallback, expectedStatusCode).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    ex.Data.Add("uri", resource);
                    throw;
                }
            }, cancellationToken);
        }


        /// <summary>
        /// Joins the pairs as key=value&amp;key=value in dictionary order, URL-escaping keys and values. An
        /// empty dictionary gives an empty body. For example, {a:1, b:2} gives "a=1&amp;b=2".
        /// </summary>
        private static byte[] EncodePostParameters(IReadOnlyDictionary<string, string> values)
        {
            if (values == null)
                throw new ArgumentNullException(nameof(values));

            string content = string.Empty;
            foreach (var pair in values)
            {
                // WebUtility.UrlEncode turns spaces into '+', as form encoding expects.
                content += $"{WebUtility.UrlEncode(pair.Key)}={WebUtility.UrlEncode(pair.Value)}&";
            }

            // Removes the '&' that the loop adds after the last pair.
            if (!string.IsNullOrEmpty(content))
                return Encoding.UTF8.GetBytes(content.Substring(0, content.Length - 1));

            return Array.Empty<byte>();
        }

        private async Task<WebRequest> CreateRequestAsync(Uri uri, string method = "GET", string contentType = "text/plain",
            string encoding = "UTF-8", Tuple<long, long> contentRange = null, ITokenProvider tokenProvider = null)
        {
            // WebRequest.Create picks the request type from the scheme. The HTTP-only settings
            // below apply only when the result is an HttpWebRequest.
            var request = WebRequest.Create(uri);
            request.Method = method.ToUpper(CultureInfo.InvariantCulture);
            // NoCacheNoStore sends every call to the server and keeps responses out of the local
            // cache.
            request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
            // Example: the defaults give 'text/plain; charset=UTF-8', and POST requests give
            // 'application/x-www-form-urlencoded; charset=UTF-8'.
            request.ContentType = contentType + "; charset=" + encoding;

            // Authorize request if we have a token
            string authorisationToken = null;
            // With no provider, or a null or blank token, the request is sent without an
            // Authorization header.
            if (tokenProvider != null)
                authorisationToken = await tokenProvider.GetTokenAsync().ConfigureAwait(false);

            if (!string.IsNullOrWhiteSpace(authorisationToken))
                request.Headers.Add("Authorization", "Bearer " + authorisationToken);

            // UserAgentHeader probably isn't always needed, but hey, it won't hurt either..
            if (request is HttpWebRequest httpRequest)
            {
                // Example: product name 'Launcher' and version 1.0 give 'Launcher v1.0'.
                httpRequest.UserAgent = $"{mApplicationInfo.ProductName} v{mApplicationInfo.Version}";

                // Add a AddRange if the content range parameter is set
                if (contentRange != null)
                {
                    // AddRange(from, to) sends a 'Range: bytes=from-to' header, where both ends
                    // are inclusive.
                    httpRequest.AddRange(contentRange.Item1, contentRange.Item2);
                }
            }

            return request;
        }

        private async Task<WebRequest> CreatePostRequestAsync(Uri uri, byte[] postData,
            string contentType = "application/x-www-form-urlencoded", string encoding = "UTF-8",
            Tuple<long, long> contentRange = null, ITokenProvider tokenProvider = null)
        {
            // All headers are set before the body is written, because an HttpWebRequest does not
            // allow headers to change once its request stream has been opened.
            var request = await CreateRequestAsync(uri, "POST", contentType, encoding, contentRange, tokenProvider).ConfigureAwait(false);

            try
            {
                using (var requestStream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                {
                    await requestStream.WriteAsync(postData, 0, postData.Length).ConfigureAwait(false);
                    requestStream.Close();
                }
            }
            catch (Exception ex)
            {
                // Write failures are logged here and still rethrown to the caller.
                mDiagnostics.LogError("An error occurred writing the post data into the request stream", ex);
                throw;
            }

            return request;
        }

        private static async Task<Stream> ReadHttpResponseAsync(Uri requestUri, WebResponse response, 
            CancellationToken cancellationToken, IProgress<WebRequestProgress> progressCallback = null,
            HttpStatusCode expectedStatusCode = HttpStatusCode.OK)
        {
            // The buffer is rewound to 0 before it is returned, and disposed on any failure, so
            // the caller owns it only on success.
            var responseStream = new MemoryStream();
            try
            {
                await ReadHttpResponseAsync(requestUri, response, responseStream, cancellationToken, progressCallback, expectedStatusCode).ConfigureAwait(false);
                responseStream.Seek(0, SeekOrigin.Begin);
                return responseStream;
            }
            catch (Exception)
            {
                responseStream.Dispose();
                throw;
            }
        }

        private static async Task ReadHttpResponseAsync(Uri requestUri, WebResponse response, Stream responseStream,
            CancellationToken cancellationToken, IProgress<WebRequestProgress> progressCallback = null,
            HttpStatusCode expectedStatusCode = HttpStatusCode.OK)
        {
            if (responseStream == null)
                throw new ArgumentNullException(nameof(responseStream));

            // Any response that is not an HttpWebResponse, including null, is rejected.
            if (!(response is HttpWebResponse httpResponse))
                throw new Exception("HTTP response is null?!");

            // Cancellation is checked before the status code, so a cancelled call throws
            // OperationCanceledException rather than a status error.
            cancellationToken.ThrowIfCancellationRequested();

            // Check if the response was what we expected
            if (httpResponse.StatusCode != expectedStatusCode)
                throw new Exception($"Web request failed with status code {httpResponse.StatusCode} (expected {expectedStatusCode})");

            // Copy the response to the given stream
            IProgress<long> copyProgress = null;
            if (progressCallback != null)
            {
                // ContentLength is the size of this response body, or -1 when the server did not
                // send one.
                var contentLength = response.ContentLength;

                var totalContentLength = contentLength;
                // For a 206 reply, the total after '/' in Content-Range replaces the body length
                // as the overall size. Example: 'bytes 1000-1999/5000' gives 1000 bytes requested
                // and a total of 5000.
                if (httpResponse.StatusCode == HttpStatusCode.PartialContent)
                {
                    string contentRangeHeader = httpResponse.Headers.Get("Content-Range");
                    if (!string.IsNullOrWhiteSpace(contentRangeHeader))
                    {
                        // A header with '*' as the total, or any other shape, does not match, so
                        // the total stays equal to the body length.
                        var contentRangeMatch = Regex.Match(contentRangeHeader, @"^bytes\s+(\d+)\s*-\s*(\d+)\s*/\s*(\d+)$");
                        if (contentRangeMatch.Success)
                        {
                            if (long.TryParse(contentRangeMatch.Groups[3].Value, out var parsedContentLength))
                                totalContentLength = parsedContentLength;
                        }
                    }
                }

                // Each copy progress value is forwarded as BytesRecieved together with the fixed
                // requested and total sizes.
                copyProgress = new DelegateProgress<long>(p => progressCallback.Report(new WebRequestProgress
                {
                    Uri = requestUri,
                    BytesRecieved = p,
                    BytesRequested = contentLength,
                    BytesTotalSize = totalContentLength,
                }));
            }
            // copyProgress stays null when no callback was given. The body is written starting at
            // the target stream's current position.
            await response.GetResponseStream().CopyToAsync(responseStream, copyProgress, cancellationToken).ConfigureAwait(false);
        }
    }
}
