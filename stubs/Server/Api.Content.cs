// Stand-in for the app's backend API server: apps, menus, articles, quiz, search, connections,
// news feed, QR codes and image uploads.
using CyvaLix.DataObjects;

namespace Server;

public partial class Api
{
    void MapContent()
    {
        Get("/Apps", r =>
        {
            var app = S.App(Int(r, "appId"));
            return app == null ? Fail("App not found.") : Ok(AppView(app, Int(r, "userId")));
        });

        Get("/Menus", r =>
        {
            var userId = Int(r, "userId");
            var children = ListChildren(r, userId);
            return children == null ? Fail("Not found.") : Ok(PresentList(Copy<List<Item>>(children), userId));
        });

        Get("/Articles", r =>
        {
            var userId = Int(r, "userId");
            var a = S.Article(Int(r, "articleId"));
            return a == null || !Visible(a, userId) ? Fail("Article not found.") : Ok(FullArticle(a, userId));
        });

        Map("POST", "/Articles/RateArticle", (r, _) =>
        {
            var u = S.User(Int(r, "userId"));
            var a = S.Article(Int(r, "articleId"));
            var rating = Dbl(r, "rating");
            if (u == null)
                return Fail("Sign in to rate articles.");
            if (a == null || rating == null || rating < 0 || rating > 5)
                return Fail("Cannot rate this article.");
            u.Ratings[a.Id] = rating.Value;
            return Ok(true);
        });

        Map("POST", "/Articles/FavorArticle", (r, _) =>
        {
            var u = S.User(Int(r, "userId"));
            var a = S.Article(Int(r, "articleId"));
            if (u == null)
                return Fail("Sign in to keep favourites.");
            if (a == null)
                return Fail("Article not found.");
            SetMember(u.FavoriteArticleIds, a.Id, Bool(r, "favorArticle") == true);
            return Ok(true);
        });

        Map("POST", "/Articles/AddArticle", (r, body) =>
        {
            var u = S.User(Int(r, "userId"));
            var article = Body<ArticleFull>(body);
            if (u == null)
                return Fail("Sign in to write articles.");
            AppRecord owner = null;
            var menu = article == null ? null : S.FindMenu(article.ParentMenuId, out owner);
            if (menu == null || !menu.CanAddArticle)
                return Fail("Articles cannot be added here.");
            var rec = Copy<ArticleRecord>(article);
            rec.Id = S.NextId();
            rec.ItemType = ItemType.ArticlePartial;
            rec.OwnerUserId = u.Id;
            rec.AppId = owner.Id;
            rec.Author = u.FullName;
            rec.PublishedAt = DateTimeOffset.UtcNow;
            rec.Children ??= new List<Item>();
            rec.ArticlePartial = null;
            // The editor sends no tab titles; the server gives a new article the usual ones.
            rec.ArticlePageTitle ??= "Article";
            rec.GalleryPageTitle ??= "Gallery";
            rec.MapPageTitle ??= "Map";
            rec.CalendarPageTitle ??= "Calendar";
            rec.RelatedItemsPageTitle ??= "Related";
            rec.QuestionsPageTitle ??= "Quiz";
            S.Articles.Add(rec);
            menu.Children.Add(new ArticlePartial { Id = rec.Id, ItemType = ItemType.ArticlePartial });
            return Ok(true);
        });

        Map("POST", "/Articles/UpdateArticle", (r, body) =>
        {
            var userId = Int(r, "userId");
            var sent = Body<ArticleFull>(body);
            var a = sent == null ? null : S.Article(sent.Id);
            if (a == null)
                return Fail("Article not found.");
            if (userId == 0 || a.OwnerUserId != userId)
                return Fail("You cannot edit this article.");
            a.Title = sent.Title;
            a.Body = sent.Body;
            a.ImageUrl = sent.ImageUrl;
            a.IconUrl = sent.IconUrl;
            a.IsPromoted = sent.IsPromoted;
            a.IsDraft = sent.IsDraft;
            a.DisplayRating = sent.DisplayRating;
            a.HasLocation = sent.HasLocation;
            a.Latitude = sent.Latitude;
            a.Longitude = sent.Longitude;
            a.Address = sent.Address;
            a.Children = sent.Children ?? new List<Item>();
            return Ok(true);
        });

        Map("POST", "/Images", (r, _) =>
        {
            if (S.User(Int(r, "userId")) == null)
                return Fail("Sign in to upload images.");
            var url = SaveUpload(r);
            return url == null
                ? Fail("No image was sent.")
                : Ok(new Target { Id = S.NextId(), ItemType = ItemType.Image, TargetUrl = url, ImageUrl = url, IconUrl = url });
        });

        Get("/files/{name}", r =>
            S.Files.TryGetValue((string)r.RouteValues["name"], out var f) ? Results.Bytes(f.Data, f.ContentType) : Results.NotFound());

        Get("/Quiz/GetAllAnswersForQuestion", r => Ok(AnswersOf(Int(r, "questionId"), Int(r, "userId"))));

        Map("POST", "/Quiz/SetAnswerStatus", (r, _) =>
        {
            var u = S.User(Int(r, "userId"));
            var questionId = Int(r, "questionId");
            var answer = S.Answers.FirstOrDefault(a => a.Id == Long(r, "answerId") && a.QuestionId == questionId);
            var selected = Bool(r, "selected");
            if (u == null)
                return Fail("Sign in to answer questions.");
            if (answer == null || selected == null)
                return Fail("Answer not found.");
            SetMember(answer.SelectedBy, u.Id, selected.Value);
            return Ok(AnswersOf(questionId, u.Id));
        });

        Get("/Quiz/GetUsersThatSelectedAnAnswer", r =>
        {
            var answer = S.Answers.FirstOrDefault(a => a.Id == Int(r, "answerId"));
            if (answer == null)
                return Fail("Answer not found.");
            return Ok(answer.SelectedBy.Select(S.User).Where(u => u != null)
                .Select(u => new Item { Id = u.Id, ItemType = ItemType.DoNothing, Title = u.FullName, IconUrl = u.ProfileImageUrl }).ToList());
        });

        Get("/v1/appcategories", r => Ok(S.Categories));

        Get("/v1/items/filteredContent", r => Ok(Search(r)));

        Get("/Connections", r =>
        {
            var userId = Int(r, "userId");
            if (r.Query.ContainsKey("searchString"))
            {
                var text = Str(r, "searchString") ?? "";
                return Ok(S.Apps.Where(a => a.Id != Int(r, "shellAppId") && Has(a.Title, text.Trim()))
                    .Select(a => (Item)AppRow<AppConnection>(a, userId, ItemType.AppConnection)).ToList());
            }
            var app = S.App(Int(r, "appId"));
            if (app == null)
                return Fail("App not found.");
            return Ok(app.ConnectionIds.Select(S.App).Where(a => a != null)
                .Select(a => (Item)AppRow<AppConnection>(a, userId, ItemType.AppConnection)).ToList());
        });

        Map("POST", "/FavoriteApps", (r, _) =>
        {
            var u = S.User(Int(r, "userId"));
            var app = S.App(Int(r, "appId"));
            if (u == null)
                return Fail("Sign in to keep favourites.");
            if (app == null)
                return Fail("App not found.");
            SetMember(u.FavoriteAppIds, app.Id, Bool(r, "setFavorite") == true);
            return Ok(true);
        });

        Get("/NewsFeeds", r =>
        {
            var userId = Int(r, "userId");
            var shellAppId = Int(r, "shellAppId");
            var u = S.User(userId);
            var appIds = u != null && u.FavoriteAppIds.Any() ? u.FavoriteAppIds.ToList() : S.App(shellAppId)?.ConnectionIds.ToList() ?? new List<int>();
            var items = S.Articles.Where(a => (a.AppId == shellAppId || appIds.Contains(a.AppId)) && !a.IsDraft)
                .OrderByDescending(a => a.PublishedAt)
                .Select(a => (Item)ArticleRow(a, userId)).ToList();
            items.AddRange(appIds.Select(S.App).Where(a => a != null).Select(a => AppRow<AppLink>(a, userId, ItemType.AppLink)));
            return Ok(items);
        });

        Get("/Items/GetItemsByQrCode", r =>
        {
            var userId = Int(r, "userId");
            var action = Str(r, "qrCodeAction");
            var items = new List<Item>();
            foreach (var qr in S.QrCodes.Where(q => q.Action == action))
            {
                foreach (var it in qr.Items)
                {
                    switch (it.ItemType)
                    {
                        case ItemType.Application:
                            if (S.App(it.Id) is AppRecord app)
                                items.Add(AppView(app, userId));
                            break;
                        case ItemType.ArticleFull:
                            if (S.Article(it.Id) is ArticleRecord a && Visible(a, userId))
                            {
                                var full = FullArticle(a, userId);
                                full.ItemType = ItemType.ArticleFull;
                                items.Add(full);
                            }
                            break;
                        case ItemType.Menu:
                            if (S.FindMenu(it.Id, out _) is Menu menu)
                                items.AddRange(PresentList(Copy<List<Item>>(new List<Item> { menu }), userId));
                            break;
                        default:
                            items.AddRange(PresentList(Copy<List<Item>>(new List<Item> { it }), userId));
                            break;
                    }
                }
            }
            return Ok(items);
        });
    }

