/*
 * Drives the extract-control dialog. It builds a view model from the editor selection, shows a
 * dialog for it, and closes the dialog through one teardown method. At most one dialog is tracked,
 * held in currentDialog, from StartAsync until Cancel.
 */
using System;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl.Exceptions;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
    [Export]
    public class ExtractControlController
    {
        private readonly ExtractControlService extractControlService;

        private ExtractControlDialog currentDialog;

        [ImportingConstructor]
        public ExtractControlController(ExtractControlService extractControlService)
        {
            this.extractControlService = extractControlService;
        }

        public Task<bool> CanStartAsync(ITextView textView)
        {
            return extractControlService.IsSelectionValidAsync(textView);
        }

        public async Task StartAsync(ITextView textView)
        {
            var viewModel = await extractControlService.CreateViewModelFromSelectionAsync(textView);
            // Null means the selection gave nothing to extract, so no dialog is shown.
            if (viewModel == null) return;

            currentDialog = new ExtractControlDialog(viewModel);

            // There are two close paths: the view model's DialogClosed event, raised by its Cancel
            // and Create commands, and the window's own Closed event. Both lead to Cancel.
            currentDialog.ViewModel.DialogClosed += Cancel;
            currentDialog.Closed += CurrentDialog_Closed;

            currentDialog.ShowDialog();
        }

        private void CurrentDialog_Closed(object sender, EventArgs e)
        {
            Cancel();
        }

        public void Cancel()
        {
            // Both handlers are removed before Close, so Close doesn't re-enter Cancel through
            // Closed after currentDialog is set to null.
            currentDialog.ViewModel.DialogClosed -= Cancel;
            currentDialog.Closed -= CurrentDialog_Closed;

            currentDialog.Close();
            currentDialog = null;
        }
    }
}
