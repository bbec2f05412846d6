using System.Reflection;
using IdentityModel.OidcClient;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Infrastructure.Interfaces;
using IxreVex.Client.Infrastructure.Services;
using IxreVex.ServerStandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace IxreVex.Client.Tests.Server;

/// <summary>
/// The server stand-in, hosted in-process once per test run (Ioc.Default, and so the client's
/// HttpClient factory, is set up once). Every host name reaches it through the test server's
/// handler: no address, no DNS.
/// </summary>
public static class ServerHost
{
    private static readonly Lazy<WebApplication> _app = new(() =>
    {
        var app = StandIn.Build([], builder =>
        {
            builder.WebHost.UseTestServer();
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IStartupFilter, PlainTextErrorFilter>();
        });
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    });

    public static ServerState State => _app.Value.Services.GetRequiredService<ServerState>();

    /// <summary>What the connection monitor reports; a test that goes offline sets it back.</summary>
    public static bool Online { get; set; } = true;

    /// <summary>While set, /api calls to the domain (with the method, when one is given) get the status with a plain-text body, as from a proxy in front of the server.</summary>
    public static (string Domain, int Status, string? Method)? PlainTextError { get; set; }

    public static HttpMessageHandler CreateHandler() => _app.Value.GetTestServer().CreateHandler();

    /// <summary>Registrations added to the provider as the program joins it.</summary>
    public static void AddTo(IServiceCollection services)
    {
        // CustomHttpClientFactory's HttpClients (gateway and file cache) go to the stand-in.
        services.ConfigureHttpClientDefaults(client => client.ConfigurePrimaryHttpMessageHandler(CreateHandler));
        // The Windows Credential Manager (advapi32) is not here: the refresh token is kept in memory.
        services.AddSingleton<IWindowsCredentialService, MemoryCredentialService>();
        // The real monitor pings the configured address; here the machine is online and the stand-in is the network.
        services.AddSingleton<IInternetConnectionMonitorService, OnlineMonitor>();
    }

    /// <summary>Joins what the provider builds itself to the stand-in.</summary>
    public static void Join(IServiceProvider provider)
    {
        // AuthenticationService builds its OidcClient with the library's own HttpClient; its back
        // channel (discovery, keys, token endpoint) goes to the stand-in too.
        var authenticationService = provider.GetRequiredService<IAuthenticationService>();
        var oidcClient = (OidcClient)typeof(AuthenticationService).GetField("_oidcClient", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(authenticationService)!;
        oidcClient.Options.HttpClientFactory = _ => new HttpClient(CreateHandler());
    }

    private class PlainTextErrorFilter : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use(async (context, nextMiddleware) =>
            {
                if (PlainTextError is { } error && context.Request.Path.StartsWithSegments("/api") && context.Request.Host.Host.EndsWith("." + error.Domain) && (error.Method == null || context.Request.Method == error.Method))
                {
                    context.Response.StatusCode = error.Status;
                    context.Response.ContentType = "text/plain";
                    await context.Response.WriteAsync("Access denied");
                    return;
                }
                await nextMiddleware();
            });
            next(app);
        };
    }

    private class OnlineMonitor : IInternetConnectionMonitorService
    {
        public event Action<bool>? ConnectionStatusChanged { add { } remove { } }
        public bool IsConnected => Online;
        public void Start() { }
        public void Stop() { }
    }

    private class MemoryCredentialService : IWindowsCredentialService
    {
        private string? _refreshToken;

        public void SaveCredentials(string refreshToken, string target = null) => _refreshToken = refreshToken;

        public CredentialsDTO GetCredentials(string target = null) =>
            _refreshToken == null ? null : new CredentialsDTO { Username = "RefreshToken", Password = _refreshToken };

        public void DeleteCredentials(string target = null) => _refreshToken = null;
    }
}
