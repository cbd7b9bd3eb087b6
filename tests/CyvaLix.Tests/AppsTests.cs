/*
 * Each test starts a Session and drives the phone in steps, where each step pairs the screen text
 * to wait for with the phone actions meant to produce it; together they check app switching, the
 * side menu, connections and favourites, the news feed and creating an app. The Connections helper
 * reads the server's stored connection list over HTTP, so a test can confirm that a change made on
 * screen reached the server, such as a favourite flag or a newly created app. ShellHome is
 * internal, so the rest of the test assembly can use it as well.
 */
using Newtonsoft.Json.Linq;

namespace CyvaLix.Tests;

/// <summary>Apps: switching to another app and back, connections, the news feed and creating an app.</summary>
public class AppsTests
{
    /// <summary>
    /// This is the expected navigation stack when it holds only the shell's tabbed page with its
    /// single tab, so seeing it means any opened app has been left.
    /// </summary>
    internal const string ShellHome = "Navigation[ItemsTabbedPage \"CyvaLix\" {tabs: [CyvaLix]}]";

    /// <summary>
    /// Blocks on the request with .Result and returns the Payload array of the JSON reply;
    /// shellAppId is fixed at 1, and the tests pass userId 0 when nobody is signed in and 1 after
    /// SignIn(), so the favourite flags read back belong to that user.
    /// </summary>
    static JArray Connections(Session s, int appId, int userId) =>
        (JArray)JObject.Parse(s.Http.GetStringAsync($"/Connections?shellAppId=1&appId={appId}&userId={userId}").Result)["Payload"];

    [Fact]
    public void SwitchingAppsReplacesTheHomepageAndSideMenu()
    {
        using var s = Session.Start(waitFor: "News & events");
        s.Do("ItemsTabbedPage \"Services\"", "tap Services");
        s.Do("Back to home page", "menu");
        s.Do(ShellHome, "tap Back to home page");

        // A connection row opens the app: its dashboard tiles and its side menu with the brand block.
        s.Do("2. Old Town Tours", "tap Connections");
        // Opening Harbour Market replaces the home page with its dashboard; its side menu then
        // names the app and drops the shell-only Create your own app entry.
        s.Do("(tap) Market stalls", "tap Harbour Market");
        var menu = s.Do("Back to CyvaLix", "menu");
        Assert.Contains("(tap) Harbour Market", menu);
        Assert.DoesNotContain("Create your own app", menu);
        s.Do("ItemsTabbedPage \"Market stalls\"", "back", "tap Market stalls");
        // Phone.Do sends the action without waiting for anything; the next Do step does the
        // waiting.
        s.Phone.Do("back");

        // From one app to another: the brand block follows.
        s.Do("2. Old Town Tours", "tap ic_search_white_28.png");
        var tours = s.Do("DashboardPage \"Old Town Tours\"", "tap Old Town Tours");
        Assert.Contains("1. Tours", tours);
        menu = s.Do("(tap) Old Town Tours", "menu");
        Assert.DoesNotContain("Harbour Market", menu);
        // HomePage() is captured before tapping the current app's own menu entry, and WaitReloaded
        // compares against it, because the page's text is already on screen and waiting for text
        // alone would pass at once.
        var before = Session.HomePage();
        s.Phone.Do("tap Old Town Tours");
        s.WaitReloaded(before);

        // The side menu's logo goes back to the shell app.
        s.Do("SidebarHeader.png", "menu");
        // The logo returns to ShellHome, and the menu then shows Create your own app again, which
        // proves the shell's own menu is back.
        s.Do(ShellHome, "tap SidebarHeader.png");
        s.Do("Create your own app", "menu");
        s.Phone.Do("back");

        // An article's parent-app button opens the article's app.
        s.Do("Fresh fish by weight", "tap News feed");
        // An article opened from the shell's feed carries a home-app toolbar button that leads to
        // its parent app's dashboard, Harbour Market in this case.
        s.Do("ic_homeapp_white_28.png", "tap Fresh fish by weight");
        s.Do("Navigation[DashboardPage \"Harbour Market\"]", "tap ic_homeapp_white_28.png");
    }

    [Fact]
    public void WithoutTheServerAnAppDoesNotOpenAndTheNewsFeedIsNotFound()
    {
        using var s = Session.Start(waitFor: "News & events");
        s.Do("1. Harbour Market", "tap Connections");
        // The server is stopped only after the connections list has loaded, so the next tap's
        // request fails: the app shows a retry alert and, after OK, stays on the connections page.
        s.Server.StopAsync().Wait();

        s.Do("Please try again.", "tap Harbour Market");
        s.Do("ConnectionsTabbedPage", "answer OK");
        s.Phone.Do("back");
        // The feed is also fetched from the server, so with the server gone only the empty-list
        // message appears.
        s.Do("No articles could be found.", "tap News feed");
    }

