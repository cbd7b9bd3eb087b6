using System.Net;
using System.Net.Sockets;
using AndroidHost;
using Microsoft.AspNetCore.Builder;
using Server;

namespace CyvaLix.Tests;

/// <summary>
/// One run of the app as the program joins it: the API server stand-in on a free loopback port
/// (fresh seed data), the app pointed at it through CYVALIX_API_URL, and the phone started.
/// </summary>
public sealed class Session : IDisposable
{
    public WebApplication Server { get; private set; }
    public string BaseUrl { get; private set; }
    public HttpClient Http { get; private set; }
    public Phone Phone { get; private set; }

    /// <summary>Starts the server (unless <paramref name="withServer"/> is false: then the app
    /// points at a closed port) and the app, and waits for the home page.</summary>
    public static Session Start(bool withServer = true, IDictionary<string, string> extras = null, string waitFor = null)
    {
        var s = new Session();
        if (withServer)
        {
            s.Server = ServerHost.Create(new[] { "--urls", "http://127.0.0.1:0" });
            s.Server.StartAsync().GetAwaiter().GetResult();
            s.BaseUrl = s.Server.Urls.First().TrimEnd('/');
        }
        else
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            s.BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
        }
        s.Http = new HttpClient { BaseAddress = new Uri(s.BaseUrl) };
        Environment.SetEnvironmentVariable("CYVALIX_API_URL", s.BaseUrl);
        s.Phone = Phone.Start(extras);
        if (waitFor != null)
            s.Phone.WaitFor(waitFor);
        return s;
    }

    /// <summary>Runs the commands in order and returns the screen that shows the text.</summary>
    public string Do(string waitFor, params string[] commands)
    {
        foreach (var command in commands)
            Phone.Do(command);
        return Phone.WaitFor(waitFor);
    }

    public void Dispose()
    {
        Phone?.Quit();
        Http?.Dispose();
        if (Server != null)
        {
            Server.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)Server).Dispose();
        }
    }
}
