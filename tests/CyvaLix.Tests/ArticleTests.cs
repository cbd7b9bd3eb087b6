/*
 * Each test opens the News & events list through Start, optionally signing in first, then
 * exercises one part of the article screens: the tabbed view and its content, favourites and
 * ratings for signed-in users and guests, the gallery carousel, the map's shapes and pin actions,
 * related items, quiz answers, and the editor for writing and changing an article. Several tests
 * leave a page and open it again, so the check sees what came back from the server rather than
 * state still held by the phone.
 */
namespace CyvaLix.Tests;

/// <summary>Articles: the view and its tabs, favourites, ratings, gallery, map, related items, questions, writing and editing.</summary>
public class ArticleTests
{
    const string Festival = "ArticleTabbedPage \"Summer festival on the waterfront\"";

    /// <summary>
    /// With no email the session stays a guest, so the guest-only alerts can be checked.
    /// </summary>
    static Session Start(string email = null, string password = null)
    {
        var s = Session.Start(waitFor: "News & events");
        if (email != null)
            s.SignIn(email, password);
        s.Do("Support the animal shelter", "tap News & events");
        return s;
    }

    [Fact]
    public void AnArticleShowsItsTabsAndItsPriceOrDonationPart()
    {
        using var s = Start();
        var view = s.Do(Festival, "tap Summer festival");
        // The square brackets mark the selected tab, so the view opens on Article; the image is
        // the article's main picture and the web: line is its rendered body.
        Assert.Contains("Tabs: [Article] | Gallery | Map | Calendar | Related | Quiz", view);
        Assert.Contains("[image https://media.example/cyvalix/articles/festival.jpg]", view);
        Assert.Contains("Ana Horvat", view);
        Assert.Contains("rating = 4 of 5", view);
        Assert.Contains("web: Summer festival Three days of music", view);
        // The festival neither sells nor takes donations, so it has no button, while the T-shirt
        // shows Buy and the shelter shows Donate.
        Assert.DoesNotContain("[button", view);

        var shirt = s.Do("[button Buy]", "back", "tap Festival T-shirt");
        Assert.Contains("Price: 15 eur", shirt);
        Assert.Contains("In stock: 20 kom", shirt);
        s.Do("[button Donate]", "back", "tap Support the animal shelter");
    }

    [Fact]
    public void AFavouriteIsStoredAndSeenAgainAfterAReload()
    {
        using var s = Start("ben@example.com", "secret2");
        s.Do("(tap) [image markempty.png]", "tap Summer festival");
        s.Do("(tap) [image markinuse.png]", "tap markempty.png");
        // Going back, the list row shows the marked icon too, and reopening the article shows the
        // mark still set.
        s.Do("waterfront | [image markinuse.png]", "back");
        Assert.Contains("(tap) [image markinuse.png]", s.Do(Festival, "tap Summer festival"));

        // Clearing is checked the same way: the empty mark must survive a back and a reopen.
        s.Do("(tap) [image markempty.png]", "tap markinuse.png");
        Assert.Contains("(tap) [image markempty.png]", s.Do(Festival, "back", "tap Summer festival"));
    }

    [Fact]
    public void ARatingIsStoredAndShown()
    {
        using var s = Start("ben@example.com", "secret2");
        s.Do("rating = 0 of 5", "tap Festival T-shirt");
        // The stars send the rating behind a loading mask; the reload waits for it to go.
        s.Phone.Do("rate 3");
        // Polls every 50 ms for at most 15 seconds; if the mask is still there afterwards the test
        // carries on and the reopen assertion decides.
        for (var until = DateTime.UtcNow.AddSeconds(15); s.Phone.Screen().Contains("loading:") && DateTime.UtcNow < until;)
            Thread.Sleep(50);
        // Reopening reads the rating from the server, so 3 of 5 here shows that the rate request
        // was stored, replacing the 0 seen before.
        Assert.Contains("rating = 3 of 5", s.Do("ArticleTabbedPage \"Festival T-shirt\"", "back", "tap Festival T-shirt"));
    }

