/*
 * Shows and edits the header of a store document (title, status, date, source and destination
 * stores, comment and attached files) by copying values from a resolved
 * StoreDocumentEditDescriptionViewModel into named controls. The constructor resolves the view
 * model and initialises it with the document id. Loaded captures the hosting NavigationWindow,
 * hooks the focus handlers, builds the bindings and starts the view model, and Unloaded undoes
 * these steps. Date and comment edits open overlay dialogs on the window's HostGrid. Their results
 * go back through view model commands, and the changed values return to the controls through the
 * bindings.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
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
        /// <summary>
        /// Kept only to open the attached-files dialog for the same account later.
        /// </summary>
        private readonly AccountContext _accountContext;
        private readonly Guid _storeDocumentId;
        private StoreDocumentEditDescriptionViewModel _viewModel;
        /// <summary>
        /// Holds every subscription made in SetupBinds, so one Dispose on Unloaded ends them
        /// together.
        /// </summary>
        private readonly Disposable _binds = new Disposable();
        /// <summary>
        /// Null until OnLoaded runs. Every dialog handler adds to or removes from its HostGrid, so
        /// those handlers rely on the control having been loaded.
        /// </summary>
        private NavigationWindow _navigationWindow;

        private ObservableCollection<string> _stores;
        /// <summary>
        /// Raises PropertyChanged on set, so XAML bindings against this control see a replaced
        /// list.
        /// </summary>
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

            // The DataContext is the control itself, not the view model. XAML can bind to Stores,
            // while view model values are pushed into controls by code in SetupBinds.
            DataContext = this;
			
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            InitializeComponent();

            _viewModel.Init(storeDocumentId);

            // Toasts enqueued by ViewModelOnToastRequested stay on screen for 1500 ms each.
            Snackbar.MessageQueue = new SnackbarMessageQueue(TimeSpan.FromMilliseconds(1500));
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The cast throws if the control is hosted in any other window type.
            _navigationWindow = (NavigationWindow)Window.GetWindow(this);

            Date.GotFocus += DateOnGotFocus;
            Comment.GotFocus += CommentOnGotFocus;
            
            SetupBinds();
            // Started after SetupBinds, so the subscriptions to toasts, dialogs and properties
            // already exist when the view model begins work.
            _viewModel.StartCommand();
        }

        private void DateOnGotFocus(object sender, RoutedEventArgs e)
        {
            InitDatePicker();
        }

        private void CommentOnGotFocus(object sender, RoutedEventArgs e)
        {
            // Each focus opens a new dialog seeded with the current comment. Cancel only removes
            // it. OK first passes the text to the view model, and the new Comment comes back
            // through its binding.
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
            // The dialog removes itself from HostGrid only through its Closed event.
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
            // OnLoaded adds these handlers on every load, so removing them here keeps a reload
            // from opening two dialogs per focus.
            Date.GotFocus -= DateOnGotFocus;
            Comment.GotFocus -= CommentOnGotFocus;
            
            _binds.Dispose();
            _viewModel.StopCommand();
        }

        /// <summary>
        /// Opens a picker limited to the last month. Example: on 15 March with no date set, the
        /// range is 15 February to 15 March and 15 March is preselected.
        /// </summary>
        private void InitDatePicker()
        {
            var currentDate = DateTime.Now;
            var firstDate = DateTime.Now.AddMonths(-1);

            // Only year, month and day are taken, so the preselected date has no time of day,
            // whether it comes from the view model or from today.
            var year = _viewModel.DateTime?.Year ?? DateTime.Now.Year;
            var month = _viewModel.DateTime?.Month ?? DateTime.Now.Month;
            var day = _viewModel.DateTime?.Day ?? DateTime.Now.Day;

            var dialog = DatePickerControl.InitDatePicker(new DateTime(year, month, day), firstDate, currentDate, this);
            _navigationWindow.HostGrid.Children.Add(dialog);
        }
        
        private void ExplanatoryControl_OnButtonClicked(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Callback from DatePickerControl. The time part is dropped before the date reaches the
        /// view model, and then the dialog is taken off HostGrid.
        /// </summary>
        public void OnDialogResult(DatePickerControl dialog, DateTime selectedDate)
        {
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

        /// <summary>
        /// Each of the three known statuses shows exactly one grid. Any other status leaves all
        /// three collapsed.
        /// </summary>
        private void OnStatusChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            AppliedGrid.Visibility = _viewModel.Status == StoreDocumentStatus.Applied ? Visibility.Visible : Visibility.Collapsed;
            DraftGrid.Visibility = _viewModel.Status == StoreDocumentStatus.Draft ? Visibility.Visible : Visibility.Collapsed;
            DeletedGrid.Visibility = _viewModel.Status == StoreDocumentStatus.Deleted ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A cleared selection (-1, when the list is filled) is not a store, so it is not written back.
        /// </summary>
        private static IObservable<SelectionChangedEventArgs> SelectionOf(ComboBox comboBox)
        {
            // The handler is attached on subscribe and detached when the subscription is disposed,
            // so disposing _binds also releases the ComboBox events.
            return Observable.FromEventPattern<SelectionChangedEventHandler, SelectionChangedEventArgs>(
                                 h => comboBox.SelectionChanged += h,
                                 h => comboBox.SelectionChanged -= h)
                             .Where(_ => comboBox.SelectedIndex >= 0)
                             .Select(pattern => pattern.EventArgs);
        }

        private void SetupBinds()
        {
            // The stores are listed once; the view model's list does not change while editing.
            Stores = new ObservableCollection<string>(_viewModel.Departments);

            // Every binding runs its handler through Dispatcher.RunOnUiThread, so view model
            // changes raised off the UI thread can still touch controls. The department values are
            // indexes into Departments, in the same order as the Stores copy. Example: with
            // Departments [A, B, C], picking B writes 1, and a view model value of 2 selects C.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .Subscribe(_viewModel.ToastRequested, ViewModelOnToastRequested)
                .Subscribe(_viewModel.AttachedFilesDialogRequested, ViewModelOnTAttachedFilesDialogRequested)
                .ReadOnlyProperty(nameof(_viewModel.Title), _ => Title.Text = _viewModel.Title)
                .ReadOnlyProperty(nameof(_viewModel.Status), OnStatusChanged)
                .ReadOnlyProperty(nameof(_viewModel.DateTitle), _ => DateTitle.Text = _viewModel.DateTitle)
                .ReadOnlyProperty(nameof(_viewModel.Date), _ => Date.Text = _viewModel.Date)
                .ReadOnlyProperty(nameof(_viewModel.FromStoreVisible), _ =>
                    FromStoreGrid.Visibility = _viewModel.FromStoreVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.ToStoreVisible), _ =>
                    ToStoreGrid.Visibility = _viewModel.ToStoreVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.FromStoreTitle), _ => FromStoreTitle.Text = _viewModel.FromStoreTitle)
                .ReadOnlyProperty(nameof(_viewModel.ToStoreTitle), _ => ToStoreTitle.Text = _viewModel.ToStoreTitle)
                .TwoWay(nameof(_viewModel.SelectedSourceDepartment),
                        _ => FromStore.SelectedIndex = _viewModel.SelectedSourceDepartment,
                        (SelectionChangedEventArgs _) => _viewModel.SelectedSourceDepartment = FromStore.SelectedIndex,
                        SelectionOf(FromStore))
                .TwoWay(nameof(_viewModel.SelectedDestinationDepartment),
                        _ => ToStore.SelectedIndex = _viewModel.SelectedDestinationDepartment,
                        (SelectionChangedEventArgs _) => _viewModel.SelectedDestinationDepartment = ToStore.SelectedIndex,
                        SelectionOf(ToStore))
                .ReadOnlyProperty(nameof(_viewModel.CommentTitle), _ => CommentTitle.Text = _viewModel.CommentTitle)
                .ReadOnlyProperty(nameof(_viewModel.Comment), _ => Comment.Text = _viewModel.Comment)
                .ReadOnlyProperty(nameof(_viewModel.AttachedFilesTitle), _ => AttachFile.Content = _viewModel.AttachedFilesTitle);
        }
    }
}
