/*
 * Each test works with the M1 card screens: the tabbed lists of own, sent and received cards, with
 * their search and refresh, the map, a card's detail with its contact actions and articles,
 * sending a card by e-mail, and linking cards through the QR scanner. The Cards helper signs Ana
 * in and opens My cards, and most tests start from it. Marko is the card id that is both linked
 * over HTTP and scanned, and it shows under Received after a link and a refresh. Tests that stop
 * the server after a page has loaded check the error each screen shows on its next request.
 */
namespace CyvaLix.Tests;

/// <summary>M1 cards: the lists, the map, a card's detail, sending and linking a card, and the QR reader.</summary>
public class CardTests
{
    /// <summary>
    /// This card id is used in the link request and in scanned codes, both bare and as the id
    /// parameter of a card URL.
    /// </summary>
    const string Marko = "3c9d7e21-4a6b-4f0e-8d2c-7b1a9e5f6c07";

    /// <summary>Starts the app, signs Ana in and opens her cards from the side menu.</summary>
    static Session Cards()
    {
        var s = Session.Start(waitFor: Session.Home);
        s.SignIn();
        s.Do("M1CardsTabbedPage", "menu", "tap My cards");
        return s;
    }

    [Fact]
    public void TheCardsPageListsMySentAndReceivedCardsSearchesAndRefreshes()
    {
        using var s = Cards();
        // WaitFor is enough here because Cards has already opened the page; the first tab lists
        // Ana's own cards.
        var mine = s.Phone.WaitFor("1. Horvat Design | Ana Horvat");
        Assert.Contains("2. Ana Horvat | Ana Horvat", mine);
        Assert.Contains("1. Ana Horvat", s.Do("[Sent]", "tap Sent"));
        s.Do("1. Ben Novak", "tap Received");

        // A query with no match empties the list, while fisher finds Ben Novak through his
        // company, Novak Fisheries, so the search covers more than the person's name.
        Assert.DoesNotContain("Ben Novak", s.Do("= \"zzz\"", "type Search = zzz"));
        s.Do("1. Ben Novak", "type Search = fisher");

        // A card linked elsewhere shows after a refresh.
        s.Http.PostAsync("/M1Cards/LinkM1CardAndGetIt?shellAppId=1&userId=1&m1CardId=" + Marko, null).Result.EnsureSuccessStatusCode();
        s.Do("2. Marko Kovač", "type Search = ", "refresh");
    }

    [Fact]
    public void WithoutTheServerTheCardsGetTheErrorAlert()
    {
        using var s = Session.Start(waitFor: Session.Home);
        s.SignIn();
        // The server stops after sign-in, so opening My cards is the first request to fail.
        s.Server.StopAsync().GetAwaiter().GetResult();
        s.Do("\"An error occurred\": Please try again.", "menu", "tap My cards");
    }

    [Fact]
    public void TheCardMapOpensACardAndTheDirectionsToItsPlace()
    {
        using var s = Cards();
        // Each tap on the pin opens a sheet: Start navigation opens a geo: URI at the card's
        // coordinates, and Open card goes to the card's detail.
        s.Do("pin 1: Novak Fisheries Ben Novak (43.5075, 16.4413)", "tap Map");
        s.Do("dialog (sheet)", "pin 1");
        s.Do("opened: geo:0,0?q=43.5075", "answer Start navigation");
        s.Do("dialog (sheet)", "pin 1");
        s.Do("M1CardDetailTabbedPage \"Ben Novak\"", "answer Open card");
    }

    [Fact]
    public void ACardsDetailCallsTextsMailsGivesDirectionsAndListsItsArticles()
    {
        using var s = Cards();
        s.Do("M1CardDetailTabbedPage \"Ana Horvat\"", "row 1");
        // The four icon taps run as one step that waits for the last one's maps link; the returned
        // screen also records the call, sms and email actions with the card's number and address.
        var card = s.Do("opened: http://maps.apple.com/?q=Ilica+10%2C+Zagreb",
            "tap phone.png", "tap message.png", "tap email.png", "tap directions.png");
        Assert.Contains("messaging: call +385 1 555 0101", card);
        Assert.Contains("messaging: sms +385 1 555 0101", card);
        Assert.Contains("messaging: email studio@horvat-design.example", card);

        s.Do("1. Summer festival on the waterfront", "tap Articles");
        s.Do("ArticleTabbedPage \"Summer festival on the waterfront\"", "row 1");
    }

    [Fact]
    public void ACardsArticlesWithoutTheServerGetTheErrorMessage()
    {
        using var s = Cards();
        s.Do("M1CardDetailTabbedPage \"Ana Horvat\"", "row 1");
        // The server is stopped after the detail page has loaded, so only the Articles tab's
        // request fails.
        s.Server.StopAsync().GetAwaiter().GetResult();
        s.Do("shown: The data could not be loaded.", "tap Articles");
    }

