/*
 * Purchases and donations go from an article through the server's checkout to a card payment, and
 * the charity auction takes bids and donations. OpenTShirt, PayByCard and OpenShirtAuction are
 * shared steps; PayByCard starts on the payment method page and returns the screen that shows the
 * outcome. A payment succeeds only in the tests that first post to /standin/billing?pay=true; the
 * first test skips that post and gets a decline. Totals are checked against what the server
 * computed, and stock and auction figures are read again after reopening to show that they were
 * stored.
 */
namespace CyvaLix.Tests;

/// <summary>Buying and donating by card (billing stand-in) and the charity auctions.</summary>
public class CommerceTests
{
    static void OpenTShirt(Session s)
    {
        s.Do("Festival T-shirt", "tap News & events");
        s.Do("[button Buy]", "tap Festival T-shirt");
    }

    /// <summary>From the payment method page: enters a card and pays.</summary>
    static string PayByCard(Session s, string waitFor)
    {
        s.Do("Card number", "tap Credit card");
        return s.Do(waitFor, "type Name on card = Ana Horvat", "type Card number = 4242424242424242",
            "pick / = 2030", "type CVV = 123", "tap Pay");
    }

    static void OpenShirtAuction(Session s)
    {
        s.Do("Weekend in Dubrovnik", "tap Charity auctions");
        s.Do("[button BID]", "tap Signed football shirt");
    }

    [Fact]
    public void BuyingPartOfAnArticleByCardIsDeclinedByTheBillingStandIn()
    {
        using var s = Session.Start(waitFor: "Connections");
        s.Do("Harbour Market", "tap Connections");
        s.Do("Market stalls", "tap Harbour Market");
        s.Do("Fresh fish by weight", "tap Market stalls");
        s.Do("[button Buy]", "tap Fresh fish by weight");

        // 1.5 kg at 12.50: the server's total.
        s.Do("Amount eur 18.75", "type Quantity = 1.5", "tap Buy");
        var status = PayByCard(s, "The payment was not successful.");
        Assert.Contains("Your card was declined.", status);
    }

    [Fact]
    public void BuyingWhenTheBillingPaysCompletesAndLowersTheStock()
    {
        using var s = Session.Start(waitFor: "News & events");
        OpenTShirt(s);
        Assert.Contains("In stock: 20 kom", s.Phone.Screen());
        // Two shirts at 15 each give 30.00.
        s.Do("Amount eur 30.00", "type Quantity = 2", "tap Buy");
        // A later open checkout of another total is not the one charged.
        s.Http.PostAsync("/Cart/AddToCartAndCheckout?userId=0", new StringContent("{\"ItemId\":103,\"Amount\":5,\"CartItemType\":\"Donation\"}")).Result.EnsureSuccessStatusCode();

        // Billing is set to pay, and the status must still show the shirt order's 30.00 rather
        // than the later 5 donation.
        s.Http.PostAsync("/standin/billing?pay=true", null).Result.EnsureSuccessStatusCode();
        var status = PayByCard(s, "The payment was successful.");
        Assert.Contains("eur 30.00", status);

        // Back pops past the payment pages to the article; opened again, it shows the new stock.
        s.Do("[button Buy]", "tap Back");
        Assert.DoesNotContain("Payment", s.Phone.Screen());
        s.Do("Festival T-shirt", "back");
        // The 20 in stock minus the 2 bought leaves 18.
        s.Do("In stock: 18 kom", "tap Festival T-shirt");
    }

    [Fact]
    public void BuyingMistakesGetTheirAlerts()
    {
        using var s = Session.Start(waitFor: "News & events");
        OpenTShirt(s);
        s.Do("Please enter the quantity.", "type Quantity = ", "tap Buy");
        s.Do("The quantity must be a number.", "answer OK", "type Quantity = abc", "tap Buy");
        // Only whole numbers are accepted: 2.5 is refused as not whole, and 2,5 with a comma is
        // not read as a number at all.
        s.Do("The quantity must be a whole number.", "answer OK", "type Quantity = 2.5", "tap Buy");
        s.Do("The quantity must be a number.", "answer OK", "type Quantity = 2,5", "tap Buy");
        // More than the 20 in stock: the server refuses the checkout.
        s.Do("An error occurred", "answer OK", "type Quantity = 25", "tap Buy");

        // A valid quantity of 1 moves on to the payment method page, where the card number is
        // checked first for being empty and then for its format.
        s.Do("Payment method", "answer OK", "type Quantity = 1", "tap Buy");
        s.Do("Card number", "tap Credit card");
        s.Do("Please enter the card number.", "tap Pay");
        s.Do("The card number is not valid.", "answer OK", "type Card number = 4242x", "tap Pay");
    }

    [Fact]
    public void DonatingToAnArticleGoesThroughCheckoutAndCardPayment()
    {
        using var s = Session.Start(waitFor: "News & events");
        s.Do("Support the animal shelter", "tap News & events");
        s.Do("[button Donate]", "tap Support the animal shelter");
        // The shelter takes donations in dollars, so 12.5 shows as usd 12.50 at checkout.
        s.Do("Amount usd 12.50", "type Donation amount = 12.5", "tap Donate");

        s.Http.PostAsync("/standin/billing?pay=true", null).Result.EnsureSuccessStatusCode();
        var status = PayByCard(s, "The payment was successful.");
        Assert.Contains("usd 12.50", status);
    }

