// Stand-in for the app's backend API server: sign-in, registration, profiles, push device
// registration and apps users create.
using CyvaLix.DataObjects;

namespace Server;

public partial class Api
{
    void MapUsers()
    {
        Map("POST", "/Auth", (r, body) => SignIn(Body<UserCredentialsDto>(body)));
        Map("POST", "/FbAuth", (r, body) => SignIn(Body<UserCredentialsDto>(body)));

        Map("POST", "/Auth/RegisterAndAuthenticate", (r, body) =>
        {
            var d = Body<RegisterUserDTO>(body);
            if (!IsEmail(d?.Email))
                return Fail("Enter a valid e-mail address.");
            if (string.IsNullOrWhiteSpace(d.Password))
                return Fail("Enter a password.");
            var username = string.IsNullOrWhiteSpace(d.Username) ? d.Email.Trim() : d.Username.Trim();
            if (Taken(u => u.Email, d.Email, 0))
                return Fail("This e-mail address is already registered.");
            if (Taken(u => u.Username, username, 0))
                return Fail("This username is taken.");
            var user = new UserRecord
            {
                Id = S.Users.Select(u => u.Id).DefaultIfEmpty(0).Max() + 1,
                Username = username,
                Email = d.Email.Trim(),
                Password = d.Password,
                FirstName = d.FirstName,
                LastName = d.LastName,
                Gender = Enum.IsDefined(typeof(Gender), d.Gender) ? (Gender)d.Gender : Gender.NotSpecified,
                YearOfBirth = d.YearOfBirth,
            };
            S.Users.Add(user);
            return Ok(new UserInfoDto { UserId = user.Id });
        });

        Get("/Users/CheckUsernameAvailability", r =>
        {
            var name = Str(r, "username");
            return Ok(!string.IsNullOrWhiteSpace(name) && !Taken(u => u.Username, name, Int(r, "userId")));
        });

        Get("/Users/CheckEmailAvailability", r =>
        {
            var email = Str(r, "email");
            return Ok(!string.IsNullOrWhiteSpace(email) && !Taken(u => u.Email, email, Int(r, "userId")));
        });

        Get("/Users/GetUserProfile", r =>
        {
            var u = S.User(Int(r, "userId"));
            if (u == null)
                return Fail("Sign in to see your profile.");
            return Ok(new UserProfile
            {
                Username = u.Username,
                FirstName = u.FirstName,
                LastName = u.LastName,
                Email = u.Email,
                ProfileImageUrl = u.ProfileImageUrl,
                Gender = u.Gender,
                YearOfBirth = u.YearOfBirth,
            });
        });

        Map("POST", "/Users/UpdateUserProfile", (r, body) =>
        {
            var u = S.User(Int(r, "userId"));
            var p = Body<UserProfile>(body);
            if (u == null || p == null)
                return Fail("Sign in to edit your profile.");
            if (string.IsNullOrWhiteSpace(p.Username))
                return Fail("Enter a username.");
            if (Taken(x => x.Username, p.Username, u.Id))
                return Fail("This username is taken.");
            if (!IsEmail(p.Email))
                return Fail("Enter a valid e-mail address.");
            if (Taken(x => x.Email, p.Email, u.Id))
                return Fail("This e-mail address is already registered.");
            u.Username = p.Username.Trim();
            u.FirstName = p.FirstName;
            u.LastName = p.LastName;
            u.Email = p.Email.Trim();
            u.ProfileImageUrl = p.ProfileImageUrl;
            u.Gender = p.Gender;
            u.YearOfBirth = p.YearOfBirth;
            return Ok(true);
        });

        Map("POST", "/Users/ChangePassword", (r, body) =>
        {
            var u = S.User(Int(r, "userId"));
            var d = Body<ChangePasswordDto>(body);
            if (u == null || d == null)
                return Fail("Sign in to change your password.");
            if (d.CurrentPassword != u.Password)
                return Fail("The current password is wrong.");
            if (string.IsNullOrWhiteSpace(d.NewPassword))
                return Fail("Enter a new password.");
            u.Password = d.NewPassword;
            return Ok(true);
        });

        Map("POST", "/Users/UploadUserProfileImage", (r, _) =>
        {
            if (S.User(Int(r, "userId")) == null)
                return Fail("Sign in to upload a photo.");
            var url = SaveUpload(r);
            return url == null ? Fail("No image was sent.") : Ok(url);
        });

        Map("PUT", "/Users/SetLanguagesForUser", (r, _) =>
        {
            var u = S.User(Int(r, "userId"));
            if (u == null)
                return Fail("Sign in to set your languages.");
            u.SystemCultureLanguageName = Str(r, "systemCultureLanguageName");
            u.PreferredContentCultureLanguageName = Str(r, "preferredContentCultureLanguageName");
            u.SecondPreferredContentCultureLanguageName = Str(r, "secondPreferredContentCultureLanguageName");
            return Ok(true);
        });

        // Answers the registration id as plain text.
        Map("POST", "/Notifications/RegisterDevice", (r, _) =>
        {
            var handle = Str(r, "handle");
            if (string.IsNullOrWhiteSpace(handle))
                return Results.Text("A device handle is needed.", statusCode: 400);
            var device = S.Devices.FirstOrDefault(d => d.Handle == handle);
            if (device == null)
                S.Devices.Add(device = new DeviceRecord { RegistrationId = "reg-" + S.NextId(), Handle = handle });
            device.UserId = Int(r, "userId");
            device.AppId = NInt(r, "appId");
            return Results.Text(device.RegistrationId);
        });

        Map("PUT", "/Notifications/UpdateDeviceRegistration", (r, body) =>
        {
            var device = S.Devices.FirstOrDefault(d => d.RegistrationId == Str(r, "notificationHubRegistrationId"));
            if (device == null)
                return Results.NotFound();
            var update = Body<DeviceNotificationsRegistration>(body);
            if (!string.IsNullOrWhiteSpace(update?.Handle))
                device.Handle = update.Handle;
            device.UserId = Int(r, "userId");
            device.AppId = NInt(r, "appId");
            return Results.Ok();
        });

        Map("POST", "/v1/apps", (r, _) =>
        {
            var u = S.User(Int(r, "userId"));
            var name = Str(r, "newAppName")?.Trim();
            if (u == null)
                return Fail("Sign in to create an app.");
            if (string.IsNullOrEmpty(name))
                return Fail("Enter a name for the app.");
            var app = NewApp(name, Str(r, "appOwner"));
            S.Apps.Add(app);
            S.App(Int(r, "shellAppId"))?.ConnectionIds.Add(app.Id);
            u.FavoriteAppIds.Add(app.Id);
            return Ok<int?>(app.Id);
        });
    }

