namespace CyvaLix.DataObjects
{
    /// <summary>
    /// Root of the item hierarchy: anything the app lists, shows or navigates to. ItemType says
    /// what kind of item it is and which page opens it.
    /// </summary>
    public class Item
    {
        public int Id { get; set; }

        public ItemType ItemType { get; set; }

        public string Title { get; set; }

        public string IconUrl { get; set; }

        public string ImageUrl { get; set; }

        public string BannerUrl { get; set; }

        /// <summary>
        /// Hex colour, e.g. "#FFFFFF".
        /// </summary>
        public string RowBackgroundColor { get; set; }

        /// <summary>
        /// Hex colour.
        /// </summary>
        public string RowTextColor { get; set; }

        public bool TintIcon { get; set; }

        /// <summary>
        /// Hex colour, used when TintIcon is set.
        /// </summary>
        public string IconTintColor { get; set; }

        public int BadgeNumber { get; set; }

        public string BadgeNumberText { get; set; }

        /// <summary>
        /// Hex colour.
        /// </summary>
        public string PageBackgroundColor { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public string Address { get; set; }

        public bool HasLocation { get; set; }

        public bool OpenMeImmediatelyIfPossible { get; set; }

        /// <summary>
        /// A GDPR row carried along with the item when it is sent to the navigation.
        /// </summary>
        public GDPRUser gdprUserItem { get; set; }
    }
}
