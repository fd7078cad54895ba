/*
 * Reports whether Visual Studio shows a light or a dark theme. GetCurrentTheme reads the current
 * tool-window text color and treats bright text as a sign of a dark background. Only Light or Dark
 * is ever returned.
 */
using System.Collections.Generic;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;

namespace DotVVM.Integration.VisualStudio.Classification {
    [Export(typeof(IVisualStudioThemeInfoProvider))]
    public class VisualStudioThemeInfoProvider : IVisualStudioThemeInfoProvider {

        private static readonly IDictionary<string, VisualStudioTheme> Themes = new Dictionary<string, VisualStudioTheme>{
            {"de3dbbcd-f642-433c-8353-8f1df4370aba", VisualStudioTheme.Light },
            {"1ded0138-47ce-435e-84ef-9ec1f439b749", VisualStudioTheme.Dark},
            {"a4d6a176-b948-4b29-8c66-53c97a1ed7d0", VisualStudioTheme.Blue }
        };

        private readonly IRawDTEProvider rawDTEProvider;
        private readonly IDteInfoProvider dteInfoProvider;

        [ImportingConstructor]
        public VisualStudioThemeInfoProvider(IRawDTEProvider rawDTEProvider, IDteInfoProvider dteInfoProvider) {
            this.rawDTEProvider = rawDTEProvider;
            this.dteInfoProvider = dteInfoProvider;
        }

        public VisualStudioTheme GetCurrentTheme() {
            var color = Microsoft.VisualStudio.PlatformUI.VSColorTheme.GetThemedColor(Microsoft.VisualStudio.PlatformUI.EnvironmentColors.ToolWindowTextColorKey);
            // GetBrightness returns the HSL lightness from 0 to 1. White text (1.0) yields Dark
            // and black text (0.0) yields Light; exactly 0.5 counts as Light.
            bool isDarkTheme = color.GetBrightness() > 0.5f;
            return isDarkTheme ? VisualStudioTheme.Dark : VisualStudioTheme.Light;
        }

    }
}
