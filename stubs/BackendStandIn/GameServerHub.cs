// Stand-in for the game server hub that 008's GameServerHubClient reads: the server list in the data
// folder's servers.json (002's DTOs as JSON, each with its full status), cut to the status level
// asked for, and the SignalR hub that pushes a change of that file to the clients.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.GameServerHub;
using IxriNo.GameServerHub.Dtos;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;

namespace IxriNo.Stubs.BackendStandIn
{
    public sealed class ServerList
    {
        private readonly string mPath;

        public ServerList(string dataFolder)
        {
            mPath = Path.Combine(dataFolder, "servers.json");
        }

        /// <summary>
        /// The servers in servers.json (none if it is missing); throws while the file is half written.
        /// </summary>
        public List<GameServerDefinitionWithStatusDtoV1> Read()
        {
            return File.Exists(mPath)
                ? JsonConvert.DeserializeObject<List<GameServerDefinitionWithStatusDtoV1>>(File.ReadAllText(mPath))
                : new List<GameServerDefinitionWithStatusDtoV1>();
        }

        public IResult GetAll(int statusLevel)
        {
            return Json(Read().Select(server => AtLevel(server, statusLevel)).ToList());
        }

        public IResult GetStatus(Guid id, int statusLevel)
        {
            var server = Read().FirstOrDefault(s => s.Id == id);
            return server == null ? Results.NotFound() : Json(StatusAtLevel(server.StatusDto, statusLevel));
        }

        public static GameServerDefinitionWithStatusDtoV1 AtLevel(GameServerDefinitionWithStatusDtoV1 server, int statusLevel)
        {
            return new GameServerDefinitionWithStatusDtoV1
            {
                Id = server.Id,
                GameId = server.GameId,
                GameChannelId = server.GameChannelId,
                Address = server.Address,
                Port = server.Port,
                Region = server.Region,
                Flags = server.Flags,
                StatusDto = StatusAtLevel(server.StatusDto, statusLevel),
            };
        }

        /// <summary>
        /// None gives no status, Basic the status without teams and players, Complete all of it.
        /// </summary>
        public static GameServerStatusDtoV1 StatusAtLevel(GameServerStatusDtoV1 status, int statusLevel)
        {
            if (status == null || statusLevel <= (int)GameServerStatusLevel.None)
            {
                return null;
            }

            var complete = statusLevel >= (int)GameServerStatusLevel.Complete;
            return new GameServerStatusDtoV1
            {
                Name = status.Name,
                HasPassword = status.HasPassword,
                MapName = status.MapName,
                MaxPlayers = status.MaxPlayers,
                CurrentPlayers = status.CurrentPlayers,
                StartTime = status.StartTime,
                TimeRemaining = status.TimeRemaining,
                TeamDtos = complete ? status.TeamDtos : null,
                PlayerDtos = complete ? status.PlayerDtos : null,
            };
        }

        private static IResult Json(object value)
        {
            return Results.Text(JsonConvert.SerializeObject(value), "application/json");
        }
    }

    /// <summary>
    /// The status level each connection asked for, per server.
    /// </summary>
    public sealed class StatusSubscriptions
    {
        public ConcurrentDictionary<string, ConcurrentDictionary<Guid, int>> Levels { get; } = new ConcurrentDictionary<string, ConcurrentDictionary<Guid, int>>();
    }

    public sealed class ListingsHub : Hub
    {
        private readonly StatusSubscriptions mSubscriptions;
        private readonly ServerList mServers;

        public ListingsHub(StatusSubscriptions subscriptions, ServerList servers)
        {
            mSubscriptions = subscriptions;
            mServers = servers;
        }

        /// <summary>
        /// Level None ends the subscription; any other level sends the server's current status at
        /// that level to the subscriber.
        /// </summary>
        public async Task SubscribeToServerStatusUpdates(Guid serverId, int statusLevel)
        {
            var levels = mSubscriptions.Levels.GetOrAdd(Context.ConnectionId, _ => new ConcurrentDictionary<Guid, int>());
            if (statusLevel <= (int)GameServerStatusLevel.None)
            {
                levels.TryRemove(serverId, out _);
            }
            else
            {
                levels[serverId] = statusLevel;
                var server = mServers.Read().FirstOrDefault(s => s.Id == serverId);
                if (server != null)
                {
                    await Clients.Caller.SendAsync("ServerStatusChanged", serverId, ServerList.StatusAtLevel(server.StatusDto, statusLevel));
                }
            }
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            mSubscriptions.Levels.TryRemove(Context.ConnectionId, out _);
            return base.OnDisconnectedAsync(exception);
        }
    }

    /// <summary>
    /// Reads servers.json four times a second and pushes what changed: a new server to every
    /// client, a removed one to every client, a status to those subscribed to it at a level whose
    /// part of the status changed.
    /// </summary>
    public sealed class ServerListWatcher : BackgroundService
    {
        private readonly ServerList mServers;
        private readonly StatusSubscriptions mSubscriptions;
        private readonly IHubContext<ListingsHub> mHub;

        public ServerListWatcher(ServerList servers, StatusSubscriptions subscriptions, IHubContext<ListingsHub> hub)
        {
            mServers = servers;
            mSubscriptions = subscriptions;
            mHub = hub;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            var known = TryRead() ?? new Dictionary<Guid, GameServerDefinitionWithStatusDtoV1>();
            using (var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(250)))
            {
                while (await timer.WaitForNextTickAsync(stoppingToken))
                {
                    var current = TryRead();
                    if (current == null)
                    {
                        continue;
                    }

                    foreach (var server in current.Values.Where(s => !known.ContainsKey(s.Id)))
                    {
                        await mHub.Clients.All.SendAsync("ServerRegistered", ServerList.AtLevel(server, (int)GameServerStatusLevel.None), stoppingToken);
                    }
                    foreach (var id in known.Keys.Where(id => !current.ContainsKey(id)))
                    {
                        await mHub.Clients.All.SendAsync("ServerUnregistered", id, stoppingToken);
                    }
                    foreach (var (connectionId, levels) in mSubscriptions.Levels)
                    {
                        foreach (var (id, level) in levels)
                        {
                            if (!known.TryGetValue(id, out var before) || !current.TryGetValue(id, out var after))
                            {
                                continue;
                            }

                            var comparer = level >= (int)GameServerStatusLevel.Complete ? GameServerStatusEqualityComparer.Complete : GameServerStatusEqualityComparer.Basic;
                            var status = ServerList.StatusAtLevel(after.StatusDto, level);
                            if (!comparer.Equals(ServerList.StatusAtLevel(before.StatusDto, level), status))
                            {
                                await mHub.Clients.Client(connectionId).SendAsync("ServerStatusChanged", id, status, stoppingToken);
                            }
                        }
                    }
                    known = current;
                }
            }
        }

        private Dictionary<Guid, GameServerDefinitionWithStatusDtoV1> TryRead()
        {
            try
            {
                return mServers.Read()?.ToDictionary(server => server.Id);
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException)
            {
                return null;
            }
        }
    }
}
