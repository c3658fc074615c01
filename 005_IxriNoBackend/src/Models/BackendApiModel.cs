using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.Utilities;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Interfaces.Web;
using IxriNo.Utilities.Serialization;

namespace IxriNo.Backend.Models {

    /// <summary>
    /// Base for models that talk to one versioned API under the backend URI; every call is a POST
    /// whose JSON response is parsed into a data contract.
    /// </summary>
    public class BackendApiModel {

        private readonly Uri mApiBaseUrl;
        private readonly ITokenProvider mTokenProvider;

        protected IWebClient WebClient { get; }
        protected IDiagnostics Diagnostics { get; }

        /// <summary>
        /// Creates an instance of the BackendApiModel
        /// </summary>
        /// <param name="webClient">The <see cref="IWebClient"/> to be utilized</param>
        /// <param name="backendConfiguration">The IxriNo backend service configuration</param>
        /// <param name="tokenProvider">TokenProvider for AccessToken header injection</param>
        /// <param name="diagnostics">An <see cref="IDiagnostics"/> instance</param>
        public BackendApiModel(IWebClient webClient, IBackendConfiguration backendConfiguration, ITokenProvider tokenProvider, IDiagnostics diagnostics, string apiName, uint apiVersion) {
            // The configuration is checked first because the base URL is built from it below.
            if (null == backendConfiguration) {
                throw new ArgumentNullException(nameof(backendConfiguration));
            }
            WebClient = webClient ?? throw new ArgumentNullException(nameof(webClient));
            // The token provider may be null; it is passed to the web client as given.
            mTokenProvider = tokenProvider;
            Diagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));

            mApiBaseUrl = new Uri(backendConfiguration.BackendUri, $"apis/{apiName}/{apiVersion}/");
        }

        /// <summary>
        /// Creates a <see cref="Uri"/> for a specific API method.
        /// </summary>
        /// <param name="apiMethodName">Name of the API method that the uri shuold point to</param>
        /// <returns>A Uri for the specified API method</returns>
        public Uri CreateApiMethodUri(string apiMethodName) {
            // A relative method name is appended to the versioned base, but a name starting with
            // "/" would replace the whole path.
            return new Uri(mApiBaseUrl, apiMethodName);
        }

        /// <summary>
        /// Invokes an API method where the API common boilerplate is handled by this method.
        /// </summary>
        /// <typeparam name="TResponseContract">Contract representing the response data</typeparam>
        /// <param name="apiMethodName">API method to be invoked</param>
        /// <param name="requestParameters">Parameters to be sent to the API method</param>
        /// <param name="ct">CancellationToken</param>
        /// <returns>A Task representing the asyncronous opreation, containing an instance of
        /// <see cref="TResponseContract"/></returns>
        public Task<TResponseContract> InvokeApiAsync<TResponseContract>(string apiMethodName, IReadOnlyDictionary<string, string> requestParameters, CancellationToken ct = default(CancellationToken)) where TResponseContract : class {
            Uri apiMethodUri = CreateApiMethodUri(apiMethodName);

            return InvokeApiAsync<TResponseContract>(apiMethodUri, requestParameters, ct);
        }

        /// <summary>
        /// Cancellation is rethrown without logging; any other transport failure is logged and then
        /// rethrown unchanged.
        /// </summary>
        protected async Task<TResponseContract> InvokeApiAsync<TResponseContract>(Uri apiMethodUri, IReadOnlyDictionary<string, string> requestParameters, CancellationToken ct = default(CancellationToken)) where TResponseContract : class {
            // Invoke backend API
            Stream responseStream;

            try {
                responseStream = await WebClient.PostAsync(apiMethodUri, requestParameters, null, mTokenProvider, null, ct).ConfigureAwait(false);
            } catch (OperationCanceledException) {
                throw;
            } catch (Exception ex) {
                Diagnostics.LogError($"An error occurred whilst calling the backend method at '{apiMethodUri}'", ex);
                throw;
            }

            // Parse response
            try {
                // The stream is disposed in the finally block whether parsing succeeds or fails.
                return JsonSerialization.ToDataContract<TResponseContract>(responseStream);
            } catch (Exception ex) {
                Diagnostics.LogError($"Failed to parse the response from the backend method at {apiMethodUri}", ex);
                throw;
            } finally {
                responseStream.Dispose();
            }

        }
    }
}