    /// <summary>Whether a user other than the given one already has this username or e-mail (field).</summary>
    bool Taken(Func<UserRecord, string> field, string value, int exceptUserId) =>
        S.Users.Any(u => u.Id != exceptUserId && Same(field(u), value));

    IResult SignIn(UserCredentialsDto c)
    {
        var u = c == null ? null : S.Users.FirstOrDefault(x => (Same(x.Email, c.EmailOrUsername) || Same(x.Username, c.EmailOrUsername)) && x.Password == c.Password);
        return u == null ? Fail("Wrong e-mail or password.") : Ok(new UserInfoDto { UserId = u.Id });
    }

    /// <summary>A new app: a grid homepage with an articles menu the owner can add to, and a side bar to sign in and out.</summary>
    AppRecord NewApp(string name, string appOwner)
    {
        var articles = new Menu { Id = S.NextId(), ItemType = ItemType.Menu, Title = "Articles", MenuDisplayType = MenuDisplayType.List, CanAddArticle = true, Children = new List<Item>() };
        return new AppRecord
        {
            Id = S.Apps.Select(a => a.Id).DefaultIfEmpty(0).Max() + 1,
            ItemType = ItemType.Application,
            Title = name,
            MainColor = "#1E88E5",
            HomepageItem = new Menu
            {
                Id = S.NextId(),
                ItemType = ItemType.Dashboard,
                Title = name,
                MenuDisplayType = MenuDisplayType.Grid,
                Children = new List<Item> { articles },
            },
            SideBarItems = new List<Item>
            {
                new Item { Id = S.NextId(), ItemType = ItemType.MenuSection, Title = string.IsNullOrWhiteSpace(appOwner) ? name : $"{name} ({appOwner.Trim()})" },
                new Menu { Id = articles.Id, ItemType = ItemType.Menu, Title = articles.Title },
                new Item { Id = S.NextId(), ItemType = ItemType.Login, Title = "Sign in" },
                new Item { Id = S.NextId(), ItemType = ItemType.Logout, Title = "Sign out" },
            },
        };
    }
}