    /// <summary>The stored children GET /Menus lists, by its itemsListType; null when the parent is unknown.</summary>
    List<Item> ListChildren(HttpRequest r, int userId)
    {
        var parentId = Int(r, "parentItemId");
        if (!Enum.TryParse<ItemsListType>(Str(r, "itemsListType"), true, out var listType))
            listType = ItemsListType.MenuItems;
        switch (listType)
        {
            case ItemsListType.HomepageItems:
                return (S.App(Int(r, "appId"))?.HomepageItem as Menu)?.Children;
            case ItemsListType.M1CardItems:
                return S.Cards.FirstOrDefault(c => c.Id == parentId && userId != 0 && c.UserId == userId)?.Children;
            case ItemsListType.ArticleItems:
                return S.Article(parentId)?.Children;
            case ItemsListType.Questions:
                return S.Article(parentId)?.Children?.Where(c => c.ItemType == ItemType.Question).ToList();
            default:
                return S.FindMenu(parentId, out _)?.Children;
        }
    }

    bool Visible(ArticleRecord a, int userId) => !a.IsDraft || (userId != 0 && a.OwnerUserId == userId);

    /// <summary>The app as the user gets it: article references in its menus filled in.</summary>
    M1App AppView(AppRecord app, int userId)
    {
        var view = Copy<M1App>(app);
        view.ItemType = ItemType.Application;
        if (view.HomepageItem is Menu home && home.Children != null)
            home.Children = PresentList(home.Children, userId);
        view.SideBarItems = PresentList(view.SideBarItems ?? new List<Item>(), userId);
        return view;
    }

