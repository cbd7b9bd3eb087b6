/*
 * Checks both ways a start can end. With the server, the start reaches the shell app's root page,
 * its homepage items and banners, and a side menu that offers sign-in. Without it, the start ends
 * on the no-connection page and no root page appears.
 */
namespace CyvaLix.Tests;

/// <summary>The start: MainActivity, splash page, then the root page with the shell app.</summary>
public class StartTests
{
    [Fact]
    public void StartShowsTheShellAppsHomepageAndSideMenu()
    {
        using var s = Session.Start(waitFor: "News & events");
        var home = s.Phone.Screen();
        Assert.Contains("RootPage \"CyvaLix\"", home);
        Assert.Contains("Charity auctions", home);
        Assert.Contains("2. [image https://media.example/cyvalix/banners/festival.jpg]", home);

        s.Phone.Do("menu");
        var menu = s.Phone.WaitFor("Sign in");
        Assert.Contains("My profile", menu);
    }

    [Fact]
    public void WithoutTheServerTheStartEndsOnTheNoInternetPage()
    {
        using var s = Session.Start(withServer: false, waitFor: "NoInternetConnectionPage");
        Assert.DoesNotContain("RootPage", s.Phone.Screen());
    }
}
