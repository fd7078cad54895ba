/*
 * MEF-exported classifier provider for the dothtml content type. It hands out one
 * DothtmlClassifier per buffer and exposes the shared services those classifiers call back into.
 * At construction it subscribes to Visual Studio theme changes so the colour manager can refresh
 * classification colours, and it unsubscribes in Dispose.
 */
using System;
using DotVVM.Integration.VisualStudio.API;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.WebTools.Languages.Html.Editor.Classification;
using Microsoft.WebTools.Languages.Html.Filters;
using Microsoft.WebTools.Languages.Shared.Editor.Services;
using Task = System.Threading.Tasks.Task;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.Classification
{
    [Export(typeof(IClassifierProvider))]
    [ContentType("dothtml")]
    public class DothtmlClassifierProvider : IClassifierProvider, IDisposable
    {
        [ImportingConstructor]
        public DothtmlClassifierProvider(
            IClassificationTypeRegistryService registry,
            DothtmlCompletionContextProvider contextProvier,
            ClassificationColorManager classificationColorManager,
            IThreadingService threadingervice,
            ILicenseFacade licensingFacade)
        {
            Registry = registry;
            ContextProvier = contextProvier;
            this.classificationColorManager = classificationColorManager;
            ThreadingService = threadingervice;
            LicensingFacade = licensingFacade;

            // Paired with the removal in Dispose. Until then, the static ThemeChanged event keeps
            // a reference to this provider.
            VSColorTheme.ThemeChanged += UpdateTheme;
        }

        public IClassificationTypeRegistryService Registry { get; }

        public DothtmlCompletionContextProvider ContextProvier { get; }

        public IThreadingService ThreadingService { get; }

        public ILicenseFacade LicensingFacade { get; }

        private readonly ClassificationColorManager classificationColorManager;

        /// <summary>
        /// The dothtml buffer is assumed non-null. Storing the classifier as a singleton buffer
        /// property means repeated calls for the same buffer return the first instance, and only
        /// that instance's getter closure is kept.
        /// </summary>
        public IClassifier GetClassifier(ITextBuffer textBuffer)
        {
            var dotvvmBuffer = textBuffer.GetDothtmlBuffer()!;

            HtmlClassifier classifier = null;
            // The HtmlClassifier lookup is deferred until artifacts are first requested, then
            // cached in the captured local for later calls.
            Func<ArtifactCollection> arterfctsGetter = () => (classifier ??= ServiceManager.GetService<HtmlClassifier>(dotvvmBuffer)).ArtifactCollection;

            return dotvvmBuffer.Properties.GetOrCreateSingletonProperty(() => new DothtmlClassifier(dotvvmBuffer, arterfctsGetter, this));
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
