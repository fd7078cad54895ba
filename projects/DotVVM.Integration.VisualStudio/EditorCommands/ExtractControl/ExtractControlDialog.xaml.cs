/*
 * A WPF window for extracting a control, whose XAML binds to the ExtractedControlViewModel it is
 * given. The view model is set as DataContext before InitializeComponent runs, so bindings resolve
 * against it from the start; ViewModel reads it back through a cast.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using System.Windows;
using System.Windows.Controls;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Utils;
using DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl.Dto;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Html.Editor;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
  public sealed partial class ExtractControlDialog : Window
  {
    public ExtractedControlViewModel ViewModel => DataContext.CastTo<ExtractedControlViewModel>();
    public ExtractControlDialog(ExtractedControlViewModel viewModel)
    {
      DataContext = viewModel;
      InitializeComponent();
    }
  }
}
