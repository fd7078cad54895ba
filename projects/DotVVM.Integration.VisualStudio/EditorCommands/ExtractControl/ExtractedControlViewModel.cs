/*
 * Dialog state for extracting a control: the view model, name, directory, tag prefix, imports and
 * the extracted properties. Each input is validated as soon as it changes. CreateCommand is
 * enabled only while neither this object nor any property has errors. It asks the service to apply
 * the document changes and then raises DialogClosed, which the controller handles. Property view
 * models call ValidatePropertyUnique when their names change, and duplicate-name errors are kept
 * here under NewPropertyInfos.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;
using System.Collections.ObjectModel;
using System.Linq;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.VSShared.EditorCommands.Bases.Validators;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
    public class ExtractedControlViewModel : ValidatedObservableViewModel
    {
        private readonly ExtractControlService service;

        private string viewModel;
        private string name;
        private bool addToDotvvmStartup = false;
        private ITrackingSpan selectionSpan;

        private RelayCommand cancelCommand;
        private ICommand createCommand;

        private string directoryPath;
        private ObservableCollection<string> directoriePathSugestions;

        private ObservableCollection<string> usedPrefixSuggestions;
        private string prefix;

        private ObservableCollection<NewPropertyViewModel> newPropertyInfo;
        private ObservableCollection<string> imports;

        /// <summary>
        /// Raised by both Cancel and Create. The controller subscribes to it to close the dialog.
        /// </summary>
        public event Action DialogClosed;

        public ExtractedControlViewModel(ExtractControlService service, IThreadingService threadingService)
        {
            this.service = service;

            // Cancel only raises the event; no document is changed.
            CancelCommand = new RelayCommand(_ => OnDialogClosed());
            // The can-execute check looks at this object's errors and at every property's errors.
            CreateCommand = new AsyncRelayCommand(threadingService, async _ =>
            {
                // Moving focus off the focused element lets a text box whose binding updates on
                // lost focus push its value here before the service reads the state.
                MoveFocus();

                await service.PerformDocumentsChangesAsync(this);
                // Runs only after the document changes complete; if they throw, the dialog is not
                // closed.
                OnDialogClosed();
            }, _ => !HasErrors && NewPropertyInfos.All(pi => !pi.HasErrors));
        }

        private static void MoveFocus()
        {
            // Nothing happens if no UIElement has keyboard focus.
            if (Keyboard.FocusedElement is UIElement elementWithFocus)
            {
                elementWithFocus.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        public string ViewModel
        {
            get => viewModel;
            set
            {
                // The same value skips both validation and notification.
                if (viewModel != value)
                {
                    viewModel = value;

                    // Old errors are cleared first so messages don't pile up; each Validate call
                    // can add its rule's error.
                    ClearErrors(nameof(ViewModel));
                    Validate<EmptyValidationRule, string>(viewModel, nameof(ViewModel));

                    NotifyPropChange(nameof(ViewModel));
                }
            }
        }

        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;

                    ClearErrors(nameof(Name));
                    Validate<EmptyValidationRule, string>(name, nameof(Name));
                    // Name must be non-empty and valid as an identifier and as a file name.
                    Validate<IdentifierNameValidationRule, string>(name, nameof(Name));
                    Validate<FileNameValidationRule, string>(name, nameof(Name));

                    NotifyPropChange(nameof(Name));
                }
            }
        }

        public bool AddToDotvvmStartup
        {
            get => addToDotvvmStartup;
            set
            {
                // There is no equality check here, so the notification fires even when the value
                // doesn't change.
                addToDotvvmStartup = value;
                NotifyPropChange(nameof(AddToDotvvmStartup));
            }
        }

        public ITrackingSpan SelectionSpan
        {
            get => selectionSpan;
            set
            {
                if (selectionSpan != value)
                {
                    selectionSpan = value;
                    NotifyPropChange(nameof(SelectionSpan));
                }
            }
        }

        public RelayCommand CancelCommand
        {
            get => cancelCommand;
            set
            {
                if (cancelCommand != value)
                {
                    cancelCommand = value;
                    NotifyPropChange(nameof(CancelCommand));
                }
            }
        }

        public ICommand CreateCommand
        {
            get => createCommand;
            set
            {
                if (createCommand != value)
                {
                    createCommand = value;
                    NotifyPropChange(nameof(CreateCommand));
                }
            }
        }

        public string DirectoryPath
        {
            get => directoryPath;
            set
            {
                if (directoryPath != value)
                {
                    directoryPath = value;

                    ClearErrors(nameof(DirectoryPath));
                    // DirectoryPath must be non-empty and pass the path rule.
                    Validate<EmptyValidationRule, string>(directoryPath, nameof(DirectoryPath));
                    Validate<PathValidationRule, string>(directoryPath, nameof(DirectoryPath));

                    NotifyPropChange(nameof(DirectoryPath));
                }
            }
        }

        public ObservableCollection<string> DirectoriePathSugestions
        {
            get => directoriePathSugestions;
            set
            {
                if (directoriePathSugestions != value)
                {
                    directoriePathSugestions = value;
                    NotifyPropChange(nameof(DirectoriePathSugestions));
                }
            }
        }

        public ObservableCollection<string> UsedPrefixSuggestions
        {
            get => usedPrefixSuggestions;
            set
            {
                if (usedPrefixSuggestions != value)
                {
                    usedPrefixSuggestions = value;
                    NotifyPropChange(nameof(UsedPrefixSuggestions));
                }
            }
        }

        public string Prefix
        {
            get => prefix;
            set
            {
                if (prefix != value)
                {
                    prefix = value;

                    ClearErrors(nameof(Prefix));
                    // Prefix must be non-empty and valid as an identifier.
                    Validate<EmptyValidationRule, string>(prefix, nameof(Prefix));
                    Validate<IdentifierNameValidationRule, string>(prefix, nameof(Prefix));

                    NotifyPropChange(nameof(Prefix));
                }
            }
        }

        public ObservableCollection<NewPropertyViewModel> NewPropertyInfos
        {
            get => newPropertyInfo;
            set
            {
                if (newPropertyInfo != value)
                {
                    newPropertyInfo = value;
                    NotifyPropChange(nameof(NewPropertyInfos));
                }
            }
        }

        public ObservableCollection<string> Imports
        {
            get => imports;
            set
            {
                if (imports != value)
                {
                    imports = value;
                    NotifyPropChange(nameof(Imports));
                }
            }
        }

        /// <summary>
        /// Clears only the not-unique error, then checks each property name against all the names,
        /// including its own. For names A, B, A, each A is checked against [A, B, A].
        /// </summary>
        public void ValidatePropertyUnique()
        {
            ClearErrors(nameof(NewPropertyInfos), NameUniqueValidationRule.ErrorNameNotUnique.Id);

            var propertyNames = NewPropertyInfos;
            // A null collection validates nothing, but the earlier clear still removes old
            // duplicate errors.
            foreach (var prop in propertyNames ?? Enumerable.Empty<NewPropertyViewModel>())
            {
                Validate<NameUniqueValidationRule, string, IEnumerable<string>>(prop.Name, NewPropertyInfos?.Select(npi => npi.Name) ?? Enumerable.Empty<string>(), nameof(NewPropertyInfos));
            }

            // Raised once, after every name has been checked.
            OnErrorsChanged(nameof(NewPropertyInfos));
        }

        private void OnDialogClosed()
        {
            // Does nothing when no one is subscribed.
            DialogClosed?.Invoke();
        }
    }
}
