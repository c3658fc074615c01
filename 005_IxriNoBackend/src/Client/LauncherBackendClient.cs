/*
 * Calls the launcher and ixrino backend APIs to list applications, find one application channel,
 * fetch news and look up a user. Each method serializes a request contract into a single "data"
 * form value and passes it to the inherited InvokeApiAsync. The configured backend URI is the
 * service address here, so each endpoint path names its full API and version.
 * GetApplicationChannelAsync builds on GetApplicationsAsync by fetching the unfiltered list and
 * searching it locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.Backend.Abstractions;
using static IxriNo.Backend.DataContracts.GetApplications;
using IxriNo.Backend.Models;
using IxriNo.Utilities.Interfaces.Web;
using IxriNo.Utilities.Serialization;
using GetNews = IxriNo.Backend.DataContracts.ixrino.GetNews;
using GetUserDetails = IxriNo.Backend.DataContracts.ixrino.GetUserDetails;

namespace IxriNo.Backend.Client {
	public class LauncherBackendClient : WebServiceClient, ILauncherBackendClient {
		public LauncherBackendClient(IWebClient webClient, ITokenProvider tokenProvider, IBackendConfiguration backendConfiguration)
			: base(webClient, tokenProvider, CreateWebServiceUri(backendConfiguration)) { }

		/// <summary>
		/// Runs before the base constructor, so a null configuration throws ArgumentNullException
		/// here; a null or relative BackendUri is then rejected by the base constructor.
		/// </summary>
		private static Uri CreateWebServiceUri(IBackendConfiguration backendConfiguration) {
			if(backendConfiguration == null) {
				throw new ArgumentNullException(nameof(backendConfiguration));
			}

			return backendConfiguration.BackendUri;
		}

		public async Task<IApplicationChannel> GetApplicationChannelAsync(string applicationId, string channelId, CancellationToken cancellationToken = default(CancellationToken)) {
            // No type filter is passed, and the list is fetched again on every call because
            // nothing is cached.
            IReadOnlyList<ApplicationDetails> applications = await GetApplicationsAsync(null, cancellationToken).ConfigureAwait(false);

            // IDs match ordinally, so case must agree exactly; a missing application or channel
            // gives null rather than an exception.
            ApplicationDetails appDetails = applications.FirstOrDefault(a => a.ID.Equals(applicationId, StringComparison.Ordinal));

            if (null == appDetails) {
                return null;
            }

            ApplicationChannelDetails  channelDetails = appDetails.Channels.FirstOrDefault(c => c.ID.Equals(channelId, StringComparison.Ordinal));

            if (null == channelDetails) {
                return null;
            }

            return new ApplicationChannel(appDetails, channelDetails);
        }

        public async Task<IReadOnlyList<ApplicationDetails>> GetApplicationsAsync(string typeFilter, CancellationToken cancellationToken = default(CancellationToken)) {
			// Construct operation parameters
			Dictionary<string, string> opParameters = new Dictionary<string, string>() {
				{ "data", JsonSerialization.FromDataContract<Request>(new Request() { Type = typeFilter}) }
			};

			// Invoke
			Response opResponse = await InvokeApiAsync<Response>("apis/launcher/1/get-applications", opParameters, cancellationToken).ConfigureAwait(false);

			// Copies the response array into a list; a response with no applications array makes
			// ToList throw ArgumentNullException.
			return opResponse.Applications.ToList();
		}

        public async Task<IReadOnlyList<GetNews.NewsArticle>> GetNewsArticlesAsync(string category, CancellationToken cancellationToken = default(CancellationToken)) {
            // Construct operation parameters
            Dictionary<string, string> opParameters = new Dictionary<string, string>() {
                { "data", JsonSerialization.FromDataContract<GetNews.Request>(new GetNews.Request() { Category = category}) }
            };

            // Invoke
            GetNews.Response opResponse = await InvokeApiAsync<GetNews.Response>("apis/ixrino/1/get-news", opParameters, cancellationToken).ConfigureAwait(false);

            return opResponse.News.ToList();
        }

        /// <summary>
        /// Returns the inner task without awaiting it, so request serialization runs at call time
        /// and a failure there throws straight to the caller, while network and parse errors
        /// surface from the task. Both overloads post to the same get-user-details endpoint and
        /// differ only in whether the data carries an "id" or a "username" field.
        /// </summary>
        public Task<GetUserDetails.Response> GetUserDetailsAsync(int userId, CancellationToken cancellationToken = default(CancellationToken)) {
            // Construct operation parameters
            Dictionary<string, string> opParameters = new Dictionary<string, string>() {
                { "data", JsonSerialization.FromDataContract(new GetUserDetails.RequestById() { UserId = userId }) }
            };

            // Invoke
            return InvokeApiAsync<GetUserDetails.Response>("apis/ixrino/1/" + GetUserDetails.ApiMethodName, opParameters, cancellationToken);
        }

        public Task<GetUserDetails.Response> GetUserDetailsAsync(string username, CancellationToken cancellationToken = default(CancellationToken)) {
            // Construct operation parameters
            Dictionary<string, string> opParameters = new Dictionary<string, string>() {
                { "data", JsonSerialization.FromDataContract(new GetUserDetails.RequestByUsername() { Username = username }) }
            };

            // Invoke
            return InvokeApiAsync<GetUserDetails.Response>("apis/ixrino/1/" + GetUserDetails.ApiMethodName, opParameters, cancellationToken);
        }
    }
}
