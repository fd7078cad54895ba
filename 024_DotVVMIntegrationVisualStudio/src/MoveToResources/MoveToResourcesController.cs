/*
 * Runs the move-to-resources dialog. Start fills a view model for the view through the service,
 * attaches commit and cancel commands and opens the dialog modally. Commit applies the document
 * changes through the service and closes the dialog, while Cancel only closes it. Both require
 * Start first and then clear the current dialog.
 */
using Microsoft.VisualStudio.Text.Editor;
using System;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.MoveToResources
{
    [Export]
    public class MoveToResourcesController
    {
        private readonly MoveToResourcesService service;
        /// <summary>
        /// Holds the open dialog from Start until Commit or Cancel sets it back to null.
        /// </summary>
        private MoveToResourcesDashboard currentDialog;

        [ImportingConstructor]
        public MoveToResourcesController(MoveToResourcesService service)
        {
            this.service = service;
        }

        public void Start(IWpfTextView textView)
        {
            var viewModel = service.GetFilledViewModel(textView);
            currentDialog = new MoveToResourcesDashboard(viewModel);
            currentDialog.ViewModel.CommitCommand = new EditorCommands.Bases.ViewModel.RelayCommand(_ => Commit(),
                _ => !string.IsNullOrEmpty(viewModel.SelectedResourceFile.FullPath));
            currentDialog.ViewModel.CancelCommand = new EditorCommands.Bases.ViewModel.RelayCommand(_ => Cancel());
            // ShowDialog blocks until the window closes, so Commit or Cancel run from its commands
            // while Start is still on the stack.
            currentDialog.ShowDialog();
        }

        public void Commit()
        {
            if (currentDialog == null)
            {
                throw new InvalidOperationException($"{nameof(currentDialog)} is null, call MoveToResourcesController.Start first.");
            }
            // Changes are applied before closing. If they throw, the dialog stays open and
            // currentDialog is kept.
            service.PerformDocumentsChanges(currentDialog.ViewModel);
            currentDialog.Close();
            currentDialog = null;
        }

        public void Cancel()
        {
            if (currentDialog == null)
            {
                throw new InvalidOperationException($"{nameof(currentDialog)} is null, call MoveToResourcesController.Start first.");
            }
            currentDialog.Close();
            currentDialog = null;
        }
    }
}
