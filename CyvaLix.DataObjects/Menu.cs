using System.Collections.Generic;

namespace CyvaLix.DataObjects
{
    /// <summary>
    /// A menu (list or grid) of child items.
    /// </summary>
    public class Menu : Item
    {
        public List<Item> Children { get; set; }

        public string PageBackgroundImageUrl { get; set; }

        public MenuDisplayType MenuDisplayType { get; set; }

        public bool CanAddArticle { get; set; }

        /// <summary>
        /// Null when the menu leaves the grid's size to the app.
        /// </summary>
        public GridSetup GridSetup { get; set; }
    }
}
