// Stand-in for the app's backend API server and its card billing service (Stripe): cart
// checkout and charge, card tokens (POST /v1/tokens), the test-only billing switch, auctions.
using CyvaLix.DataObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server;

public partial class Api
{
    void MapCommerce()
    {
        Map("POST", "/Cart/AddToCartAndCheckout", (r, body) =>
        {
            var userId = Int(r, "userId");
            var dto = Body<CartItemDto>(body);
            var a = dto == null ? null : S.Article(dto.ItemId);
            if (a == null || !Visible(a, userId))
                return Fail("Article not found.");
            var t = new TransactionRecord { Id = S.NextId(), UserId = userId, ArticleId = a.Id, Type = dto.CartItemType };
            if (dto.CartItemType == CartItemType.Donation)
            {
                if (!a.AllowDonations)
                    return Fail("This article takes no donations.");
                if (dto.Amount <= 0)
                    return Fail("Enter an amount above zero.");
                t.Total = (long)Math.Round(dto.Amount * 100);
                t.Currency = dto.Currency ?? a.Currency ?? "usd";
            }
            else
            {
                var error = !a.AllowPurchase ? "This article is not for sale."
                    : dto.Quantity <= 0 ? "Enter a quantity above zero."
                    : !a.PartialItemsCanBeBought && dto.Quantity != Math.Floor(dto.Quantity) ? "This article is sold in whole pieces only."
                    : NotInStock(a, dto.Quantity);
                if (error != null)
                    return Fail(error);
                t.Quantity = dto.Quantity;
                t.Total = (long)Math.Round(a.Price * dto.Quantity * 100);
                t.Currency = a.Currency ?? "usd";
            }
            S.Transactions.Add(t);
            return Ok(Details(t));
        });

        // Charges the user's latest open checkout of the total and currency sent with the card
        // token; declined unless the billing stand-in was switched to pay.
        Map("POST", "/Cart/ChargeCartContents", (r, body) =>
        {
            var sent = Body<TransactionDetails>(body);
            var t = S.Transactions.LastOrDefault(x => x.UserId == Int(r, "userId") && !x.Paid
                && x.Total == sent?.TotalPriceInSmallestCurrencyUnit && x.Currency == sent?.Currency);
            if (t == null)
                return Fail("There is nothing to pay.");
            var result = Details(t);
            result.TokenId = sent?.TokenId;
            var a = S.Article(t.ArticleId);
            var failure = sent?.TokenId == null || !S.Tokens.Remove(sent.TokenId) ? "The card token is not valid."
                : !S.BillingPays ? "Your card was declined."
                : t.Type == CartItemType.Regular ? NotInStock(a, t.Quantity) : null;
            result.TransactionCompletedSuccesfully = failure == null;
            result.FailureMessage = failure;
            if (failure == null)
            {
                t.Paid = true;
                if (t.Type == CartItemType.Regular && a.QuantityAvailableForPurchase.HasValue)
                    a.QuantityAvailableForPurchase -= (int)Math.Ceiling(t.Quantity);
            }
            return Ok(result);
        });

        // Billing stand-in: Stripe's card token call (form-encoded card[...] fields).
        Map("POST", "/v1/tokens", (r, _) =>
        {
            // Stripe refuses a request that carries no API key, but this stub reads only the form
            // and never looks at a key or an Authorization header.
            var f = r.HasFormContentType ? r.Form : null;
            var number = ((string)f?["card[number]"] ?? "").Replace(" ", "");
            // This stub refuses only an empty number or one with a non-digit character. Stripe
            // also rejects a number that fails the Luhn checksum or has the wrong length.
            if (number.Length == 0 || !number.All(char.IsDigit))
                return JsonText(new { error = new { type = "card_error", code = "incorrect_number", param = "number", message = "Your card number is incorrect." } }, Plain, 402);
            var id = "tok_" + Guid.NewGuid().ToString("N").Substring(0, 24);
            S.Tokens.Add(id);
            // A missing or unreadable expiry month or year becomes 0 here, and the token is still
            // issued. Stripe rejects a request whose expiry is missing or invalid.
            int.TryParse(f["card[exp_month]"], out var expMonth);
            int.TryParse(f["card[exp_year]"], out var expYear);
            // Country is always "US" and funding always "credit", and the brand comes from the
            // first digit alone, so any number starting with 3 is reported as American Express.
            // Stripe derives all three from the card itself and tells Diners Club and JCB apart
            // from American Express.
            return JsonText(new
            {
                id,
                @object = "token",
                card = new
                {
                    id = "card_" + Guid.NewGuid().ToString("N").Substring(0, 24),
                    @object = "card",
                    brand = number[0] == '4' ? "Visa" : number[0] == '5' ? "MasterCard" : number[0] == '3' ? "American Express" : "Unknown",
                    country = "US",
                    exp_month = expMonth,
                    exp_year = expYear,
                    funding = "credit",
                    last4 = number.Length >= 4 ? number.Substring(number.Length - 4) : number,
                    name = (string)f["card[name]"],
                },
                client_ip = (string)null,
                created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                livemode = false,
                type = "card",
                used = false,
            }, Plain);
        });

        // Test-only: switches the billing stand-in to pay (true) or decline (false).
        Map("POST", "/standin/billing", (r, _) =>
        {
            var pay = Bool(r, "pay");
            if (pay == null)
                return Results.Text("pay=true or pay=false is needed.", statusCode: 400);
            S.BillingPays = pay.Value;
            return JsonText(new { pay = S.BillingPays });
        });

        Get("/Auctions", r =>
        {
            var userId = Int(r, "userId");
            if (!r.Query.ContainsKey("auctionId"))
                return JsonText(S.Auctions.Select(a => AuctionView(a, userId)).ToList(), Plain);
            var auction = S.Auctions.FirstOrDefault(a => a.Id == GuidOf(r, "auctionId"));
            return auction == null ? Results.NotFound() : JsonText(AuctionView(auction, userId), Plain);
        });

        Map("POST", "/Bids", (r, body) => Offer(body, bid: true));
        Map("POST", "/Donations", (r, body) => Offer(body, bid: false));

        Map("PUT", "/AuctionUsers", (r, _) =>
        {
            var u = S.User(Int(r, "userId"));
            var auction = S.Auctions.FirstOrDefault(a => a.Id == GuidOf(r, "auctionId"));
            if (u == null)
                return Results.Text("Sign in to keep favourites.", statusCode: 401);
            if (auction == null)
                return Results.NotFound();
            SetMember(auction.FavoriteUserIds, u.Id, Bool(r, "favoriteAuction") == true);
            return Results.Ok();
        });
    }

