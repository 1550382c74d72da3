/*
 * Hosts the main navigation shell. It resolves a drawer view model and routes that model's
 * requests to page navigation, overlay dialogs, the startup wizard, the login window and an update
 * download. The window is its own data context, so the XAML binds to its toolbar properties.
 * Keyboard text is gathered into a barcode buffer, and either a half-second timer or the Enter key
 * flushes that buffer to the view model. The toolbar doubles as a drag handle, and a separate
 * full-screen mode changes the style, resize mode and topmost flag of MainWindow. The nested
 * OfdSender repeats a driver query loop on its own until it is disposed.
 */
using Atol.Drivers10.Fptr;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.WhatsNew;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.StartupWizard;
using Cydevel.Wpf.Helpers;
using Cydevel.Wpf.Helpers.Controls;

namespace Cydevel.Wpf.Features.Infrastructure
{
	using Core.Helpers.Mvvm;
	using MaterialDesignThemes.Wpf;
	using System;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using System.Net;
	using System.Linq;
	using Core.Resources.Strings;
	using Properties;
	using Wosk;
	using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.IO;
    using System.Diagnostics;
    using System.Collections.ObjectModel;
    using Helpers;
    using StoreDocuments;
    using Login;
    using Stocktake;

    /// <summary>Interaction logic for NavigationWindow.xaml</summary>
    public partial class NavigationWindow : INotifyPropertyChanged
    {
        #region Supplementary fields

        /// <summary>
        /// Collects characters from OnTextInput until OnKeyDown or TimerOnElapsed hands the whole
        /// string to the view model and clears it.
        /// </summary>
        private readonly StringBuilder _currentBarcode = new StringBuilder();

        #endregion

        #region Fields

        private string _toolbarSubtitle;
        private string _toolbarTitle;
        private ProgressBarDialogHost _progressBar;
        private WebClient _webClient;
        private PercentProgressBarDialogHost _percentProgressBar;
        private StartupWizard.StartupWizard _startupWizard;
        private string _appFolderPath;

        /// <summary>
        /// Owns the view-model subscriptions made in CreateBindings and is disposed when the window
        /// unloads.
        /// </summary>
        readonly Disposable _disposable = new Disposable();

        /// <summary>
        /// Time of the most recent text input; TimerOnElapsed compares against it to decide that a
        /// scan has ended.
        /// </summary>
        DateTime _lastScanDate;

        private PackIconKind _windowStateIcon;

        /// <summary>
        /// Saved before entering full-screen mode and written back when leaving it; the default
        /// covers a restore with nothing saved yet.
        /// </summary>
        private WindowStyle _savedWindowStyle = WindowStyle.SingleBorderWindow;

        /// <summary>
        /// Set when a drag starts on a maximized window, so that the first mouse move restores it
        /// before dragging.
        /// </summary>
        private bool _restoreIfMove;

        private string _userName;

        private WoskKeyboard _keyboard;
        private System.Timers.Timer _timer;
        /// <summary>
        /// Holds the window state from before full-screen mode, so MaxMinToggled can return to it.
        /// </summary>
        private WindowState _savedWindowState;

        #endregion

        public DrawerViewModel ViewModel { get; }

        #region Constructor

