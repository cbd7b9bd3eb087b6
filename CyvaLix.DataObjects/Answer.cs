namespace CyvaLix.DataObjects
{
    /// <summary>
    /// One answer of a question, with whether the current user selected it.
    /// </summary>
    public class Answer
    {
        public long Id { get; set; }

        public bool Selected { get; set; }

        public string Text { get; set; }

        public bool ShowWhoSelectedThisAnswerButton { get; set; }

        /// <summary>
        /// Hex colour.
        /// </summary>
        public string RowBackgroundColor { get; set; }

        /// <summary>
        /// Hex colour.
        /// </summary>
        public string RowTextColor { get; set; }
    }
}