    static string NotInStock(ArticleRecord a, double quantity) =>
        a.LimitedQuantityAvailableForPurchase && (a.QuantityAvailableForPurchase ?? 0) < quantity
            ? $"Only {a.QuantityAvailableForPurchase ?? 0} left in stock."
            : null;

    static TransactionDetails Details(TransactionRecord t) => new()
    {
        Currency = t.Currency,
        TotalPriceInSmallestCurrencyUnit = t.Total,
        PriceDivider = 100,
    };

    /// <summary>
    /// A bid or donation; the body is the app's NewBid: { "AuctionId": Guid, "Amount": number,
    /// "UserId": int } (names matched without regard to case).
    /// </summary>
    IResult Offer(string body, bool bid)
    {
        JObject o;
        try
        {
            o = JObject.Parse(body ?? "");
        }
        catch (JsonException)
        {
            return Results.Text("The offer is not readable.", statusCode: 400);
        }
        var auctionId = o.GetValue("AuctionId", StringComparison.OrdinalIgnoreCase)?.ToObject<Guid?>();
        var amount = o.GetValue("Amount", StringComparison.OrdinalIgnoreCase)?.ToObject<double?>() ?? 0;
        var u = S.User(o.GetValue("UserId", StringComparison.OrdinalIgnoreCase)?.ToObject<int?>() ?? 0);
        var auction = S.Auctions.FirstOrDefault(a => a.Id == auctionId);
        if (u == null)
            return Results.Text("Sign in to bid or donate.", statusCode: 401);
        if (auction == null)
            return Results.NotFound();
        if (auction.EndsAt <= DateTimeOffset.UtcNow)
            return Results.Text("The auction has ended.", statusCode: 400);
        if (bid)
        {
            var minimum = auction.Bids.Any() ? Math.Max(auction.Bids.Max(b => b.Amount) + auction.BidStep, auction.MinimumBid) : auction.MinimumBid;
            if (amount < minimum)
                return Results.Text($"The bid must be at least {minimum:F2}.", statusCode: 400);
            auction.Bids.Add(new BidRecord { UserId = u.Id, Amount = amount, At = DateTimeOffset.UtcNow });
        }
        else
        {
            if (amount <= 0)
                return Results.Text("The donation must be above zero.", statusCode: 400);
            auction.Donations.Add(new BidRecord { UserId = u.Id, Amount = amount, At = DateTimeOffset.UtcNow });
        }
        return Results.Ok();
    }

    /// <summary>The auction in the app's AuctionDto shape, for this user.</summary>
    object AuctionView(AuctionRecord a, int userId)
    {
        var last = a.Bids.OrderBy(b => b.At).LastOrDefault();
        return new
        {
            a.Id,
            a.Title,
            a.MinimumBid,
            CurrentBid = a.Bids.Select(b => b.Amount).DefaultIfEmpty(0).Max(),
            a.EndsAt,
            a.EstimatedValue,
            ActiveBids = a.Bids.Count,
            a.BidStep,
            MyLastBid = a.Bids.Where(b => userId != 0 && b.UserId == userId).OrderBy(b => b.At).Select(b => b.Amount).LastOrDefault(),
            LastBidder = last == null ? null : S.User(last.UserId)?.Username,
            a.ImageUrl,
            a.Latitude,
            a.Longitude,
            a.Address,
            a.Supporting,
            a.Description,
            a.AdditionalDetails,
            a.Legal,
            a.Shipping,
            FavoriteAuction = userId != 0 && a.FavoriteUserIds.Contains(userId),
            Donations = a.Donations.Select(d => new { d.Amount, Detail = S.User(d.UserId)?.Username, DonatedAt = d.At }).ToList(),
            Bids = a.Bids.Select(b => new { b.Amount, Detail = S.User(b.UserId)?.Username, BidAt = b.At }).ToList(),
        };
    }
}