        public NavigationWindow()
        {
            ViewModel = App.Resolver.Resolve<DrawerViewModel>();
            // The window, not the view model, is the data context, so XAML bindings resolve
            // against ToolbarTitle, WindowStateIcon and the other properties below.
            DataContext = this;

            _webClient = new WebClient();
            _webClient.DownloadFileCompleted += UpdateDownloadingCompleted;
            _webClient.DownloadProgressChanged += UpdateDownloadingProgressChanged;

            _appFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cydevel");

            // Named XAML elements such as Toolbar, Snackbar and NavigationPanel exist only after
            // this call, so every setup step that touches them comes after it.
            InitializeComponent();

            InitToolbar();

            Snackbar.MessageQueue = new SnackbarMessageQueue(TimeSpan.FromMilliseconds(1500));
            UpdateWindowStateButtonIcon();
            SetupNavigationDrawer();

            // Keeps the maximize/restore icon right when the state changes from outside this
            // window's buttons, for example through the system menu.
            StateChanged += (s, e) => { UpdateWindowStateButtonIcon(); };

            // Preview is used so that Enter can be caught and marked handled before child controls
            // see it.
            PreviewKeyDown += OnKeyDown;
            TextInput += OnTextInput;

            // ToolbarPopupButtonVisibility is derived from the collection count, so bindings must
            // be told whenever items are added or removed.
            ToolbarPopupItems.CollectionChanged += (s, e) =>
                OnPropertyChanged(nameof(ToolbarPopupButtonVisibility));

            Loaded += OnLoaded;
            // Undoes what OnLoaded attached, so an unloaded window stops reacting to the timer and
            // the search box.
            Unloaded += (o, a) =>
            {
                ViewModel.StopCommand();
                _timer.Elapsed -= TimerOnElapsed;
                ToolbarSearchView.SearchTextBox.GotFocus -= ToolbarSearchViewOnGotFocus;
                ToolbarSearchView.SearchTextBox.LostFocus -= ToolbarSearchViewOnLostFocus;
                ToolbarSearchView.SearchTextBox.PreviewMouseDown -= ToolbarSearchViewOnGotFocus;
            };

            // The timer is created here but only subscribed in OnLoaded; it starts on the first
            // text input.
            _timer = new System.Timers.Timer(500);
            CreateBindings();
            // Runs after CreateBindings, so any request the view model raises here already has a
            // subscriber.
            ViewModel.CreateCommand(null);
        }

        /// <summary>
        /// Runs on a timer thread every 500 ms while a scan is in progress. It does nothing until
        /// more than 500 ms have passed since the last character. If the last character came at
        /// t=0, the tick at about 500 ms still sees the scan as active (the test is &lt;=), and the
        /// next tick near 1000 ms flushes it.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            if ((DateTime.Now - _lastScanDate).TotalMilliseconds <= 500) return;
            if (_timer.Enabled) _timer.Stop();

            if (!String.IsNullOrWhiteSpace(_currentBarcode.ToString()))
            {
                // The timer does not raise its events on the UI thread, so the handoff and the
                // buffer clear are marshalled to the dispatcher.
                Dispatcher.RunOnUiThread(() =>
                {
                    ViewModel.UsbScannerInputCommand(_currentBarcode.ToString());
                    _currentBarcode.Clear();
                });
            }
        }

        /// <summary>
        /// Drops the soft keyboard entirely; ToolbarSearchViewOnGotFocus builds a new one the next
        /// time the search box gains focus.
        /// </summary>
        private void ToolbarSearchViewOnLostFocus(object sender, RoutedEventArgs e)
        {
            if (_keyboard != null)
            {
                SearchKeyboardGrid.Children.Remove(_keyboard);
                SearchKeyboardGrid.Visibility = Visibility.Hidden;
                _keyboard = null;
            }
        }

        /// <summary>
        /// Also wired to PreviewMouseDown, so clicking a search box that already has focus brings
        /// the keyboard back after it was closed.
        /// </summary>
        private void ToolbarSearchViewOnGotFocus(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.SoftKeyboardOn) return;

            if (_keyboard == null)
            {
                _keyboard = new WoskKeyboard();
                // Closing the keyboard moves focus to the search icon so the text box loses focus;
                // a later click or focus then shows the keyboard again.
                _keyboard.CloseClicked += (o, args) =>
                {
                    SearchKeyboardGrid.Children.Remove(_keyboard);
                    SearchKeyboardGrid.Visibility = Visibility.Hidden;
                    _keyboard = null;
                    ToolbarSearchView.SearchIcon.Focus();
                };
            }

            // Removing the keyboard first means the following add always runs, placing it last
            // among the grid's children, where it is drawn over the others.
            if (SearchKeyboardGrid.Children.Contains(_keyboard)) SearchKeyboardGrid.Children.Remove(_keyboard);

            if (!SearchKeyboardGrid.Children.Contains(_keyboard))
            {
                SearchKeyboardGrid.Children.Add(_keyboard);
                SearchKeyboardGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Unsubscribes before removal so that a wizard created later by ShowStartupWizard does not
        /// inherit this handler.
        /// </summary>
        private void StartupWizardFinishedEventHandler(object sender, EventArgs e)
        {
            if (_startupWizard != null)
            {
                _startupWizard.StartupWizardFinishedEventHandler -= StartupWizardFinishedEventHandler;
                HostGrid.Children.Remove(_startupWizard);
                _startupWizard = null;
            }
        }

        private void UpdateDownloadingProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (_percentProgressBar != null)
            {
                // Integer percentage of bytes received; for example, 512000 of 1024000 bytes gives
                // 51200000 / 1024000, shown as "50 %".
                _percentProgressBar.Label.Content = $@"{e.BytesReceived * 100 / e.TotalBytesToReceive} %";
            }
        }

