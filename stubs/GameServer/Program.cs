// Stand-in for the game's server: hosting — a WebSocket endpoint at any path and the 30 Hz world loop.
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace MMORPG.GameServer
{
    public static class GameServerApp
    {
        public const string DefaultUrl = "http://127.0.0.1:9000";

        /// <summary>A configured app (not started): its own World, its loop, the WebSocket endpoint.
        /// Listens on DefaultUrl unless `--urls` (or ASPNETCORE_URLS) says otherwise.</summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args ?? Array.Empty<string>());
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls(DefaultUrl);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.AddSingleton<World>();
            builder.Services.AddHostedService<WorldLoop>();

            var app = builder.Build();
            var world = app.Services.GetRequiredService<World>();
            app.UseWebSockets();
            app.Run(ctx => Session.Serve(ctx, world, app.Lifetime.ApplicationStopping));
            return app;
        }
    }

    /// <summary>Ticks the world 30 times a second until the app stops.</summary>
    internal sealed class WorldLoop : BackgroundService
    {
        private readonly World _world;
        public WorldLoop(World world) { _world = world; }

        protected override async Task ExecuteAsync(CancellationToken stop)
        {
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1.0 / World.TickRate));
            try
            {
                while (await timer.WaitForNextTickAsync(stop))
                {
                    try { _world.Tick(); }
                    catch (Exception e) { Console.WriteLine("tick error: " + e); }
                }
            }
            catch (OperationCanceledException) { }
        }
    }

    internal static class Program
    {
        private static void Main(string[] args) => GameServerApp.Build(args).Run();
    }
}
