/*
 * Holds the name of the HTML projection content type.
 */
namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class HtmlContants
    {
        public const string ProjectionContentTypeName = "HTMLXProjection";
    }
}