        /// <summary>
        /// Removes the percent dialog in every case; the installer is launched and the application
        /// shut down only when the download finished without cancel or error.
        /// </summary>
        private void UpdateDownloadingCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (_percentProgressBar != null)
            {
                HostGrid.Children.Remove(_percentProgressBar);
            }

            if (e.Cancelled || e.Error != null) return;

            // The same path that DownloadUpdate wrote to; the application exits right after,
            // leaving the installer to run.
            Process.Start(_appFolderPath + "\\Setup_Cydevel.exe");
            Application.Current.Shutdown();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The timer and the search box handlers are attached here rather than in the
            // constructor, because Unloaded detaches them and the window can load again.
            ViewModel.StartCommand();
            ViewModel.ShowCydevelScreenCommand(CydevelScreenId.PriceList);
            _timer.Elapsed += TimerOnElapsed;

            ToolbarSearchView.SearchTextBox.GotFocus += ToolbarSearchViewOnGotFocus;
            ToolbarSearchView.SearchTextBox.LostFocus += ToolbarSearchViewOnLostFocus;
            ToolbarSearchView.SearchTextBox.PreviewMouseDown += ToolbarSearchViewOnGotFocus;
        }

        /// <summary>
        /// Every text input counts as scanner input: the timestamp is refreshed, the flush timer is
        /// started, and the text is appended with line breaks removed so that a scanner's trailing
        /// CR/LF never reaches the barcode.
        /// </summary>
        private void OnTextInput(object sender, TextCompositionEventArgs e)
        {
            _lastScanDate = DateTime.Now;

            if (!_timer.Enabled)
                _timer.Start();

            _currentBarcode.Append(e.Text.Replace("\r\n", "")
                .Replace("\r", "")
                .Replace("\n", ""));
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter ends a scan right away, but only when focus is not in a text box, so typing
            // Enter into an input field still works. Marking the event handled stops Enter from
            // also activating a focused button.
            if (e.Key == Key.Return && !(Keyboard.FocusedElement is TextBoxBase))
            {
                if (_timer.Enabled)
                    _timer.Stop();

                e.Handled = true;

                // Passes the buffer even when it is empty, unlike the timer path, which skips
                // blank buffers.
                ViewModel.UsbScannerInputCommand(_currentBarcode.ToString());
                _currentBarcode.Clear();
            }
        }

        public void StartSynchronization()
        {
            ViewModel.StartSynchronizationCommand();
        }

        public void OpenCurrentStocktakePage(AccountContext accountContext, Guid storeId)
        {
            // Both page openers navigate the frame that SetupNavigationDrawer assigned, so they
            // replace the current content page.
            if (accountContext == null) throw new ArgumentNullException(nameof(accountContext));

            var stocktakeScreenPage = new StocktakeScreenPage(accountContext, storeId);
            NavigationPanel.FrameContainer.Navigate(stocktakeScreenPage);
        }

        public void OpenStoreDocumentPage(AccountContext accountContext, Guid storeDocumentId)
        {
            if (accountContext == null) throw new ArgumentNullException(nameof(accountContext));

            var storeDocumentPage = new EditStoreDocumentPage(accountContext, storeDocumentId);
            NavigationPanel.FrameContainer.Navigate(storeDocumentPage);
        }

        public string UserName
        {
            get { return _userName; }
            // Raises PropertyChanged only on a real change, so repeated values from
            // OnUserNameChanged cause no extra binding updates.
            private set
            {
                if (value == _userName) return;
                _userName = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Bindings

        /// <summary>
        /// Every registration here is tied to _disposable, and disposing it on Unloaded cuts the
        /// view model's requests off from this window. Both navigation requests pass the screen and
        /// its argument as a tuple to NavigationPanel.Navigate.
        /// </summary>
        private void CreateBindings()
        {
            NavigationPanel.ScreenSelected += screen => ViewModel.ShowCydevelScreenCommand(screen);
            NavigationPanel.BindViewModel(ViewModel, _disposable);

            Bind.CreateBuilder(ViewModel, _disposable, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(ViewModel.UserName), OnUserNameChanged)
                .ReadOnlyProperty(nameof(ViewModel.IsMainWindowMaximizeToggle), OnMainWindowMaximizeToggleChanged)
                .Subscribe(ViewModel.ShowCydevelScreenRequested, request => NavigationPanel.Navigate(request.Item1, request.Item2))
                .Subscribe(ViewModel.ReloadScreenRequested, request => NavigationPanel.Navigate(request.Item1, request.Item2))
                .Subscribe(ViewModel.ConfirmDialogRequested, ShowConfirmDialog)
                .Subscribe(ViewModel.ShowStartupWizardRequested, ShowStartupWizard)
                .Subscribe(ViewModel.ShowWhatsNewRequested, ShowWhatsNew)
                .Subscribe(ViewModel.LoginRequested, ShowLoginWindow)
                .Subscribe<object>(ViewModel.GoToNewVersionRequested, DownloadUpdate)
                .Subscribe(ViewModel.CloseLeftDrawerRequested, () => DrawerHost.IsLeftDrawerOpen = false);

            Unloaded += (o, a) => _disposable.Dispose();
        }

        #endregion

        #region Navigation Drawer Methods

        /// <summary>
        /// Must run before any navigation request is served, because NavigationPanel navigates
        /// inside PageContent and closes DrawerHost.
        /// </summary>
        private void SetupNavigationDrawer()
        {
            NavigationPanel.FrameContainer = PageContent;
            NavigationPanel.DrawerHost = DrawerHost;
        }
        #endregion //NavigationDrawer Methods

        #region Title Bar Methods

        public PackIconKind WindowStateIcon
        {
            get { return _windowStateIcon; }
            set
            {
                _windowStateIcon = value;
                OnPropertyChanged();
            }
        }

        public string ToolbarTitle
        {
            get { return _toolbarTitle; }
            set
            {
                _toolbarTitle = value;
                OnPropertyChanged();
            }
        }

        public string ToolbarSubtitle
        {
            get { return _toolbarSubtitle; }
            set
            {
                _toolbarSubtitle = value;
                OnPropertyChanged();
                // SubtitleVisibility is computed from this value, so its binding is refreshed too.
                OnPropertyChanged(nameof(SubtitleVisibility));
            }
        }

        public Visibility SubtitleVisibility
        {
            get
            {
                // A null or whitespace-only subtitle collapses the line, so the title takes up the
                // space.
                return !String.IsNullOrWhiteSpace(ToolbarSubtitle)
                            ? Visibility.Visible
                            : Visibility.Collapsed;
            }
        }

        public ObservableCollection<ToolbarButtonModel> ToolbarPopupItems { get; }
            = new ObservableCollection<ToolbarButtonModel>();

        public Visibility ToolbarPopupButtonVisibility
        {
            get
            {
                return ToolbarPopupItems.Count != 0
                        ? Visibility.Visible
                        : Visibility.Collapsed;
            }
        }

        public ObservableCollection<ToolbarButtonModel> ToolbarButtons { get; }
            = new ObservableCollection<ToolbarButtonModel>();

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MinimizeButton_OnClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void ToolbarIcon_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must be an int matching a ToolbarButtonModel Id. First throws
            // InvalidOperationException if no model matches, and the cast throws if Tag holds
            // something else.
            var button = (Button)sender;
            var buttonTagId = (int)button.Tag;
            var buttonModel = ToolbarButtons.First(x => x.Id == buttonTagId);
            buttonModel.Action();
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName supplies the calling property's name when no argument is given.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Toolbar

        private void PopupItem_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Uses the same Tag-to-Id lookup as ToolbarIcon_Click, against the popup items instead
            // of the buttons.
            var label = (Label)sender;
            var tag = label.Tag;
            var item = ToolbarPopupItems.First(x => x.Id == (int)tag);
            item.Action();
        }

        private void ChangeWindowStateButton_OnClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized
                        ? WindowState.Normal
                        : WindowState.Maximized;
            UpdateWindowStateButtonIcon();
        }

        private void UpdateWindowStateButtonIcon()
        {
            WindowStateIcon = WindowState == WindowState.Maximized
                        ? PackIconKind.WindowRestore
                        : PackIconKind.WindowMaximize;
        }

        /// <summary>
        /// Toggles only between Normal and Maximized; a minimized window is left as it is.
        /// </summary>
        private void SwitchState()
        {
            switch (WindowState)
            {
                case WindowState.Normal:
                    {
                        WindowState = WindowState.Maximized;
                        break;
                    }
                case WindowState.Maximized:
                    {
                        WindowState = WindowState.Normal;
                        break;
                    }
            }
        }

        private void InitToolbar()
        {
            Toolbar.MouseLeftButtonDown += ToolbarOnMouseLeftButtonDown;
            // Releasing the button before any move cancels the pending restore.
            Toolbar.MouseLeftButtonUp += (s, e) => { _restoreIfMove = false; };
            Toolbar.MouseMove += ToolbarOnMouseMove;
        }

        /// <summary>
        /// Dragging is disabled in the full-screen state that MaxMinToggled sets. A double click
        /// toggles maximize, but only for resizable windows. A single click starts a drag, and on a
        /// maximized window it first arms the restore in ToolbarOnMouseMove.
        /// </summary>
        private void ToolbarOnMouseLeftButtonDown(object s, MouseButtonEventArgs e)
        {
            if (MainWindow.WindowStyle == WindowStyle.None
                    && MainWindow.WindowState == WindowState.Maximized) return;

            if (e.ClickCount == 2)
            {
                if (ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip)
                    SwitchState();
            }
            else
            {
                if (WindowState == WindowState.Maximized)
                    _restoreIfMove = true;

                // DragMove blocks until the mouse button is released.
                DragMove();
            }
        }

        /// <summary>
        /// When a restore is armed, the first move turns the maximized window back to normal size,
        /// centred on the cursor. With a restore width of 800, a cursor at X=100 gives -300, which
        /// is clamped to 0. At X=1800 on a 1920-wide screen it gives 1400, and 1400+800 exceeds
        /// 1920, so Left becomes 1120.
        /// </summary>
        private void ToolbarOnMouseMove(object s, MouseEventArgs e)
        {
            if (MainWindow.WindowStyle == WindowStyle.None
                    && MainWindow.WindowState == WindowState.Maximized) return;

            try
            {
                if (!_restoreIfMove) return;
                // Cleared before restoring, so later moves during the same drag do not restore
                // again.
                _restoreIfMove = false;

                var restoreBoundsWidth = RestoreBounds.Width;
                var tempLeft = e.GetPosition(this).X - (restoreBoundsWidth / 2);

                if (tempLeft < 0)
                {
                    tempLeft = 0;
                }
                else if (tempLeft + restoreBoundsWidth > SystemParameters.PrimaryScreenWidth)
                {
                    tempLeft = SystemParameters.PrimaryScreenWidth - restoreBoundsWidth;
                }

                WindowState = WindowState.Normal;
                Left = tempLeft;
                Top = 0;

                // DragMove throws InvalidOperationException when the left button is no longer
                // pressed; the catch tries once more and otherwise ignores the error.
                DragMove();

            }
            catch
            {
                try
                {
                    DragMove();
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region ProgressBar

        /// <summary>
        /// Each call adds a new overlay to HostGrid; the cancel button on it removes the overlay
        /// again.
        /// </summary>
        public void ShowProgressBar(string message)
        {
            _progressBar = new ProgressBarDialogHost
            {
                Description = message
            };
            _progressBar.CancelClicked += (o, e) => HideProgressBar();
            HostGrid.Children.Add(_progressBar);
        }

        public void HideProgressBar()
        {
            if (_progressBar == null) return;
            _progressBar.Description = CommonResources.common_loading;
            HostGrid.Children.Remove(_progressBar);
        }

        #endregion //ProgressBar

        #region Supplementary Methods

        private void MaximizeButton_OnClick(object sender, RoutedEventArgs e)
        {
            // False only in the full-screen state (no window style and maximized), so the button
            // leaves that state; from any other state it enters full-screen.
            var shouldMaximize = MainWindow.WindowStyle != WindowStyle.None
                                || MainWindow.WindowState != WindowState.Maximized;

            MaxMinToggled(shouldMaximize);
        }

        /// <summary>
        /// Entering full-screen saves the current state and style, then switches to a borderless,
        /// non-resizable, maximized window while it is collapsed, and shows it again. Leaving puts
        /// back the saved style and state and turns resizing back on.
        /// </summary>
        private void MaxMinToggled(bool shouldMaximize)
        {
            if (!shouldMaximize)
            {
                MainWindow.WindowStyle = _savedWindowStyle;
                MainWindow.WindowState = _savedWindowState;
                MainWindow.ResizeMode = ResizeMode.CanResize;
                MainWindow.Topmost = false;

                MaximizeIcon.Kind = PackIconKind.WindowMaximize;
            }
            else
            {
                _savedWindowState = MainWindow.WindowState;
                _savedWindowStyle = MainWindow.WindowStyle;

                MainWindow.Visibility = Visibility.Collapsed;

                MainWindow.WindowStyle = WindowStyle.None;
                MainWindow.ResizeMode = ResizeMode.NoResize;
                MainWindow.WindowState = WindowState.Maximized;

                // The window stays topmost in full-screen only while the view model reports
                // acquiring as disabled.
                if (!ViewModel.IsAcquiringEnabled())
                    MainWindow.Topmost = true;

                MainWindow.Visibility = Visibility.Visible;

                MaximizeIcon.Kind = PackIconKind.WindowRestore;
            }
        }

        private void ShowConfirmDialog(ConfirmDialogRequestedArgs e)
        {
            var dialog = new ConfirmDialog(e, null);
            dialog.ConfirmDialogResulted += result =>
            {
                // Sends back the request's Tag so the view model can match the answer to its
                // question; any result other than Positive counts as Negative.
                ViewModel.ConfirmDialogResultCommand(e.Tag, result.Button == DialogButton.Positive
                    ? ConfirmDialogButton.Positive
                    : ConfirmDialogButton.Negative);
                HostGrid.Children.Remove(dialog);
            };
            HostGrid.Children.Add(dialog);
        }

        /// <summary>
        /// The Core holds no what's-new text, so the dialog names the installed version; closing it
        /// marks what's new as seen for the account.
        /// </summary>
        private void ShowWhatsNew(AccountContext accountContext)
        {
            var dialog = new ConfirmDialog(new ConfirmDialogRequestedArgs("whats_new",
                App.Resolver.Resolve<IAppVersionService>().Version, CommonResources.settings_version_app,
                okButtonLabel: FromAndroidResources.whats_new_close_button));
            // The flag is set however the dialog is closed, so the dialog is not shown again for
            // this account.
            dialog.ConfirmDialogResulted += result =>
            {
                accountContext.Resolver.Resolve<IWhatsNewService>().SetWhatsNewFlag();
                HostGrid.Children.Remove(dialog);
            };
            HostGrid.Children.Add(dialog);
        }

        /// <summary>
        /// Reacts only when the flag becomes true; a false value leaves full-screen mode as it is.
        /// </summary>
        private void OnMainWindowMaximizeToggleChanged(PropertyChangedEventArgs args)
        {
            if (ViewModel.IsMainWindowMaximizeToggle)
                MaxMinToggled(ViewModel.IsMainWindowMaximizeToggle);
        }

        private void OnUserNameChanged(PropertyChangedEventArgs args)
        {
            UserName = ViewModel.UserName;
        }

        /// <summary>
        /// Reuses a wizard that is still in place, and creates one only after the finish handler
        /// has cleared the old one.
        /// </summary>
        private void ShowStartupWizard(AccountContext accountContext)
        {
            if (_startupWizard == null)
                _startupWizard = new StartupWizard.StartupWizard();

            _startupWizard.StartupWizardFinishedEventHandler += StartupWizardFinishedEventHandler;
            HostGrid.Children.Add(_startupWizard);
        }

        /// <summary>
        /// Starts the asynchronous download before the dialog exists;
        /// UpdateDownloadingProgressChanged checks for null, so early progress reports are dropped.
        /// The dialog's cancel button calls CancelAsync, which ends in UpdateDownloadingCompleted
        /// with Cancelled set.
        /// </summary>
        private void DownloadUpdate(object parameter)
        {
            _webClient.DownloadFileAsync(new Uri("https://downloads.cydevel.example/app/wpf"), _appFolderPath + "\\Setup_Cydevel.exe");

            _percentProgressBar = new PercentProgressBarDialogHost
            {
                Description = "0 %"
            };
            _percentProgressBar.CancelClicked += (o, e) => { _webClient?.CancelAsync(); };
            HostGrid.Children.Add(_percentProgressBar);
        }

        /// <summary>
        /// ShowDialog blocks this handler until the login window closes.
        /// </summary>
        private static void ShowLoginWindow(LoginMode loginMode)
        {
            var loginWindow = new LoginWindow(loginMode);
            loginWindow.ShowDialog();
        }

        private OfdSender _ofdSender;
        private Thread _ofdSendingThread;

        /// <summary>
        /// Does nothing while a send loop is running. Otherwise it builds the sender once from the
        /// view model's driver settings and starts TrySend on a new thread. TrySend is async void,
        /// so the thread ends at its first await and the loop continues on thread-pool threads.
        /// </summary>
        public void TrySendOfdByEoT()
        {
            if (_ofdSender?.SendingStarted ?? false)
                return;

            if (_ofdSender == null)
                _ofdSender = new OfdSender(ViewModel.Atol10Settings);

            _ofdSendingThread?.Abort();
            _ofdSendingThread = null;
            _ofdSendingThread = new Thread(_ofdSender.TrySend);
            _ofdSendingThread.Start();
        }

        /// <summary>
        /// Stops the loop through Dispose and drops the sender, so the next TrySendOfdByEoT builds
        /// a new one with the current settings.
        /// </summary>
        public void TryCloseOfdConnection()
        {
            _ofdSender?.Dispose();
            _ofdSender = null;
        }


        #endregion

        /// <summary>
        /// Drives a repeating cycle on the driver instance: open or apply settings, wait one
        /// second, query with the fixed request type, enable the OFD channel, wait twenty seconds,
        /// query again. Each cycle takes about 21 seconds plus the driver calls.
        /// </summary>
        class OfdSender : IDisposable
        {
            private const int RequestTypeParam = 65622;
            private const uint SendRequestType = 1;

            private Fptr _fptr;

            private bool _sendingStarted;
            /// <summary>
            /// Written by Dispose and read by the loop after each delay; the loop resets every flag
            /// when it sees it and exits.
            /// </summary>
            private bool _needStopThread;
            /// <summary>
            /// Makes the settings string apply only once per run of the loop, because applying it
            /// means closing and reopening the driver.
            /// </summary>
            private bool _settingsWasSet;

            string _atolSettings;


            public OfdSender(string atolSettings)
            {
                _atolSettings = atolSettings;
                _needStopThread = false;
            }

            public bool SendingStarted => _sendingStarted;

            public async void TrySend()
            {
                if (_sendingStarted) return;

                _sendingStarted = true;

                while (true)
                {
                    // The stop request is handled only at the top of the loop; the checks after
                    // each delay jump back here with continue.
                    if (_needStopThread)
                    {
                        _sendingStarted = false;
                        _needStopThread = false;
                        _settingsWasSet = false;
                        return;
                    }

                    if (_fptr == null)
                        _fptr = new Fptr();

                    // A blank settings string skips configuration and just opens the driver with
                    // whatever settings it already has.
                    if (!String.IsNullOrWhiteSpace(_atolSettings) && !_settingsWasSet)
                    {
                        _settingsWasSet = true;
                        if (_fptr.isOpened()) _fptr.close();
                        _fptr.setSettings(_atolSettings);
                        if (!_fptr.isOpened()) _fptr.open();
                    }

                    else if (!_fptr.isOpened())
                    {
                        _fptr.open();
                    }

                    await Task.Delay(1000).ConfigureAwait(false);
                    if (_needStopThread) continue;

                    // Opened again here because the connection may have closed during the
                    // one-second wait.
                    if (!_fptr.isOpened()) _fptr.open();

                    // The parameter has to be set before every query, and both queries in a cycle
                    // use the same request type.
                    _fptr.setParam(RequestTypeParam, SendRequestType);
                    _fptr.fnQueryData();

                    _fptr.enableOfdChannel();
                    // The twenty-second pause gives the channel time before the second query. With
                    // ConfigureAwait(false), the loop resumes on a thread-pool thread.
                    await Task.Delay(20000).ConfigureAwait(false);
                    if (_needStopThread) continue;

                    _fptr.setParam(RequestTypeParam, SendRequestType);
                    _fptr.fnQueryData();
                }
            }

            public void Dispose()
            {
                // Set first, so the sending loop stops before the driver is destroyed.
                _needStopThread = true;
                if (_fptr != null && _fptr.isOpened())
                {
                    _fptr.close();
                }

                // Destroy runs even when the driver was not open; afterwards SendingStarted reads
                // false, so a new sender can start.
                _fptr?.destroy();

                _sendingStarted = false;
            }
        }
    }
}