    [Fact]
    public void DonationMistakesGetTheirAlerts()
    {
        using var s = Session.Start(waitFor: "News & events");
        // Adds a donation article in euros under parent menu 11 through the server as user 1; the
        // reply must contain true before the UI is used.
        var added = s.Http.PostAsync("/Articles/AddArticle?userId=1", new StringContent(
            "{\"ParentMenuId\":11,\"Title\":\"Library books\",\"AllowDonations\":true,\"Currency\":\"eur\"}", System.Text.Encoding.UTF8, "application/json")).Result;
        Assert.Contains("true", added.Content.ReadAsStringAsync().Result);
        s.Do("Support the animal shelter", "tap News & events");
        s.Do("[button Donate]", "tap Support the animal shelter");
        s.Do("Please enter the donation amount.", "type Donation amount = ", "tap Donate");
        s.Do("The donation amount must be a number.", "answer OK", "type Donation amount = ten", "tap Donate");
        // The donation amount also refuses a comma decimal.
        s.Do("The donation amount must be a number.", "answer OK", "type Donation amount = 12,5", "tap Donate");

        // An article that takes donations in euros sends its own currency to the checkout.
        s.Do("Library books", "answer OK", "back");
        s.Do("[button Donate]", "tap Library books");
        // The same 12.5 now shows as eur 12.50 because this article's currency is sent to the
        // checkout.
        s.Do("Amount eur 12.50", "type Donation amount = 12.5", "tap Donate");
    }

    [Fact]
    public void AuctionsShowTheirTabsAndStoreBidsAndDonations()
    {
        using var s = Session.Start(waitFor: "Charity auctions");
        s.SignIn();
        var list = s.Do("Weekend in Dubrovnik", "tap Charity auctions");
        Assert.Contains("Signed football shirt | 2 days left", list);

        var auction = s.Do("[button BID]", "tap Signed football shirt");
        // The screen text joins each label to its value with a newline.
        Assert.Contains("Current Bid\n$60.00", auction);
        Assert.Contains("Time left to bid\n2 days left", auction);
        s.Do("Match shirt signed by the whole team.", "tap Info");
        s.Do("$60.00 | ben", "tap Bids");
        s.Do("Total: $10.00", "tap Donations");

        // The minimum is 65.00, which is 5 above the current bid of 60.00; a bid of 70 is
        // accepted.
        s.Do("The minimum bid is 65.00.", "tap Auction", "tap BID");
        s.Do("Your bid has been placed.", "answer 70");
        s.Do("Enter the amount you want to donate.", "tap DONATE");
        // Donations totalled 10.00 before, so this 15 should read as 25.00 after the reload.
        s.Do("Thank you for your donation.", "answer 15");

        // Opened again from the menu item, the auction comes fresh from the server.
        s.Do("Weekend in Dubrovnik", "back");
        s.Do(Session.Home, "back");
        s.Do("Weekend in Dubrovnik", "tap Charity auctions");
        auction = s.Do("[button BID]", "tap Signed football shirt");
        // The reopened auction shows 70.00 as both the current bid and Ana's last bid, with ana as
        // the last bidder.
        Assert.Contains("Current Bid\n$70.00", auction);
        Assert.Contains("My last bid\n$70.00", auction);
        Assert.Contains("Last bidder\nana", auction);
        s.Do("Total: $25.00", "tap Donations");
    }

    [Fact]
    public void AuctionMistakesGetTheirMessages()
    {
        using var s = Session.Start(waitFor: "Charity auctions");
        OpenShirtAuction(s);
        // A guest's bid gets the sign-in message; the test then returns to the home page so the
        // auction is opened again by a signed-in user.
        s.Do("Please sign in to place a bid.", "tap BID");
        s.Do("Weekend in Dubrovnik", "answer OK", "back");
        s.Do(Session.Home, "back");

        s.SignIn();
        OpenShirtAuction(s);
        s.Do("The minimum bid is 65.00.", "tap BID");
        // An empty amount, an amount below the 65.00 minimum and a zero donation are each refused.
        s.Do("Please enter an amount.", "answer ");
        s.Do("The minimum bid is 65.00.", "tap BID");
        s.Do("The amount must be at least 65.00", "answer 60");
        s.Do("Enter the amount you want to donate.", "tap DONATE");
        s.Do("The amount cannot be zero.", "answer 0");
        // Active Bids still reads 1, so none of the refused entries added a bid.
        Assert.Contains("Active Bids\n1", s.Phone.Screen());

        // With the server gone, a bid and a donation end with the error and no loading mask.
        s.Server.StopAsync().GetAwaiter().GetResult();
        s.Do("The minimum bid is 65.00.", "tap BID");
        Assert.DoesNotContain("loading:", s.Do("There was an error.", "answer 70"));
        s.Do("Enter the amount you want to donate.", "tap DONATE");
        Assert.DoesNotContain("loading:", s.Do("There was an error.", "answer 15"));
    }
}
