namespace CyvaLix.DataObjects
{
    /// <summary>
    /// A quiz question; its answers are fetched separately.
    /// </summary>
    public class Question : Item
    {
        public bool QuestionAlreadyAnswered { get; set; }
    }
}
