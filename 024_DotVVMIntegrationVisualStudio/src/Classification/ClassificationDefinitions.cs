/*
 * Declares the editor formats, exported through MEF, for the five dothtml classification types:
 * binding content, binding name, binding brace, directive start and directive content. Each
 * format's constructor asks the injected ClassificationColorManager for colors, keyed by its own
 * class. It copies the foreground and background colors, sets a partial background opacity and
 * sets the display name. UserVisible(true) lets users see and change these formats in the editor's
 * color settings. Spans only pick up a format when they are created with the classification type
 * name given in its attributes.
 */
using System.ComponentModel.Composition;
using System.Windows.Media;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.Classification
{
    /// <summary>
    /// Optional foreground and background colors for one classification span. A null value means
    /// that color is not set.
    /// </summary>
    public class ClassificationStyle
    {
        /// <summary>
        /// Gets or sets the foreground color of a classification span.
        /// </summary>
        public Color? ForegroundColor { get; set; }

        /// <summary>
        /// Gets or sets the background color of a classification span.
        /// </summary>
        public Color? BackgroundColor { get; set; }
    }

    /// <summary>
    /// Defines an editor format for the dothtml_BindingContent types that highlights binding value.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "Dothtml_BindingContent")]
    [Name("Dothtml_BindingContent")]
    [UserVisible(true)]
    [Order(After = "HtmlClientTemplateValueFormatDefinition")]
    internal sealed class DothtmlBindingContentDefinition : ClassificationFormatDefinition
    {
        /// <summary>
        /// MEF calls this constructor and passes in the shared color manager. The color lookup is
        /// keyed by this class's type, so each format reads its own colors.
        /// </summary>
        [ImportingConstructor]
        public DothtmlBindingContentDefinition(ClassificationColorManager colorManager)
        {
            var c = colorManager.GetColor<DothtmlBindingContentDefinition>();

            this.BackgroundColor = c.BackgroundColor;
            this.ForegroundColor = c.ForegroundColor;
            // An opacity of 0.4 lets the background tint blend with what lies behind the text. The
            // brace and directive-start formats use 0.6, so their tint is stronger.
            BackgroundOpacity = 0.4;
            this.IsBold = false;
            this.DisplayName = "Dothtml Binding Content";
        }
    }

    /// <summary>
    /// Format for the Dothtml_BindingName type. It is built like the binding content format, with
    /// the same ordering and 0.4 opacity.
    /// </summary>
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
            var c = colorManager.GetColor<DothtmlBindingNameDefinition>();
            this.BackgroundColor = c.BackgroundColor;
            this.ForegroundColor = c.ForegroundColor;
            this.IsBold = false;
            this.BackgroundOpacity = 0.4;
            this.DisplayName = "Dothtml Binding Name";
        }
    }

    /// <summary>
    /// Format for binding braces. It is ordered after the default priority instead of the HTML
    /// client-template value format, and it does not set IsBold.
    /// </summary>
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
            var c = colorManager.GetColor<DothtmlBindingBraceDefinition>();

            this.BackgroundColor = c.BackgroundColor;
            this.ForegroundColor = c.ForegroundColor;
            BackgroundOpacity = 0.6;
            this.DisplayName = "Dothtml Binding Brace";
        }
    }

    /// <summary>
    /// Directive start format. It uses 0.6 opacity and is ordered after the default priority, like
    /// the brace format.
    /// </summary>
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
            var c = colorManager.GetColor<DothtmlDirectiveStartDefinition>();
            BackgroundColor = c.BackgroundColor;
            this.ForegroundColor = c.ForegroundColor;
            DisplayName = "Dothtml Directive Start";
            BackgroundOpacity = 0.6;
        }
    }

    /// <summary>
    /// Directive content format. It has the same ordering as directive start but a lighter 0.4
    /// opacity.
    /// </summary>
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
            var c = colorManager.GetColor<DothtmlDirectiveContentDefinition>();

            BackgroundColor = c.BackgroundColor;
            this.ForegroundColor = c.ForegroundColor;
            DisplayName = "Dothtml Directive Content";
            BackgroundOpacity = 0.4;
        }
    }
}
