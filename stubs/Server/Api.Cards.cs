// Stand-in for the app's backend API server: business cards (held, sent, received, linked by
// their Guid) and conversations.
using CyvaLix.DataObjects;

namespace Server;

public partial class Api
{
    void MapCards()
    {
        Get("/M1Cards", r =>
        {
            var userId = Int(r, "userId");
            return Ok(S.Cards.Where(c => userId != 0 && c.UserId == userId).Select(c => (Item)Copy<M1Card>(c)).ToList());
        });

        Map("POST", "/M1Cards", (r, _) =>
        {
            var card = Link(Int(r, "userId"), GuidOf(r, "m1CardId"), out var error);
            return card == null ? Fail(error) : Ok(card.Id);
        });

        Map("POST", "/M1Cards/LinkM1CardAndGetIt", (r, _) =>
        {
            var card = Link(Int(r, "userId"), GuidOf(r, "m1CardId"), out var error);
            return card == null ? Fail(error) : Ok(Copy<M1Card>(card));
        });

        Map("POST", "/M1Cards/SendM1CardThroughEmail", (r, _) =>
        {
            var u = S.User(Int(r, "userId"));
            var card = S.Cards.FirstOrDefault(c => u != null && c.UserId == u.Id && c.Id == Int(r, "m1CardId"));
            var email = Str(r, "destinationEmail")?.Trim();
            if (u == null)
                return Fail("Sign in to send cards.");
            if (card == null)
                return Fail("Card not found.");
            if (!IsEmail(email))
                return Fail("Enter a valid e-mail address.");
            S.SentEmails.Add(new SentEmailRecord { FromUserId = u.Id, To = email, CardId = card.Id, Culture = Str(r, "m1CardLanguageCultureName") });
            S.Cards.Add(CardCopy(card, u.Id, M1CardType.SentCard));
            var to = S.UserByEmail(email);
            if (to != null && !S.Cards.Any(c => c.UserId == to.Id && c.Guid == card.Guid))
                S.Cards.Add(CardCopy(card, to.Id, M1CardType.ReceivedCard));
            return Ok(true);
        });
    }

    /// <summary>The user's card with this Guid, or a received copy of the card that has it.</summary>
    CardRecord Link(int userId, Guid? guid, out string error)
    {
        error = null;
        if (S.User(userId) == null)
            error = "Sign in to link cards.";
        else if (guid == null || !S.Cards.Any(c => c.Guid == guid))
            error = "No card has this code.";
        if (error != null)
            return null;
        var own = S.Cards.FirstOrDefault(c => c.UserId == userId && c.Guid == guid);
        if (own != null)
            return own;
        var copy = CardCopy(S.Cards.First(c => c.Guid == guid), userId, M1CardType.ReceivedCard);
        S.Cards.Add(copy);
        return copy;
    }

    CardRecord CardCopy(CardRecord card, int userId, M1CardType type)
    {
        var copy = Copy<CardRecord>(card);
        copy.Id = S.NextId();
        copy.UserId = userId;
        copy.M1CardType = type;
        return copy;
    }

    void MapChat()
    {
        Get("/v1/conversations", r =>
        {
            var u = S.User(Int(r, "userId"));
            if (u == null)
                return Fail("Sign in to see your conversations.");
            return Ok(S.Conversations.Where(c => c.UserIds.Contains(u.Id)).Select(c => new Conversation
            {
                Id = c.Id,
                Title = ConversationTitle(c, u.Id),
                IconUrl = c.UserIds.Where(id => id != u.Id).Select(S.User).FirstOrDefault(x => x != null)?.ProfileImageUrl,
                Detail = c.Messages.LastOrDefault()?.Text ?? "",
            }).ToList());
        });

        Get("/v1/conversations/{conversationId}", r =>
        {
            var c = ConversationOf(r, out var error);
            return c == null ? Fail(error) : Ok(Messages(c));
        });

        Map("POST", "/v1/conversations/{conversationId}", (r, body) =>
        {
            var c = ConversationOf(r, out var error);
            var message = Body<ChatMessage>(body);
            if (c == null)
                return Fail(error);
            if (string.IsNullOrWhiteSpace(message?.Text))
                return Fail("The message is empty.");
            c.Messages.Add(new MessageRecord { UserId = Int(r, "userId"), Text = message.Text.Trim() });
            return Ok(Messages(c));
        });

        // Starts (or finds) a conversation with the user whose e-mail the target carries in its
        // Title (or its TargetUrl, with or without "mailto:").
        Map("POST", "/v1/conversations", (r, body) =>
        {
            var u = S.User(Int(r, "userId"));
            var target = Body<Target>(body);
            var email = !string.IsNullOrWhiteSpace(target?.Title) ? target.Title : target?.TargetUrl?.Replace("mailto:", "");
            var other = S.UserByEmail(email);
            if (u == null)
                return Fail("Sign in to start a conversation.");
            if (other == null || other.Id == u.Id)
                return Fail("No user has this e-mail address.");
            var c = S.Conversations.FirstOrDefault(x => x.ArticleId == 0 && x.UserIds.Count == 2 && x.UserIds.Contains(u.Id) && x.UserIds.Contains(other.Id));
            if (c == null)
                S.Conversations.Add(c = new ConversationRecord { Id = S.NextId(), UserIds = new List<int> { u.Id, other.Id } });
            return Ok(c.Id);
        });

        Get("/v1/articles/{articleId}/conversations", r =>
        {
            var u = S.User(Int(r, "userId"));
            var a = int.TryParse((string)r.RouteValues["articleId"], out var id) ? S.Article(id) : null;
            if (u == null)
                return Fail("Sign in to start a conversation.");
            if (a == null)
                return Fail("Article not found.");
            var c = S.Conversations.FirstOrDefault(x => x.ArticleId == a.Id && x.UserIds.Contains(u.Id));
            if (c == null)
                S.Conversations.Add(c = new ConversationRecord { Id = S.NextId(), ArticleId = a.Id, UserIds = new List<int> { u.Id, a.OwnerUserId }.Distinct().ToList() });
            return Ok(c.Id);
        });
    }

    ConversationRecord ConversationOf(HttpRequest r, out string error)
    {
        var userId = Int(r, "userId");
        var c = long.TryParse((string)r.RouteValues["conversationId"], out var id) ? S.Conversations.FirstOrDefault(x => x.Id == id) : null;
        error = S.User(userId) == null ? "Sign in to see your conversations." : c == null || !c.UserIds.Contains(userId) ? "Conversation not found." : null;
        return error == null ? c : null;
    }

    string ConversationTitle(ConversationRecord c, int userId)
    {
        if (c.ArticleId != 0 && S.Article(c.ArticleId) is ArticleRecord a)
            return a.Title;
        var names = c.UserIds.Where(id => id != userId).Select(S.User).Where(x => x != null).Select(x => x.FullName).ToList();
        return names.Any() ? string.Join(", ", names) : S.User(userId)?.FullName;
    }

    List<ChatMessage> Messages(ConversationRecord c) =>
        c.Messages.Select(m => new ChatMessage
        {
            SenderName = S.User(m.UserId)?.FullName,
            IconUrl = S.User(m.UserId)?.ProfileImageUrl,
            Text = m.Text,
        }).ToList();
}
