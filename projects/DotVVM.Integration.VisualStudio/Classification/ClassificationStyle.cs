/*
 * Supplies the editor's text formatting for five Dothtml classification types. Each sealed
 * definition is exported through MEF and bound to one classification name, and its importing
 * constructor asks the shared ClassificationColorManager for colors keyed by the definition's own
 * type. It copies the foreground and background from the result, then sets a fixed background
 * opacity and the name shown to users. ClassificationStyle is a pair of optional colors.
 */
using System.Windows.Media;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;

namespace DotVVM.Integration.VisualStudio.Classification
{
    /// <summary>
    /// A pair of optional colors, where null means no color is given for that side.
    /// </summary>
    public class ClassificationStyle
    {
        public Color? ForegroundColor { get; set; } = null;
        public Color? BackgroundColor { get; set; } = null;
    }

    /// <summary>
    /// Export, ClassificationType and Name tie this format to the "Dothtml_BindingContent"
    /// classification name that classifiers emit. UserVisible lets users see and change the format.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "Dothtml_BindingContent")]
    [Name("Dothtml_BindingContent")]
    [UserVisible(true)]
    [Order(After = "HtmlClientTemplateValueFormatDefinition")]
    internal sealed class DothtmlBindingContentDefinition : ClassificationFormatDefinition
    {
        [ImportingConstructor]
        public DothtmlBindingContentDefinition(ClassificationColorManager colorManager)
        {
            // The lookup key is the definition type itself, so each of the five definitions reads
            // its own color entry from the manager.
            var colors = colorManager.GetColor<DothtmlBindingContentDefinition>();
            this.BackgroundColor = colors.BackgroundColor;
            this.ForegroundColor = colors.ForegroundColor;
            // Background opacity is 0.4 here, for the binding name and for directive content.
            // Braces and directive starts use 0.6, so their background stands out more.
            this.BackgroundOpacity = 0.4;
            this.IsBold = false;
            this.DisplayName = "Dothtml Binding Content";
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "Dothtml_BindingName")]
    [Name("Dothtml_BindingName")]
    [UserVisible(true)]
    [Order(After = "HtmlClientTemplateValueFormatDefinition")]
    internal sealed class DothtmlBindingNameDefinition : ClassificationFormatDefinition
    {
        [ImportingConstructor]
        public DothtmlBindingNameDefinition(ClassificationColorManager colorManager)
        {
            var colors = colorManager.GetColor<DothtmlBindingNameDefinition>();
            this.BackgroundColor = colors.BackgroundColor;
            this.ForegroundColor = colors.ForegroundColor;
            this.IsBold = false;
            this.BackgroundOpacity = 0.4;
            this.DisplayName = "Dothtml Binding Name";
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "Dothtml_BindingBrace")]
    [Name("Dothtml_BindingBrace")]
    [UserVisible(true)]
    [Order(After = "Default Priority")]
    internal sealed class DothtmlBindingBraceDefinition : ClassificationFormatDefinition
    {
        [ImportingConstructor]
        public DothtmlBindingBraceDefinition(ClassificationColorManager colorManager)
        {
            var colors = colorManager.GetColor<DothtmlBindingBraceDefinition>();
            this.BackgroundColor = colors.BackgroundColor;
            this.ForegroundColor = colors.ForegroundColor;
            // A higher opacity than the binding body, so the delimiters read more strongly than
            // the text between them.
            this.BackgroundOpacity = 0.6;
            this.DisplayName = "Dothtml Binding Brace";
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "Dothtml_DirectiveStart")]
    [Name("Dothtml_DirectiveStart")]
    [UserVisible(true)]
    [Order(After = "Default Priority")]
    internal sealed class DothtmlDirectiveStartDefinition : ClassificationFormatDefinition
    {
        [ImportingConstructor]
        public DothtmlDirectiveStartDefinition(ClassificationColorManager colorManager)
        {
            var colors = colorManager.GetColor<DothtmlDirectiveStartDefinition>();
            this.BackgroundColor = colors.BackgroundColor;
            this.ForegroundColor = colors.ForegroundColor;
            this.DisplayName = "Dothtml Directive Start";
            this.BackgroundOpacity = 0.6;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "Dothtml_DirectiveContent")]
    [Name("Dothtml_DirectiveContent")]
    [UserVisible(true)]
    [Order(After = "Default Priority")]
    internal sealed class DothtmlDirectiveContentDefinition : ClassificationFormatDefinition
    {
        [ImportingConstructor]
        public DothtmlDirectiveContentDefinition(ClassificationColorManager colorManager)
        {
            var colors = colorManager.GetColor<DothtmlDirectiveContentDefinition>();
            this.BackgroundColor = colors.BackgroundColor;
            this.ForegroundColor = colors.ForegroundColor;
            this.DisplayName = "Dothtml Directive Content";
            this.BackgroundOpacity = 0.4;
        }
    }
}
