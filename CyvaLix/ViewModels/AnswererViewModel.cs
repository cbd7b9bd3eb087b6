/*
 * Holds an answerer's name, answer text and icon URL as settable properties.
 */
namespace CyvaLix.ViewModels
{
    public class AnswererViewModel
    {
        public string AnswererName { get; set; }
        public string Answer { get; set; }
        public string IconUrl { get; set; }
    }
}
