/*
 * A WPF window for the extract-control command whose data bindings run against an
 * ExtractedControlViewModel held in DataContext. The constructor installs the view model and then
 * builds the UI, and the ViewModel property reads it back from DataContext.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Utilities;
using Thread = System.Threading.Thread;
using Task = System.Threading.Tasks.Task;

using DotVVM.Integration.VisualStudio.Common;
using DotVVM.Integration.VisualStudio.Common.EnumerableEquility;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;

using DotVVM.Framework.Utils;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Controls;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
    public sealed partial class ExtractControlDialog : Window
    {
        /// <summary>
        /// Reads DataContext each time, so it returns whatever DataContext holds now, not
        /// necessarily the object passed to the constructor.
        /// </summary>
        public ExtractedControlViewModel ViewModel => DataContext.CastTo<ExtractedControlViewModel>();

        public ExtractControlDialog(ExtractedControlViewModel viewModel)
        {

            // Assigned before InitializeComponent so the view model is already present when the
            // bindings declared in the markup are created.
            DataContext = viewModel;
            InitializeComponent();

        }
    }
}
