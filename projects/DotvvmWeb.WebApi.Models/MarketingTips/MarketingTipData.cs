/*
 * Describes a marketing tip as a title and text with primary and secondary links, each link being
 * display text plus a URL.
 */
namespace DotvvmWeb.WebApi.Models.MarketingTips
{
    public class MarketingTipData
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public MarketingTipLink PrimaryLink { get; set; }
        public MarketingTipLink SecondaryLink { get; set; }
    }
    public class MarketingTipLink
    {
        public string Text { get; set; }
        public string Url { get; set; }
    }
}
