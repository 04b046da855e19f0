namespace Currencies
{
    /// <summary>
    /// One item of the currency news feed, as the news list on MainPage shows it.
    /// </summary>
    public class RssItem
    {
        public RssItem(string title, string summary, string publishedDate, string url)
        {
            Title = title;
            Summary = summary;
            PublishedDate = publishedDate;
            Url = url;
        }

        public string Title { get; set; }
        public string Summary { get; set; }
        public string PublishedDate { get; set; }
        public string Url { get; set; }
    }
}
