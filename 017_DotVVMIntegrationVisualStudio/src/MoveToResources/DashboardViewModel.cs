/*
 * View model for the extract-to-resource dialog. It holds the key, the value and the chosen
 * resource file, and it validates the key and the value whenever they change. It keeps the value
 * in sync with the selected editor text through a tracking span, so editing ResourceValue rewrites
 * that text in the buffer and the editor shows what will be extracted.
 */
using System.Windows.Input;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;
using Microsoft.VisualStudio.Text.Tagging;

namespace DotVVM.Integration.VisualStudio.MoveToResources
{
    public class DashboardViewModel : ValidatedObservableViewModel
    {
        private string resourceKeyName;
        private ResourceFileViewModel selectedResourceFile;
        private ICommand cancelCommand;
        private ICommand commitCommand;
        private string resourceValue;
        private readonly ITextView textView;

        public string ResourceKeyName
        {
            get { return resourceKeyName; }
            set
            {
                if (resourceKeyName != value)
                {
                    resourceKeyName = value;
                    ClearErrors(nameof(ResourceKeyName));
                    // Errors are cleared first so both rules report only against the new value;
                    // both rules run on every change, so errors from each can appear together.
                    Validate<EmptyValidationRule, string>(resourceKeyName, nameof(ResourceKeyName));
                    Validate<ResourceKeyValidationRule, string>(resourceKeyName, nameof(ResourceKeyName));
                    NotifyPropChange(nameof(ResourceKeyName));
                }
            }
        }
        public ResourceFileViewModel[] AllResourceFiles { get; set; }
        public ResourceFileViewModel SelectedResourceFile
        {
            get { return selectedResourceFile; }
            set
            {
                if (selectedResourceFile != value)
                {
                    selectedResourceFile = value;
                    NotifyPropChange(nameof(SelectedResourceFile));
                }
            }
        }

        public ICommand CancelCommand
        {
            get { return cancelCommand; }
            set
            {
                if (cancelCommand != value)
                {
                    cancelCommand = value;
                    NotifyPropChange(nameof(CancelCommand));
                }
            }
        }
        public ICommand CommitCommand
        {
            get { return commitCommand; }
            set
            {
                if (commitCommand != value)
                {
                    commitCommand = value;
                    NotifyPropChange(nameof(CommitCommand));
                }
            }
        }

        public string ResourceValue
        {
            get { return resourceValue; }
            set
            {
                if (resourceValue != value)
                {
                    resourceValue = value;
                    ClearErrors(nameof(ResourceValue));
                    Validate<EmptyValidationRule, string>(resourceValue, nameof(ResourceValue));
                    NotifyPropChange(nameof(ResourceValue));
                    // The comparison avoids an edit when the buffer already holds the value.
                    // Because the service creates the span as EdgeInclusive, the replacement stays
                    // inside it, so the reselect covers exactly the new value.
                    if (ValueSpan.GetCurrentText() != value)
                    {
                        ValueSpan.TextBuffer.Replace(ValueSpan.GetCurrentSpan(), value);
                        textView.Selection.Select(ValueSpan.GetCurrentSpan(), false);
                    }
                }
            }
        }

        public ITrackingSpan ValueSpan { get; }

        public DashboardViewModel(ITrackingSpan valueSpan, ITextView textView)
        {
            ValueSpan = valueSpan;
            // Assigns the field directly, so construction runs no validation and makes no buffer
            // edit. Surrounding whitespace is dropped: " Hello " becomes "Hello", while the buffer
            // keeps the spaces.
            resourceValue = valueSpan.GetCurrentText().Trim();
            this.textView = textView;
        }
    }
}
