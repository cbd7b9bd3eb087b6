namespace CyvaLix.DataObjects
{
    /// <summary>
    /// What a sign-in sends: the e-mail address or username, and the password.
    /// </summary>
    public class UserCredentialsDto
    {
        public string EmailOrUsername { get; set; }

        public string Password { get; set; }
    }
}
