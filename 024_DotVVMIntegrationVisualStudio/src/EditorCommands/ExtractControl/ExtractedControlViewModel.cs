/*
 * View model behind the extract-control dialog, holding the target view model name, the control
 * name, folder, prefix, selected span, proposed properties and imports. Text setters clear and
 * revalidate their own errors before notifying. CreateCommand hands the whole object to
 * ExtractControlService.PerformDocumentsChanges. Both commands end by raising DialogClosed, which
 * the controller uses to close the window.
 */
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;
using Microsoft.VisualStudio.Text;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
    public class ExtractedControlViewModel : ValidatedObservableViewModel
    {
        public event Action DialogClosed;
        
        private readonly ExtractControlService service;

        public ExtractedControlViewModel(ExtractControlService service)
        {
            this.service = service;

            CancelCommand = new RelayCommand(_ => OnDialogClosed());
            // Applies the edits described by this view model, then closes the dialog.
            CreateCommand = new RelayCommand(_ => {
                service.PerformDocumentsChanges(this);
                OnDialogClosed();
            },
            state => {
                // NewPropertyInfos must already be set when WPF asks, because All is called on it
                // directly. The check runs again only when CommandManager suggests a requery, not
                // when an error changes.
                return !HasErrors
                && NewPropertyInfos.All(pi => !pi.HasErrors);
            });
        }

        private void OnDialogClosed()
        {
            DialogClosed?.Invoke();
        }

        #region Properties

        #region ViewModel
        private string viewModel;
        public string ViewModel
        {
            get => viewModel;
            set
            {
                // Assigning the same string again skips clearing, validation and notification.
                if (viewModel != value)
                {
                    viewModel = value;
                    // ClearErrors and Validate take the property name from CallerMemberName, so
                    // errors are filed under ViewModel. Old messages are removed before the new
                    // check runs.
                    ClearErrors();
                    // A null value returns early in Validate and records no message; any other
                    // value goes to EmptyValidationRule.
                    Validate<EmptyValidationRule, string>(viewModel);
                    NotifyPropChange();
                }
            }
        }
        #endregion

        #region Name
        private string name;
        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    ClearErrors();
                    // Both rules run even when the first one fails, so an invalid name can carry
                    // two messages.
                    Validate<EmptyValidationRule, string>(name);
                    Validate<IdentifierNameValidationRule, string>(name);
                    NotifyPropChange();
                }
            }
        }
        #endregion

        #region SelectionSpan
        private ITrackingSpan selectionSpan;
        public ITrackingSpan SelectionSpan
        {
            get => selectionSpan;
            set
            {
                // Spans compare by reference, so only a different span object triggers a
                // notification.
                if (selectionSpan != value)
                {
                    selectionSpan = value;
                    NotifyPropChange();
                }
            }
        }
        #endregion

        #region CancelCommand

        private RelayCommand cancelCommand;

        public RelayCommand CancelCommand
        {
            get => cancelCommand;
            set
            {
                if (cancelCommand != value)
                {
                    cancelCommand = value;
                    NotifyPropChange();
                }
            }
        }
        #endregion

        #region CreateCommand
        private RelayCommand createCommand;
        public RelayCommand CreateCommand
        {
            get => createCommand;
            set
            {
                if (createCommand != value)
                {
                    createCommand = value;
                    NotifyPropChange();
                }
            }
        }
        #endregion

        #region DirectoryPath
        private string directoryPath;
        public string DirectoryPath
        {
            get => directoryPath;
            set
            {
                if (directoryPath != value)
                {
                    directoryPath = value;
                    ClearErrors();
                    // EmptyValidationRule runs first and then PathValidationRule, and each failing
                    // rule adds its own message.
                    Validate<EmptyValidationRule, string>(directoryPath);
                    Validate<PathValidationRule, string>(directoryPath);
                    NotifyPropChange();
                }
            }
        }
        #endregion

        #region DirectoriePathSugestions
        private ObservableCollection<string> directoriePathSugestions;
        public ObservableCollection<string> DirectoriePathSugestions
        {
            get => directoriePathSugestions;
            set
            {
                // Replacing the collection raises a notification here; items added to or removed
                // from it are reported by the collection itself.
                if (directoriePathSugestions != value)
                {
                    directoriePathSugestions = value;
                    NotifyPropChange();
                }
            }
        }
        #endregion

        #region UsedPrefixSuggestions
        private ObservableCollection<string> usedPrefixSuggestions;
        public ObservableCollection<string> UsedPrefixSuggestions
        {
            get => usedPrefixSuggestions;
            set
            {
                if (usedPrefixSuggestions != value)
                {
                    usedPrefixSuggestions = value;
                    NotifyPropChange();
                }
            }
        }
        #endregion

        #region Prefix
        private string prefix;
        public string Prefix
        {
            get => prefix;
            set
            {
                if (prefix != value)
                {
                    prefix = value;
                    ClearErrors();
                    // Same two rules as Name, filed under Prefix.
                    Validate<EmptyValidationRule, string>(prefix);
                    Validate<IdentifierNameValidationRule, string>(prefix);
                    NotifyPropChange();
                }
            }
        }
        #endregion

        #region ObservableCollection<NewPropertyInfo>
        private ObservableCollection<NewPropertyInfo> newPropertyInfo;
        public ObservableCollection<NewPropertyInfo> NewPropertyInfos
        {
            get => newPropertyInfo;
            set
            {
                // Items are not validated here; CreateCommand reads each item's HasErrors when WPF
                // asks.
                if (newPropertyInfo != value)
                {
                    newPropertyInfo = value;
                    NotifyPropChange();
                }
            }
        }
        #endregion

        #region Imports
        private ObservableCollection<string> imports;

        public ObservableCollection<string> Imports
        {
            get => imports;
            set
            {
                if (imports != value)
                {
                    imports = value;
                    NotifyPropChange();
                }
            }
        }
        #endregion

        #endregion
    }
}
