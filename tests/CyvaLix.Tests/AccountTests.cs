/*
 * Tests of the account screens, driven through a text session: commands such as "tap", "type",
 * "answer" and "photo" go to the phone, and the test waits until given text shows on its screen.
 * Results are checked twice, on the app's own signed-in flag and straight on the server over HTTP,
 * through its profile endpoint and its /Auth sign-in. Each test starts its own session and waits
 * for the "News & events" home before acting; the helpers below chain the menu steps that several
 * tests share.
 */
using Newtonsoft.Json.Linq;

namespace CyvaLix.Tests;

/// <summary>The account: sign in, register, sign out, the profile (view, edit, photo) and the password.</summary>
public class AccountTests
{
    /// <summary>
    /// Reads the app's static data service, so it shows the app's sign-in state at the moment of
    /// the check, not the screen's.
    /// </summary>
    static bool SignedIn => CyvaLix.App.DataService.SignedInAsRegisteredUser;

    static void SignOut(Session s)
    {
        // The home screen is taken before signing out and given to WaitReloaded, which waits for
        // the reload the sign-out causes.
        var home = Session.HomePage();
        s.Do("Sign out", "menu");
        s.Phone.Do("tap Sign out");
        s.WaitReloaded(home);
        s.Phone.WaitFor(Session.Home);
    }

    /// <summary>
    /// Returns the screen once waitFor shows, so callers can wait either for profile data such as a
    /// surname or for the load-error alert.
    /// </summary>
    static string OpenProfile(Session s, string waitFor)
    {
        s.Do("My profile", "menu");
        s.Do("UserProfilePage", "tap My profile");
        return s.Phone.WaitFor(waitFor);
    }

    /// <summary>
    /// Goes from the menu to the sign-in page and on to the register page, waiting for each page's
    /// text before the next tap.
    /// </summary>
    static void OpenRegister(Session s)
    {
        s.Do("Sign out", "menu");
        s.Do("LoginPage", "tap Sign in");
        s.Do("RegisterPage", "tap Register");
    }

    /// <summary>Waits until the loading mask is gone (the screen is read after the app's queued work).</summary>
    static void WaitLoaded(Session s) =>
        Assert.True(SpinWait.SpinUntil(() => !s.Phone.Screen().Contains("loading:"), 15000));

    /// <summary>
    /// Reads the profile the server holds, not what the app shows, so a test can tell whether an
    /// edit was stored.
    /// </summary>
    static JObject ServerProfile(Session s, int userId) =>
        (JObject)JObject.Parse(s.Http.GetStringAsync("/Users/GetUserProfile?userId=" + userId).Result)["Payload"];

    /// <summary>Whether the server's sign-in takes this password.</summary>
    static bool ServerSignsIn(Session s, string email, string password)
    {
        var body = new StringContent("{\"EmailOrUsername\":\"" + email + "\",\"Password\":\"" + password + "\"}", System.Text.Encoding.UTF8, "application/json");
        var answer = JObject.Parse(s.Http.PostAsync("/Auth?shellAppId=1", body).Result.Content.ReadAsStringAsync().Result);
        // An accepted sign-in answers with an object in Payload; any other answer, a missing
        // Payload included, counts as refused.
        return answer["Payload"]?.Type == JTokenType.Object;
    }

    [Fact]
    public void SigningInReloadsTheAppForTheSignedInUser()
    {
        using var s = Session.Start(waitFor: "News & events");
        var home = s.SignIn();
        // SignIn returns the screen after sign-in; the sign-in page must be gone from it.
        Assert.DoesNotContain("LoginPage", home);
        Assert.True(SignedIn);

        // Ana's own draft shows to her only.
        s.Do("Autumn fair (draft)", "tap News & events");
    }

    [Fact]
    public void AWrongPasswordGetsTheCheckYourUsernameAndPasswordAlert()
    {
        using var s = Session.Start(waitFor: "News & events");
        // The third argument is the text waited for in place of the home screen; here the refusal
        // alert.
        s.SignIn("ana@example.com", "secret2", "Please check your username and password.");
        Assert.False(SignedIn);
        Assert.Contains("LoginPage", s.Do("LoginPage", "answer OK"));
    }

