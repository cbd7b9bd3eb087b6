/*
 * Drives the app's GDPR screens and its list of documents to sign through a Session. Each test
 * starts a fresh server and phone, then checks the text on screen and, after a change, what the
 * server's GDPR endpoints return. The static helpers build on one another: SignedIn starts the app
 * and signs in, AtMyApps opens the side menu's GDPR entry, and AtPurpose goes on into one purpose
 * of the first listed app, handing back the screen shown at the last step. ServerPurpose reads the
 * stored record over HTTP, so a test can prove that a tap was saved and not only drawn.
 */
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Platform.Android;

namespace CyvaLix.Tests;

/// <summary>GDPR data (the side menu's "My GDPR data") and ePero documents ("Documents to sign").</summary>
public class GdprTests
{
    /// <summary>
    /// The command that taps the edit icon by its image. Both the personal-data edit and the
    /// complaint edit use the same icon.
    /// </summary>
    const string EditIcon = "tap [image https://cdn.example/ControlPanel/images/icon_edit.png]";
    /// <summary>
    /// The alert text that each failing GDPR call in these tests ends in. It is used as the text
    /// that Do waits for.
    /// </summary>
    const string TryAgain = "\"An error occurred\": Please try again.";

    /// <summary>Starts the app and signs Ana in (the home page is rebuilt after the sign-in).</summary>
    static Session SignedIn()
    {
        // Waits for a home item first, so SignIn opens the side menu on a loaded app.
        var s = Session.Start(waitFor: "News & events");
        s.SignIn();
        return s;
    }

    /// <summary>
    /// Signs in and opens the GDPR apps page. screen holds the screen shown once that page's title
    /// appears, so callers can check the list without another wait.
    /// </summary>
    static Session AtMyApps(out string screen)
    {
        var s = SignedIn();
        // The awaited text includes the closing bracket after the title, as Session.Home does for
        // the homepage.
        screen = s.Do("GDPRAppsOfUserPage \"My apps\"]", "menu", "tap My GDPR data");
        return s;
    }

    /// <summary>My GDPR data, then the CyvaLix app's purpose.</summary>
    static Session AtPurpose(string purpose, out string screen)
    {
        // The apps screen is discarded; only the purpose screen is handed back.
        var s = AtMyApps(out _);
        s.Do("GDPRPurposesOfUsersAppPage \"Purposes\"]", "tap CyvaLix");
        // Waits for the purpose's own header, so the returned screen shows that purpose's data and
        // icons.
        screen = s.Do("Purpose: " + purpose, "tap " + purpose);
        return s;
    }

    /// <summary>
    /// Fetches the purposes of user 1 and app 1 from the server and picks the one with the given
    /// Id. First throws when none matches, so a wrong id fails the test instead of yielding null.
    /// The blocking .Result keeps the helper synchronous.
    /// </summary>
    static JObject ServerPurpose(Session s, int id) =>
        (JObject)JObject.Parse(s.Http.GetStringAsync("/GDPR/purposes?userId=1&GDPRAppId=1&shellAppId=1").Result)["Payload"]
            .First(p => (int)p["Id"] == id);

    [Fact]
    public void MyGdprDataListsTheUsersAppsAndTheirBanner()
    {
        using var s = AtMyApps(out var screen);
        Assert.Contains("1. CyvaLix", screen);
        Assert.Contains("2. Harbour Market", screen);
        // The banner opens its link outside the app. The screen line is checked, and so is the
        // list of URIs that PlatformStandIn records, so the link must reach the platform and not
        // only the screen.
        s.Do("opened: https://www.example.com/privacy", "tap gdpr/banner.png");
        Assert.Contains("https://www.example.com/privacy", PlatformStandIn.OpenedUris);
    }

    [Fact]
    public void MyGdprDataWithoutSigningInAsksToSignIn()
    {
        using var s = Session.Start(waitFor: "News & events");
        // Signed out, the GDPR menu entry shows this alert instead of the apps page.
        var screen = s.Do("Morate biti logirani da biste mogli pristupiti GDPR podacima!", "menu", "tap My GDPR data");
        Assert.DoesNotContain("GDPRAppsOfUserPage", screen);
        s.Phone.Do("answer OK");
    }

    [Fact]
    public void AnAppShowsItsPurposesAndItsInfo()
    {
        using var s = AtMyApps(out _);
        var screen = s.Do("GDPRPurposesOfUsersAppPage \"Purposes\"]", "tap CyvaLix");
        Assert.Contains("Marketing | Newsletter by e-mail", screen);
        Assert.Contains("Legal obligations | Invoicing", screen);
        // Loyalty points must not be among this app's listed purposes.
        Assert.DoesNotContain("Loyalty points", screen);

        screen = s.Do("GDPRAppInfoPage", "tap icon_info.gif");
        Assert.Contains("CyvaLix and your data", screen);
        Assert.Contains("web: CyvaLix keeps your e-mail address for the newsletter", screen);
    }

