namespace CyvaLix.DataObjects
{
    /// <summary>
    /// What a password change sends: the current password and the new one.
    /// </summary>
    public class ChangePasswordDto
    {
        public string CurrentPassword { get; set; }

        public string NewPassword { get; set; }
    }
}
