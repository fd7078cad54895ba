/*
 * Exports, through MEF, the classifier provider for the "dothtml" content type. It also acts as
 * the shared service bag that each DothtmlClassifier reads: the type registry, completion-context
 * provider, threading service and license facade. GetClassifier creates at most one classifier per
 * dothtml buffer. While the provider is alive, theme changes are forwarded to the colour manager,
 * and Dispose removes that subscription.
 */
using System;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.ContentTypes;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.WebTools.Languages.Html.Editor.Classification;
using Microsoft.WebTools.Languages.Shared.Editor.Services;

namespace DotVVM.Integration.VisualStudio.Classification
{
    [Export(typeof(IClassifierProvider))]
    [ContentType("dothtml")]
    public class DothtmlClassifierProvider : IClassifierProvider, IDisposable
    {
        public IClassificationTypeRegistryService Registry { get; }

        public DothtmlCompletionContextProvider ContextProvier { get; }
        public IThreadingService ThreadingService { get; }
        public ILicenseFacade LicensingFacade { get; }
        private readonly ClassificationColorManager classificationColorManager;

        [ImportingConstructor]
        public DothtmlClassifierProvider(
            IClassificationTypeRegistryService registry,
            DothtmlCompletionContextProvider contextProvier,
            ClassificationColorManager classificationColorManager,
            IThreadingService threadingervice,
            ILicenseFacade licensingFacade)
        {
            this.Registry = registry;
            this.ContextProvier = contextProvier;
            this.classificationColorManager = classificationColorManager;
            this.ThreadingService = threadingervice;
            this.LicensingFacade = licensingFacade;

            // ThemeChanged is a static event, so this subscription holds the provider until
            // Dispose removes it.
            VSColorTheme.ThemeChanged += UpdateTheme;
        }

        public IClassifier GetClassifier(ITextBuffer textBuffer)
        {
            // The incoming buffer is mapped to its dothtml buffer, and the classifier and its
            // singleton property are attached to that buffer.
            var dotvvmBuffer = textBuffer.GetDothtmlBuffer();

            var classifier = default(HtmlClassifier);
            // The HtmlClassifier is resolved on the first call instead of now and is then cached
            // in the captured local, so later calls reuse it and read its current
            // ArtifactCollection.
            ArtifactCollection arterfctsGetter() => (classifier ?? (classifier = ServiceManager.GetService<HtmlClassifier>(dotvvmBuffer))).ArtifactCollection;

            // The singleton property returns the existing classifier when the buffer already has
            // one; the factory runs only the first time.
            return dotvvmBuffer.Properties.GetOrCreateSingletonProperty(() =>
                new DothtmlClassifier(dotvvmBuffer, arterfctsGetter, this)
            );
        }

        private void UpdateTheme(ThemeChangedEventArgs e)
        {
            classificationColorManager.UpdateColors();
        }

        public void Dispose()
        {
            VSColorTheme.ThemeChanged -= UpdateTheme;
        }
    }
}