    [Fact]
    public void SigningOutReloadsTheAppAsBeforeSignIn()
    {
        using var s = Session.Start(waitFor: "News & events");
        s.SignIn();
        SignOut(s);

        // A seeded article shows, while the signed-in user's own draft does not.
        var news = s.Do("Support the animal shelter", "tap News & events");
        Assert.DoesNotContain("Autumn fair (draft)", news);
    }

    [Fact]
    public void RegisteringCreatesTheUserSignsThemInAndTheirPasswordSignsInAgain()
    {
        using var s = Session.Start(waitFor: "News & events");
        OpenRegister(s);
        s.Phone.Do("type E-mail address = eva@example.com");
        s.Phone.Do("type New password = pw-eva");
        s.Phone.Do("type Confirm password = pw-eva");
        s.Phone.Do("tap Register");
        // Sign-in after registering is not immediate, so the flag is polled for up to 15 seconds.
        Assert.True(SpinWait.SpinUntil(() => SignedIn, 15000));

        var profile = OpenProfile(s, "eva@example.com");
        Assert.DoesNotContain("could not be loaded", profile);

        SignOut(s);
        s.SignIn("eva@example.com", "pw-eva");
        Assert.True(SignedIn);
    }

    [Fact]
    public void RegisterRefusesEmptyAndDifferentPasswordsAndATakenEmail()
    {
        using var s = Session.Start(waitFor: "News & events");
        OpenRegister(s);
        // The in-use hint shows while the address of an existing user is typed, before Register is
        // tapped.
        s.Do("This e-mail address is already in use", "type E-mail address = ben@example.com");

        s.Do("Username and password are required.", "tap Register");
        s.Do("The passwords do not match", "type New password = pw1", "type Confirm password = pw2");
        s.Do("The passwords must match.", "tap Register");

        // The server refuses the taken address.
        s.Do("Registration failed.", "type Confirm password = pw1", "tap Register");
        Assert.False(SignedIn);
        // User 2 on the server is still Ben, so the refused registration changed nothing.
        Assert.Equal("Ben", (string)ServerProfile(s, 2)["FirstName"]);
    }

    [Fact]
    public void TheProfileShowsTheUsersDataAsTheServerHoldsIt()
    {
        using var s = Session.Start(waitFor: "News & events");
        s.SignIn("ben@example.com", "secret2");
        var profile = OpenProfile(s, "ben@example.com");
        // Username, names, gender and year of birth of the seeded user all show.
        foreach (var shown in new[] { "ben", "Ben", "Novak", "Male", "1985" })
            Assert.Contains(shown, profile);
    }

    [Fact]
    public void WithoutSignInTheProfileCannotBeLoadedAndGoBackReturns()
    {
        using var s = Session.Start(waitFor: "News & events");
        var alert = OpenProfile(s, "Your profile could not be loaded");
        // Without sign-in, Retry fails again and brings the alert back, with no loading mask left
        // behind, while Go back leaves the profile page.
        Assert.Contains("[Retry] [Go back]", alert);
        Assert.DoesNotContain("loading:", s.Do("Your profile could not be loaded", "answer Retry"));
        Assert.DoesNotContain("UserProfilePage", s.Do(Session.Home, "answer Go back"));
    }