    [Fact]
    public void ConsentEraseAndLimitationAreStoredAndShownAfterAReload()
    {
        using var s = AtPurpose("Newsletter by e-mail", out var screen);
        Assert.Contains("E-mail address | ana@example.com", screen);
        Assert.Contains("icon_ok.gif", screen);
        // Each tap changes one flag and waits for the icon's changed look before the next tap, so
        // the three changes are sent one after another.
        s.Do("icon_paznja_zuti.gif", "tap icon_paznja.gif");
        s.Do("icon_stop.png", "tap icon_ok.gif");
        s.Do("icon_data_erase_zuti.gif", "tap icon_data_erase.gif");

        // The stored record of purpose 201 must match the three taps: consent off, erasure
        // requested and processing limited.
        var stored = ServerPurpose(s, 201);
        Assert.False((bool)stored["CONSENT"]);
        Assert.True((bool)stored["REQUEST_FOR_ERASE"]);
        Assert.True((bool)stored["LIMIT_PROCESING"]);

        // Leaving and reopening the purpose makes it load anew, so its icons come from the server
        // and not from the page that was tapped.
        s.Do("GDPRPurposesOfUsersAppPage \"Purposes\"]", "back");
        s.Do("GDPRAppsOfUserPage \"My apps\"]", "back");
        s.Do("GDPRPurposesOfUsersAppPage \"Purposes\"]", "tap CyvaLix");
        screen = s.Do("Purpose: Newsletter", "tap Newsletter by e-mail");
        Assert.Contains("icon_stop.png", screen);
        Assert.Contains("icon_data_erase_zuti.gif", screen);
    }

    [Fact]
    public void AConsentDrivenByLawDoesNotToggle()
    {
        using var s = AtPurpose("Invoicing", out var screen);
        // The grey ok icon marks a consent that the user cannot switch.
        Assert.Contains("icon_ok_sivi.gif", screen);
        // Taps without waiting, since no screen change is expected.
        s.Phone.Do("tap icon_ok_sivi.gif");
        s.Do("GDPRPurposesOfUsersAppPage \"Purposes\"]", "back");
        screen = s.Do("Purpose: Invoicing", "tap Invoicing");
        Assert.Contains("icon_ok_sivi.gif", screen);
        // The server still holds purpose 202 as consented after the tap.
        Assert.True((bool)ServerPurpose(s, 202)["CONSENT"]);
    }

    [Fact]
    public void APersonalDataValueIsStoredAndShownAfterTheSave()
    {
        using var s = AtPurpose("Newsletter by e-mail", out _);
        var screen = s.Do("GDPREditPersonalDataPage", EditIcon);
        Assert.Contains("E-mail address", screen);
        // Types into the edit field by its label, saves, and waits for the confirmation alert.
        s.Do("Saved.", "type NOVI PODATAK: = ana.new@example.com", "tap icon_save.gif");
        // Answering the alert returns to the data list, which must show the new value.
        s.Do("E-mail address | ana.new@example.com", "answer OK");

        // Reads personal data 301 back from the server to check that the save was stored.
        var stored = JObject.Parse(s.Http.GetStringAsync("/GDPR/getuserdata?userId=1&GDPRPUserDataId=301&shellAppId=1").Result);
        Assert.Equal("ana.new@example.com", (string)stored["Payload"]["USER_DATA"]);
    }

    /// <summary>With the server gone, saving a value, the statistics and an app's purposes each
    /// end in the error alert.</summary>
    [Fact]
    public void WithTheServerGoneGdprCallsAskToTryAgain()
    {
        using var s = AtPurpose("Newsletter by e-mail", out _);
        s.Do("GDPREditPersonalDataPage", EditIcon);
        // The server is stopped only after the edit page is open, so the page loads normally and
        // only the save fails.
        s.Server.StopAsync().GetAwaiter().GetResult();

        s.Do(TryAgain, "type NOVI PODATAK: = ana.new@example.com", "tap icon_save.gif");
        s.Phone.Do("answer OK");
        s.Do("GDPRPersonalDataPage \"Personal data\"]", "back");
        s.Do("GDPRPurposesOfUsersAppPage \"Purposes\"]", "back");
        s.Do("GDPRAppsOfUserPage \"My apps\"]", "back");
        // On the apps page, the statistics icon also ends in the alert, and its page must not
        // open.
        var screen = s.Do(TryAgain, "tap icon_chart.png");
        Assert.DoesNotContain("GDPRAppsUserStatisticPage", screen);
        s.Phone.Do("answer OK");
        // Opening an app's purposes fails the same way, with no purposes page pushed.
        screen = s.Do(TryAgain, "tap CyvaLix");
        Assert.DoesNotContain("GDPRPurposesOfUsersAppPage", screen);
    }

