// Stand-in for the launcher's backend (apis/..., the package server and the manifest host) and its
// game server hub (listings/...): this product's own servers, which can't be had here. It serves what
// the data folder named first on its command line holds and computes every answer from it (README,
// "Stand-ins", lists the files). Start: dotnet run --project stubs/BackendStandIn -- DATA --urls URL
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace IxriNo.Stubs.BackendStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: BackendStandIn DATA-FOLDER [--urls http://127.0.0.1:5080]");
                return;
            }
            CreateApp(args[0], args.Skip(1).ToArray()).Run();
        }

        /// <summary>
        /// Builds the stand-in over the given data folder; args are ASP.NET Core's own (--urls).
        /// </summary>
        public static WebApplication CreateApp(string dataFolder, string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSignalR().AddNewtonsoftJsonProtocol();
            builder.Services.AddSingleton(new ServerList(dataFolder));
            builder.Services.AddSingleton<StatusSubscriptions>();
            builder.Services.AddHostedService<ServerListWatcher>();

            var app = builder.Build();
            var backend = new Backend(dataFolder);
            app.MapPost("/apis/{api}/1/{method}", backend.HandleAsync);
            app.MapGet("/packages/get-manifest.v1.php", backend.GetManifest);
            app.MapGet("/listings/getAll/v2", (ServerList servers, int statusLevel) => servers.GetAll(statusLevel));
            app.MapGet("/listings/getStatus/v2/{id:guid}", (ServerList servers, Guid id, int statusLevel) => servers.GetStatus(id, statusLevel));
            app.MapHub<ListingsHub>("/listings/push/v2");
            return app;
        }
    }
}
