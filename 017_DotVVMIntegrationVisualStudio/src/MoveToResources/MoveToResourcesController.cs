/*
 * Runs the move-to-resources dialog. StartAsync asks the service for a filled view model, opens
 * the modal dashboard and wires its commit and cancel commands back to this controller.
 * currentDialog holds the open window between these calls, so CommitAsync and Cancel must follow
 * StartAsync or they throw.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.MoveToResources
{
	[Export]
	public class MoveToResourcesController
	{
		private readonly MoveToResourcesService service;
		private readonly IThreadingService threadingService;

		/// <summary>
		/// Null whenever no dialog is open; set in StartAsync and cleared on commit or cancel.
		/// </summary>
		private MoveToResourcesDashboard? currentDialog;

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

		/// <summary>
		/// Creates data, prepares dashboard and opens modal window with the dashboard.
		/// </summary>
		public async Task StartAsync(ITextView textView)
		{
			var viewModel = await service.GetFilledViewModelAsync(textView);

			currentDialog = new MoveToResourcesDashboard(viewModel);
			// Commit is enabled only while the selected resource file has a non-empty full path.
			viewModel.CommitCommand = new AsyncRelayCommand(threadingService, async _ => await CommitAsync(),
				_ => !string.IsNullOrEmpty(viewModel.SelectedResourceFile.FullPath));
			viewModel.CancelCommand = new RelayCommand(_ => Cancel());
			// Blocks until the window closes, which happens through CommitAsync or Cancel.
			currentDialog.ShowDialog();
		}

		public async Task CommitAsync()
		{
			// Runs before the service reads currentDialog.ViewModel, so the focused dialog element
			// gives up focus first.
			MoveFocus();
			if (currentDialog == null)
			{
				throw new InvalidOperationException($"{nameof(currentDialog)} is null, call {nameof(MoveToResourcesController)}.Start first.");
			}
			await service.PerformDocumentsChangesAsync(currentDialog.ViewModel);
			currentDialog.Close();
			// Clearing the field makes a repeated commit or cancel throw until the next
			// StartAsync.
			currentDialog = null;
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

		/// <summary>
		/// Moves the focus from the actual dialog window, because a change in it will broadcast a change in the TextBox.
		/// </summary>
		private static void MoveFocus()
		{
			(Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}
	}
}
