/*
 * Fetches game server listings and statuses from a remote hub over HTTP GET and relays live push
 * notifications from it over a SignalR connection as .NET events. The query methods build a URI
 * relative to the host address, buffer the whole response into memory and deserialize it with
 * Json.NET. SubscribeToPushNotificationsAsync must run before SubscribeToServerStatusUpdatesAsync,
 * because the second one uses the connection that the first one creates. Per-server subscription
 * levels are kept in a locked dictionary so that they can be sent again after an automatic
 * reconnect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using IxriNo.GameServerHub.Dtos;

namespace IxriNo.GameServerHub
{
    /// <summary>
    /// A class for obtaining information on Gamespy server listings from
    /// the GameServerHub service.
    /// </summary>
    public sealed class GameServerHubClient : IGameServerHubClient, IDisposable, IAsyncDisposable
    {
        #region Types

        /// <summary>
        /// Reconnect schedule for the push connection. It never returns null, so SignalR keeps
        /// retrying without end and never gives up on the connection.
        /// </summary>
        private class PushNotificationsReconnectPolicy : IRetryPolicy
        {
            /// <summary>
            /// Delays for the first four retries. Any later retry reuses the last entry.
            /// </summary>
            private static readonly IReadOnlyList<TimeSpan> cRetryDelays = new[]
                                                                           {
                                                                               TimeSpan.FromSeconds(5),
                                                                               TimeSpan.FromSeconds(30),
                                                                               TimeSpan.FromMinutes(5),
                                                                               TimeSpan.FromMinutes(15)
                                                                           };

            #region Implementation of IRetryPolicy

            /// <inheritdoc />
            public TimeSpan? NextRetryDelay(RetryContext retryContext)
            {
                // PreviousRetryCount is zero-based: 0 gives 5 seconds and 3 gives 15 minutes.
                if (retryContext.PreviousRetryCount < cRetryDelays.Count)
                {
                    return cRetryDelays[(int)retryContext.PreviousRetryCount];
                }

                // Past the table (for example retry count 7), the delay stays at 15 minutes.
                return cRetryDelays[cRetryDelays.Count - 1];
            }

            #endregion
        }

        #endregion

        #region Fields

        /// <summary>
        /// Null until SubscribeToPushNotificationsAsync runs, and null again after DisposeAsync.
        /// </summary>
        private          HubConnection                         mPushConnection;
        private readonly Uri                                   mHostAddress;
        /// <summary>
        /// Guards mStatusSubscriptions, which both subscription calls and the Reconnected handler
        /// touch, possibly on different threads.
        /// </summary>
        private readonly object                                mStatusSubscriptionsLock  = new object();
        /// <summary>
        /// Last requested detail level per server. Servers set to None are removed, so each entry
        /// is an active subscription.
        /// </summary>
        private readonly Dictionary<Guid, GameServerStatusLevel> mStatusSubscriptions = new Dictionary<Guid, GameServerStatusLevel>();

        #endregion

        #region Events

        /// <inheritdoc />
        public event EventHandler<GameServerStatusEventArgs> GameServerStatusChanged;

        /// <inheritdoc />
        public event EventHandler<GameServerRegisteredEventArgs> GameServerRegistered;

        /// <inheritdoc />
        public event EventHandler<GameServerEventArgs> GameServerUnregistered;

        #endregion

        #region Construction and cleanup

        /// <summary>
        /// Initializes a new instance of the <see cref="GameServerHubClient"/> class for
        /// the default service host address, or the one IXRINO_GAMESERVERHUB_URI names.
        /// </summary>
        public GameServerHubClient()
            : this(new Uri(Environment.GetEnvironmentVariable("IXRINO_GAMESERVERHUB_URI") ?? "https://gameservers.example"))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GameServerHubClient"/> class for
        /// the specified service host address.
        /// </summary>
        /// <param name="hostAddress">Address of the service host.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="hostAddress"/> is null.
        /// </exception>
        public GameServerHubClient(Uri hostAddress)
        {
            mHostAddress = hostAddress ?? throw new ArgumentNullException(nameof(hostAddress));
        }

        /// <summary>
        /// Releases all resources used by the current instance of the <see cref="GameServerHubClient"/> class.
        /// </summary>
        public void Dispose()
        {
            // Runs DisposeAsync on the thread pool and waits at most 100 ms. If stopping takes
            // longer, Dispose returns while the stop goes on in the background. A fault raised
            // within the wait surfaces as an AggregateException.
            Task.Run(async () =>
                     {
                         await DisposeAsync()
                             .ConfigureAwait(false);
                     })
                .Wait(TimeSpan.FromMilliseconds(100));
        }

        /// <summary>
        /// Releases all resources used by the current instance of the <see cref="GameServerHubClient"/> class.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            // The field is cleared before awaiting, so a second dispose call finds null and does
            // nothing. After this, SubscribeToServerStatusUpdatesAsync throws
            // InvalidOperationException.
            HubConnection connection = mPushConnection;
            mPushConnection = null;

            if (connection != null)
            {
                // The connection is stopped before it is disposed.
                await connection.StopAsync()
                    .ConfigureAwait(false);

                await connection.DisposeAsync()
                    .ConfigureAwait(false);
            }
        }

        #endregion

        /// <inheritdoc />
        public async Task<IReadOnlyList<IGameServer>> GetAllServersAsync(GameServerStatusLevel statusLevel)
        {
            // The level goes into the query string as its integer value. The deserialized list
            // converts to IReadOnlyList<IGameServer> because the DTO type implements IGameServer.
            return await InvokeApiAsync<List<GameServerDefinitionWithStatusDtoV1>>(new Uri(mHostAddress, $"listings/getAll/v2?statusLevel={(int)statusLevel}"))
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<IGameServerStatus> GetServerStatusAsync(Guid   serverId,
                                                                  GameServerStatusLevel statusLevel = GameServerStatusLevel.Complete)
        {
            // None is rejected before any request is sent.
            if (statusLevel == GameServerStatusLevel.None)
            {
                throw new ArgumentException("None is not a valid level of status information to request", nameof(statusLevel));
            }

            // The Guid is written into the path in its default hyphenated form.
            return await InvokeApiAsync<GameServerStatusDtoV1>(new Uri(mHostAddress, $"listings/getStatus/v2/{serverId}?statusLevel={(int)statusLevel}"))
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task SubscribeToPushNotificationsAsync()
        {
            // Each call builds a new connection and assigns it to the field. Disposal and status
            // subscriptions use whichever connection was assigned last.
            mPushConnection = new HubConnectionBuilder()
                              .WithUrl(new Uri(mHostAddress, "listings/push/v2/"))
                              .AddNewtonsoftJsonProtocol()
                              .WithAutomaticReconnect(new PushNotificationsReconnectPolicy())
                              .Build();

            // Handlers are registered before StartAsync so that messages arriving right after the
            // start are dispatched. The DTO arguments are passed to handlers that take the
            // interface types.
            mPushConnection.On<GameServerDefinitionDtoV1>("ServerRegistered",
                                                          PushConnection_ServerRegistered);

            mPushConnection.On<Guid>("ServerUnregistered",
                                     PushConnection_ServerUnregistered);

            mPushConnection.On<Guid, GameServerStatusDtoV1>("ServerStatusChanged",
                                                            PushConnection_ServerStatusChanged);

            await mPushConnection.StartAsync()
                                 .ConfigureAwait(false);

            // Reconnected fires only after an automatic reconnect, not after this initial start,
            // so attaching it here misses nothing.
            mPushConnection.Reconnected += PushConnection_Reconnected;
        }

        /// <inheritdoc />
        public async Task SubscribeToServerStatusUpdatesAsync(Guid                  serverId,
                                                              GameServerStatusLevel detailLevel)
        {
            // Requires SubscribeToPushNotificationsAsync to have run first.
            if (mPushConnection == null)
            {
                throw new InvalidOperationException("Must subscribe to push notifications first");
            }

            #region Manage subscription lists
            lock (mStatusSubscriptionsLock)
            {
                // A server with no entry counts as being at level None.
                if (!mStatusSubscriptions.TryGetValue(serverId, out GameServerStatusLevel currentLevel))
                {
                    currentLevel = GameServerStatusLevel.None;
                }

                // Asking again for the level already held returns without contacting the hub. This
                // also makes a None request for an unknown server a no-op.
                if (currentLevel == detailLevel)
                {
                    return;
                }

                // Setting None removes the entry, so a reconnect does not resubscribe that server.
                if (detailLevel == GameServerStatusLevel.None)
                {
                    mStatusSubscriptions.Remove(serverId);
                }
                else
                {
                    mStatusSubscriptions[serverId] = detailLevel;
                }
            }
            #endregion

            // Sent outside the lock because C# forbids await inside a lock block. The local list
            // is updated before the hub call, so a failed call still leaves the new level
            // recorded.
            await mPushConnection
                .InvokeAsync("SubscribeToServerStatusUpdates",
                             serverId,
                             (int)detailLevel)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// The string argument is the new connection id. This handler sends every recorded
        /// subscription again, so the hub again knows each server's requested level on the new
        /// connection.
        /// </summary>
        private async Task PushConnection_Reconnected(string arg)
        {
            IDictionary<Guid, GameServerStatusLevel> serverStatusesToSubscribe;

            // Resubscribe to server status updates after a reconnect.

            #region Get server subscriptions in a thread safe manner
            lock (mStatusSubscriptionsLock)
            {
                // Takes a snapshot copy under the lock, so the awaited calls below run without
                // holding it. Concurrent subscription changes then cannot alter the collection
                // while it is being enumerated.
                serverStatusesToSubscribe = mStatusSubscriptions.ToDictionary(x => x.Key,
                                                                              x => x.Value);
            }
            #endregion

            foreach (KeyValuePair<Guid, GameServerStatusLevel> subscription in serverStatusesToSubscribe)
            {
                // Subscriptions are sent one at a time. An exception ends the loop and leaves the
                // rest unsent.
                await mPushConnection
                    .InvokeAsync("SubscribeToServerStatusUpdates",
                                 subscription.Key,
                                 (int)subscription.Value)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// These handlers raise events on the SignalR callback thread. When no handler is attached,
        /// nothing happens.
        /// </summary>
        private void PushConnection_ServerRegistered(IGameServerDefinition definition)
        {
            GameServerRegistered?.Invoke(this, new GameServerRegisteredEventArgs { Definition = definition });
        }

        private void PushConnection_ServerUnregistered(Guid serverId)
        {
            GameServerUnregistered?.Invoke(this, new GameServerEventArgs { ServerId = serverId });
        }

        private void PushConnection_ServerStatusChanged(Guid serverId, IGameServerStatus status)
        {
            GameServerStatusChanged?.Invoke(this, new GameServerStatusEventArgs { ServerId = serverId, Status = status });
        }
        
        /// <summary>
        /// Sends a HTTP-GET request to the API handler at the specified URI and deserializes
        /// the response as type <typeparamref name="TResponseContract"/>.
        /// </summary>
        /// <typeparam name="TResponseContract">Type of the response contract.</typeparam>
        /// <param name="uri">URI.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// Deserialized response object.
        /// </returns>
        private static async Task<TResponseContract> InvokeApiAsync<TResponseContract>(Uri               uri,
                                                                                       CancellationToken cancellationToken = default)
            where TResponseContract : class
        {
            // GetAsync returns a fully buffered MemoryStream. Disposing the StreamReader here
            // closes it.
            using (StreamReader reader = new StreamReader(await GetAsync(uri, cancellationToken).ConfigureAwait(false)))
            using (JsonTextReader jsonReader = new JsonTextReader(reader))
            {
                JsonSerializer serializer = new JsonSerializer();
                // Uses a JsonSerializer with default settings. The result is cast to the requested
                // contract type.
                return serializer.Deserialize<TResponseContract>(jsonReader);
            }
        }

        /// <summary>
        /// Sends a HTTP-GET request to the specified URI.
        /// </summary>
        /// <param name="uri">URI.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// The request's response stream.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="uri"/> is null.
        /// </exception>
        private static Task<Stream> GetAsync(Uri               uri,
                                             CancellationToken cancellationToken = default)
        {
            // This method is not async, so a null uri throws here directly rather than inside the
            // returned task.
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            // If the token is already cancelled, Task.Run completes as cancelled without sending
            // anything. Otherwise cancellation is only checked after the response arrives.
            return Task.Run(async () =>
                            {
                                WebRequest request = CreateRequest(uri);
                                // The response is disposed when this block ends, which is why its
                                // body is first copied into a separate stream.
                                using (WebResponse response = await request.GetResponseAsync()
                                                                            .ConfigureAwait(false))
                                {
                                    cancellationToken.ThrowIfCancellationRequested();
                                    return await ReadHttpResponseAsync(response, cancellationToken)
                                                          .ConfigureAwait(false);
                                }
                            },
                            cancellationToken);
        }

        /// <summary>
        /// With the defaults, the method becomes "GET" and the content type becomes "text/plain;
        /// charset=UTF-8". Upper-casing uses the invariant culture, so "get" always becomes "GET".
        /// </summary>
        private static WebRequest CreateRequest(Uri    uri,
                                                string method      = "GET",
                                                string contentType = "text/plain",
                                                string encoding    = "UTF-8")
        {
            WebRequest request = WebRequest.Create(uri);
            request.Method      = method.ToUpper(CultureInfo.InvariantCulture);
            // NoCacheNoStore makes every call go to the server rather than to a local cache.
            request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

            request.ContentType = $"{contentType}; charset={encoding}";
            return request;
        }

        private static async Task<Stream> ReadHttpResponseAsync(WebResponse      response,
                                                                CancellationToken cancellationToken,
                                                                HttpStatusCode    expectedStatusCode = HttpStatusCode.OK)
        {
            // On success the caller owns this stream. On any failure it is disposed before
            // rethrowing.
            MemoryStream responseStream = new MemoryStream();

            try
            {
                await ReadHttpResponseAsync(response,
                                            responseStream,
                                            cancellationToken,
                                            expectedStatusCode)
                    .ConfigureAwait(false);

                // Copying leaves the position at the end. Without rewinding, the deserializer
                // would read nothing.
                responseStream.Seek(0, SeekOrigin.Begin);
                return responseStream;
            }
            catch (Exception)
            {
                responseStream.Dispose();
                throw;
            }
        }

        private static async Task ReadHttpResponseAsync(WebResponse      response,
                                                        Stream           responseStream,
                                                        CancellationToken cancellationToken,
                                                        HttpStatusCode    expectedStatusCode = HttpStatusCode.OK)
        {
            if (responseStream == null)
            {
                throw new ArgumentNullException(nameof(responseStream));
            }

            // A response that is not an HttpWebResponse, including a null one, is rejected.
            if (!(response is HttpWebResponse httpResponse))
            {
                throw new ArgumentException("HTTP response is null?!", nameof(response));
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Any status other than the expected one (OK by default) throws, including a non-200
            // success code such as 204 No Content.
            if (httpResponse.StatusCode != expectedStatusCode)
            {
                throw new Exception($"Web request failed with status code {httpResponse.StatusCode} (expected {expectedStatusCode})");
            }

            // A null body stream leaves the destination empty rather than raising an error.
            Stream   httpResponseStream = response.GetResponseStream();
            if (httpResponseStream != null)
            {
                await httpResponseStream
                            .CopyToAsync(responseStream)
                            .ConfigureAwait(false);
            }

        }
    }
}
