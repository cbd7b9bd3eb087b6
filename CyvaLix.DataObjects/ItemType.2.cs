using System.Collections.Generic;

namespace CyvaLix.DataObjects
{
    public enum MenuDisplayType
    {
        List,
        Grid
    }

    public enum ItemsListType
    {
        HomepageItems,
        MenuItems,
        M1CardItems,
        ArticleItems,
        Questions
    }

    public enum M1CardType
    {
        MyCard,
        SentCard,
        ReceivedCard,
        Individual
    }


    /// <summary>
    /// Numbering starts at 1, so default(MediaItemType) is 0 and matches no named kind.
    /// </summary>
    public enum MediaItemType
    {
        Photo = 1,
        Video = 2,
    }
}
