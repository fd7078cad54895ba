/*
 * Reports whether the Visual Studio colour theme is light or dark by sampling a themed colour.
 * GetCurrentTheme reads the tool-window text colour and compares its brightness with a threshold;
 * the constructor only stores the injected DTE services.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.PlatformUI;

namespace DotVVM.Integration.VisualStudio.Classification
{
    [Export(typeof(IVisualStudioThemeInfoProvider))]
    public class VisualStudioThemeInfoProvider : IVisualStudioThemeInfoProvider
    {
        private readonly IRawDTEProvider rawDTEProvider;
        private readonly IDteInfoProvider dteInfoProvider;

        private static readonly IDictionary<string, VisualStudioTheme> Themes = new Dictionary<string, VisualStudioTheme>
        {
            ["de3dbbcd-f642-433c-8353-8f1df4370aba"] = VisualStudioTheme.Light,
            ["1ded0138-47ce-435e-84ef-9ec1f439b749"] = VisualStudioTheme.Dark,
            ["a4d6a176-b948-4b29-8c66-53c97a1ed7d0"] = VisualStudioTheme.Blue
        };


        [ImportingConstructor]
        public VisualStudioThemeInfoProvider(IRawDTEProvider rawDTEProvider, IDteInfoProvider dteInfoProvider)
        {
            this.rawDTEProvider = rawDTEProvider;
            this.dteInfoProvider = dteInfoProvider;
        }

        public VisualStudioTheme GetCurrentTheme()
        {
            // Light text implies a dark background. A text colour with brightness 0.9 gives Dark,
            // while 0.2 or exactly 0.5 gives Light, so Blue is never returned here.
            return VSColorTheme.GetThemedColor(EnvironmentColors.ToolWindowTextColorKey).GetBrightness() > 0.5
                ? VisualStudioTheme.Dark
                : VisualStudioTheme.Light;
        }
    }
}
