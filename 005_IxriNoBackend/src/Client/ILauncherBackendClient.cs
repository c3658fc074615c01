/*
 * Declares the launcher's backend read calls: one application channel by application and channel
 * id, the application list with an optional type filter, news by category, and user details by
 * numeric id or by username. Every call accepts an optional cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.Backend.Abstractions;
using IxriNo.Backend.DataContracts.ixrino;

namespace IxriNo.Backend.Client
{
    public interface ILauncherBackendClient
    {
        Task<IApplicationChannel?> GetApplicationChannelAsync(string applicationId, string channelId, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<DataContracts.GetApplications.ApplicationDetails>> GetApplicationsAsync(string typeFilter = "", CancellationToken cancellationToken = default);

        Task<IReadOnlyList<GetNews.NewsArticle>> GetNewsArticlesAsync(string category, CancellationToken cancellationToken = default);
        Task<GetUserDetails.Response> GetUserDetailsAsync(int userId, CancellationToken cancellationToken = default);
        Task<GetUserDetails.Response> GetUserDetailsAsync(string username, CancellationToken cancellationToken = default);
    }
}
