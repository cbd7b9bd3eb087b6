/*
 * Lists five kinds of item list, from homepage items to questions.
 */
namespace CyvaLix.DataObjects
{
    public enum ItemsListType
    {
        HomepageItems,
        MenuItems,
        M1CardItems,
        ArticleItems,
        Questions
    }
}
