/*
 * Declares the typed HTTP contract from which Refit builds a client at runtime. Each method's verb
 * attribute and route choose the request, parameters not named in the route travel as query
 * values, and the reply is deserialized into the declared return type. Most calls identify the
 * caller by shellAppId, an app id and userId, and send an Accept-Language header that the server
 * can use to localize its reply. Most results arrive wrapped in ServiceResponse<T>. The interface
 * holds no state, so each call is an independent request.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Refit;
using CyvaLix.DataObjects;
using System.IO;
using System.Net.Http;
namespace CyvaLix.Services
{
    /// <summary>
    /// Query keys come from the C# parameter names, so renaming a parameter changes what the server
    /// receives even when every caller still compiles.
    /// </summary>
    public interface IApiService
    {
        /// <summary>
        /// The GDPR calls that create or change data are still declared as GET, so complaint text
        /// and flags are carried in the query string, not in a body.
        /// </summary>
        [Get("/GDPR/updatecomplaint")]
        Task<ServiceResponse<bool>> UpdateComplaint(int userId, int GDPRComplaintId, string complaint, int shellAppId, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// Unlike UpdateComplaint, this takes a GDPRConsentsId rather than a GDPRComplaintId, so
        /// the complaint is addressed through the consent record.
        /// </summary>
        [Get("/GDPR/setcomplaints")]
        Task<ServiceResponse<bool>> SetComplaint(int userId, int GDPRConsentsId, string complaint, int shellAppId, [Header("Accept-Language")]string acceptLanguage);

        [Get("/GDPR/getcomplaint")]
        Task<ServiceResponse<GDPRUser>> GetComplaint(int userId, int GDPRComplaintId, int shellAppId, [Header("Accept-Language")]string acceptLanguage);

        [Get("/GDPR/getcomplaintsall")]
        Task<ServiceResponse<List<GDPRUser>>> GetComplaintsAll(int userId, int GDPRConsentsId, int shellAppId, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// Erase, consent and limitation use the same shape: a consent id plus a nullable flag, so
        /// callers can send true, false or no value.
        /// </summary>
        [Get("/GDPR/seterasedata")]
        Task<ServiceResponse<bool>> SetGDPREraseData(int userId, int GDPRConsentsId, bool? erase, int shellAppId, [Header("Accept-Language")]string acceptLanguage);
        
        [Get("/GDPR/setconsentdata")]
        Task<ServiceResponse<bool>> SetGDPRConsentData(int userId, int GDPRConsentsId, bool? consent, int shellAppId, [Header("Accept-Language")]string acceptLanguage);
                
        [Get("/GDPR/setlimitationdata")]
        Task<ServiceResponse<bool>> SetGDPRLimitationData(int userId, int GDPRConsentsId, bool? limitation, int shellAppId, [Header("Accept-Language")]string acceptLanguage);

        [Get("/GDPR/getappinfo")]
        Task<ServiceResponse<GDPRUser>> GetAppInfoByAppID(int userId, int appId, int shellAppId, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// GDPRPUserDataId pairs the setter with GetUserDataByUserDataID below, and valueNew
        /// carries the replacement value as text.
        /// </summary>
        [Get("/GDPR/setuserdata")]
        Task<ServiceResponse<bool>> SetUserDataByUserDataID(int userId, int GDPRPUserDataId, string valueNew, int shellAppId, [Header("Accept-Language")]string acceptLanguage);

        [Get("/GDPR/getuserdata")]
        Task<ServiceResponse<GDPRUser>> GetUserDataByUserDataID(int userId, int GDPRPUserDataId, int shellAppId, [Header("Accept-Language")]string acceptLanguage);

        [Get("/GDPR/purposedetails")]
        Task<ServiceResponse<GDPRUser>> GetGDPRUserPurposeDetails(int userId, int GDPRPurposeId, int appId, int shellAppId, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// Both purpose calls need the GDPRPurposeId and the appId. This one returns a list, while
        /// GetGDPRUserPurposeDetails returns a single GDPRUser.
        /// </summary>
        [Get("/GDPR/purposepersonaldata")]
        Task<ServiceResponse<List<GDPRUser>>> GetGDPRUsersPersonalDataForPurpose(int userId, int GDPRPurposeId, int appId, int shellAppId, [Header("Accept-Language")]string acceptLanguage);

        [Get("/GDPR/statisticpersonaldata")]
        Task<ServiceResponse<List<GDPRUser>>> GetPersonalDataListForStatisticByID(int userId, int appId, int shellAppId, [Header("Accept-Language")]string acceptLanguage);

        [Get("/GDPR/GDPRApps")]
        Task<ServiceResponse<List<GDPRUser>>> GetGDPRUsersApps(int userId, int appId, int shellAppId, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// GDPRAppId and appId are separate query values, so the GDPR app being listed is not taken
        /// from the current app id.
        /// </summary>
        [Get("/GDPR/purposes")]
        Task<ServiceResponse<List<GDPRUser>>> GetGDPRUsersPurposes(int userId, int GDPRAppId, int appId, int shellAppId, [Header("Accept-Language")]string acceptLanguage);

        [Get("/GDPR/getallepero")]
        Task<ServiceResponse<List<ePero>>> GetAllePeroAppsForSign(int userId, int appId, int shellAppId, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// The parameter order here (shellAppId, appId, userId) differs from the GDPR calls above.
        /// Query binding is by name, but positional callers must follow this order.
        /// </summary>
        [Get("/GDPR")]
        Task<ServiceResponse<GDPRUser>> GetGDPRUSERS(int shellAppId, int appId, int userId, [Header("Accept-Language")]string acceptLanguage);

        [Get("/Apps")]
        Task<ServiceResponse<M1App>> GetM1App(int shellAppId, int appId, int userId, [Header("Accept-Language")]string acceptLanguage);

        [Get("/Articles")]
        Task<ServiceResponse<ArticleFull>> GetFullArticle(int shellAppId, int currentAppId, int userId, int articleId, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// The credentials object is the only complex parameter, and the result is the signed-in
        /// user's info.
        /// </summary>
        [Post("/Auth")]
        Task<ServiceResponse<UserInfoDto>> Authenticate(int shellAppId, UserCredentialsDto userCredentials, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// This has the same shape as Authenticate but goes to a separate route.
        /// </summary>
        [Post("/FbAuth")]
        Task<ServiceResponse<UserInfoDto>> FbAuthenticate(int shellAppId, UserCredentialsDto userCredentials, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// This shares its route with the next method. The two differ only in sending appId or
        /// searchString as the query value.
        /// </summary>
        [Get("/Connections")]
        Task<ServiceResponse<List<Item>>> GetConnections(int shellAppId, int appId, int userId, [Header("Accept-Language")]string acceptLanguage);

        [Get("/Connections")]
        Task<ServiceResponse<List<Item>>> GetConnectionsFilteredBySearchString(int shellAppId, string searchString, int userId, [Header("Accept-Language")]string acceptLanguage);

        [Post("/FavoriteApps")]
        Task<ServiceResponse<bool>> SetFavoriteAppStatusForUser(int shellAppId, int appId, int userId, bool setFavorite, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// parentItemId selects the level of the menu tree, and the itemsListType enum is sent as a
        /// query value.
        /// </summary>
        [Get("/Menus")]
        Task<ServiceResponse<List<Item>>> GetListOfItems(int shellAppId, int appId, int parentItemId, int userId, ItemsListType itemsListType, [Header("Accept-Language")]string acceptLanguage);

        [Get("/NewsFeeds")]
        Task<ServiceResponse<List<Item>>> GetNewsFeedItemsForUser(int shellAppId, int userId, [Header("Accept-Language")]string acceptLanguage);

        [Get("/M1Cards")]
        Task<ServiceResponse<List<Item>>> GetM1CardsForUser(int shellAppId, int userId, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// This links a card by its Guid and returns only an int. LinkM1CardAndGetIt below performs
        /// the same link but returns the whole M1Card.
        /// </summary>
        [Post("/M1Cards")]
        Task<ServiceResponse<int>> LinkM1CardToUser(int shellAppId, int userId, Guid m1CardId, [Header("Accept-Language")]string acceptLanguage);

        [Post("/Articles/RateArticle")]
        Task<ServiceResponse<bool>> RateArticle(int shellAppId, int articleId, int userId, double rating, [Header("Accept-Language")]string acceptLanguage);

        [Post("/Articles/AddArticle")]
        Task<ServiceResponse<bool>> AddArticle(int shellAppId, int userId, ArticleFull article, [Header("Accept-Language")]string acceptLanguage);

        [Post("/Articles/UpdateArticle")]
        Task<ServiceResponse<bool>> UpdateArticle(int shellAppId, int userId, ArticleFull article, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// The ids are written into the route template so that they go into the URL, while the
        /// stream is sent as a multipart part named image.jpg.
        /// </summary>
        [Multipart]
        [Post("/Images?shellAppId={shellAppId}&appId={appId}&userId={userId}")]
        Task<ServiceResponse<Target>> UploadImage(int shellAppId, int appId, int userId, [AttachmentName("image.jpg")] Stream stream, [Header("Accept-Language")]string acceptLanguage);

        [Post("/M1Cards/LinkM1CardAndGetIt")]
        Task<ServiceResponse<M1Card>> LinkM1CardAndGetIt(int shellAppId, int userId, Guid m1CardId, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// Here the card is identified by an int, not by the Guid used by the two link calls. The
        /// card language and the Accept-Language header are separate values.
        /// </summary>
        [Post("/M1Cards/SendM1CardThroughEmail")]
        Task<ServiceResponse<bool>> SendM1CardThroughEmail(int shellAppId, int userId, int m1CardId, string destinationEmail, string m1CardLanguageCultureName, [Header("Accept-Language")]string acceptLanguage);

        [Post("/Auth/RegisterAndAuthenticate")]
        Task<ServiceResponse<UserInfoDto>> RegisterAndAuthenticate(int shellAppId, int currentAppId, RegisterUserDTO registerUserDto, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// appId is nullable, so a QR lookup can be made without a current app.
        /// </summary>
        [Get("/Items/GetItemsByQrCode")]
        Task<ServiceResponse<List<Item>>> GetItemsByQrCode(int shellAppId, int? appId, int userId, string qrCodeAction, [Header("Accept-Language")]string acceptLanguage);

        [Post("/Articles/FavorArticle")]
        Task<ServiceResponse<bool>> FavorArticle(int shellAppId, int currentAppId, int userId, int articleId, bool favorArticle, [Header("Accept-Language")]string acceptLanguage);

        [Get("/Users/GetUserProfile")]
        Task<ServiceResponse<UserProfile>> GetUserProfile(int shellAppId, int currentAppId, int userId, [Header("Accept-Language")]string acceptLanguage);

        [Post("/Users/UpdateUserProfile")]
        Task<ServiceResponse<bool>> UpdateUserProfile(int shellAppId, int currentAppId, int userId, UserProfile userProfile, [Header("Accept-Language")]string acceptLanguage);

        [Post("/Users/ChangePassword")]
        Task<ServiceResponse<bool>> ChangePassword(int shellAppId, int currentAppId, int userId, ChangePasswordDto changePasswordDto, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// The availability checks return a bool that says whether the username or email given is
        /// free.
        /// </summary>
        [Get("/Users/CheckUsernameAvailability")]
        Task<ServiceResponse<bool>> CheckUsernameAvailability(int shellAppId, int currentAppId, int userId, string username, [Header("Accept-Language")]string acceptLanguage);

        [Get("/Users/CheckEmailAvailability")]
        Task<ServiceResponse<bool>> CheckEmailAvailability(int shellAppId, int currentAppId, int userId, string email, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// This uses the same multipart layout as UploadImage, but the server returns a string
        /// instead of a Target.
        /// </summary>
        [Multipart]
        [Post("/Users/UploadUserProfileImage?shellAppId={shellAppId}&currentAppId={currentAppId}&userId={userId}")]
        Task<ServiceResponse<string>> UploadUserProfileImage(int shellAppId, int currentAppId, int userId, [AttachmentName("image.jpg")] Stream stream, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// This returns the raw response text as a String, with no ServiceResponse wrapper around
        /// it.
        /// </summary>
        [Post("/Notifications/RegisterDevice")]
        Task<String> RegisterDeviceWithNotificationHub(int shellAppId, int? appId, int userId, string handle, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// Returning HttpResponseMessage gives the caller the status and content to read itself.
        /// The registration id is in the query, and the update object carries the new device
        /// settings.
        /// </summary>
        [Put("/Notifications/UpdateDeviceRegistration")]
        Task<HttpResponseMessage> UpdateDeviceRegistrationWithNotificationHub(int shellAppId, int? appId, int userId, string notificationHubRegistrationId, DeviceNotificationsRegistration DeviceUpdate, [Header("Accept-Language")]string acceptLanguage);

        [Post("/Cart/AddToCartAndCheckout")]
        Task<ServiceResponse<TransactionDetails>> AddToCartAndCheckout(int shellAppId, int currentAppId, int userId, CartItemDto dto, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// This takes a TransactionDetails, the same type that AddToCartAndCheckout returns, and
        /// answers with an updated TransactionDetails.
        /// </summary>
        [Post("/Cart/ChargeCartContents")]
        Task<ServiceResponse<TransactionDetails>> ChargeCartContents(int shellAppId, int currentAppId, int userId, TransactionDetails transactionDetails, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// Sent as PUT with three culture names: one for the system language and two ranked content
        /// languages.
        /// </summary>
        [Put("/Users/SetLanguagesForUser")]
        Task<ServiceResponse<bool>> SetLanguagesForUser(int shellAppId, int currentAppId, int userId, string systemCultureLanguageName, string preferredContentCultureLanguageName, string secondPreferredContentCultureLanguageName, [Header("Accept-Language")]string acceptLanguage);

        [Get("/Quiz/GetAllAnswersForQuestion")]
        Task<ServiceResponse<List<Answer>>> GetAllAnswersForQuestion(int shellAppId, int currentAppId, int userId, int questionId, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// answerId is a long while questionId is an int. The reply is the question's answer list
        /// as it stands after the change.
        /// </summary>
        [Post("/Quiz/SetAnswerStatus")]
        Task<ServiceResponse<List<Answer>>> SetAnswerStatus(int shellAppId, int currentAppId, int userId, long answerId, bool selected, int questionId, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// acceptLanguage comes before the defaulted filters because C# requires optional
        /// parameters to be last. Callers then supply only the filters they need, such as a
        /// latitude, longitude and radius search or a category and subcategory pair.
        /// </summary>
        [Get("/v1/items/filteredContent")]
        Task<ServiceResponse<List<Item>>> GetFilteredContent(int shellAppId, int currentAppId, int userId, int networkToSearchId, [Header("Accept-Language")]string acceptLanguage, string searchString = "", double? latitude = null, double? longitude = null, double? radius = null, int? categoryId = null, int? subcategoryId = null);

        /// <summary>
        /// networkToSearchId matches the one given to GetFilteredContent, so categories can be
        /// fetched for the same network being searched.
        /// </summary>
        [Get("/v1/appcategories")]
        Task<ServiceResponse<List<Category>>> GetAppCategories(int shellAppId, int currentAppId, int userId, int networkToSearchId, [Header("Accept-Language")]string acceptLanguage);

        [Get("/Quiz/GetUsersThatSelectedAnAnswer")]
        Task<ServiceResponse<List<Item>>> GetUsersThatSelectedAnAnswer(int shellAppId, int currentAppid, int userId, int answerId, [Header("Accept-Language")]string acceptLanguage);

        /// <summary>
        /// None of the conversation calls take an acceptLanguage parameter, so no Accept-Language
        /// header is sent with them.
        /// </summary>
        [Get("/v1/conversations")]
        Task<ServiceResponse<List<Conversation>>> GetConversationsForUser(int shellAppId, int currentAppId, int userId);

        /// <summary>
        /// Refit fills {conversationId} in the path from the matching parameter, and the remaining
        /// ids go into the query.
        /// </summary>
        [Get("/v1/conversations/{conversationId}")]
        Task<ServiceResponse<List<ChatMessage>>> GetConversationMessages(int shellAppId, int currentAppId, int userId, long conversationId);

        /// <summary>
        /// The reply is the conversation's message list, not just the message that was added.
        /// </summary>
        [Post("/v1/conversations/{conversationId}")]
        Task<ServiceResponse<List<ChatMessage>>> AddMessageToConversation(int shellAppId, int currentAppId, int userId, long conversationId, ChatMessage message);

        /// <summary>
        /// The Target describes who the conversation is with, and the result is the new
        /// conversation's long id.
        /// </summary>
        [Post("/v1/conversations/")]
        Task<ServiceResponse<long>> StartNewConversation(int shellAppId, int currentAppId, int userId, Target target);

        /// <summary>
        /// Despite the method name, this returns a single long for the article's conversation
        /// rather than a list of messages.
        /// </summary>
        [Get("/v1/articles/{articleId}/conversations")]
        Task<ServiceResponse<long>> GetConversationMessagesForArticle(int shellAppId, int currentAppId, int userId, int articleId);

        /// <summary>
        /// The result is a nullable int, so a reply can carry no app id.
        /// </summary>
        [Post("/v1/apps")]
        Task<ServiceResponse<int?>> CreateM1AppForUser(int shellAppId, int currentAppId, int userId, string newAppName, string appOwner, [Header("Accept-Language")]string acceptLanguage);
    }
}
