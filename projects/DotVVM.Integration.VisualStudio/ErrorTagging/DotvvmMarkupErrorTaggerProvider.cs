/*
 * Supplies error tags for dothtml buffers to the Visual Studio editor through MEF. The editor
 * calls CreateTagger for each buffer. That method builds one DotvvmMarkupErrorTagger from the
 * imported services and caches it in the buffer's property bag.
 */
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.ErrorTagging;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.ErrorTagging
{
    /// <summary>
    /// These attributes limit this provider to buffers with the dothtml content type and to
    /// requests for ErrorTag.
    /// </summary>
    [Export(typeof(ITaggerProvider))]
    [ContentType("dothtml")]
    [TagType(typeof(ErrorTag))]
    public class DotvvmMarkupErrorTaggerProvider : ITaggerProvider
    {
        /// <summary>
        /// MEF fills this private field the same way it fills the public imported properties.
        /// </summary>
        [Import]
        private ILicenseFacade licenseFacade;

        [Import]
        public IProcessedFilesCache FileCache { get; set; }

        [Import]
        public DothtmlCompletionContextProvider CompletionContextProvider { get; set; }

        [Import]
        public IEnvironmentConfigurationProvider EnvironmentConfigurationProvider { get; set; }

        [Import]
        public ErrorTaggerLogic ErrorTaggerLogic { get; set; }

        [Import]
        public IThreadingService ThreadingService { get; set; }

        [Import]
        public IInputNotificationService InputNotificationService { get; set; }

        /// <summary>
        /// The tagger keeps the services it received when it was first created, and later requests
        /// for the same buffer reuse it.
        /// </summary>
        public ITagger<T> CreateTagger<T>(ITextBuffer buffer) where T : ITag
        {
            // One tagger is created per buffer and shared by every request for it; the cast
            // returns null when T is not a tag type this tagger produces.
            return buffer.Properties.GetOrCreateSingletonProperty<DotvvmMarkupErrorTagger>(() => new DotvvmMarkupErrorTagger(buffer, ErrorTaggerLogic, CompletionContextProvider, EnvironmentConfigurationProvider, licenseFacade, ThreadingService, InputNotificationService)) as ITagger<T>;
        }
    }
}
