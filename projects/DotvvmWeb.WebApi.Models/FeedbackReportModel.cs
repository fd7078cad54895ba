/*
 * Holds one feedback report: free-text positives and negatives, an integer rating, a documentation
 * URL and the source kind.
 */
using DotvvmWeb.WebApi.Models.Enums;

namespace DotvvmWeb.WebApi.Models
{
    public class FeedbackReportModel
    {
        public string Positives { get; set; }
        public string Negatives { get; set; }

        public int Rating { get; set; }

        public string DocumentationUrl { get; set; }

        /// <summary>
        /// Defaults to 0 when never set, which matches no FeedbackReportSourceType member.
        /// </summary>
        public FeedbackReportSourceType Source { get; set; }
    }
}
