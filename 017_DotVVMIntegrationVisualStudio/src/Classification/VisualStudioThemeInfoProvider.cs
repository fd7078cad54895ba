/*
 * Reports the current Visual Studio theme to markup analysis as light or dark, judged from the
 * brightness of the tool-window text colour.
 */
using System.Collections.Generic;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.PlatformUI;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.Classification
{
    [Export(typeof(IVisualStudioThemeInfoProvider))]
    public class VisualStudioThemeInfoProvider : IVisualStudioThemeInfoProvider
    {
        private static readonly IDictionary<string, VisualStudioTheme> Themes = new Dictionary<string, VisualStudioTheme>
        {
            { "de3dbbcd-f642-433c-8353-8f1df4370aba", VisualStudioTheme.Light },
            { "1ded0138-47ce-435e-84ef-9ec1f439b749", VisualStudioTheme.Dark },
            { "a4d6a176-b948-4b29-8c66-53c97a1ed7d0", VisualStudioTheme.Blue }
        };

        private readonly IRawDTEProvider rawDTEProvider;
        private readonly IDteInfoProvider dteInfoProvider;

        [ImportingConstructor]
        public VisualStudioThemeInfoProvider(IRawDTEProvider rawDTEProvider, IDteInfoProvider dteInfoProvider)
        {
            this.rawDTEProvider = rawDTEProvider;
            this.dteInfoProvider = dteInfoProvider;
        }

        public VisualStudioTheme GetCurrentTheme()
        {
            // Bright text implies a dark background. Brightness above 0.5 on GetBrightness's 0 to
            // 1 scale reports Dark, and anything at or below reports Light, so this method only
            // ever returns those two values.
            return VSColorTheme.GetThemedColor(EnvironmentColors.ToolWindowTextColorKey).GetBrightness() > 0.5f ? VisualStudioTheme.Dark : VisualStudioTheme.Light;
        }
    }
}
