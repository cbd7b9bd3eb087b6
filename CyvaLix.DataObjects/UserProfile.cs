/*
 * Profile of the signed-in user; Gender is the enum here, while RegisterUserDTO sends the same
 * value as an int.
 */
namespace CyvaLix.DataObjects
{
    /// <summary>
    /// The signed-in user's profile.
    /// </summary>
    public class UserProfile
    {
        public string Username { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string ProfileImageUrl { get; set; }

        public Gender Gender { get; set; }

        public int YearOfBirth { get; set; }
    }
}
