/*
 * Drives the search page and conversations, each test with a fresh Session. Search runs three ways
 * in one test: by text, by category and subcategory, and by the phone's position within a radius.
 * Each way reads a different results tab (map, news or apps) and opens one result before going
 * back to the search form. For sent messages, the Messages helper reads a conversation from the
 * server, so a line on screen can be matched against what was stored.
 */
using Newtonsoft.Json.Linq;

namespace CyvaLix.Tests;

/// <summary>Search (text, category, position and radius; map, news and apps results) and conversations.</summary>
public class SearchChatTests
{
    /// <summary>
    /// Awaited after an alert on the search page is dismissed. The trailing bracket ties the wait
    /// to that page's header.
    /// </summary>
    const string SearchPage = "SearchPage \"Search\"]";

    /// <summary>
    /// Returns the Payload array of a conversation for user 1; the cast throws if Payload is not an
    /// array.
    /// </summary>
    static JArray Messages(Session s, long conversationId) =>
        (JArray)JObject.Parse(s.Http.GetStringAsync($"/v1/conversations/{conversationId}?shellAppId=1&userId=1").Result)["Payload"];

    [Fact]
    public void SearchByTextCategoryAndPositionShowsMapNewsAndAppsThatOpen()
    {
        using var s = Session.Start(waitFor: "News & events");
        s.Do("[button Search]", "tap Search");

        // Text: the map tab's pins; a pin opens its article.
        var map = s.Do("pin 1: Summer festival on the waterfront", "type Search text = festival", "tap Search");
        // The text search finds both festival items and leaves out the fish item.
        Assert.Contains("pin 2: Festival T-shirt", map);
        Assert.DoesNotContain("Fresh fish", map);
        s.Do("[Open article]", "pin 1");
        s.Do("ArticleTabbedPage \"Summer festival on the waterfront\"", "answer Open article");
        // Goes back twice, without waiting, before the next search.
        s.Phone.Do("back");
        s.Phone.Do("back");

        // Category and subcategory: the news tab, whose row opens the news feed.
        s.Do("dialog (sheet)", "type Search text = ", "tap Category");
        s.Do("Category | Shopping", "answer Shopping");
        s.Do("[Food]", "tap Subcategory");
        s.Do("Subcategory | Food", "answer Food");
        s.Do("pin 1: Fresh fish by weight", "tap Search");
        var news = s.Do("1. Market opening hours", "tap News");
        // Only one news row: no second numbered row appears.
        Assert.DoesNotContain("  2. ", news);
        s.Do("NewsFeedTabbedPage", "row 1");
        s.Phone.Do("back");
        s.Phone.Do("back");

        // Around the phone's position: only what lies within the radius; an app row opens the app.
        s.Do("[All categories]", "tap Category");
        s.Do("Category | All categories", "answer All categories");
        // Sets the phone's position before switching location on. Using the current location then
        // fills the address with those coordinates.
        s.Do("Use current location", "position 42.64 18.11", "toggle Location");
        s.Do("Address: 42.64, 18.11", "toggle Use current location");
        // A 10 km radius around 42.64, 18.11 keeps the walking tour and drops the festival.
        var near = s.Do("pin 1: Walking tour of the old town", "type Radius (km) = 10", "tap Search");
        Assert.DoesNotContain("Festival", near);
        var apps = s.Do("1. Old Town Tours", "tap Apps");
        Assert.DoesNotContain("Harbour Market", apps);
        // An app row pushes that app's dashboard inside a navigation page.
        s.Do("Navigation[DashboardPage \"Old Town Tours\"]", "tap Old Town Tours");
    }

    [Fact]
    public void ASearchThatFindsNothingSaysSoAndAnUnknownAddressIsIgnored()
    {
        using var s = Session.Start(waitFor: "News & events");
        s.Do("[button Search]", "tap Search");
        // A search that finds nothing shows an alert; answering it returns to the search form.
        s.Do("Nothing was found for these criteria.", "type Search text = zzz", "tap Search");
        s.Do(SearchPage, "answer OK");

        s.Phone.Do("type Search text = festival");
        s.Phone.Do("toggle Location");
        // An address that cannot be resolved does not stop the search. The text still finds
        // results, and an error line is shown with them.
        var results = s.Do("pin 1: Summer festival", "type Address = nowhere", "tap Search");
        Assert.Contains("There was an error.", results);
    }

    [Fact]
    public void ConversationsOpenSendStartByEmailAndChatAboutAnArticle()
    {
        using var s = Session.Start(waitFor: "News & events");
        s.SignIn();
        // The overview shows each conversation with its last message.
        var overview = s.Do("1. Ben Novak | Yes, on Saturday!", "tap Conversations");
        Assert.Contains("2. Festival T-shirt | Yes, in M and L.", overview);

        // Open one and send: stored, and shown again when it is opened anew.
        s.Do("ConversationPage \"Ben Novak\"", "tap Ben Novak");
        // The message editor has an empty label, hence the two spaces in the type command; >
        // sends.
        s.Do("3. Ana Horvat | See you there", "type  = See you there", "tap >");
        // The last message stored in conversation 901 must be the one just sent.
        Assert.Equal("See you there", (string)Messages(s, 901).Last()["Text"]);

        // A new one by e-mail finds the conversation with Ben.
        s.Phone.Do("back");
        s.Do("dialog (prompt)", "tap ic_add_white_28.png");
        // A known e-mail opens the existing conversation with that user, which already holds the
        // message just sent.
        var byEmail = s.Do("ConversationPage \"ben@example.com\"", "answer ben@example.com");
        Assert.Contains("3. Ana Horvat | See you there", byEmail);

        // From an article's toolbar: its conversation is started, then written to.
        s.Do(AppsTests.ShellHome, "back", "back");
        s.Do("Support the animal shelter", "tap News & events");
        s.Do("ic_chat_white_28.png", "tap Support the animal shelter");
        s.Do("ConversationPage \"Support the animal shelter\"", "tap ic_chat_white_28.png");
        s.Do("1. Ana Horvat | How can I help?", "type  = How can I help?", "tap >");
        // Article 103's conversation is fetched from the server. Its Payload is the conversation
        // id, whose only message must be the one just sent.
        var started = JObject.Parse(s.Http.GetStringAsync("/v1/articles/103/conversations?shellAppId=1&userId=1").Result);
        Assert.Equal("How can I help?", (string)Messages(s, (long)started["Payload"]).Single()["Text"]);
    }

    [Fact]
    public void ConversationsNeedASignedInUserAndAKnownRecipient()
    {
        using var s = Session.Start(waitFor: "News & events");
        // Signed out, Conversations shows this alert instead of the list.
        s.Do("Sign in to see your conversations.", "tap Conversations");
        s.Phone.Do("answer OK");

        s.SignIn();
        s.Do("1. Ben Novak", "tap Conversations");
        s.Do("dialog (prompt)", "tap ic_add_white_28.png");
        // An e-mail that matches no user is answered with this message.
        s.Do("No user has this e-mail address.", "answer nobody@example.com");
    }
}