    [Fact]
    public void StatisticsListThePersonalDataOfTheAppsWithCounts()
    {
        using var s = AtMyApps(out _);
        var screen = s.Do("GDPRAppsUserStatisticPage", "tap icon_chart.png");
        // Each row is a personal data item with its count. Numbering runs across the apps, so the
        // same item can appear twice under different numbers.
        Assert.Contains("1. E-mail address | 1", screen);
        Assert.Contains("4. Tax number | 1", screen);
        Assert.Contains("5. E-mail address | 1", screen);
    }

    [Fact]
    public void AComplaintIsAddedListedAndEdited()
    {
        using var s = AtPurpose("Newsletter by e-mail", out _);
        s.Do("GDPRComplaintsAddNewPage \"New complaint\"", "tap icon_zalba.gif");
        s.Do("Saved.", "type Complaint text = Too many e-mails.", "tap icon_save.gif");
        var screen = s.Do("GDPRComplaintsPage", "answer OK");
        // A complaint row starts with the name of its purpose.
        Assert.Contains("Newsletter by e-mail | ", screen);
        Assert.Contains("Too many e-mails.", screen);

        // Swaps stderr for a writer while the edit page opens, then puts it back. Any report
        // starting "[Insights" written there during the tap makes the test fail.
        var (stderr, reports) = (Console.Error, new StringWriter());
        Console.SetError(reports);
        screen = s.Do("GDPRComplaintsAddNewPage \"Edit complaint\"", EditIcon);
        Console.SetError(stderr);
        Assert.DoesNotContain("[Insights", reports.ToString());
        Assert.Contains("editor Complaint text = \"Too many e-mails.\"", screen);
        s.Do("Saved.", "type Complaint text = One a month is enough.", "tap icon_save.gif");
        // The edit page's editor shows the new text too: wait for the complaints page pushed on top.
        s.Do("GDPRComplaintsPage \"Complaints\"]", "answer OK");
        // Waits for the new text, then checks that the old text is absent from that same screen.
        screen = s.Phone.WaitFor("One a month is enough.");
        Assert.DoesNotContain("Too many e-mails.", screen);

        // The server holds exactly one complaint for purpose 201, with the edited text. Single
        // throws if the edit added a second complaint instead of replacing the first.
        var stored = JObject.Parse(s.Http.GetStringAsync("/GDPR/getcomplaintsall?userId=1&GDPRConsentsId=201&shellAppId=1").Result)["Payload"];
        Assert.Equal("One a month is enough.", (string)stored.Single()["COMPLAINT"]);
    }

    [Fact]
    public void AnEmptyComplaintIsRefused()
    {
        using var s = AtPurpose("Newsletter by e-mail", out _);
        s.Do("GDPRComplaintsAddNewPage \"New complaint\"", "tap icon_zalba.gif");
        // Saving with an empty text ends in the error alert.
        s.Do(TryAgain, "tap icon_save.gif");
        // Nothing was stored for the purpose.
        Assert.Empty(JObject.Parse(s.Http.GetStringAsync("/GDPR/getcomplaintsall?userId=1&GDPRConsentsId=201&shellAppId=1").Result)["Payload"]);
    }

    [Fact]
    public void EPeroListsTheDocumentsToSignWithBannerAndStatistics()
    {
        using var s = SignedIn();
        var screen = s.Do("ePeroAllDocumentsForSign", "menu", "tap Documents to sign");
        Assert.Contains("1. Membership agreement | CyvaLix", screen);
        Assert.Contains("2. Photo consent form | Harbour Market", screen);
        s.Do("opened: https://www.example.com/sign", "tap epero/banner.png");
        // The documents page's chart icon opens the same statistics page as the GDPR apps page.
        s.Do("GDPRAppsUserStatisticPage", "tap icon_chart.png");
    }

    [Fact]
    public void EPeroWithoutSigningInIsRefused()
    {
        using var s = Session.Start(waitFor: "News & events");
        // Signed out, this entry shows the general error alert and no document list.
        var screen = s.Do(TryAgain, "menu", "tap Documents to sign");
        Assert.DoesNotContain("ePeroAllDocumentsForSign", screen);
    }
}
