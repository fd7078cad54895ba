/*
 * Exported MEF part that runs the extract-control dialog. It asks ExtractControlService for a view
 * model built from the view's selection and shows a dialog for it. The dialog is torn down when
 * either the view model or the window signals closing.
 */
using Microsoft.VisualStudio.Text.Editor;
using DotVVM.Integration.VisualStudio.Extensions;
using System;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
    [Export]
    public class ExtractControlController
    {
        private ExtractControlDialog currentDialog;

        private readonly ExtractControlService extractControlService;

        [ImportingConstructor]
        public ExtractControlController(ExtractControlService extractControlService)
        {
            this.extractControlService = extractControlService;
        }

        public void ShowDialog(ITextView textView)
        {
            var viewmodel = extractControlService.CreateViewModelFromSelection(textView);

            // Without a view model nothing is shown.
            if (viewmodel is null) return;

            currentDialog = new ExtractControlDialog(viewmodel);
            currentDialog.ViewModel.DialogClosed += CloseDialog;
            currentDialog.Closed += CurrentDialog_Closed; 
            currentDialog.ShowDialog();

        }

        private void CurrentDialog_Closed(object sender, EventArgs e)
        {
            CloseDialog();
        }

        public void CloseDialog()
        {
            // Handlers are detached before Close so that the window's Closed event cannot call
            // back into this method.
            currentDialog.ViewModel.DialogClosed -= CloseDialog;
            currentDialog.Closed -= CurrentDialog_Closed;
            currentDialog.Close();
            currentDialog = null;
        }
    }
}
