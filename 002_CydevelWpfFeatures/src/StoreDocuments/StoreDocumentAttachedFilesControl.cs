/*
 * Shows a store document's attachments through a view model resolved from the account's resolver:
 * the editing variant uses the edit view model, the info variant the show view model, and both are
 * initialised with the document id. On load the item wrapper is pointed at the view model's
 * attachment list, bindings are set up, and the view model is started. On unload it is stopped and
 * the bindings disposed. Property changes are copied into named controls, and requests from the
 * view model open a file dialog, launch a download URL, queue a snackbar message or raise Closed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.StoreDocuments.Models.Attachments;
using Cydevel.Core.Features.StoreDocuments.ViewModels;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Wpf.Features.Helpers;
using Microsoft.Win32;

namespace Cydevel.Wpf.Features.StoreDocuments
{
	public partial class StoreDocumentAttachedFilesControl
	{
		/// <summary>
		/// Used as the list's ItemsSource, but stays empty until OnLoaded hands it the view model's
		/// attachment list.
		/// </summary>
		public ListDataWrapper<StoreDocumentAttachmentItemViewModel> Items2 { get; }
		public event EventHandler Closed;

		//
		// factories
		//

		public static StoreDocumentAttachedFilesControl CreateForEditing(AccountContext accountContext, Guid storeDocumentId)
		{
			return new StoreDocumentAttachedFilesControl(accountContext, storeDocumentId, true);
		}

		public static StoreDocumentAttachedFilesControl CreateForInfo(AccountContext accountContext, Guid storeDocumentId)
		{
			return new StoreDocumentAttachedFilesControl(accountContext, storeDocumentId, false);
		}

		/// <summary>
		/// Collects the bindings made in SetupBinds so that OnUnloaded can release all of them with
		/// one Dispose call.
		/// </summary>
		private readonly Disposable _binds;
		private readonly AccountContext _accountContext;
		private StoreDocumentAttachedFilesViewModel _viewModel;

		/// <summary>
		/// Editing lets files be added; the info variant only shows the attached ones.
		/// </summary>
		private StoreDocumentAttachedFilesControl(AccountContext accountContext, Guid storeDocumentId, bool editing)
		{
			_accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
			_binds = new Disposable();
			// The cast gives both branches of the conditional a common type, the shared base view
			// model.
			_viewModel = editing
				? (StoreDocumentAttachedFilesViewModel)accountContext.Resolver.Resolve<StoreDocumentEditAttachedFilesViewModel>()
				: accountContext.Resolver.Resolve<StoreDocumentShowAttachedFilesViewModel>();
			_viewModel.Init(storeDocumentId);
			Items2 = new ListDataWrapper<StoreDocumentAttachmentItemViewModel>();
			// The control is its own DataContext, so XAML bindings resolve against the members of
			// this class.
			DataContext = this;

			InitializeComponent();

			ItemsList.ItemsSource = Items2;
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.Items2.SetWrappedList(this._viewModel.Attachments);
			
			// Bindings are made before StartCommand, so changes raised while the view model starts
			// already reach the handlers below.
			SetupBinds();

			this._viewModel.StartCommand();
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			this._viewModel.StopCommand();

			this._binds.Dispose();
		}

		private void ViewModelOnCloseRequest()
		{
			Closed?.Invoke(this, EventArgs.Empty);
		}

		private void ViewModelOnOpenFileSelectionRequest()
		{
			var files = new String[] { };
			
			var dialog = new OpenFileDialog();
			dialog.Multiselect = true;

			// ShowDialog returns false or null when the dialog is cancelled or closed, and in that
			// case nothing is sent to the view model.
			if (dialog.ShowDialog() == true)
			{
				files = dialog.FileNames;

				// Each path becomes a (file name, full path) pair; for example, C:\docs\a.pdf
				// gives ("a.pdf", "C:\docs\a.pdf").
				var newFiles = files.Select(filePath => (System.IO.Path.GetFileName(filePath), filePath)).ToArray();
				this._viewModel.SelectFilesResultCommand(newFiles);
			}
		}

		private void ViewModelOnOpenFileRequest(StoreDocumentAttachment obj)
		{
			try
			{
				// Hands the URL to the shell's default handler; any exception is caught and
				// dropped, so the user sees no message on failure.
				System.Diagnostics.Process.Start(obj.DownloadUrl);
			}
			catch (Exception) {}
		}

		//
		// view model bindings
		//

		private void OnSelectFilesBlockVisibleChanged(PropertyChangedEventArgs args)
		{
			this.SelectFilesGrid.Visibility = this._viewModel.SelectFilesBlockVisible ? Visibility.Visible : Visibility.Collapsed;
		}

		private void OnTitleChanged(PropertyChangedEventArgs args)
		{
			this.ToolBarTitle.Content = this._viewModel.Title;
		}

		private void OnDescriptionChanged(PropertyChangedEventArgs args)
		{
			this.Description.Text = this._viewModel.Description;
		}

		private void OnAddFilesButtonTitleChanged(PropertyChangedEventArgs args)
		{
			this.SelectFilesButton.Content = this._viewModel.AddFilesButtonTitle;
		}

		private void OnExplanatoryChanged(PropertyChangedEventArgs args)
		{
			if (this._viewModel.Explanatory.HasValue)
			{
				var explanatory = this._viewModel.Explanatory.Value;
				this.ExplanatoryControl.Show(explanatory.Title, explanatory.Description, explanatory.ButtonText, null, explanatory.Tag, explanatory.MessageType);
			}
			else
			{
				// Only hiding sets Visibility here; making the block visible is left to
				// ExplanatoryControl.Show.
				this.ExplanatoryControl.Visibility = Visibility.Collapsed;
			}
		}

		private void OnProgressBarChanged(PropertyChangedEventArgs args)
		{
			if (this._viewModel.ProgressBar.HasNoValue)
			{
				this.ProgressBarControl.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.ProgressBarControl.Description = this._viewModel.ProgressBar.Value.Text;
				this.ProgressBarControl.Visibility = Visibility.Visible;
			}
		}

		//
		// control events
		//

		private void BackButtonOnClick(object sender, RoutedEventArgs e)
		{
			this._viewModel.CloseCommand();
		}

		private void SelectFilesButtonOnClick(object sender, RoutedEventArgs e)
		{
			this._viewModel.SelectFilesCommand();
		}

		private void ExplanatoryControl_OnButtonClicked(object sender, EventArgs e)
		{
			// Passes back the tag that was given to Show, so the view model can tell which
			// explanatory message's button was pressed.
			this._viewModel.ExplanatoryButtonClickedCommand(this.ExplanatoryControl.ExplanatoryTag);
		}

		private void SetupBinds()
		{
			// Every callback is marshalled through Dispatcher.RunOnUiThread, because the handlers
			// write to WPF controls while the view model may raise changes from other threads.
			Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
				.ReadOnlyProperty(nameof(_viewModel.SelectFilesBlockVisible), OnSelectFilesBlockVisibleChanged)
				.ReadOnlyProperty(nameof(_viewModel.Title), OnTitleChanged)
				.ReadOnlyProperty(nameof(_viewModel.Description), OnDescriptionChanged)
				.ReadOnlyProperty(nameof(_viewModel.AddFilesButtonTitle), OnAddFilesButtonTitleChanged)
				.ReadOnlyProperty(nameof(_viewModel.Explanatory), OnExplanatoryChanged)
				.ReadOnlyProperty(nameof(_viewModel.ProgressBar), OnProgressBarChanged)
				.Subscribe(_viewModel.CloseRequest, ViewModelOnCloseRequest)
				.Subscribe(_viewModel.OpenFileSelectionRequest, ViewModelOnOpenFileSelectionRequest)
				.Subscribe(_viewModel.OpenFileRequest, ViewModelOnOpenFileRequest)
				.Subscribe(_viewModel.ToastRequest, e => Snackbar.MessageQueue.Enqueue(e.Message));
		}
	}
}
