/*
 * Edition enumeration with a single value, Studio.
 */
namespace DotVVM.Integration.VisualStudio.Common.Data
{
    public enum VisualStudioEdition
    {
        Studio
    }
}
