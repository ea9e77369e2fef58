namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    /// <summary>
    /// A portal page the user visited.
    /// </summary>
    public class LinkVisited
    {
        public string Title { get; set; }
        public string PartialTitle { get; set; }
        public string Url { get; set; }
        public string ImageUrl { get; set; }
        public InitializationParameters.LinkType Type { get; set; }
    }
}