    [Fact]
    public void NotSignedInFavouriteAndRatingGetTheSignInMessage()
    {
        using var s = Start();
        s.Do(Festival, "tap Summer festival");
        // A guest's tap on the mark gets its own alert, while rating gets a different, broader
        // message.
        s.Do("dialog (alert): Please sign in to mark an article as a favourite. [OK]", "tap markempty.png");
        s.Phone.Do("answer OK");
        s.Do("dialog (alert): Please sign in to rate articles or mark them as favourites. [OK]", "rate 2");
        // After OK the rating falls back to the article's 4 of 5 and the mark stays empty, so
        // neither change was applied.
        s.Do("rating = 4 of 5", "answer OK");
        Assert.Contains("(tap) [image markempty.png]", s.Phone.Screen());
    }

    [Fact]
    public void TheGalleryOpensATappedImageFullScreen()
    {
        using var s = Start();
        s.Do(Festival, "tap Summer festival");
        var gallery = s.Do("festival-stage-thumb.jpg", "tap Gallery");
        Assert.Contains("(tap) [image https://media.example/cyvalix/articles/festival-food-thumb.jpg]", gallery);

        // Tapping the second thumbnail opens the carousel at item 2 of 3, showing the full-size
        // image and its caption; a left swipe moves to another item's caption.
        var carousel = s.Do("carousel: item 2 of 3", "tap festival-food-thumb.jpg");
        Assert.Contains("web: [image https://media.example/cyvalix/articles/festival-food.jpg]", carousel);
        Assert.Contains("Food stalls", carousel);
        s.Do("Last year's highlights", "swipe left");
    }

    [Fact]
    public void TheArticleMapShowsShapesAndPinsWithTheirActions()
    {
        using var s = Start();
        s.Do(Festival, "tap Summer festival");
        // Pins and shapes are listed as latitude and longitude pairs. The festival's own pin is
        // number 3 and is also the first point of the line and the centre of the 300 m circle.
        var map = s.Do("pin 1: Main stage (45.8129, 15.977)", "tap Map");
        Assert.Contains("pin 3: Summer festival on the waterfront (45.8131, 15.9775)", map);
        Assert.Contains("line: (45.8131, 15.9775) - (45.812, 15.979) - (45.8105, 15.98)", map);
        Assert.Contains("area: (45.814, 15.976) - (45.814, 15.9785)", map);
        Assert.Contains("circle: (45.8131, 15.9775) radius 300 m", map);

        // Pin 1 opens a maps search on its coordinates straight away, while pin 2 belongs to an
        // article and shows a sheet whose Open article choice leads to the T-shirt.
        s.Do("opened: https://www.google.com/maps/search/?api=1&query=45.8129,15.977", "pin 1");
        s.Do("[Open article] [Start navigation] [Cancel]", "pin 2");
        s.Do("ArticleTabbedPage \"Festival T-shirt\"", "answer Open article");
    }

    [Fact]
    public void RelatedItemsOpenTheirPages()
    {
        using var s = Start();
        s.Do(Festival, "tap Summer festival");
        s.Do("1. Festival T-shirt", "tap Related");
        s.Do("ArticleTabbedPage \"Festival T-shirt\"", "tap Festival T-shirt");
    }

    [Fact]
    public void AnAnswerIsStoredWithItsCountAndShowsWhoChoseIt()
    {
        using var s = Start("ana@example.com", "secret1");
        s.Do(Festival, "tap Summer festival");
        s.Do("2. Which stage do you like best?", "tap Quiz");
        // The number after each choice counts its answers. Once Ana picks Friday it reads 1 and a
        // > appears, which lists who chose it; going back twice and reopening the question shows
        // that the count came from the server.
        s.Do("1. Friday (0)", "tap Which festival day");
        s.Do("1. Friday (1) | >", "tap Friday");

        s.Do("1. Ana Horvat | Friday (1)", "tap >");
        s.Do("1. Friday (1) | >", "back", "back", "tap Which festival day");
    }

    [Fact]
    public void NotSignedInAnAnswerGetsTheServersMessage()
    {
        using var s = Start();
        s.Do(Festival, "tap Summer festival");
        s.Do("Which festival day", "tap Quiz");
        s.Do("1. Friday (0)", "tap Which festival day");
        // A guest's answer still goes to the server, and the server's refusal text is shown in an
        // alert titled with the generic error.
        s.Do("dialog (alert) \"There was an error.\": Sign in to answer questions. [OK]", "tap Friday");
    }

