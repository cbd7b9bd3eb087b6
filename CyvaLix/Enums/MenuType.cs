namespace CyvaLix.Enums
{
    /// <summary>
    /// The menu item type enum
    /// </summary>
    public enum MenuType
    {
        /// <summary>
        /// The live matches
        /// </summary>
        Livematches = 1,
        /// <summary>
        /// The tennis tournaments
        /// </summary>
        TennisTournaments = 2,
        /// <summary>
        /// The ranklists
        /// </summary>
        Ranklists = 3,

        /// <summary>
        /// The events
        /// </summary>
        Events = 4,

        /// <summary>
        /// The promo
        /// </summary>
        Promo = 5,
        /// <summary>
        /// The live cameras
        /// </summary>
        Livecameras = 6,
        /// <summary>
        /// The Posts
        /// </summary>
        Posts = 7,
        /// <summary>
        /// The Blogs
        /// </summary>
        Blogs = 8,

        /// <summary>
        /// The information or news
        /// </summary>
        InfoOrNews = 9,

        /// <summary>
        /// Numbers identify menu entries, so new entries go at the end and existing values stay
        /// fixed.
        /// </summary>
        POI = 10,

        /// <summary>
        /// Values from here up to 36 run on without gaps; the next new entry would be 37.
        /// </summary>
        Connection = 11,
        Calendar = 12,
        MyArticles = 13,
        MyBlogs = 14,
        Profile = 15,
        Login = 16,
        M1info = 17,
        M1Contact = 18,
        M1About = 19,
        Quiz = 20,
        Links = 21,
        Language = 22,
        Myapps = 23,
        WebLink = 24,
        YouTube = 25,
        Dashboard = 26,
        MyFavorites = 27,
        ConnectionsNews = 28,
        ConnectionsPromo = 29,
        ConnectionsEvents = 30,
        AppLink = 31,
        SportsInfo = 32,
        Sectionheader = 33,
        M1PromoAndShop = 34,
        Verzija = 35,
        NewsFeed = 36

    }
}
