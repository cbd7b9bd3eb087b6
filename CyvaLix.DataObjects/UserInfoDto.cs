namespace CyvaLix.DataObjects
{
    /// <summary>
    /// The user a sign-in or registration signed in; UserId goes with every later API call.
    /// </summary>
    public class UserInfoDto
    {
        public int UserId { get; set; }
    }
}
