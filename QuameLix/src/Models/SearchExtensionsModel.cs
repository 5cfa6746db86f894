/*
 * Pairs a display name with an extensions string for search choices.
 */
namespace QuameLix.Models
{
    public class SearchExtensionsModel
    {
        public string DisplayName { get; set; }
        public string Extensions { get; set; }
    }
}