    /// <summary>
    /// Fills in a copied list for the user: a plain ArticlePartial entry is a reference to the
    /// stored article with that Id (dropped when the user may not see it), menus are filled in
    /// the same way, questions say whether the user answered them.
    /// </summary>
    List<Item> PresentList(List<Item> items, int userId)
    {
        var list = new List<Item>();
        foreach (var it in items)
        {
            if (it.GetType() == typeof(ArticlePartial) && S.Article(it.Id) is ArticleRecord a)
            {
                if (Visible(a, userId))
                    list.Add(ArticleRow(a, userId));
                continue;
            }
            if (it is Menu m && m.Children != null)
                m.Children = PresentList(m.Children, userId);
            if (it is Question q)
                q.QuestionAlreadyAnswered = userId != 0 && S.Answers.Any(x => x.QuestionId == q.Id && x.SelectedBy.Contains(userId));
            list.Add(it);
        }
        return list;
    }

    ArticlePartial ArticleRow(ArticleRecord a, int userId)
    {
        var row = Copy<ArticlePartial>(a);
        Personalize(row, a, userId);
        return row;
    }

    ArticleFull FullArticle(ArticleRecord a, int userId)
    {
        var full = Copy<ArticleFull>(a);
        Personalize(full, a, userId);
        full.Children = PresentList(full.Children ?? new List<Item>(), userId);
        full.MapElements ??= new List<MapElementDTO>();
        return full;
    }

