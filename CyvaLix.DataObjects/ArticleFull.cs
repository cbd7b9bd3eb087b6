using System.Collections.Generic;

namespace CyvaLix.DataObjects
{
    /// <summary>
    /// An article with its body, its children (gallery images, questions, related items) and its
    /// map elements.
    /// </summary>
    public class ArticleFull : ArticlePartial
    {
        public List<Item> Children { get; set; }

        /// <summary>
        /// HTML.
        /// </summary>
        public string Body { get; set; }

        public string ArticlePageTitle { get; set; }

        public string GalleryPageTitle { get; set; }

        public string MapPageTitle { get; set; }

        public string QuestionsPageTitle { get; set; }

        public string RelatedItemsPageTitle { get; set; }

        public string CalendarPageTitle { get; set; }

        public bool DisplayConversationToolbarItem { get; set; }

        /// <summary>
        /// The list row this article was opened from, if any.
        /// </summary>
        public ArticlePartial ArticlePartial { get; set; }

        public List<MapElementDTO> MapElements { get; set; }

        public bool IsPromoted { get; set; }
    }
}
