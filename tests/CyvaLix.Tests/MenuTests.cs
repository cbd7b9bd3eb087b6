/*
 * Exercises menus and their items, each test with a fresh Session. It covers a menu's list tab
 * with its calendar and map tabs, an item that opens as soon as its menu does, links shown in the
 * app or handed to the browser, image and video pages, and the error alert once the server is
 * stopped. Calendar days are derived from today's UTC date. One test adds an article through the
 * server's API to check that a refresh and a reopened menu both pick it up.
 */
using System.Globalization;
using System.Text;

namespace CyvaLix.Tests;

/// <summary>Menus (list, calendar and map tabs, the item opened at once, refresh), links, images and videos.</summary>
public class MenuTests
{
    [Fact]
    public void AMenuListsItsItemsWithCalendarAndMapTabsAndRefreshReloadsIt()
    {
        using var s = Session.Start(waitFor: "News & events");
        var list = s.Do("Support the animal shelter", "tap News & events");
        Assert.Contains("Tabs: [News & events] | Calendar | Map", list);
        Assert.Contains("Festival T-shirt | EUR 15.00", list);

        // The festival runs from the server's day +2 to +4: one event a day.
        var day = new DateTimeOffset(DateTime.UtcNow.Date.AddDays(2), TimeSpan.Zero).LocalDateTime;
        // The calendar's header names the first event day as yyyy-MM-dd, the UTC date two days on,
        // converted to local time.
        s.Do("calendar: events on " + day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "tap Calendar");
        // Picking that day shows it in dd-MM-yyyy form.
        s.Do(day.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture), "day " + day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        s.Do("ArticleTabbedPage \"Summer festival on the waterfront\"", "tap Summer festival");

        // Back to the menu and onto its map tab, where pin 2 is the T-shirt at its coordinates.
        s.Do("pin 2: Festival T-shirt (45.81, 15.97)", "back", "tap Map");
        // A tapped pin asks whether to open its article.
        s.Do("[Open article]", "pin 2");
        s.Do("ArticleTabbedPage \"Festival T-shirt\"", "answer Open article");

        // Another user adds an article that has only an end date; pulling the list down shows
        // it, and the menu opened again shows it on that day of the calendar.
        var end = new DateTimeOffset(DateTime.UtcNow.Date.AddDays(6), TimeSpan.Zero);
        // Posts an article under menu 11 that has only EndsAt, six days on at UTC midnight in
        // round-trip format.
        var added = s.Http.PostAsync("/Articles/AddArticle?userId=1", new StringContent("{\"ParentMenuId\":11,\"Title\":\"Late news\",\"HasCalendar\":true,\"EndsAt\":\""
            + end.ToString("o", CultureInfo.InvariantCulture) + "\"}", Encoding.UTF8, "application/json")).Result;
        // A successful add answers with a body containing true.
        Assert.Contains("true", added.Content.ReadAsStringAsync().Result);
        s.Do("Tabs: [News & events]", "back", "tap News & events");
        // Pulling the list down shows the new article as the fourth row, without leaving the menu.
        s.Do("4. Late news", "refresh");
        s.Do(Session.Home, "back");
        s.Do("Tabs: [News & events]", "tap News & events");
        var calendar = s.Do("calendar: events on " + day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "tap Calendar");
        // The reopened calendar lists the article's end date, converted to local time.
        Assert.Contains(end.LocalDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), calendar);
    }

    [Fact]
    public void AMenuOpensItsItemFlaggedToOpenAtOnce()
    {
        using var s = Session.Start(waitFor: "Festival guide");
        // Tapping this menu opens its flagged item, a web page, rather than the list.
        var web = s.Do("web: https://www.example.com/festival/today", "tap Festival guide");
        Assert.Contains("WebViewPage \"Today's programme\"", web);
        // Back leads to the menu's list, where the festival is the second row.
        s.Do("2. Summer festival on the waterfront", "back");
    }

    [Fact]
    public void LinksOpenInTheAppOrInTheBrowser()
    {
        using var s = Session.Start(waitFor: "Project website");
        var web = s.Do("web: https://www.example.com/", "tap Project website");
        Assert.Contains("WebViewPage \"Project website\"", web);
        // An in-app web page gets back and forward controls.
        Assert.Contains("[Back] [Forward]", web);
        // The browser link is not drawn in the app; the opened line shows the URI handed to the
        // platform.
        s.Do("opened: https://www.example.org/guide", "back", "tap Visitor guide (browser)");
    }

    [Fact]
    public void ImageAndVideoItemsOpenTheirPages()
    {
        using var s = Session.Start(waitFor: "Harbour at dawn");
        var image = s.Do("[image https://media.example/cyvalix/images/harbour.jpg]", "tap Harbour at dawn");
        Assert.Contains("ImagePage \"Harbour at dawn\"", image);
        s.Do("VideoPage \"Welcome video\"", "back", "tap Welcome video");
    }

    [Fact]
    public void WithTheServerGoneMenusAndArticlesShowTheErrorAlert()
    {
        using var s = Session.Start(waitFor: "News & events");
        s.Do("Support the animal shelter", "tap News & events");
        s.Server.StopAsync().GetAwaiter().GetResult();

        // The refresh ends; an article and a menu answer with the alert.
        s.Phone.Do("refresh");
        // Waits up to 15 seconds for the refreshing marker to go, and fails if the refresh never
        // ends.
        Assert.True(SpinWait.SpinUntil(() => !s.Phone.Screen().Contains("(refreshing)"), 15000));
        s.Do("dialog (alert) \"An error occurred\": Please try again. [OK]", "tap Summer festival");
        s.Phone.Do("answer OK");
        s.Do("dialog (alert) \"An error occurred\": Please try again. [OK]", "back", "tap News & events");
        // The menu page is not pushed after its load fails.
        Assert.DoesNotContain("ItemsTabbedPage \"News & events\"", s.Phone.Screen());
    }
}