    [Fact]
    public void AnIndividualCardIsSentByEmailAndShowsAmongTheSentCards()
    {
        using var s = Cards();
        // Row 1, Ana's business card, has no Send by e-mail action, while row 2, her individual
        // card, does.
        Assert.DoesNotContain("Send by e-mail", s.Do("M1CardDetailTabbedPage \"Ana Horvat\"", "row 1"));
        s.Do("Toolbar: [Link card]", "back");
        s.Do("Toolbar: [Send by e-mail]", "row 2");
        // Cancel on the language sheet sends nothing.
        s.Do("dialog (prompt)", "tap Send by e-mail");
        s.Do("dialog (sheet)", "answer ben@example.com");
        s.Phone.Do("cancel");
        s.Do("dialog (prompt)", "tap Send by e-mail");
        s.Do("dialog (sheet)", "answer ben@example.com");
        // Choosing a language in the sheet sends the card.
        s.Do("shown: Sent.", "answer German");

        s.Do("Toolbar: [Link card]", "back");
        // Before this, Sent held one Ana Horvat row; after the refresh the new send is row 2 and
        // there is no row 3, so exactly one send was stored.
        Assert.DoesNotContain("3. Ana Horvat", s.Do("2. Ana Horvat", "tap Sent", "refresh"));
    }

    [Fact]
    public void SendingACardToAnEmptyOrRefusedAddressGetsItsMessage()
    {
        using var s = Cards();
        s.Do("Toolbar: [Send by e-mail]", "row 2");
        s.Do("dialog (prompt)", "tap Send by e-mail");
        // An empty address is refused before the language sheet is shown.
        s.Do("shown: The e-mail address is not valid.", "answer ");

        s.Do("dialog (prompt)", "tap Send by e-mail");
        // An address without a domain gets through to the language sheet, and the send fails only
        // afterwards.
        s.Do("dialog (sheet)", "answer ben");
        s.Do("shown: Sending failed.", "answer English");
    }

    [Fact]
    public void ScanningACardsCodeLinksItToMyCards()
    {
        using var s = Cards();
        s.Do("ZXingScannerPage", "tap Link card");
        // Scanning a bare card id opens that card and then reports Linked; after a refresh the
        // Received tab shows it as row 2.
        s.Do("M1CardDetailTabbedPage \"Marko Kovač\"", "scan " + Marko);
        s.Phone.WaitFor("shown: Linked.");
        s.Do("2. Marko Kovač", "back", "tap Received", "refresh");
    }

    [Fact]
    public void LinkingACardWithoutSigningInFails()
    {
        using var s = Session.Start(waitFor: Session.Home);
        s.Do("ZXingScannerPage", "menu", "tap Scan a code");
        // A guest's scan reaches the link step and fails there.
        s.Do("shown: Linking failed.", "scan " + Marko);
    }

    [Fact]
    public void TheQrReaderRunsCodesLinksCardsAndOpensLinks()
    {
        using var s = Session.Start(waitFor: Session.Home);
        s.SignIn();
        s.Do("ZXingScannerPage", "menu", "tap Scan a code");
        // A run-qr-code link opens the article returned for its action, a card link opens that
        // card, and any other URL is opened outside the app without leaving a loading mask.
        s.Do("ArticleTabbedPage \"Summer festival on the waterfront\"", "scan https://portal.example/m1controlpanel/pages/run-qr-code.aspx?action=51343002");
        s.Do("ZXingScannerPage", "back", "menu", "tap Scan a code");
        s.Do("M1CardDetailTabbedPage \"Marko Kovač\"", "scan https://portal.example/card?id=" + Marko);
        s.Do("ZXingScannerPage", "back", "menu", "tap Scan a code");
        Assert.DoesNotContain("loading:", s.Do("opened: https://www.example.org/page", "scan https://www.example.org/page"));

        // A run code the server cannot answer leaves no loading mask.
        s.Server.StopAsync().GetAwaiter().GetResult();
        s.Do("ZXingScannerPage", "menu", "tap Scan a code");
        // After the failed run code the home page must come back; SpinUntil then polls for up to
        // 5000 ms for the mask to go and fails the test if it does not.
        s.Do(Session.Home, "scan https://portal.example/m1controlpanel/pages/run-qr-code.aspx?action=51343002");
        Assert.True(SpinWait.SpinUntil(() => !s.Phone.Screen().Contains("loading:"), 5000));
    }

    [Fact]
    public void TheQrReaderTellsWhenACodeIsNotItsOwn()
    {
        using var s = Session.Start(waitFor: Session.Home);
        s.Do("ZXingScannerPage", "menu", "tap Scan a code");
        // Text that is not a link is not the app's own code, and a card URL with no id has nothing
        // to link.
        s.Do("shown: This code does not belong to this app.", "scan hello world");
        s.Do("ZXingScannerPage", "menu", "tap Scan a code");
        s.Do("shown: This code holds nothing to link.", "scan https://portal.example/card");
    }
}
