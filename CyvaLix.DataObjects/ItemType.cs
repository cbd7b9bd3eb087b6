/*
 * Declares the item kinds as an enum with fixed integer values running from 0 to 59 without gaps.
 * Converting any of those numbers back to ItemType gives the same name, whatever order the members
 * are written in.
 */
namespace CyvaLix.DataObjects
{
    /// <summary>
    /// Each kind has an explicit number, so reordering names keeps their values. A new kind should
    /// take the next unused number, 60, rather than reuse one.
    /// </summary>
    public enum ItemType
    {
        /// <summary>
        /// Zero is the default value of any enum, so an unassigned ItemType field or
        /// default(ItemType) reads as DoNothing.
        /// </summary>
        DoNothing = 0,
        Menu = 1,
        AppLink = 2,
        UrlLinkInApp = 3,
        MenuSection = 4,
        Login = 5,
        Logout = 6,
        EmailContact = 7,
        SmsContact = 8,
        PhoneCallContact = 9,
        AppSettings = 10,
        NewsFeed = 11,
        BackToHomepage = 12,
        ArticlePartial = 13,
        Connections = 14,
        UserProfile = 15,
        M1CardsPage = 16,
        QrCodeReader = 17,
        NewsFeedOfCurrentAppConnectedApps = 18,
        UrlLinkInBrowser = 19,
        Image = 20,
        Video = 21,
        AppConnection = 22,
        M1Card = 23,
        RegisterNewUser = 24,
        Auctions = 25,
        Application = 26,
        ArticleFull = 27,
        ChangePassword = 28,
        UserProfileEditWithDataFetch = 29,
        UserProfileEditWithoutDataFetch = 30,
        Question = 31,
        Dashboard = 32,
		Search = 33,
        ConversationsOverview = 34,
		ConversationDetails = 35,
        ListOfUsersThatSelectedAnAnswer = 36,
        ConversationDetailsByRecipient = 37,
        ConversationDetailsByArticleId = 38,
        CreateM1App = 39,
        GoToInstallReferrerLocation = 40,
        MyGDPRData = 41,
        GDPRAppSelected = 42,
        GDPRPurposeSelected = 43,
        GDPRStatisticSelected = 44,
        GDPRUserDataEditSelected = 45,
		GDPRInfoSelected = 46,
        GDPRComplaintSelected = 47,
        GDPRComplaintEditSelected = 48,
        ePero = 49,
        FINAPotpis = 50,
        AppQrCode = 51,
        ListOfApps = 52,
        GDPRUserApp = 53,
        Job = 54,
        Event = 55,
        Voucher = 56,
        MerchantArticle = 57,
        MobilePartner = 58,
        /// <summary>
        /// This is the highest value. Casting a larger int such as 60 to ItemType still succeeds
        /// but matches no name, so Enum.IsDefined returns false for it and ToString gives the bare
        /// number.
        /// </summary>
        Partnerladen = 59
    }
}