    /// <summary>The user's favourite flag, rating (own, else the average) and edit right.</summary>
    void Personalize(ArticlePartial row, ArticleRecord a, int userId)
    {
        var u = S.User(userId);
        var ratings = S.Users.Where(x => x.Ratings.ContainsKey(a.Id)).Select(x => x.Ratings[a.Id]).ToList();
        row.ItemType = ItemType.ArticlePartial;
        row.IsFavorite = u != null && u.FavoriteArticleIds.Contains(a.Id);
        row.Rating = u != null && u.Ratings.TryGetValue(a.Id, out var own) ? own : ratings.Count == 0 ? 0 : Math.Round(ratings.Average(), 1);
        row.CanEdit = u != null && a.OwnerUserId == u.Id;
    }

    T AppRow<T>(AppRecord app, int userId, ItemType kind) where T : AppLink, new()
    {
        var u = S.User(userId);
        return new T
        {
            Id = app.Id,
            ItemType = kind,
            Title = app.Title,
            IconUrl = app.IconUrl,
            ImageUrl = app.ImageUrl,
            RowBackgroundColor = app.RowBackgroundColor,
            RowTextColor = app.RowTextColor,
            Latitude = app.Latitude,
            Longitude = app.Longitude,
            Address = app.Address,
            HasLocation = app.HasLocation,
            IsFavorite = u != null && u.FavoriteAppIds.Contains(app.Id),
        };
    }

    List<Answer> AnswersOf(int questionId, int userId) =>
        S.Answers.Where(a => a.QuestionId == questionId).Select(a => new Answer
        {
            Id = a.Id,
            Text = $"{a.Text} ({a.SelectedBy.Count})",
            Selected = userId != 0 && a.SelectedBy.Contains(userId),
            ShowWhoSelectedThisAnswerButton = a.SelectedBy.Count > 0,
            RowBackgroundColor = a.RowBackgroundColor,
            RowTextColor = a.RowTextColor,
        }).ToList();

    /// <summary>
    /// Articles and apps matching the text, category, subcategory and, when latitude, longitude and
    /// radius (km) are all given, the distance. Located articles come back as ArticlePartial (map
    /// tab), others as NewsFeed rows; apps as AppLink.
    /// </summary>
    List<Item> Search(HttpRequest r)
    {
        var userId = Int(r, "userId");
        var network = Int(r, "networkToSearchId");
        var text = (Str(r, "searchString") ?? "").Trim();
        var categoryId = NInt(r, "categoryId");
        var subcategoryId = NInt(r, "subcategoryId");
        var lat = Dbl(r, "latitude");
        var lon = Dbl(r, "longitude");
        var radius = Dbl(r, "radius");
        bool near(Item it) => lat == null || lon == null || radius == null || (it.HasLocation && DistanceKm(lat.Value, lon.Value, it.Latitude, it.Longitude) <= radius.Value);

        var results = new List<Item>();
        foreach (var a in S.Articles.Where(a => !a.IsDraft && (network == 0 || a.AppId == network)))
        {
            if ((text.Length == 0 || Has(a.Title, text) || Has(a.Body, text) || Has(a.Address, text) || Has(a.Author, text))
                && (categoryId == null || a.CategoryId == categoryId) && (subcategoryId == null || a.SubcategoryId == subcategoryId) && near(a))
            {
                var row = ArticleRow(a, userId);
                row.ItemType = a.HasLocation ? ItemType.ArticlePartial : ItemType.NewsFeed;
                results.Add(row);
            }
        }
        foreach (var app in S.Apps.Where(a => a.Id != Int(r, "shellAppId") && (network == 0 || a.Id == network)))
        {
            if ((text.Length == 0 || Has(app.Title, text)) && (categoryId == null || app.CategoryId == categoryId)
                && (subcategoryId == null || app.SubcategoryId == subcategoryId) && near(app))
                results.Add(AppRow<AppLink>(app, userId, ItemType.AppLink));
        }
        return results;
    }

    static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
    {
        double rad(double d) => d * Math.PI / 180;
        var h = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2) + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lon2 - lon1) / 2), 2);
        return 2 * 6371 * Math.Asin(Math.Sqrt(h));
    }
}
