/*
 * Hosts the store document editor as two tabs, the document header and its item list, with footer
 * buttons for delete, apply and save, totals, an explanatory banner and a progress bar, all driven
 * by StoreDocumentEditTabHubViewModel. The constructor resolves and initialises the view model for
 * the document and creates both child controls for the same document id. Switching tabs only
 * changes which child is visible. Loaded captures the NavigationWindow, selects the first tab,
 * binds and starts the view model, and Unloaded stops it and disposes the bindings. Confirmation
 * requests open a ConfirmDialog overlay, and its result is mapped back into the view model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.StoreDocuments.ViewModels;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.StoreDocuments
{
   	public partial class StoreDocumentEditTabHubControl: UserControl, ConfirmDialog.IOnConfirmDialogResultListener
    {
        private StoreDocumentEditTabHubViewModel _viewModel;
        private readonly Disposable _binds = new Disposable();
        private NavigationWindow _navigationWindow;

        private StoreDocumentEditInfoControl _documentInfoControl;
        private StoreDocumentItemsControl _documentItemsControl;
        
        public StoreDocumentEditTabHubControl(AccountContext accountContext, Guid documentId)
        {
            _viewModel = accountContext
                .Resolver
                .Resolve<StoreDocumentEditTabHubViewModel>();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            InitializeComponent();

            _viewModel.InitCommand(documentId);
            _viewModel.CreateCommand();

            // Both children are built once here and never recreated. Tab changes only toggle their
            // Visibility, so each keeps its own state while hidden.
            _documentInfoControl = new StoreDocumentEditInfoControl(accountContext, documentId);
            _documentItemsControl = new StoreDocumentItemsControl(accountContext, documentId);
            
            // Both children share one panel; TabControl_OnSelected decides which one shows.
            ContentFrame.Children.Add(_documentItemsControl);
            ContentFrame.Children.Add(_documentInfoControl);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _viewModel.StopCommand();
            _binds.Dispose();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _navigationWindow = (NavigationWindow)Window.GetWindow(this);

            TabControl.SelectionChanged += TabControl_OnSelected;

            // Setting an index that is already 0 raises no SelectionChanged, so the handler is
            // called directly to apply the first tab's visibility.
            TabControl.SelectedIndex = 0;
            TabControl_OnSelected(TabControl, new RoutedEventArgs());

            BindViewModel();
            _viewModel.StartCommand();
        }

        /// <summary>
        /// Takes RoutedEventArgs, the base of SelectionChangedEventArgs, so it works both as the
        /// SelectionChanged handler and as a direct call. Index 0 shows the info control and 1
        /// shows the items. Any other index leaves visibility as it was.
        /// </summary>
        private void TabControl_OnSelected(object sender, RoutedEventArgs e)
        {
            switch (TabControl.SelectedIndex)
            {
                case 0 :
                {
                    _documentItemsControl.Visibility = Visibility.Collapsed;
                    _documentInfoControl.Visibility = Visibility.Visible;
                    break;
                }
                case 1:
                {
                    _documentInfoControl.Visibility = Visibility.Collapsed;
                    _documentItemsControl.Visibility = Visibility.Visible;
                    break;
                }
            }
        }

        private void ViewModelOnCloseRequested()
        {

        }

        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs obj)
        {
            // Passing this as listener routes the chosen button back to OnDialogResult, and the
            // dialog also closes when the user clicks outside it.
            var dialog = new ConfirmDialog(obj, this)
            {
                Dialog = {CloseOnClickAway = true}
            };
            _navigationWindow.HostGrid.Children.Add(dialog);
        }
        
        private void ExplanatoryControl_OnButtonClicked(object sender, EventArgs e)
        {
            // Sends the tag of the banner currently shown, so the view model can tell which
            // message's button was pressed.
            _viewModel.ExplanatoryActionButtonClickCommand(ExplanatoryControl.ExplanatoryTag);
        }

        private void DeleteButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.DeleteButtonClickedCommand();
        }

        private void ApplyButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ApplyButtonClickedCommand();
        }

        private void DraftButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.SaveButtonClickedCommand();
        }

        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            // Only the positive button counts as Ok. Every other button maps to Cancel.
            _viewModel
                .ConfirmDialogResultCommand(
                    tag, 
                    button == DialogButton.Positive 
                        ? ConfirmDialogButton.Ok 
                        : ConfirmDialogButton.Cancel);
            
            _navigationWindow.HostGrid.Children.Remove(dialog);
        }

        private void OnDeleteButtonVisibleChanged(PropertyChangedEventArgs args)
        {
            // A hidden Delete gives its columns to Apply.
            DeleteButton.Visibility = _viewModel.DeleteButtonVisible ? Visibility.Visible : Visibility.Collapsed;
            // When visible, Delete takes one star share of the row; when hidden, its column and
            // the 26-unit column beside it both drop to zero width.
            DeleteColumn.Width = _viewModel.DeleteButtonVisible ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            DeleteRightColumn.Width = new GridLength(_viewModel.DeleteButtonVisible ? 26 : 0);
        }

        private void OnExplanatoryChanged(PropertyChangedEventArgs args)
        {
            // An empty Explanatory collapses the banner; a present one is handed to Show.
            if (_viewModel.Explanatory.HasValue)
            {
                ExplanatoryControl.Show(_viewModel.Explanatory);
                return;
            }

            ExplanatoryControl.Visibility = Visibility.Collapsed;
        }

        private void OnProgressBarChanged(PropertyChangedEventArgs args)
        {
            // An empty ProgressBar collapses the control. Otherwise its Text becomes the
            // description before the bar is shown.
            if (_viewModel.ProgressBar.HasNoValue)
            {
                ProgressBarControl.Visibility = Visibility.Collapsed;
                return;
            }

            ProgressBarControl.Description = _viewModel.ProgressBar.Value.Text;
            ProgressBarControl.Visibility = Visibility.Visible;
        }

        private void BindViewModel()
        {
            // Handlers run through Dispatcher.RunOnUiThread, and every subscription goes into
            // _binds so Unloaded can end them together.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .Subscribe(_viewModel.CloseRequested, ViewModelOnCloseRequested)
                .Subscribe(_viewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested)
                .ReadOnlyProperty(nameof(_viewModel.DeleteButtonText), _ => DeleteButton.Content = _viewModel.DeleteButtonText)
                .ReadOnlyProperty(nameof(_viewModel.ApplyButtonText), _ => ApplyButton.Content = _viewModel.ApplyButtonText)
                .ReadOnlyProperty(nameof(_viewModel.SaveButtonText), _ => DraftButton.Content = _viewModel.SaveButtonText)
                .ReadOnlyProperty(nameof(_viewModel.DeleteButtonVisible), OnDeleteButtonVisibleChanged)
                .ReadOnlyProperty(nameof(_viewModel.SaveButtonVisible), _ =>
                    DraftGrid.Visibility = _viewModel.SaveButtonVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.TotalAmount), _ => TotalAmount.Text = _viewModel.TotalAmount)
                .ReadOnlyProperty(nameof(_viewModel.TotalTitle), _ => TotalTitle.Text = _viewModel.TotalTitle)
                .ReadOnlyProperty(nameof(_viewModel.TotalMoney), _ => TotalMoney.Text = _viewModel.TotalMoney)
                .ReadOnlyProperty(nameof(_viewModel.Explanatory), OnExplanatoryChanged)
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), OnProgressBarChanged);
        }
    }
}
