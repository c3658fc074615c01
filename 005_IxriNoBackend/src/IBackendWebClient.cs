using System;
using System.Collections.Generic;
using System.IO;
using IxriNo.Utilities.Interfaces.Web;

namespace IxriNo.Backend
{
    /// <summary>
    /// A null error is how a completion handler can tell success from failure. The userState is the
    /// object passed to RequestAsync.
    /// </summary>
    public delegate void BackendRequestComplete(Uri url, Exception error, object userState);
    public delegate void BackendRequestProgressEvent(object sender, BackendRequestProgressEventArgs args);

	public interface IBackendWebClient : IWebClient
	{
		/// <summary>
		/// Download something from a url.
		/// </summary>
		/// <param name="url"></param>
		/// <param name="responseStream">Stream to write response into.</param>
		/// <param name="postParameters"></param>
		/// <param name="completeHandler">Handle request completion.</param>
		/// <param name="progressHandler"></param>
		/// <param name="userState"></param>
		void RequestAsync(Uri url, Stream responseStream, IReadOnlyDictionary<string,string> postParameters,
			BackendRequestComplete completeHandler, BackendRequestProgressEvent progressHandler = null, object userState = null);

		/// <summary>
		/// Removes stored cookies for the given domain, such as a session from an earlier login.
		/// </summary>
		void EraseCookies(Uri domain);
	}
}
