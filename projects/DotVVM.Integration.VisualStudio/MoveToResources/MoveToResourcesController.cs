/*
 * Runs the move-to-resources dialog. StartAsync asks the service for a filled view model, wires
 * its commit and cancel commands, and shows the window modally. The open dialog is kept in
 * currentDialog, which CommitAsync and Cancel require, so StartAsync must run first, and each
 * clears it when it closes the window. Committing asks the service to change the documents and
 * closes the dialog only if the service reports success.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Text.Editor;
using System;
using System.Windows;
using System.Windows.Input;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.ProjectSystem;

namespace DotVVM.Integration.VisualStudio.MoveToResources
{
    [Export]
    public class MoveToResourcesController
    {
        private readonly MoveToResourcesService service;
        private readonly IThreadingService threadingService;
        private MoveToResourcesDashboard currentDialog;

        [ImportingConstructor]
        public MoveToResourcesController(MoveToResourcesService service, IThreadingService threadingService)
        {
            this.service = service;
            this.threadingService = threadingService;
        }

        public Task<bool> CanStartAsync(ITextView textView)
        {
            return service.IsSelectionValidAsync(textView);
        }

        public async Task StartAsync(ITextView textView)
        {
            var viewModel = await service.GetFilledViewModelAsync(textView);
            currentDialog = new MoveToResourcesDashboard(viewModel);

            // Commands:
            viewModel.CommitCommand = new AsyncRelayCommand(threadingService,
                async _ => await CommitAsync(),
                _ => !string.IsNullOrEmpty(viewModel.SelectedResourceFile.FullPath)
            );
            viewModel.CancelCommand = new RelayCommand(_ => Cancel(), null);

            // ShowDialog blocks until the window closes, so StartAsync completes only after the
            // window is closed.
            currentDialog.ShowDialog();
        }

        public async Task CommitAsync()
        {
            MoveFocus();
            if (currentDialog == null)
            {
                throw new InvalidOperationException($"{nameof(currentDialog)} is null, call {nameof(MoveToResourcesController)}.Start first.");
            }

            // On a false result the dialog stays open and currentDialog is kept, so the user can
            // change the input and commit again.
            if (await service.PerformDocumentsChangesAsync(currentDialog.ViewModel))
            {
                currentDialog.Close();
                currentDialog = null;
            }
        }

        public void Cancel()
        {
            if (currentDialog == null)
            {
                throw new InvalidOperationException($"{nameof(currentDialog)} is null, call {nameof(MoveToResourcesController)}.Start first.");
            }

            currentDialog.Close();
            currentDialog = null;
        }

        // The dialog does not release keyboard focus for some reason when closing it.
        private static void MoveFocus()
        {
            (Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
    }
}
