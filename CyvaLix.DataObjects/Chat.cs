namespace CyvaLix.DataObjects
{
    /// <summary>
    /// A conversation as listed in the overview; Detail is the line under the title.
    /// </summary>
    public class Conversation
    {
        public long Id { get; set; }

        public string Title { get; set; }

        public string IconUrl { get; set; }

        public string Detail { get; set; }
    }

    /// <summary>
    /// One message of a conversation, with its sender's name and icon.
    /// </summary>
    public class ChatMessage
    {
        public string IconUrl { get; set; }

        public string SenderName { get; set; }

        public string Text { get; set; }
    }
}
