/*
 * Supplies the editor's classifier for buffers of the "dothtml" content type. MEF injects the
 * services, which are kept as properties. The provider passes itself to each DothtmlClassifier so
 * the classifier can reach them. GetClassifier creates one classifier per dothtml buffer and
 * stores it in that buffer's property bag. The HTML classifier's artifact collection is looked up
 * lazily. A handler on the Visual Studio theme-changed event recomputes classification colors
 * until Dispose removes it.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using DotVVM.Integration.VisualStudio.Common;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Classification;
using Microsoft.Internal.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.WebTools.Languages.Html.Editor.Classification;
using Microsoft.WebTools.Languages.Shared.Editor.Services;
using Microsoft.WebTools.Languages.Html.Parser;

namespace DotVVM.Integration.VisualStudio.Classification
{
    /// <summary>
    /// Because of the ContentType attribute, the editor asks this provider only for buffers of the
    /// "dothtml" content type.
    /// </summary>
    [Export(typeof(IClassifierProvider))]
    [ContentType("dothtml")]
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Instantiated by ComponentModel.Composition")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Multiple classes in file are related.")]
    public class DothtmlClassifierProvider : IClassifierProvider, IDisposable
    {
        /// <summary>
        /// Read only by the theme-change handler.
        /// </summary>
        private readonly ClassificationColorManager classificationColorManager;

        public IClassificationTypeRegistryService Registry { get; }

        public DothtmlCompletionContextProvider ContextProvier { get; }

        public IThreadingService ThreadingService { get; }

        public ILicenseFacade LicensingFacade { get; }

        public ClassificationLogic ClassificationLogic { get; }

        /// <summary>
        /// MEF supplies all six arguments when it creates the export.
        /// </summary>
        [ImportingConstructor]
        public DothtmlClassifierProvider(IClassificationTypeRegistryService registry, DothtmlCompletionContextProvider contextProvier, ClassificationColorManager classificationColorManager, IThreadingService threadingervice, ILicenseFacade licensingFacade, ClassificationLogic classificationLogic)
        {
            this.Registry = registry;
            this.ContextProvier = contextProvier;
            this.classificationColorManager = classificationColorManager;
            ThreadingService = threadingervice;
            LicensingFacade = licensingFacade;
            ClassificationLogic = classificationLogic;
            // VSColorTheme.ThemeChanged is a static event, so this instance stays referenced until
            // Dispose unsubscribes.
            VSColorTheme.ThemeChanged += UpdateTheme;
        }

        public IClassifier GetClassifier(ITextBuffer textBuffer)
        {
            // The classifier is built for, and stored on, the buffer returned by GetDothtmlBuffer,
            // not on textBuffer itself.
            var dotvvmBuffer = textBuffer.GetDothtmlBuffer();
            HtmlClassifier classifier = null;
            // The HtmlClassifier service is looked up the first time the getter runs and is then
            // cached in the captured variable. This defers the lookup until DothtmlClassifier
            // first asks for artifacts.
            Func<ArtifactCollection> arterfctsGetter = () => (classifier ?? (classifier = ServiceManager.GetService<HtmlClassifier>(dotvvmBuffer))).ArtifactCollection;
            // GetOrCreateSingletonProperty keys on the classifier type. Later calls for the same
            // buffer return the first DothtmlClassifier, and the getter built in that call goes
            // unused.
            return dotvvmBuffer.Properties.GetOrCreateSingletonProperty(() => new DothtmlClassifier(dotvvmBuffer, arterfctsGetter, this));
        }

        private void UpdateTheme(ThemeChangedEventArgs e)
        {
            classificationColorManager.UpdateColors();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            VSColorTheme.ThemeChanged -= UpdateTheme;
        }
    }
}
