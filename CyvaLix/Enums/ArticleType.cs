using System;

namespace CyvaLix.Enums
{
    /// <summary>
    /// Article Type enum
    /// </summary>
    public enum ArticleType
    {
        /// <summary>
        /// The tour article
        /// </summary>
        TourArticle = 1,
        /// <summary>
        /// The data owner article
        /// </summary>
        DataOwnerArticle = 2,
        /// <summary>
        /// The match article
        /// </summary>
        MatchArticle = 3,

        /// <summary>
        /// The event tour article
        /// </summary>
        EventTour = 4,

        /// <summary>
        /// The promo tour article
        /// </summary>
        PromoTour = 5,

        /// <summary>
        /// The event data owner article
        /// </summary>
        EventDataOwner = 6,

        /// <summary>
        /// The promo data owner article
        /// </summary>
        PromoDataOwner = 7,

        /// <summary>
        /// The post article
        /// </summary>
        Post = 8,

        /// <summary>
        /// The data owner blog
        /// </summary>
        DataOwnerBlog = 9,

        /// <summary>
        /// The tour post article
        /// </summary>
        TourPost = 10,

        /// <summary>
        /// The point of interest
        /// </summary>
        DataOwnerPoi = 11,

        /// <summary>
        /// These values are stored or exchanged as numbers, so existing ones must not be
        /// renumbered.
        /// </summary>
        Comment = 12,
        Blog = 13,
        Url = 14,
        VideoUrl = 15
    }
}
