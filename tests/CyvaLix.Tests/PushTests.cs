using CyvaLix.Droid;

namespace CyvaLix.Tests;

/// <summary>Push: the device's registration, a push message's notification opened while the app
/// runs or to start it; and the install referrer, during or after the start.</summary>
public class PushTests
{
    const string Code = "https://portal.example/m1controlpanel/pages/run-qr-code.aspx?action=";
    const string Festival = "ArticleTabbedPage \"Summer festival on the waterfront\"";
    const string Stalls = "ItemsTabbedPage \"Market stalls\"";
    const string Redirect = "RedirectToReferrerPage \"Redirect to referrer\" > ";

    /// <summary>The number of the server's registration of a device handle (a handle it did not
    /// know yet gets a new, higher one).</summary>
    static int Registration(Session s, string handle) =>
        int.Parse(s.Http.PostAsync("/Notifications/RegisterDevice?shellAppId=1&userId=0&handle=" + Uri.EscapeDataString(handle), null)
            .Result.Content.ReadAsStringAsync().Result.Substring("reg-".Length));

    [Fact]
    public void TheDeviceRegistersAtStartAndAnOpenedNotificationRunsItsAction()
    {
        var before = PushHandlerService.RegistrationID;
        using var s = Session.Start(waitFor: Session.Home);
        Assert.True(SpinWait.SpinUntil(() => PushHandlerService.RegistrationID != before, 15000));

        s.Do("notification 1: Festival - Starts today", "push Festival|Starts today|" + Code + "51343002");
        var screen = s.Do(Festival, "notification 1");
        Assert.DoesNotContain("notification 1:", screen);

        // The server knew the app's handle before this test's own new one.
        var probe = Registration(s, "probe-" + Guid.NewGuid());
        Assert.True(Registration(s, PushHandlerService.RegistrationID) < probe);
    }

    [Fact]
    public void AnOpenedNotificationStartsTheAppAndRunsItsAction()
    {
        using var s = Session.Start(waitFor: Session.Home);
        s.Do("notification 1: Market - Fresh fish", "push Market|Fresh fish|" + Code + "51343003");
        s.Phone.Quit();
        s.Do("(the app is not running)");
        s.Do("{tabs: [CyvaLix]} > " + Stalls, "notification 1");
    }

    [Fact]
    public void ANotificationWithoutAnActionDoesNothingAndOneOfAnotherAppGetsItsMessage()
    {
        using var s = Session.Start(waitFor: Session.Home);
        s.Do("notification 2:", "push Hello|No link|", "push Odd|Another app's code|hello world");
        s.Phone.Do("notification 1");
        var screen = s.Do("shown: This code does not belong to this app.", "notification 1");
        Assert.Contains(Session.Home, screen);
    }

    [Fact]
    public void AReferrerAfterTheStartOpensTheRedirectPageAndRunsItsAction()
    {
        using var s = Session.Start(waitFor: Session.Home);
        s.Do(Redirect + Festival, "referrer 51343002");
    }

    [Fact]
    public void AReferrerDuringTheStartRunsOnceTheAppHasLoaded()
    {
        // Sent while the splash page loads the app; the splash page runs a referrer this long.
        using var s = Session.Start();
        s.Do(Redirect + Stalls, "referrer 51343003&utm_source=harbour-poster&utm_medium=qr-code&utm_campaign=market-spring-opening&utm_content=fresh-fish");
    }

    [Fact]
    public void ABlankReferrerIsIgnoredAndTheNextOneRuns()
    {
        using var s = Session.Start(waitFor: Session.Home);
        s.Phone.Do("referrer ");
        s.Do(Redirect + Stalls, "referrer 51343003");
    }
}
