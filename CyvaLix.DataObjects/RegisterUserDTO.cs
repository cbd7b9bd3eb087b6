namespace CyvaLix.DataObjects
{
    /// <summary>
    /// What a registration sends; Gender holds a Gender value as a number.
    /// </summary>
    public class RegisterUserDTO
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public int Gender { get; set; }

        public int YearOfBirth { get; set; }
    }
}
