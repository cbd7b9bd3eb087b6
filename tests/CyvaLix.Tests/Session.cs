using System.Net;
using System.Net.Sockets;
using Android.App;
using AndroidHost;
using Microsoft.AspNetCore.Builder;
using Server;
using Xamarin.Forms;

namespace CyvaLix.Tests;

/// <summary>
/// One run of the app as the program joins it: the API server stand-in on a free loopback port
/// (fresh seed data), the app pointed at it through CYVALIX_API_URL, and the phone started.
/// </summary>
public sealed class Session : IDisposable
{
    /// <summary>The end of the screen when the shell app's homepage is on top.</summary>
    public const string Home = "{tabs: [CyvaLix]}]";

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

    /// <summary>The first page under the side menu: the app's homepage, built anew on each app load.</summary>
    public static Page HomePage() =>
        AndroidSystem.Run(() => ((NavigationPage)((FlyoutPage)Application.Current.MainPage).Detail).RootPage);

    /// <summary>Waits until the homepage is rebuilt and the loading mask is gone.</summary>
    public void WaitReloaded(Page before) =>
        Assert.True(SpinWait.SpinUntil(() => HomePage() != before && !Phone.Screen().Contains("loading:"), 15000));

    /// <summary>From anywhere: the side menu's "Sign in", then the e-mail and password. When the
    /// screen waited for is the homepage, also waits until the sign-in has rebuilt it.</summary>
    public string SignIn(string email = "ana@example.com", string password = "secret1", string waitFor = Home)
    {
        Do("Sign out", "menu");
        Do("LoginPage", "tap Sign in");
        var home = HomePage();
        var screen = Do(waitFor, "type E-mail = " + email, "type Password = " + password, "tap Sign in");
        if (waitFor == Home)
            WaitReloaded(home);
        return screen;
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
