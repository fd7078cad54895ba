// Stand-in for Visual Studio's template providers (Microsoft.VisualStudio.TemplateProviders.Templates): the template
// description the package copies.
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Microsoft.VisualStudio.TemplateProviders.Templates
{
    public enum VsTemplateFileType
    {
        Unknown,
        Project,
        Item,
        ProjectGroup
    }

    /// <summary>A tag of a template (language, platform or project type); the package only copies tags.</summary>
    public sealed class TemplateTag { }

    public interface IVsTemplate
    {
        bool AddDefaultExtension { get; }
        string ApplicationCategoryId { get; }
        bool CreateNewFolder { get; }
        string DefaultName { get; }
        string Description { get; }
        string FullPath { get; }
        string Id { get; }
        bool IsBlankSolution { get; }
        bool IsBreadcrumbTemplate { get; }
        bool IsCodeSeparationEnabled { get; }
        bool IsDeferredSaveProject { get; }
        bool IsItemTemplate { get; }
        bool IsLocalTemplate { get; }
        bool IsLocationBrowseButtonEnabled { get; }
        bool IsLocationFieldDisabled { get; }
        bool IsMasterPageEnabled { get; }
        bool IsNameFieldDisabled { get; }
        bool IsProjectTemplate { get; }
        bool IsSelected { get; }
        bool IsSolutionTemplate { get; }
        bool IsTrusted { get; }
        BitmapSource MediumThumbnailImage { get; }
        string MinFxVersion { get; }
        string MRUPrefix { get; }
        string Name { get; }
        string NonLocalizedCategoryFullName { get; }
        string NonLocalizedName { get; }
        string NonNullName { get; }
        BitmapSource PreviewImage { get; }
        float Priority { get; }
        string ProjectType { get; }
        bool ProvideDefaultName { get; }
        bool RequiresNewFolder { get; }
        BitmapSource SmallThumbnailImage { get; }
        string TemplateId { get; }
        VsTemplateFileType TemplateType { get; }
        IReadOnlyCollection<TemplateTag> TemplateTags { get; }
    }
}
