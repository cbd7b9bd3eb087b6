// Stand-in for the app's backend API server (and its card billing service): the in-memory data
// that the endpoints in ServerHost.cs work on, loaded from seed.json at each start.
using CyvaLix.DataObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Server;

/// <summary>
/// All data of one running server: what seed.json holds, and what the endpoints add at run time.
/// Every endpoint locks the store while it works on it.
/// </summary>
public class Store
{
    public List<UserRecord> Users { get; set; } = new();
    public List<AppRecord> Apps { get; set; } = new();
    public List<ArticleRecord> Articles { get; set; } = new();
    public List<AnswerRecord> Answers { get; set; } = new();
    public List<CardRecord> Cards { get; set; } = new();
    public List<QrCodeRecord> QrCodes { get; set; } = new();
    public List<Category> Categories { get; set; } = new();
    public List<AuctionRecord> Auctions { get; set; } = new();
    public List<ConversationRecord> Conversations { get; set; } = new();

    /// <summary>GDPR rows and ePero documents, by user id.</summary>
    public Dictionary<int, GdprData> Gdpr { get; set; } = new();

    // Run-time state (not in the seed).
    public Dictionary<string, FileRecord> Files = new();
    public List<TransactionRecord> Transactions = new();
    /// <summary>Card tokens not yet used for a charge.</summary>
    public HashSet<string> Tokens = new();
    public List<DeviceRecord> Devices = new();
    public List<SentEmailRecord> SentEmails = new();

    /// <summary>Whether the billing stand-in accepts charges; only POST /standin/billing changes it.</summary>
    public bool BillingPays;

    int _nextId = 100000;

    public int NextId() => ++_nextId;

    /// <summary>
    /// Seed files name item subclasses by their short name ("$type": "Menu"); the wire uses the
    /// full names of the shared data objects assembly.
    /// </summary>
    class ShortNameBinder : DefaultSerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (assemblyName == null)
            {
                var t = typeof(Item).Assembly.GetType("CyvaLix.DataObjects." + typeName);
                if (t != null)
                    return t;
            }
            return base.BindToType(assemblyName, typeName);
        }
    }

    public static Store Load(string path)
    {
        var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, SerializationBinder = new ShortNameBinder() };
        var store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path), settings);
        var today = DateTimeOffset.UtcNow.Date;
        foreach (var a in store.Articles)
        {
            if (a.StartsInDays.HasValue)
                a.StartsAt = new DateTimeOffset(today.AddDays(a.StartsInDays.Value), TimeSpan.Zero);
            if (a.EndsInDays.HasValue)
                a.EndsAt = new DateTimeOffset(today.AddDays(a.EndsInDays.Value), TimeSpan.Zero);
        }
        foreach (var a in store.Auctions)
            a.EndsAt = DateTimeOffset.UtcNow.AddHours(a.EndsInHours);
        return store;
    }

    public UserRecord User(int id) => id == 0 ? null : Users.FirstOrDefault(u => u.Id == id);

    public UserRecord UserByEmail(string email) =>
        Users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

    public AppRecord App(int id) => Apps.FirstOrDefault(a => a.Id == id);

    public ArticleRecord Article(int id) => Articles.FirstOrDefault(a => a.Id == id);

    public GdprData GdprOf(int userId)
    {
        if (!Gdpr.TryGetValue(userId, out var data))
            Gdpr[userId] = data = new GdprData();
        return data;
    }

    /// <summary>The menu with this id that holds children, anywhere in any app's homepage or side bar.</summary>
    public Menu FindMenu(int id, out AppRecord owner)
    {
        foreach (var app in Apps)
        {
            var roots = new List<Item> { app.HomepageItem };
            roots.AddRange(app.SideBarItems ?? new List<Item>());
            var found = FindMenu(roots, id);
            if (found != null)
            {
                owner = app;
                return found;
            }
        }
        owner = null;
        return null;
    }

    static Menu FindMenu(List<Item> items, int id)
    {
        foreach (var m in items.OfType<Menu>())
        {
            if (m.Id == id && m.Children != null)
                return m;
            var inner = m.Children == null ? null : FindMenu(m.Children, id);
            if (inner != null)
                return inner;
        }
        return null;
    }
}