    [Fact]
    public void EditingTheProfileStoresTheFieldsAndTheNewPhoto()
    {
        using var s = Session.Start(waitFor: "News & events");
        s.SignIn();
        OpenProfile(s, "Horvat");
        s.Do("UserProfileEditPage", "tap Edit");
        // The add-image button opens a sheet whose options include "Remove photo".
        s.Do("Remove photo", "tap image_add_button.png");
        var photo = Path.GetTempFileName();
        File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 1, 2, 3 });
        // The photo command hands the phone the file that the gallery choice then picks.
        s.Phone.Do("photo " + photo);
        s.Phone.Do("answer Choose from gallery");
        // The upload shows a loading mask; typing waits until it is gone.
        WaitLoaded(s);

        s.Phone.Do("type First name = Anna");
        s.Phone.Do("type Year of birth = 1991");
        // The waited text holds the profile page's title, so Save has to return to the profile
        // page.
        s.Do("UserProfilePage \"My profile\"]", "tap Save");
        Assert.Contains("1991", s.Phone.WaitFor("Anna"));

        var stored = ServerProfile(s, 1);
        Assert.Equal("Anna", (string)stored["FirstName"]);
        Assert.Equal(1991, (int)stored["YearOfBirth"]);
        var url = (string)stored["ProfileImageUrl"];
        // The photo is stored under the server's /files/ path and served back byte for byte.
        Assert.StartsWith(s.BaseUrl + "/files/", url);
        Assert.Equal(File.ReadAllBytes(photo), s.Http.GetByteArrayAsync(url).Result);
    }

    [Fact]
    public void EditProfileRefusesACancelledPhotoABlankUsernameAndATakenOne()
    {
        using var s = Session.Start(waitFor: "News & events");
        s.SignIn();
        OpenProfile(s, "Horvat");
        s.Do("UserProfileEditPage", "tap Edit");
        s.Do("Remove photo", "tap image_add_button.png");
        // An empty photo path stands for a cancelled pick, which shows the error alert.
        s.Do("There was an error.", "photo ", "answer Choose from gallery");

        s.Do("The username cannot be blank.", "type Username = ", "tap Save");

        // The server refuses a username another user has.
        s.Do("There was an error.", "type Username = ben", "tap Save");
        // A refused save keeps the edit page open, and the server keeps the old username.
        Assert.Contains("UserProfileEditPage", s.Phone.Screen());
        Assert.Equal("ana", (string)ServerProfile(s, 1)["Username"]);
    }

    [Fact]
    public void ChangingThePasswordLetsOnlyTheNewOneSignIn()
    {
        using var s = Session.Start(waitFor: "News & events");
        s.SignIn();
        OpenProfile(s, "Horvat");
        s.Do("ChangePasswordPage", "tap Password settings");
        s.Phone.Do("type Current password = secret1");
        s.Phone.Do("type New password = fresh-pw");
        s.Phone.Do("type Confirm password = fresh-pw");
        var saved = s.Do("Saved.", "tap Change password");
        Assert.DoesNotContain("The passwords do not match", saved);
        s.Phone.WaitFor("UserProfilePage \"My profile\"]");

        SignOut(s);
        s.SignIn("ana@example.com", "secret1", "Please check your username and password.");
        s.Phone.Do("answer OK");
        // The sign-in page is still open after the refusal, so only the password is retyped.
        s.Do(Session.Home, "type Password = fresh-pw", "tap Sign in");
        Assert.True(SignedIn);
    }

    [Fact]
    public void ChangePasswordShowsAMismatchAndRefusesAWrongCurrentPassword()
    {
        using var s = Session.Start(waitFor: "News & events");
        s.SignIn();
        OpenProfile(s, "Horvat");
        s.Do("ChangePasswordPage", "tap Password settings");
        s.Do("The passwords do not match", "type Current password = secret1", "type New password = pw1", "type Confirm password = pw2");
        s.Do("The passwords must match.", "tap Change password");
        // A mismatch never reaches the server: the old password still signs in.
        Assert.True(ServerSignsIn(s, "ana@example.com", "secret1"));

        // Confirm is set to pw1 to match the new password, so only the wrong current password is
        // left to be refused.
        s.Do("There was an error.", "type Current password = wrong", "type Confirm password = pw1", "tap Change password");
        Assert.Contains("ChangePasswordPage", s.Phone.Screen());
        Assert.True(ServerSignsIn(s, "ana@example.com", "secret1"));
    }
}