    [Fact]
    public void AnArticleIsWrittenAndEditedAndTheMenuShowsIt()
    {
        // A few bytes written to the temp folder give the photo action a file to hand to the
        // picker; the test checks only that an upload URL under /files/ comes back.
        var photo = Path.Combine(Path.GetTempPath(), "cyvalix-article-photo.jpg");
        File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 });
        using var s = Start("ana@example.com", "secret1");

        s.Do("Chosen location: No location chosen", "tap Add article");
        // The position action sets the phone's location before the toggle, so Use current location
        // fills in 45.1, 15.2, shown with six decimals.
        s.Do("[Use current location] [Cancel]", "type Title = Harbour concert", "position 45.1 15.2", "toggle Has a location");
        s.Do("Coordinates: 45.100000, 15.200000", "answer Use current location");
        // The photo action readies the file before the picker opens; choosing it uploads the file,
        // and the preview switches to a server URL under BaseUrl/files/.
        s.Do("[Choose from gallery]", "tap Add_image.png", "photo " + photo);
        s.Do("(tap) [image " + s.BaseUrl + "/files/", "answer Choose from gallery");
        s.Do("editor  = \"<p>Concert on the pier.</p>\"", "tap Text", "type = <p>Concert on the pier.</p>");
        s.Do("[Choose from gallery]", "tap Gallery", "photo " + photo, "tap Add image");
        // Adding a gallery image prompts for a caption, and the answer becomes the gallery's first
        // row.
        s.Do("dialog (prompt)", "answer Choose from gallery");
        s.Do("1. Stage view", "answer Stage view");
        // After Save, the News & events list gains the new article as its fifth row.
        s.Do("5. Harbour concert", "tap Save");

        // Read back from the server: the body, the main picture and the uploaded gallery photo.
        var view = s.Do("web: Concert on the pier.", "tap Harbour concert");
        Assert.Contains("[image " + s.BaseUrl + "/files/", view);
        Assert.Contains("(tap) [image " + s.BaseUrl + "/files/", s.Do("Tabs: Article | [Gallery]", "tap Gallery"));

        // Edit: the location turned off and back on offers the previous one; the picture is removed.
        s.Do("Chosen location: Address:", "tap Edit");
        s.Do("Chosen location: No location chosen", "toggle Has a location");
        // Turning the location off and on again now also offers the previous location, and
        // choosing it restores 45.1, 15.2.
        s.Do("[Use current location] [Use previous location]", "toggle Has a location");
        s.Do("Coordinates: 45.100000, 15.200000", "answer Use previous location");
        // Tapping the uploaded picture offers removal, which puts the Add_image placeholder back.
        s.Do("[Remove photo]", "tap " + s.BaseUrl + "/files/");
        s.Do("(tap) [image Add_image.png]", "answer Remove photo");
        // Save leaves the editor for the article view, and going back shows the renamed fifth row.
        s.Do("Toolbar: [ic_homeapp_white_28.png] [Edit]", "type Title = Harbour concert at dusk", "tap Save");
        s.Do("5. Harbour concert at dusk", "back");
    }

    [Fact]
    public void NotSignedInAPhotoPickerCancelledAndASaveGetTheErrorImage()
    {
        using var s = Start();
        s.Do("Chosen location", "tap Add article");
        // An empty photo path leaves the picker with no file, so choosing from the gallery ends
        // with the error image and no caption row.
        s.Do("[Choose from gallery]", "tap Gallery", "photo ", "tap Add image");
        s.Do("shown: There was an error.", "answer Choose from gallery");
        // The two-space prefix matches a numbered gallery row, so this confirms that no row 1 was
        // added.
        Assert.DoesNotContain("  1. ", s.Phone.Screen());

        // The server refuses an article from a user who is not signed in: the editor stays.
        var refused = s.Do("shown: There was an error.", "tap Save");
        Assert.Contains("ArticleEditTabbedPage", refused);
    }
}
