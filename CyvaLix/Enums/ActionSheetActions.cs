/*
 * Enumerates action identifiers; with no explicit values, NoAction is 0 and each later member is
 * one higher.
 */
namespace CyvaLix.Enums
{
    public enum ActionSheetActions
    {
        NoAction,
        UseCurrentLocation,
        UsePreviousLocation,
        NewPhoto,
        ChooseFromGallery,
        RemovePhoto,
        OpenArticle,
        StartNavigation,
        EnglishLanguage,
        SpanishLanugage,
        FrenchLanguage,
        GermanLanguage,
        CroatianLanguage,
        OpenM1Card
    }
}
