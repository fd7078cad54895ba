/*
 * Holds the state of the dialog that moves selected markup text into a resource file: the key
 * name, the chosen RESX file, the commands and the text value. The key and value are checked again
 * on every change through the base class's validation. The value stays tied to the editor through
 * a tracking span, so edits made in the dialog are written straight back into the document. The
 * service creates this object and later reads ValueSpan and HasErrors from it to finish the
 * extraction.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using System.Windows.Input;

namespace DotVVM.Integration.VisualStudio.MoveToResources
{
    public class DashboardViewModel : ValidatedObservableViewModel
    {

        private string resourceKeyName;
        private ResourceFileViewModel selectedResourceFile;
        private ICommand cancelCommand;
        private ICommand commitCommand;
        private string resourceValue;

        public string ResourceKeyName
        {
            get
            {
                return resourceKeyName;
            }
            set
            {
                if (resourceKeyName != value)
                {
                    resourceKeyName = value;
                    // Old errors are cleared before both rules run, so HasErrors reflects only the
                    // current key.
                    ClearErrors("ResourceKeyName");

                    Validate<EmptyValidationRule, string>(resourceKeyName, "ResourceKeyName");
                    Validate<ResourceKeyValidationRule, string>(resourceKeyName, "ResourceKeyName");
                    NotifyPropChange("ResourceKeyName");
                }
            }
        }

        public ResourceFileViewModel[] AllResourceFiles { get; set; }

        public ResourceFileViewModel SelectedResourceFile
        {
            get
            {
                return this.selectedResourceFile;
            }
            set
            {
                if (!object.ReferenceEquals(this.selectedResourceFile, value))
                {
                    this.selectedResourceFile = value;
                    NotifyPropChange("SelectedResourceFile");
                }
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return cancelCommand;
            }
            set
            {
                if (!object.ReferenceEquals(cancelCommand, value))
                {
                    cancelCommand = value;
                    NotifyPropChange("CancelCommand");
                }
            }
        }

        public ICommand CommitCommand
        {
            get
            {
                return commitCommand;
            }
            set
            {
                if (!object.ReferenceEquals(commitCommand, value))
                {
                    commitCommand = value;
                    NotifyPropChange("CommitCommand");
                }
            }
        }

        public string ResourceValue
        {
            get
            {
                return resourceValue;
            }
            set
            {
                if (resourceValue != value)
                {
                    resourceValue = value;
                    ClearErrors("ResourceValue");

                    Validate<EmptyValidationRule, string>(resourceValue, "ResourceValue");
                    NotifyPropChange("ResourceValue");
                    // The new value is pushed into the document only when it differs from the
                    // span's text. The span is then selected again, so the user can see what will
                    // be replaced.
                    if (ValueSpan.GetCurrentText() != value)
                    {
                        ValueSpan.TextBuffer.Replace(ValueSpan.GetCurrentSpan(), value);
                        textView.Selection.Select(ValueSpan.GetCurrentSpan(), false);
                    }
                }
            }
        }
        /// <summary>
        /// The service creates this span as EdgeInclusive, so it grows or shrinks to cover text
        /// written into it by the ResourceValue setter.
        /// </summary>
        public ITrackingSpan ValueSpan { get; }

        private readonly ITextView textView;

        public DashboardViewModel(ITrackingSpan valueSpan, ITextView textView)
        {
            this.ValueSpan = valueSpan;
            // The field is set directly rather than through the setter, which skips validation and
            // leaves the buffer untouched here. Because the value is trimmed, "  Hello " starts as
            // "Hello" while the span still covers the spaces.
            this.resourceValue = valueSpan.GetCurrentText().Trim();
            this.textView = textView;
        }
    }
}