    [Fact]
    public void ConnectionsSetAndClearFavouritesSearchAndOpenAnApp()
    {
        using var s = Session.Start(waitFor: "News & events");
        s.SignIn();
        s.Do("2. Old Town Tours", "tap Connections");
        // In the screen text, <f005> marks a favourite and <f006> a non-favourite, as the
        // following taps show; right after sign-in, Harbour Market is the favourite.
        s.Do("1. Harbour Market | <f005>", "tap Favourites");

        // Old Town Tours becomes a favourite, Harbour Market stops being one.
        s.Do("2. Old Town Tours | <f005>", "tap Connections", "tap <f006>");
        s.Do("1. Harbour Market | <f006>", "tap <f005>");
        var favourites = s.Do("1. Old Town Tours", "tap Favourites");
        Assert.DoesNotContain("Harbour Market", favourites);
        var stored = Connections(s, 1, 1);
        // The expected flags assume the server returns the same order as the Connections tab,
        // Harbour Market then Old Town Tours, so after the two taps they read false, true.
        Assert.Equal(new[] { false, true }, stored.Select(c => (bool)c["IsFavorite"]));

        s.Do("search Search connections", "tap Search");
        var found = s.Do("1. Old Town Tours", "type Search connections = tour");
        Assert.DoesNotContain("Harbour Market", found);
        // The star cleared here is cleared on the Connections tab too.
        s.Do("1. Old Town Tours | <f006>", "tap <f005>");
        s.Do("2. Old Town Tours | <f006>", "tap Connections");
        s.Do("DashboardPage \"Old Town Tours\"", "tap Old Town Tours");
    }

    [Fact]
    public void AGuestCannotChangeAFavouriteApp()
    {
        using var s = Session.Start(waitFor: "News & events");
        var connections = s.Do("2. Old Town Tours", "tap Connections");
        Assert.DoesNotContain("Favourites", connections);
        // A guest gets no Favourites tab, and tapping a star gets the sign-in alert; reading the
        // server with userId 0 confirms that no flag was set.
        s.Do("Please sign in to change your favourite apps.", "tap <f006>");
        Assert.All(Connections(s, 1, 0), c => Assert.False((bool)c["IsFavorite"]));
    }

    [Fact]
    public void TheNewsFeedListsArticlesAndAppsAndOpensThem()
    {
        using var s = Session.Start(waitFor: "News & events");
        var articles = s.Do("Market opening hours", "tap News feed");
        Assert.Contains("1. Fresh fish by weight", articles);
        Assert.DoesNotContain("Autumn fair", articles);
        s.Do("ArticleTabbedPage \"Festival T-shirt\"", "tap Festival T-shirt");
        s.Phone.Do("back");

        // The Apps tab lists apps rather than articles, and opening a row puts that app's
        // dashboard in the navigation stack.
        s.Do("2. Old Town Tours", "tap Apps");
        s.Do("Navigation[DashboardPage \"Old Town Tours\"]", "tap Old Town Tours");
    }

    [Fact]
    public void CreatingAnAppMakesItOnTheServerAndOpensIt()
    {
        using var s = Session.Start(waitFor: "News & events");
        s.SignIn();
        s.Do("entry App owner", "tap Create your own app");
        // All three actions run as one step; Save creates the app on the server and opens its
        // dashboard.
        s.Do("Navigation[DashboardPage \"Bakery\"]", "type App name = Bakery", "type App owner = Ana Horvat", "tap Save");
        s.Do("Bakery (Ana Horvat)", "menu");

        // The new app shows up in the signed-in user's connections already marked as a favourite.
        Assert.Contains(Connections(s, 1, 1), c => (string)c["Title"] == "Bakery" && (bool)c["IsFavorite"]);
    }

    [Fact]
    public void CreatingAnAppNeedsBothFieldsAndASignedInUser()
    {
        using var s = Session.Start(waitFor: "News & events");
        s.Do("entry App owner", "tap Create your own app");
        // With only the name filled in, Save stops at the validation alert.
        s.Do("Please enter the app name and its owner.", "type App name = Bakery", "tap Save");
        s.Phone.Do("answer OK");
        // With both fields filled but no sign-in, Save ends in the generic error; the guest's
        // server list still holds two connections, so no Bakery was added.
        s.Do("shown: There was an error.", "type App owner = Ana Horvat", "tap Save");
        Assert.Equal(2, Connections(s, 1, 0).Count);
    }
}
