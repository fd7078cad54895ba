/*
 * Three boolean compiler flags, which CompilerStorage stores and loads as JSON.
 */
namespace DotVVM.Integration.VisualStudio.Common.Options
{
    public class CompilerOptionsData
    {
        public bool Enabled { get; set; }
        public bool CheckViewsForErrors { get; set; }
        public bool ResolveConfiguration { get; set; }
    }
}
