/*
 * View model contract exposing a settable root namespace for templates.
 */
namespace DotVVM.Integration.VisualStudio.Common.Templates
{
    public interface ITemplateViewModel
    {
        string RootNamespace { get; set; }
    }
}
