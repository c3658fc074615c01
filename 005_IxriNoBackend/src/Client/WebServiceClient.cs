/*
 * Base class for clients that post form parameters to, or GET XML from, endpoints under one
 * absolute service address. Both request paths follow the same steps. They call IWebClient with
 * the optional token provider and let cancellation and WebException pass through unchanged. Any
 * other call failure is wrapped with the endpoint URI. They then stop if cancelled, parse the
 * stream, and dispose it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using IxriNo.Utilities.Interfaces.Web;
using IxriNo.Utilities.Serialization;

namespace IxriNo.Backend.Client
{
    public class WebServiceClient
    {
		#region Backing Fields

		/// <summary>
		/// Absolute and non-null once constructed; every endpoint path resolves against it.
		/// </summary>
		private readonly Uri mServiceAddress;

		#endregion

		#region Properties

        protected IWebClient WebClient { get; }
		protected ITokenProvider TokenProvider { get; }

        #endregion

		#region Constructors

		/// <summary>
		/// No token provider is passed, so TokenProvider stays null for clients built this way.
		/// </summary>
		public WebServiceClient(IWebClient webClient, Uri serviceAddress) : this(webClient, null, serviceAddress) { }

		public WebServiceClient(IWebClient webClient, ITokenProvider tokenProvider, Uri serviceAddress) {
			WebClient = webClient ?? throw new ArgumentNullException(nameof(webClient));
			TokenProvider = tokenProvider;
			mServiceAddress = serviceAddress ?? throw new ArgumentNullException(nameof(serviceAddress));

			// Checked here so every later CreateEndpointUri call has an absolute base to resolve
			// against.
			if(!mServiceAddress.IsAbsoluteUri) {
				throw new InvalidOperationException($"The web service address must be an absolute URI - '{serviceAddress}' is not");
			}
		}

		#endregion


		/// <summary>
		/// Standard relative resolution: a path starting with "/" replaces the base path, and an
		/// absolute URL replaces the whole address.
		/// </summary>
		protected Uri CreateEndpointUri(string endpointPath) {
			return new Uri(mServiceAddress, endpointPath);
		}

        protected Task<XDocument> GetXmlAsync(string endpointPath, CancellationToken cancellationToken = default(CancellationToken)) {
            return GetXmlAsync(CreateEndpointUri(endpointPath), cancellationToken);
        }

        protected async Task<XDocument> GetXmlAsync(Uri endpointUri, CancellationToken cancellationToken = default(CancellationToken)) {
            Stream responseStream = null;
            try {
                // Invoke API method
                try {
                    responseStream = await WebClient.GetAsync(endpointUri, TokenProvider, null, cancellationToken).ConfigureAwait(false);
                } catch (OperationCanceledException) {
                    throw;
                } catch (WebException) {
                    throw;
                } catch (Exception ex) {
                    throw new Exception($"An unexpected type of error occurred whilst calling '{endpointUri}'", ex);
                }

                // Cancellation that arrives after the response but before parsing still throws
                // OperationCanceledException, and the finally block then disposes the stream.
                cancellationToken.ThrowIfCancellationRequested();

                // Deserialize response
                try {
                    return XDocument.Load(responseStream);
                } catch (Exception ex) {
                    // Any load failure, including an empty body, is rethrown as a general
                    // Exception naming the URI, with the parser error as InnerException.
                    throw new Exception($"Failed to parse the response from '{endpointUri}' (Expected XML document)", ex);
                }
            } finally {
                responseStream?.Dispose();
            }

        }


		protected Task<TResponseContract> InvokeApiAsync<TResponseContract>(string endpointPath, IReadOnlyDictionary<string, string> requestParameters, CancellationToken ct = default(CancellationToken)) where TResponseContract : class {
			return InvokeApiAsync<TResponseContract>(CreateEndpointUri(endpointPath), requestParameters, ct);
        }

        protected async Task<TResponseContract> InvokeApiAsync<TResponseContract>(Uri endpointUri, IReadOnlyDictionary<string, string> requestParameters, CancellationToken ct = default(CancellationToken)) where TResponseContract : class {
			Stream responseStream = null;
			try {
				// Invoke API method
				try {
					// No destination stream or progress reporter is given, so the response comes
					// back as a stream that this method owns and disposes.
					responseStream = await WebClient.PostAsync(endpointUri, requestParameters, null, TokenProvider, null, ct).ConfigureAwait(false);
				} catch (OperationCanceledException) {
					throw;
				} catch (WebException) {
					throw;
				} catch (Exception ex) {
					throw new Exception($"An unexpected type of error occurred whilst calling '{endpointUri}'", ex);
				}

				ct.ThrowIfCancellationRequested();

				// Deserialize response
				try {
					return JsonSerialization.ToDataContract<TResponseContract>(responseStream);
				} catch (Exception ex) {
					throw new Exception($"Failed to parse the response from '{endpointUri}' (Expected JSON document representing data contract '{typeof(TResponseContract).Name}')", ex);
				}
			} finally {
				responseStream?.Dispose();
			}
        }
	}
}