/// <summary>A user with the password the sign-in checks, and what the user keeps on the server.</summary>
public class UserRecord
{
    public int Id { get; set; }
    public string Username { get; set; }
    public string Email { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public Gender Gender { get; set; }
    public int YearOfBirth { get; set; }
    public string ProfileImageUrl { get; set; }
    public List<int> FavoriteArticleIds { get; set; } = new();
    public List<int> FavoriteAppIds { get; set; } = new();
    /// <summary>Article id to this user's rating.</summary>
    public Dictionary<int, double> Ratings { get; set; } = new();
    public string SystemCultureLanguageName { get; set; }
    public string PreferredContentCultureLanguageName { get; set; }
    public string SecondPreferredContentCultureLanguageName { get; set; }

    public string FullName => string.IsNullOrWhiteSpace(FirstName + LastName) ? Username : $"{FirstName} {LastName}".Trim();
}

/// <summary>An app with its connections and search category; sent to the app as a plain M1App.</summary>
public class AppRecord : M1App
{
    public List<int> ConnectionIds { get; set; } = new();
    public int CategoryId { get; set; }
    public int SubcategoryId { get; set; }
}

/// <summary>An article as stored; sent as ArticleFull or, in lists, as ArticlePartial.</summary>
public class ArticleRecord : ArticleFull
{
    public int OwnerUserId { get; set; }
    public int CategoryId { get; set; }
    public int SubcategoryId { get; set; }
    /// <summary>Calendar dates in the seed, in days from the day the server starts.</summary>
    public double? StartsInDays { get; set; }
    public double? EndsInDays { get; set; }
}

/// <summary>One answer of a question (a Question item among an article's children) and who chose it.</summary>
public class AnswerRecord
{
    public long Id { get; set; }
    public int QuestionId { get; set; }
    public string Text { get; set; }
    public string RowBackgroundColor { get; set; }
    public string RowTextColor { get; set; }
    public List<int> SelectedBy { get; set; } = new();
}

/// <summary>A card held by a user (UserId 0: held by nobody, only linkable by its Guid), with its articles.</summary>
public class CardRecord : M1Card
{
    public int UserId { get; set; }
    public Guid Guid { get; set; }
    public List<Item> Children { get; set; } = new();
}

/// <summary>What a scanned QR action opens.</summary>
public class QrCodeRecord
{
    public string Action { get; set; }
    public List<Item> Items { get; set; } = new();
}

public class AuctionRecord
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public double MinimumBid { get; set; }
    public double EstimatedValue { get; set; }
    public double BidStep { get; set; }
    /// <summary>In the seed: hours from the server's start to the auction's end.</summary>
    public double EndsInHours { get; set; }
    [JsonIgnore] public DateTimeOffset EndsAt { get; set; }
    public string ImageUrl { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public string Address { get; set; }
    public string Supporting { get; set; }
    public string Description { get; set; }
    public string AdditionalDetails { get; set; }
    public string Legal { get; set; }
    public string Shipping { get; set; }
    public List<BidRecord> Bids { get; set; } = new();
    public List<BidRecord> Donations { get; set; } = new();
    public List<int> FavoriteUserIds { get; set; } = new();
}

/// <summary>A bid or a donation.</summary>
public class BidRecord
{
    public int UserId { get; set; }
    public double Amount { get; set; }
    public DateTimeOffset At { get; set; }
}

public class ConversationRecord
{
    public long Id { get; set; }
    public List<int> UserIds { get; set; } = new();
    /// <summary>The article the conversation is about, 0 for none.</summary>
    public int ArticleId { get; set; }
    public List<MessageRecord> Messages { get; set; } = new();
}

public class MessageRecord
{
    public int UserId { get; set; }
    public string Text { get; set; }
}

/// <summary>One user's GDPR rows. Purpose rows are keyed by ID_CONSENTS_PER_PURPOSE; data and complaint rows name theirs.</summary>
public class GdprData
{
    public List<GDPRUser> Apps { get; set; } = new();
    public List<GDPRUser> Purposes { get; set; } = new();
    public List<GDPRUser> PersonalData { get; set; } = new();
    public List<GDPRUser> Complaints { get; set; } = new();
    public List<ePero> ePero { get; set; } = new();
}

public class FileRecord
{
    public byte[] Data;
    public string ContentType;
}

/// <summary>A checkout waiting for its charge, or charged (Paid).</summary>
public class TransactionRecord
{
    public int Id;
    public int UserId;
    public int ArticleId;
    public CartItemType Type;
    public double Quantity;
    public long Total;
    public string Currency;
    public bool Paid;
}

public class DeviceRecord
{
    public string RegistrationId;
    public string Handle;
    public int UserId;
    public int? AppId;
}

public class SentEmailRecord
{
    public int FromUserId;
    public string To;
    public int CardId;
    public string Culture;
}
