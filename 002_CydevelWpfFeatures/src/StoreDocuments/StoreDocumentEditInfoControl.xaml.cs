using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.StoreDocuments.Models;
using Cydevel.Core.Features.StoreDocuments.ViewModels;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Statistics;
using Cydevel.Wpf.Properties;
using MaterialDesignThemes.Wpf;
using Cydevel.Wpf.Helpers.Controls;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.StoreDocuments
{
   	public partial class StoreDocumentEditInfoControl: UserControl, DatePickerControl.IOnDatePickerDialogResultListener, System.ComponentModel.INotifyPropertyChanged
    {
        private readonly AccountContext _accountContext;
        private readonly Guid _storeDocumentId;
        private StoreDocumentEditDescriptionViewModel _viewModel;
        private readonly Disposable _binds = new Disposable();
        private NavigationWindow _navigationWindow;

        private ObservableCollection<string> _stores;
        public ObservableCollection<string> Stores
        {
            get => _stores;
            set
            {
                _stores = value;
                OnPropertyChanged();
            }
        }
        
        public StoreDocumentEditInfoControl(AccountContext accountContext, Guid storeDocumentId)
        {
            _accountContext = accountContext;
			_storeDocumentId = storeDocumentId;
			
            _viewModel = accountContext
                .Resolver
                .Resolve<StoreDocumentEditDescriptionViewModel>();

            // The XAML binds both store combo boxes to Stores through this DataContext. Stores
            // raises PropertyChanged, so assigning a new collection refreshes both lists.
            DataContext = this;
			
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // Named elements such as Snackbar, Date and Comment are null until InitializeComponent
            // runs, so nothing may touch them above this line.
            InitializeComponent();

            // Init runs here in the constructor. StartCommand waits for OnLoaded, so the view
            // model is given its document before it starts.
            _viewModel.Init(storeDocumentId);

            // Each snackbar message stays on screen for 1.5 seconds.
            Snackbar.MessageQueue = new SnackbarMessageQueue(TimeSpan.FromMilliseconds(1500));
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow returns a window only once the control is in a visual tree, so this
            // cannot run in the constructor. The host must be a NavigationWindow, because every
            // dialog here is overlaid on its HostGrid.
            _navigationWindow = (NavigationWindow)Window.GetWindow(this);

            Date.GotFocus += DateOnGotFocus;
            Comment.GotFocus += CommentOnGotFocus;
            
            SetupBinds();
            _viewModel.StartCommand();
        }

        private void DateOnGotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Comment is read-only, so focusing it opens an overlay editor instead. Closing leaves the
        /// comment unchanged. OK hands the text to the view model before removing the overlay.
        /// </summary>
        private void CommentOnGotFocus(object sender, RoutedEventArgs e)
        {
            var dialog = new CommentControl(_viewModel.Comment);
            dialog.OnCloseRequested += (o, args) =>
            {
                _navigationWindow.HostGrid.Children.Remove(dialog);
            };
            dialog.OnOkRequested += (o, s) =>
            {
                _viewModel.CommentEnteredCommand(s);
                _navigationWindow.HostGrid.Children.Remove(dialog);
            };

            _navigationWindow.HostGrid.Children.Add(dialog);
        }

        private void ViewModelOnTAttachedFilesDialogRequested()
        {
            var dialog = StoreDocumentAttachedFilesControl.CreateForEditing(_accountContext, _storeDocumentId);
            dialog.Closed += (sender, args) =>
            {
                _navigationWindow.HostGrid.Children.Remove(dialog);
            };
            _navigationWindow.HostGrid.Children.Add(dialog);
        }

        private void ViewModelOnToastRequested(ToastRequestedArgs obj)
        {
            Snackbar.MessageQueue.Enqueue(obj.Message);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Date.GotFocus -= DateOnGotFocus;
            Comment.GotFocus -= CommentOnGotFocus;
            
            // Releases the subscriptions made in SetupBinds.
            _binds.Dispose();
            _viewModel.StopCommand();
        }

        private void InitDatePicker()
        {
            var currentDate = DateTime.Now;
            // The picker allows one month back up to now. From 31 March, AddMonths clamps to 28 or
            // 29 February.
            var firstDate = DateTime.Now.AddMonths(-1);

            // Without a document date, today is preselected.
            var year = _viewModel.DateTime?.Year ?? DateTime.Now.Year;
            var month = _viewModel.DateTime?.Month ?? DateTime.Now.Month;
            var day = _viewModel.DateTime?.Day ?? DateTime.Now.Day;

            var dialog = DatePickerControl.InitDatePicker(new DateTime(year, month, day), firstDate, currentDate, this);
            _navigationWindow.HostGrid.Children.Add(dialog);
        }
        
        private void ExplanatoryControl_OnButtonClicked(object sender, EventArgs e)
        {

        }

        public void OnDialogResult(DatePickerControl dialog, DateTime selectedDate)
        {
            // Only the calendar day is passed on, with the time part dropped.
            _viewModel.DateSelectedCommand(selectedDate.Date);
            _navigationWindow.HostGrid.Children.Remove(dialog);
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private void AttachFilesOnClicked(object sender, RoutedEventArgs e)
        {
            _viewModel.AttachedFilesClickedCommand();
        }

        private void SetupBinds()
        {
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .Subscribe(_viewModel.ToastRequested, ViewModelOnToastRequested)
                .Subscribe(_viewModel.AttachedFilesDialogRequested, ViewModelOnTAttachedFilesDialogRequested);
        }
    }
}
