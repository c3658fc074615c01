/*
 * Declares async HTTP GET and POST against a Uri. Each call can take an optional ITokenProvider,
 * whose token is fetched asynchronously, plus progress reporting and cancellation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace IxriNo.Utilities.Interfaces.Web
{
    public interface ITokenProvider
    {
        Task<string> GetTokenAsync();
    }

    public interface IWebClient
    {
        Task<Stream> GetAsync(Uri resource, ITokenProvider tokenProvider = default, IProgress<WebRequestProgress> progressCallback = default, CancellationToken cancellationToken = default);
        /// <summary>
        /// This POST returns the response as a Stream, while the overload below writes the response
        /// into a stream the caller supplies; both take an optional start–end pair as contentRange.
        /// </summary>
        Task<Stream> PostAsync(Uri resource, IReadOnlyDictionary<string, string> parameters, Tuple<long, long> contentRange = default, ITokenProvider tokenProvider = default, IProgress<WebRequestProgress> progressCallback = default, CancellationToken cancellationToken = default);
        Task PostAsync(Uri resource, IReadOnlyDictionary<string, string> parameters, Stream responseStream, Tuple<long, long> contentRange = default, ITokenProvider tokenProvider = default, IProgress<WebRequestProgress> progressCallback = default, CancellationToken cancellationToken = default);
    }
}
