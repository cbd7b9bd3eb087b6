namespace CyvaLix.DataObjects
{
    /// <summary>
    /// What every API call answers: the payload, or an error message for the user.
    /// </summary>
    public class ServiceResponse<T>
    {
        public T Payload { get; set; }

        public string ErrorMessage { get; set; }
    }
}
