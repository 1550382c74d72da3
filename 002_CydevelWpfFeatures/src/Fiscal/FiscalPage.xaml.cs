/*
 * Runs the fiscal cash-register screen. It resolves a FiscalViewModel from the account's resolver,
 * forwards button clicks to view-model commands, and copies view-model property changes into named
 * controls. On load it finds the hosting NavigationWindow, replaces its toolbar with a single
 * refresh button, hides the toolbar search view, registers every binding and only then calls
 * InitCommand. On unload it restores the search view, disposes the bindings and asks the window to
 * close the OFD connection. Dialogs the view model requests go into MainContainerGrid, and the
 * correction control goes into the window's HostGrid. As listener, the page passes each dialog's
 * result back to the view model and then removes that dialog.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Wpf.Helpers;
using MaterialDesignThemes.Wpf;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.Fiscal
{
    public partial class FiscalPage : ConfirmDialog.IOnConfirmDialogResultListener, FiscalDialog.IFiscalDialogListener
    {
        /// <summary>
        /// Kept so the correction control can be built for the same account context as the page.
        /// </summary>
        private readonly AccountContext _accountContext;

        /// <summary>
        /// The two tags are the only thing that differs between the FiscalDialog built for cash
        /// outcome and the one built for cash income.
        /// </summary>
        private const string _outcomeDialogTag = "_outcomeDialogTag";
        private const string _incomeDialogTag = "_incomeDialogTag";

        /// <summary>
        /// Resolved once per page and also set as DataContext, so XAML bindings and the handlers
        /// below work on the same instance.
        /// </summary>
        private readonly FiscalViewModel _viewModel;
        
        /// <summary>
        /// Null until OnLoaded assigns the window that hosts the page.
        /// </summary>
        private NavigationWindow _navigationWindow;
        /// <summary>
        /// Kept so a later visibility change can test for this exact instance with Contains and
        /// re-add it after the list was cleared.
        /// </summary>
        private ToolbarButtonModel _refreshButton;
        /// <summary>
        /// Handed to the binding builder in CreateBindings; OnUnloaded disposes it.
        /// </summary>
        private readonly Disposable _disposable = new Disposable();


        /// <summary>
        /// DataContext is set before InitializeComponent so XAML bindings resolve against the view
        /// model from the start. ApplyLocalization must follow InitializeComponent because the
        /// named controls are assigned there. Window-dependent setup waits for Loaded, since the
        /// page has no window before then.
        /// </summary>
        public FiscalPage(AccountContext accountContext)
        {
            _accountContext = accountContext;
            _viewModel = accountContext.Resolver.Resolve<FiscalViewModel>();
            DataContext = _viewModel;
            
            InitializeComponent();
            
            ApplyLocalization();
            
            Loaded += (s, e) => OnLoaded(s, e);
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Undoes SetupToolbar's collapse of the search view and releases the bindings so later
        /// view-model changes no longer reach this page. It then asks the window to close the OFD
        /// connection. The null-conditional calls skip the window work when no window was found on
        /// load.
        /// </summary>
        private void OnUnloaded(object sender, System.Windows.RoutedEventArgs routedEventArgs)
        {
            if (_navigationWindow?.ToolbarSearchView != null)
            {
                _navigationWindow.ToolbarSearchView.Visibility = System.Windows.Visibility.Visible;
            }
            _disposable.Dispose();
            _navigationWindow?.TryCloseOfdConnection();
            
        }

        /// <summary>
        /// GetWindow returns null when the page is not in a window, and SetupToolbar then returns
        /// early. The cast throws if the host is a Window of another type. Bindings are created
        /// before InitCommand so changes raised by that first command already reach the handlers.
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            _navigationWindow = (NavigationWindow)System.Windows.Window.GetWindow(this);
            SetupToolbar();
            
            CreateBindings();
            
            _viewModel.InitCommand();
        }

        /// <summary>
        /// Drops whatever toolbar buttons were there before, adds one refresh button that calls
        /// RefreshCommand, sets this screen's title, clears the subtitle and collapses the search
        /// view until OnUnloaded restores it.
        /// </summary>
        private void SetupToolbar()
        { 
            if (_navigationWindow == null)
            {
                return;    
            }

            _navigationWindow.ToolbarTitle = CommonResources.left_drawer_fiscal_button;
            _navigationWindow.ToolbarSubtitle = "";
            _navigationWindow.ToolbarButtons.Clear();
            _refreshButton = new ToolbarButtonModel(100, CommonResources.common_update, 
                PackIconKind.Autorenew, () =>
            {
                _viewModel.RefreshCommand();
            }); 
            _navigationWindow.ToolbarButtons.Add(_refreshButton);
            if (_navigationWindow?.ToolbarSearchView != null)
            {
                _navigationWindow.ToolbarSearchView.Visibility = System.Windows.Visibility.Collapsed;
            }
        }


        #region Бинды
        
        private void ViewModelOnCheckComProxyRunningRequested()
        {
        }


        /// <summary>
        /// Passes the request on to the window's TrySendOfdByEoT; nothing happens while no window
        /// is set.
        /// </summary>
        private void ViewModelOnTrySendOfdByEoTRequested()
        {
            _navigationWindow?.TrySendOfdByEoT();
        }
        
        /// <summary>
        /// Each request adds a new FiscalDialog on top of the page content, and only one of the
        /// listener callbacks below removes it again. SoftKeyboardOn is read once, when the dialog
        /// is created.
        /// </summary>
        private void ViewModelOnCashOutcomeDialogRequested(object obj)
        {
            MainContainerGrid.Children.Add(new FiscalDialog(_outcomeDialogTag, this, _viewModel.SoftKeyboardOn));
        }

        private void ViewModelOnCashIncomeDialogRequested(object obj)
        {
            MainContainerGrid.Children.Add(new FiscalDialog(_incomeDialogTag, this, _viewModel.SoftKeyboardOn));
        }

        /// <summary>
        /// Requested by the view model; OnDialogResult later sends back the tag and button from the
        /// args and removes the dialog.
        /// </summary>
        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs e)
        {
            var confirmDialog = new ConfirmDialog(e, this);
            MainContainerGrid.Children.Add(confirmDialog);
        }

        #endregion

        #region Локализация

        /// <summary>
        /// Fills the static captions from resource strings once, at construction. Captions that
        /// depend on state are set by the property handlers below instead.
        /// </summary>
        private void ApplyLocalization()
        {
            XReportLabel.Text = FiscalResources.ReportXButton;
            ZReportLabel.Text = FiscalResources.ReportZButton;
            IncomeLabel.Text = FiscalResources.CashIncomeButton;
            PayLabel.Text = FiscalResources.CashOutcomeButton;
            CorrectionLabel.Text = FiscalResources.CorrectionCheck;
            OpenCashBoxLabel.Text = FiscalResources.MoneyBoxDrawerOpenButton;
            CashBoxSumLabel.Text = FiscalResources.MoneyBoxSummLabel;
            OfdEotButton.Content = CommonResources.send;
            
        }

        #endregion
        
        
        #region Click

        /// <summary>
        /// Each click handler only forwards to the matching view-model command; any resulting state
        /// comes back through the bindings.
        /// </summary>
        private void OpenSessionOnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.OpenSessionClickedCommand();
        }

        private void XReportOnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.ReportXClickedCommand();
        }

        private void ZReportOnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.ReportZClickedCommand();
        }

        private void IncomeOnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.CashIncomeCommand();
        }

        private void PayOnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.CashOutcomeCommand();
        }

        private void CorrectionOnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.CorrectionCommand();
        }

        private void OpenCashBoxOnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.OpenMoneyBoxDrawerCommand();
        }

        /// <summary>
        /// Raised by the button inside the Explanatory control, whose text and action are set in
        /// ViewModelOnExplanatoryChanged.
        /// </summary>
        private void ExplanatoryControlOnButtonClicked(object sender, EventArgs e)
        {
            _viewModel.ExplanatoryButtonClickedCommand();
        }
        
        #endregion
        
        #region Callback'и

        /// <summary>
        /// Any button other than Positive is reported as Negative, so the view model sees only two
        /// outcomes; the tag tells it which request is being answered. The result is sent before
        /// the dialog leaves the grid.
        /// </summary>
        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            _viewModel.ConfirmDialogResultCommand(tag, button == DialogButton.Positive ? ConfirmDialogButton.Positive : ConfirmDialogButton.Negative);
            
            MainContainerGrid.Children.Remove(dialog);
        }

        /// <summary>
        /// A confirmed amount is sent with false as the first argument; the cancel callbacks send
        /// true with a null amount instead.
        /// </summary>
        public void OnIncomeConfirmButtonClicked(FiscalDialog dialog, decimal income)
        {
            _viewModel.CashIncomeDialogResulted(false, income);
            MainContainerGrid.Children.Remove(dialog);
        }

        /// <summary>
        /// The outcome counterpart of the income confirm: false with the amount, then the dialog is
        /// removed.
        /// </summary>
        public void OnOutcomeConfirmButtonClicked(FiscalDialog dialog, decimal outcome)
        {
            _viewModel.CashOutcomeDialogResulted(false, outcome);
            MainContainerGrid.Children.Remove(dialog);
            
        }
        
        
        /// <summary>
        /// Cancel path: true and no amount, then the dialog removes itself from the grid.
        /// </summary>
        public void OnIcomeCancelButtonClicked(FiscalDialog dialog)
        {
            _viewModel.CashIncomeDialogResulted(true, null);
            MainContainerGrid.Children.Remove(dialog);
        }

        public void OnOutcomeCancelButtonClicked(FiscalDialog dialog)
        {
            _viewModel.CashOutcomeDialogResulted(true, null);
            
            MainContainerGrid.Children.Remove(dialog);
        }
        #endregion

        /// <summary>
        /// Forwards the test-button click to the view model's OfdTestCommand.
        /// </summary>
        private void OfdTestOnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.OfdTestCommand();
        }

        /// <summary>
        /// Builds a one-button informational dialog here, without a view-model request. Its answer
        /// still reaches the view model through OnDialogResult under the tag given in these args.
        /// </summary>
        private void TrySendOfdClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            var dialog = new ConfirmDialog(
                new ConfirmDialogRequestedArgs("qweqweee",
                    "Пока вы находитесь на экране \"Касса\", чеки будут пытаться отправиться...", isOnlyOneConfirmButtonAvailable: true), this);
            
            MainContainerGrid.Children.Add(dialog);

        }

        private void CancelCheckOnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.CancelCheckCommand();
        }

        #region Для бинджинг-кишок, не вызывает сомнений по поводу использования

        /// <summary>
        /// The correction control is placed in the window's HostGrid rather than in
        /// MainContainerGrid. It is removed when it raises OnCloseRequested, after
        /// CorrectionDialogResult tells the view model it closed.
        /// </summary>
        private void ViewModelOnCorrectionDialogRequested(object obj)
        {
            var correctionControl = new FiscalCorrectionControl(_accountContext);
            // The lambda captures this correctionControl, so each close removes exactly the
            // control that raised it.
            correctionControl.OnCloseRequested += (o, args) =>
            {
                _viewModel.CorrectionDialogResult();
                _navigationWindow.HostGrid.Children.Remove(correctionControl);
            };
            _navigationWindow.HostGrid.Children.Add(correctionControl);
        }
        
        #endregion

        /// <summary>
        /// Shows the Inactive element while the view model's Inactive is true and collapses it
        /// otherwise.
        /// </summary>
        private void ViewModelOnInactiveChanged(PropertyChangedEventArgs args)
        {
            Inactive.Visibility = _viewModel.Inactive ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        private void ViewModelOnMoneyBoxSummChanged(PropertyChangedEventArgs args)
        {
            // Always two decimals in the current culture, e.g. 1234.5 shows as "1234.50" and 0 as
            // "0.00". The view model's -1 means "not read yet" and shows nothing.
            if (_viewModel.MoneyBoxSumm == -1) { CashBoxSum.Text = ""; return; }
            CashBoxSum.Text = string.Format("{0:0.00}", _viewModel.MoneyBoxSumm);
        }

        /// <summary>
        /// Text handlers copy the view-model string as is; any formatting is left to the view
        /// model, unlike MoneyBoxSumm above.
        /// </summary>
        private void ViewModelOnOfdUnsentCountTitleChanged(PropertyChangedEventArgs args)
        {
            OfdUnsentCountLabel.Text = _viewModel.OfdUnsentCountTitle;
        }

        private void ViewModelOnOfdTestTitleChanged(PropertyChangedEventArgs args)
        {
            OfdTestLabel.Text = _viewModel.OfdTestTitle;
        }

        private void ViewModelOnCancelCheckTitleChanged(PropertyChangedEventArgs args)
        {
            CancelCheckLabel.Text = _viewModel.CancelCheckTitle;
        }

        /// <summary>
        /// Copies OfdUnsentCount unchanged; its visibility is driven separately by
        /// OfdUnsentCountVisible.
        /// </summary>
        private void ViewModelOnOfdUnsentCountChanged(PropertyChangedEventArgs args)
        {
            OfdUnsentCount.Text = _viewModel.OfdUnsentCount;
        }

        private void ViewModelOnOfdFirstUnsentDateTitleChanged(PropertyChangedEventArgs args)
        {
            OfdFirstUnsentDateLabel.Text = _viewModel.OfdFirstUnsentDateTitle;
        }

        private void ViewModelOnOfdFirstUnsentDateChanged(PropertyChangedEventArgs args)
        {
            OfdFirstUnsentDate.Text = _viewModel.OfdFirstUnsentDate;
        }

        private void ViewModelOnFnExpirationDateTitleChanged(PropertyChangedEventArgs args)
        {
            FnExpirationLabel.Text = _viewModel.FnExpirationDateTitle;
        }

        private void ViewModelOnFnExpirationDateChanged(PropertyChangedEventArgs args)
        {
            FnExpiration.Text = _viewModel.FnExpirationDate;
        }

        /// <summary>
        /// The visibility handlers map true to Visible and false to Collapsed, so hidden elements
        /// also give up their layout space.
        /// </summary>
        private void ViewModelOnOfdTestButtonVisibleChanged(PropertyChangedEventArgs args)
        {
            OfdTest.Visibility = _viewModel.OfdTestButtonVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        private void ViewModelOnOfdUnsentCountVisibleChanged(PropertyChangedEventArgs args)
        {
            OfdUnsentCountGrid.Visibility = _viewModel.OfdUnsentCountVisible
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;
        }

        private void ViewModelOnOfdFirstUnsentDateVisibleChanged(PropertyChangedEventArgs args)
        {
            OfdFirstUnsentDateGrid.Visibility = _viewModel.OfdFirstUnsentDateVisible
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;
        }

        private void ViewModelOnFnExpirationDateVisibleChanged(PropertyChangedEventArgs args)
        {
            FnExpirationGrid.Visibility = _viewModel.FnExpirationDateVisible
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Enables or disables the open-session button; its caption comes from the separate
        /// OpenSessionButtonText handler.
        /// </summary>
        private void ViewModelOnOpenSessionButtonEnabledChanged(PropertyChangedEventArgs args)
        {
            OpenSession.IsEnabled = _viewModel.OpenSessionButtonEnabled;
        }

        private void ViewModelOnOpenSessionButtonTextChanged(PropertyChangedEventArgs args)
        {
            OpenSessionLabel.Text = _viewModel.OpenSessionButtonText;
        }

        private void ViewModelOnCorrectionVisibleChanged(PropertyChangedEventArgs args)
        {
            Correction.Visibility =
                _viewModel.CorrectionVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        private void ViewModelOnMoneyBoxSummVisibleChanged(PropertyChangedEventArgs args)
        {
            CashBoxSumGrid.Visibility = _viewModel.MoneyBoxSummVisible
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;
        }

        private void ViewModelOnTrySendOfdButtonVisibleChanged(PropertyChangedEventArgs args)
        {
            OfdEotButton.Visibility = _viewModel.TrySendOfdButtonVisible ?
                System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// ProgressBar is nullable. A value shows the bar with its Text, for example while a
        /// command runs, and null hides it and clears the description.
        /// </summary>
        private void ViewModelOnProgressBarChanged(PropertyChangedEventArgs args)
        {
            ProgressBar.Description = _viewModel.ProgressBar.HasValue ? _viewModel.ProgressBar.Value.Text : "";
            ProgressBar.Visibility = _viewModel.ProgressBar.HasValue ?  System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Explanatory is nullable. With a value, all of its fields go to Show, and this handler
        /// does not set Visibility itself. With null, the control is collapsed.
        /// </summary>
        private void ViewModelOnExplanatoryChanged(PropertyChangedEventArgs args)
        {   
            var explanatory = _viewModel.Explanatory;
            if (explanatory.HasValue)
            {
                Explanatory.Show(explanatory.Value.Title, explanatory.Value.Description,
                    explanatory.Value.ButtonText, explanatory.Value.ButtonAction, explanatory.Value.Tag, explanatory.Value.MessageType);
            }
            else
            {
                Explanatory.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void ViewModelOnRefreshButtonVisibilityChanged(PropertyChangedEventArgs args)
        {
            // Hiding clears the whole toolbar list, which holds only the refresh button added in
            // SetupToolbar. Showing re-adds that same instance once.
            if (_viewModel.RefreshButtonVisibility && _navigationWindow.ToolbarButtons.Contains(_refreshButton))
                return;
            if(_viewModel.RefreshButtonVisibility)
                _navigationWindow.ToolbarButtons.Add(_refreshButton);
            else
                _navigationWindow.ToolbarButtons.Clear();
        }

        /// <summary>
        /// Handlers run through Dispatcher.RunOnUiThread, so changes raised off the UI thread still
        /// touch controls on it. Property names come from nameof, so renaming a view-model property
        /// breaks the build instead of silently dropping its binding. Each registration pairs one
        /// view-model property or event with one handler above.
        /// </summary>
        private void CreateBindings()
        {
            Bind.CreateBuilder(_viewModel, _disposable, Dispatcher.RunOnUiThread)
                .Subscribe(_viewModel.CorrectionDialogRequest, ViewModelOnCorrectionDialogRequested)
                .ReadOnlyProperty(nameof(_viewModel.Inactive), ViewModelOnInactiveChanged)
                .ReadOnlyProperty(nameof(_viewModel.MoneyBoxSumm), ViewModelOnMoneyBoxSummChanged)
                .ReadOnlyProperty(nameof(_viewModel.OfdUnsentCountTitle), ViewModelOnOfdUnsentCountTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.OfdTestTitle), ViewModelOnOfdTestTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.CancelCheckTitle), ViewModelOnCancelCheckTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.OfdUnsentCount), ViewModelOnOfdUnsentCountChanged)
                .ReadOnlyProperty(nameof(_viewModel.OfdFirstUnsentDateTitle), ViewModelOnOfdFirstUnsentDateTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.OfdFirstUnsentDate), ViewModelOnOfdFirstUnsentDateChanged)
                .ReadOnlyProperty(nameof(_viewModel.FnExpirationDateTitle), ViewModelOnFnExpirationDateTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.FnExpirationDate), ViewModelOnFnExpirationDateChanged)
                .ReadOnlyProperty(nameof(_viewModel.OfdTestButtonVisible), ViewModelOnOfdTestButtonVisibleChanged)
                .ReadOnlyProperty(nameof(_viewModel.OfdUnsentCountVisible), ViewModelOnOfdUnsentCountVisibleChanged)
                .ReadOnlyProperty(nameof(_viewModel.OfdFirstUnsentDateVisible), ViewModelOnOfdFirstUnsentDateVisibleChanged)
                .ReadOnlyProperty(nameof(_viewModel.FnExpirationDateVisible), ViewModelOnFnExpirationDateVisibleChanged)
                .ReadOnlyProperty(nameof(_viewModel.OpenSessionButtonEnabled), ViewModelOnOpenSessionButtonEnabledChanged)
                .ReadOnlyProperty(nameof(_viewModel.OpenSessionButtonText), ViewModelOnOpenSessionButtonTextChanged)
                .ReadOnlyProperty(nameof(_viewModel.CorrectionVisible), ViewModelOnCorrectionVisibleChanged)
                .ReadOnlyProperty(nameof(_viewModel.MoneyBoxSummVisible), ViewModelOnMoneyBoxSummVisibleChanged)
                .ReadOnlyProperty(nameof(_viewModel.TrySendOfdButtonVisible), ViewModelOnTrySendOfdButtonVisibleChanged)
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), ViewModelOnProgressBarChanged)
                .ReadOnlyProperty(nameof(_viewModel.Explanatory), ViewModelOnExplanatoryChanged)
                .ReadOnlyProperty(nameof(_viewModel.RefreshButtonVisibility), ViewModelOnRefreshButtonVisibilityChanged)
                .Subscribe(_viewModel.CheckComProxyRunningRequested, ViewModelOnCheckComProxyRunningRequested)
                .Subscribe(_viewModel.TrySendOfdByEoTRequested, ViewModelOnTrySendOfdByEoTRequested)
                .Subscribe(_viewModel.CashOutcomeDialogRequested, ViewModelOnCashOutcomeDialogRequested)
                .Subscribe(_viewModel.CashIncomeDialogRequested, ViewModelOnCashIncomeDialogRequested)
                .Subscribe(_viewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested);
        }
    }
}
