/*
 * Drives the preferences page by resolving a SettingsViewModel from the account's resolver and
 * keeping many named XAML controls in step with it. BindViewModel connects the two. Read-only
 * entries push titles, visibility flags and selected-option subtitles into controls. Two-way
 * entries also send toggle and theme combobox changes back. Subscribed request events open overlay
 * dialogs that are added to MainContainerGrid and removed when they close or report a result.
 * Choice rows open tagged RadioDialogs, and OnRadioDialogResult writes the picked index back to
 * the view model. One shared WebClient downloads either the installer or a driver archive; its
 * completion handler then runs the installer and exits, or unpacks the archive and runs a script
 * elevated. OnLoaded must run first, because it captures the host NavigationWindow and starts the
 * bindings; OnUnloaded detaches them and stops the view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Media;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cydevel.Core;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.StartupWizard;
using Cydevel.Wpf.Helpers;
using Cydevel.Wpf.Helpers.Controls;
using Cydevel.Wpf.Properties;
using Microsoft.Win32;

namespace Cydevel.Wpf.Features.Settings
{
   /// <summary>
   /// Interaction logic for PreferencesPage.xaml
   /// </summary>
   public partial class PreferencesPage : INotifyPropertyChanged, ConfirmDialog.IOnConfirmDialogResultListener, RadioDialog.IOnRadioDialogResultListener
   {
      /// <summary>
      /// Source of every title, visibility flag, option list and selected index shown on the page;
      /// all user changes are written back to it rather than kept in the controls.
      /// </summary>
      private readonly SettingsViewModel _viewModel;
      /// <summary>
      /// Handed to each child preference control opened from this page, so they work against the
      /// same account as the page's view model.
      /// </summary>
      private readonly AccountContext _accountContext;
      /// <summary>
      /// One WebClient serves both the installer and the driver downloads, so only one download can
      /// be in flight; its completed and progress events are attached once in the constructor.
      /// </summary>
      private WebClient _webClient;
      /// <summary>
      /// The overlay for the current download. Each download creates a new one, the completion
      /// handler removes it, and the progress handler writes its percentage label.
      /// </summary>
      private PercentProgressBarDialogHost _percentProgressBar;
      /// <summary>
      /// Folder under LocalApplicationData where both kinds of download are saved.
      /// </summary>
      private string _appFolderPath;
      /// <summary>
      /// Set just before each download starts. The completion handler reads it either to install
      /// from the file or to delete a partial file.
      /// </summary>
      private string _currentWebClientDowloadingFilePath;
      private ObservableCollection<AppTheme> _themes;
      /// <summary>
      /// Tells UpdateDownloadingCompleted which install step to run once the shared WebClient
      /// finishes.
      /// </summary>
      private enum CurrentDownloadingType { Installer, UcsDrivers };
      private CurrentDownloadingType _currentWebClientDownloadingType;
      /// <summary>
      /// Assigned in OnLoaded and cleared in OnUnloaded. Handlers that dereference it directly only
      /// work while the page is loaded in a NavigationWindow.
      /// </summary>
      public NavigationWindow NavigationWindow { get; private set; }
      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Copies the event to a local before the null check, so a handler removed between the check
      /// and the call cannot cause a null invocation.
      /// </summary>
      [NotifyPropertyChangedInvocator]
      protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
      {
         var handler = PropertyChanged;
         if (handler != null)
            handler(this, new PropertyChangedEventArgs(propertyName));
      }


      /// <summary>
      /// Forwards the view model's theme list; XAML can bind to it because the constructor makes
      /// the page its own DataContext.
      /// </summary>
      public List<AppTheme> Themes => _viewModel.Themes;

      /// <summary>
      /// Passed to Bind.CreateBuilder in BindViewModel and disposed in OnUnloaded, so whatever the
      /// builder registers into it ends when the page unloads.
      /// </summary>
      private readonly Disposable _binds = new Disposable();

      /// <summary>
      /// Builds the page for one account; the view model and every child control opened later come
      /// from the same AccountContext. The WebClient handlers are attached here once rather than in
      /// OnLoaded, so repeated load and unload cycles do not add duplicate download handlers.
      /// </summary>
      public PreferencesPage(AccountContext accountContext)
      {
         _accountContext = accountContext;
         _viewModel = accountContext.Resolver.Resolve<SettingsViewModel>();
         _webClient = new WebClient();
         _webClient.DownloadFileCompleted += UpdateDownloadingCompleted;
         _webClient.DownloadProgressChanged += UpdateDownloadingProgressChanged;
         // For example, the installer is saved as LocalApplicationData\Cydevel\Setup_Cydevel.exe,
         // the same path StartInstallingApp later launches.
         _appFolderPath = Path.Combine(
             Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
             "Cydevel"
             );
         InitializeComponent();
         // Window-dependent setup waits for Loaded, because Window.GetWindow can only find the
         // host once the page sits in a window's tree; Unloaded reverses that setup.
         Loaded += OnLoaded;
         Unloaded += OnUnloaded;
         // Making the page its own DataContext lets XAML bindings reach page members such as
         // Themes.
         DataContext = this;
      }

      /// <summary>
      /// Takes over the shared window chrome for this page: clears the toolbar buttons and
      /// subtitle, hides the search view, listens to the progress bar's action button and adds a
      /// startup-wizard toolbar button. It then sets the two expander titles and binds the view
      /// model before StartCommand, so changes raised while the view model starts already reach
      /// their handlers.
      /// </summary>
      private void OnLoaded(object sender, RoutedEventArgs e)
      {
         // Window.GetWindow yields null when the page has no window, which is why most of the
         // window accesses below go through ?. or an explicit null check.
         NavigationWindow = (NavigationWindow)Window.GetWindow(this);
         // Clearing first drops buttons left by the previously shown page, so the toolbar ends up
         // holding only this page's wizard button.
         NavigationWindow?.ToolbarButtons.Clear();

         if (NavigationWindow != null)
         {
            NavigationWindow.ToolbarSubtitle = string.Empty;
         }

         if (NavigationWindow?.ToolbarSearchView != null)
         {
            NavigationWindow.ToolbarSearchView.Visibility = Visibility.Collapsed;
         }
         if (NavigationWindow?.ProgressBar != null)
         {
            // OnUnloaded removes this subscription again; without that, a window that outlives the
            // page would keep calling into it.
            NavigationWindow.ProgressBar.ActionButtonOnClick += ProgressBarOnActionButtonOnClick;
         }
            
         // The button only calls ShowStartupWizardClicked. The wizard overlay itself is opened by
         // ViewModelOnStartupWizardDialogRequested when the view model raises
         // StartupWizardDialogRequested.
         NavigationWindow.ToolbarButtons.Add(new ToolbarButtonModel(97, CommonResources.startup_wizard, MaterialDesignThemes.Wpf.PackIconKind.WizardHat, () => { _viewModel.ShowStartupWizardClicked();}));
         ExpandMainSettingsTitle.Text = CommonResources.common_additionally;
         ExpandPriceSettingsTitle.Text = CommonResources.common_additionally;

         // Bindings come before StartCommand, so values the view model sets while starting are
         // copied into the controls rather than missed.
         BindViewModel();
         _viewModel.StartCommand();
      }

      /// <summary>
      /// Runs when the shared WebClient finishes, fails or is cancelled. It reads the path and kind
      /// stored by whichever download method started the transfer, and removes the progress overlay
      /// first on every outcome.
      /// </summary>
      private void UpdateDownloadingCompleted(object sender, AsyncCompletedEventArgs e)
      {
         if (_percentProgressBar != null)
          {
              MainContainerGrid.Children.Remove(_percentProgressBar);
          }         
         // Cancelled and failed downloads take the same exit and delete the target file. Only a
         // real error shows a dialog, because a cancel can only come from the overlay's own cancel
         // button.
         if (e.Cancelled || e.Error != null)
         {
             if (!e.Cancelled)
             {
                 // The inner exception's message is shown when there is one; otherwise the outer
                 // exception's message is used.
                 var errorMessage = e.Error.InnerException != null ? e.Error.InnerException.Message : e.Error.Message;
                 var args = new ConfirmDialogRequestedArgs("tag", string.Format(CommonResources.error_while_downloading, errorMessage),
                            null, null, null, true);
                 MainContainerGrid.Children.Add(new ConfirmDialog(args, this));
             }
            // Any failure to delete is ignored. The method returns either way without starting an
            // install.
            try
            {
                if (File.Exists(_currentWebClientDowloadingFilePath))
                {
                    File.Delete(_currentWebClientDowloadingFilePath);
                }
            }
            catch
            {
            }
            return;
         }
         // A successful download goes to the install step matching the kind recorded before
         // DownloadFileAsync was called.
         if (_currentWebClientDownloadingType == CurrentDownloadingType.Installer)
         {
            StartInstallingApp();
         }
         else if (_currentWebClientDownloadingType == CurrentDownloadingType.UcsDrivers)
         {
            StartInstallingUcsDrivers();
         }
      }

      /// <summary>
      /// Starts the file through the shell with the runas verb, which requests elevation; a verb
      /// only applies when UseShellExecute is true. If the user declines the elevation prompt,
      /// Start throws, so callers must be ready to catch.
      /// </summary>
      private void ExecuteAsAdmin(string fileName)
      {
         var proc = new Process
            {
                StartInfo =
                    {
                        FileName = fileName,
                        UseShellExecute = true,
                        Verb = "runas"
                    }
            };

         proc.Start();
      }

      /// <summary>
      /// Unpacks the downloaded driver archive into the temp folder and runs a batch file from it
      /// with elevation. Any exception, including one from a declined elevation prompt, ends in an
      /// error dialog on the page instead of leaving the method.
      /// </summary>
      private void StartInstallingUcsDrivers()
      {
         try
         {
            ZipArchive archive = ZipFile.Open(_currentWebClientDowloadingFilePath, ZipArchiveMode.Read);
            // The target is Cydevel under the user's temp path; it is created on first use and
            // reused afterwards.
            string tmpLocation = Path.Combine(Path.GetTempPath(), "Cydevel");
            if (!Directory.Exists(tmpLocation))
            {
               Directory.CreateDirectory(tmpLocation);
            }
            // The whole archive is extracted into the temp folder, keeping the folder layout
            // stored inside the zip.
            ZipArchiveExtensions.ExtractToDirectory(archive, tmpLocation, true);
            archive.Dispose();
            var fileName = Path.GetFileNameWithoutExtension(_currentWebClientDowloadingFilePath);
            // Expects the archive to hold a top-level folder named like the zip file; for example,
            // a download saved as Drivers.zip leads to the temp Cydevel folder plus
            // Drivers\rel-p\custom.bat.
            ExecuteAsAdmin(tmpLocation + "\\" + fileName + "\\rel-p\\custom.bat");
         }
         catch (Exception ex)
         {
            // The error dialog goes through the default branch of OnDialogResult, which also
            // removes it from the grid.
            var args = new ConfirmDialogRequestedArgs("tag", string.Format(CommonResources.error_while_installing, ex.Message),
               null, null, null, true);
            MainContainerGrid.Children.Add(new ConfirmDialog(args, this));
         }
      }

      /// <summary>
      /// Launches the downloaded installer from the app folder and shuts the application down at
      /// once, without waiting for the installer. This path must match the one written in
      /// ViewModelOnDownloadInstallerRequested.
      /// </summary>
      private void StartInstallingApp()
      {
         Process.Start(_appFolderPath + "\\Setup_Cydevel.exe");
         Application.Current.Shutdown();
      }

      /// <summary>
      /// Shows whole-number progress using integer division on long values; for example, 1,536,000
      /// of 6,144,000 bytes gives 153,600,000 / 6,144,000 = 25 %. The label is written only while
      /// an overlay exists.
      /// </summary>
      private void UpdateDownloadingProgressChanged(object sender, DownloadProgressChangedEventArgs e)
      {
         if (_percentProgressBar != null)
         {
            _percentProgressBar.Label.Content = $@"{e.BytesReceived*100/e.TotalBytesToReceive} %";
         }
      }

      /// <summary>
      /// Relays the window progress bar's action button to the view model while this page is
      /// loaded.
      /// </summary>
      private void ProgressBarOnActionButtonOnClick(object o, EventArgs eventArgs)
      {
         _viewModel.ProgressBarActionButtonClickCommand();
      }

      /// <summary>
      /// Reverses OnLoaded: removes the progress bar handler, shows the search view again and
      /// forgets the window. It then disposes the bindings and stops the view model. Once this has
      /// run, handlers that use NavigationWindow without a null check cannot work until the next
      /// Loaded.
      /// </summary>
      private void OnUnloaded(object sender, RoutedEventArgs e)
      {
         if (NavigationWindow?.ProgressBar != null)
         {
            NavigationWindow.ProgressBar.ActionButtonOnClick -= ProgressBarOnActionButtonOnClick;
         }
         if (NavigationWindow?.ToolbarSearchView != null)
         {
            NavigationWindow.ToolbarSearchView.Visibility = Visibility.Visible;
         }
         // Clearing the reference ensures the page no longer points at the window after it leaves
         // the tree.
         NavigationWindow = null;
         _binds.Dispose();         
         // StopCommand runs after the bindings are disposed, so changes the view model makes while
         // stopping no longer reach this page's controls.
         _viewModel.StopCommand();
      }

      /// <summary>
      /// Child preference controls share one pattern: create the control with the account context,
      /// remove it from MainContainerGrid when it reports being closed, and add it as an overlay on
      /// the page.
      /// </summary>
      private void ViewModelOnVikiPrintFiscalPreferencesRequested()
      {
         var dialog = new VikiPrintConnectionControl(_accountContext);
         dialog.VikiPrintControlClosed += () => { MainContainerGrid.Children.Remove(dialog); };
         MainContainerGrid.Children.Add(dialog);
      }

      /// <summary>
      /// Unlike the other overlays, the wizard is added to the window's HostGrid rather than the
      /// page's MainContainerGrid. It is removed from there when it raises its finished event, so
      /// it covers the whole window.
      /// </summary>
      private void ViewModelOnStartupWizardDialogRequested()
      {
         var dialog = new StartupWizard.StartupWizard();
         dialog.StartupWizardFinishedEventHandler += (sender, args) => {NavigationWindow.HostGrid.Children.Remove(dialog);};
         NavigationWindow.HostGrid.Children.Add(dialog);
      }

      /// <summary>
      /// Same overlay pattern for the Atol10ConnectionControl: it is removed from MainContainerGrid
      /// when it raises AtolControlClosed.
      /// </summary>
      private void ViewModelOnAtol10PreferenceRequested()
      {
         var atol10Dialog = new Atol10ConnectionControl(_accountContext);
         atol10Dialog.AtolControlClosed += () => { MainContainerGrid.Children.Remove(atol10Dialog);};
         MainContainerGrid.Children.Add(atol10Dialog);
         
      }

      /// <summary>
      /// Downloads a driver archive whose link comes from the view model as a string. The target
      /// query parameter picks the file name through UcsDriverVariantStringDictionary; for example,
      /// a link ending in ?target=a, where the dictionary maps a to b, is saved as b.zip in the app
      /// folder. A malformed link or an unknown target throws before the download starts and is
      /// shown as an error dialog.
      /// </summary>
      private void ViewModelOnDownloadUcsDriversRequested(object obj)
      {
         try
         {
            var uri = new Uri((string) obj);
            var query = HttpUtility.ParseQueryString(uri.Query);
            var target = query.Get("target");
            var filePath = _appFolderPath + "\\" +_viewModel.UcsDriverVariantStringDictionary[target] + ".zip";
            // Path and kind must be stored before the download starts, because
            // UpdateDownloadingCompleted relies on them to pick the install step or the file to
            // delete.
            _currentWebClientDowloadingFilePath = filePath;
            _currentWebClientDownloadingType = CurrentDownloadingType.UcsDrivers;
            // DownloadFileAsync returns at once. WebClient posts its progress and completion
            // events to the UI thread's synchronization context, so the overlay created below
            // exists before the first event is handled.
            _webClient.DownloadFileAsync(uri, filePath);
            _percentProgressBar = new PercentProgressBarDialogHost()
            {
               Description = "0 %",
            };
            // Cancel only asks the WebClient to stop. The overlay stays until the completion
            // handler sees the cancelled result, removes it and deletes the partial file.
            _percentProgressBar.CancelClicked += (o, e) => { _webClient?.CancelAsync(); };
            MainContainerGrid.Children.Add(_percentProgressBar);
         }
         catch (Exception ex)
         {
            // Errors from building the link, looking up the target or starting the download all
            // end here as a dialog handled by the default branch of OnDialogResult.
            var args = new ConfirmDialogRequestedArgs("tag", string.Format(CommonResources.error_while_downloading, ex.Message),
               null, null, null, true);
            MainContainerGrid.Children.Add(new ConfirmDialog(args, this));
         }
      }

      /// <summary>
      /// Downloads the application installer to a fixed file in the app folder. It uses the same
      /// WebClient, completion handler and overlay as the driver download, but records the
      /// Installer kind so a finished download launches the setup and exits.
      /// </summary>
      private void ViewModelOnDownloadInstallerRequested(object obj) {
            _currentWebClientDownloadingType = CurrentDownloadingType.Installer;
            _currentWebClientDowloadingFilePath = _appFolderPath + "\\Setup_Cydevel.exe";
            _webClient.DownloadFileAsync(new Uri(@"https://downloads.pos-vendor.example/app/wpf"), _currentWebClientDowloadingFilePath);

            _percentProgressBar = new PercentProgressBarDialogHost()
            {
               Description = "0 %",
            };
            _percentProgressBar.CancelClicked += (o, e) => { _webClient?.CancelAsync(); };
            MainContainerGrid.Children.Add(_percentProgressBar);
      }

      /// <summary>
      /// Copies the start-with-Windows setting into the current user's Run registry key. The
      /// assembly's simple name is the value name and its file location is the data. Enabling
      /// writes only when the value is missing or points elsewhere. Disabling deletes only when the
      /// value points at this exact file, so an entry for another install location stays. Any
      /// registry error is swallowed and the setting is left unapplied.
      /// </summary>
      private void AddToStartUp(bool startOnStartupChecked)
      {
         try
         {
            // The key is opened writable because both SetValue and DeleteValue below need write
            // access.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            Assembly curAssembly = Assembly.GetExecutingAssembly();
            // rk is null when the Run key cannot be opened; every read and write here then falls
            // through the ?. operators and nothing changes.
            var keyValue = rk?.GetValue(curAssembly.GetName().Name);
            if (startOnStartupChecked)
            {
               // Writing only on a missing or different value avoids rewriting the key each time
               // the binding fires with the same setting.
               if (keyValue == null || (string) keyValue != curAssembly.Location)
               {
                  rk?.SetValue(curAssembly.GetName().Name, curAssembly.Location);
               }
            }
            else
            {
               // Comparing against this assembly's location means a Run entry left by a copy in
               // another folder is not removed.
               if (keyValue != null && (string)keyValue == curAssembly.Location)
               {
                  rk?.DeleteValue(curAssembly.GetName().Name);
               }
            }
         }
         catch (Exception)
         {
            
         }
         
      }

      /// <summary>
      /// Asks for confirmation before resetting the category order. OnDialogResult calls
      /// TryResetCategoriesOrderCommand for this tag only on the positive button. The extra handler
      /// attached here also removes the dialog from the grid when it reports a result.
      /// </summary>
      private void ViewModelOnResetCategoriesOrderDialogRequested()
      {
         var args = new ConfirmDialogRequestedArgs(
             _resetCategoriesOrderDialogTag,
             CommonResources.reset_categories_order_question,
             null,
             CommonResources.common_yes_yes,
             CommonResources.common_cancel, 
             true);
         var dialog = new ConfirmDialog(args, this);
         dialog.ConfirmDialogResulted += _ => { MainContainerGrid.Children.Remove(dialog); };
         MainContainerGrid.Children.Add(dialog);
      }

      /// <summary>
      /// Offers the connection types as a single radio group with the first entry preselected. The
      /// Next button passes the choice on, and Cancel just closes the dialog.
      /// </summary>
      private void ViewModelOnUcsConnectionTypeRequested()
      {
         var radioDialog = new RadioConfirmDialog(new MultipleSelectRequestedArgs("tag", new List<List<string>> { _viewModel.UcsConnectionTypes.ToList() }, new List<List<int>>() { new List<int>() { 0 } }, null, _viewModel.UcsConnectionTypeTitle, false),
             CommonResources.common_next, CommonResources.common_cancel);

         radioDialog.RadioConfirmDialogResulted += (args) =>
         {
            if (args.Button == DialogButton.Positive)
            {
               // SelectedItems mirrors the preselection layout of one list per group, so [0][0] is
               // the first selected entry of the only group.
               _viewModel.UcsConnectionTypeSelectedCommand(args.SelectedItems[0][0]);
            }
            MainContainerGrid.Children.Remove(radioDialog);
         };

         MainContainerGrid.Children.Add(radioDialog);
      }

      /// <summary>
      /// Same flow as the connection-type dialog, but it lists UcsTerminalModels and reports
      /// through UcsTerminalModelSelectedCommand. Cancelling sends nothing to the view model.
      /// </summary>
      private void ViewModelOnUcsTerminalModelRequested()
      {
         var radioDialog = new RadioConfirmDialog(new MultipleSelectRequestedArgs("tag", new List<List<string>> { _viewModel.UcsTerminalModels.ToList() }, new List<List<int>>() { new List<int>() { 0 } }, null, _viewModel.UcsConnectionTypeTitle, false),
             CommonResources.common_next, CommonResources.common_cancel);

         radioDialog.RadioConfirmDialogResulted += (args) =>
         {
            if (args.Button == DialogButton.Positive)
            {
               _viewModel.UcsTerminalModelSelectedCommand(args.SelectedItems[0][0]);
            }
            MainContainerGrid.Children.Remove(radioDialog);
         };

         MainContainerGrid.Children.Add(radioDialog);
      }

      /// <summary>
      /// Same overlay pattern for the UCS preferences control, which is removed when it raises
      /// UcsSettingsControlClosed.
      /// </summary>
      private void ViewModelOnUcsPreferencesRequested()
      {
         var dialog = new UcsPreferencesControl(_accountContext);
         dialog.UcsSettingsControlClosed += () =>
         {
            MainContainerGrid.Children.Remove(dialog);
         };
         MainContainerGrid.Children.Add(dialog);
      }

      /// <summary>
      /// Messages are queued on the window's snackbar, whose message queue shows them one after
      /// another; this needs the page to be loaded.
      /// </summary>
      private void ViewModelOnToastRequested(ToastRequestedArgs e)
      {
         NavigationWindow.Snackbar.MessageQueue.Enqueue(e.Message);
      }

      /// <summary>
      /// Same overlay pattern for SberbankPreferencesControl, which is removed on
      /// SberbankSettingsControlClosed.
      /// </summary>
      private void ViewModelOnSberbankPreferencesRequested()
      {
         var dialog = new SberbankPreferencesControl(_accountContext);
         dialog.SberbankSettingsControlClosed += () => { MainContainerGrid.Children.Remove(dialog); };
         MainContainerGrid.Children.Add(dialog);
      }

      /// <summary>
      /// Opens the feedback overlay, which is removed from the grid when it raises
      /// FeedbackDialogClosed.
      /// </summary>
      private void ViewModelOnSendLogsRequested(SendLogsArgs obj)
      {
         var feedbackControl = new FeedbackControl();
         feedbackControl.FeedbackDialogClosed += () => { MainContainerGrid.Children.Remove(feedbackControl); };
         MainContainerGrid.Children.Add(feedbackControl);
      }

      /// <summary>
      /// Tags that OnDialogResult matches for ConfirmDialogs opened by this page; a dialog with any
      /// other tag goes to the default branch.
      /// </summary>
      private const string _groupingByDialogTag = "_groupingByDialogTag";
      private const string _cleanBaseConfirmDialogTag = "_cleanBaseConfirmDialogTag";
      private const string _resetCategoriesOrderDialogTag = "_resetCategoriesOrderDialogTag";
      /// <summary>
      /// Shows the confirmation for removing the price base. No close handler is attached here;
      /// OnDialogResult removes the dialog and calls TryCleanBaseCommand only when the positive
      /// button was pressed.
      /// </summary>
      private void ViewModelOnCleanBaseDialogRequested(object obj)
      {
         var args = new ConfirmDialogRequestedArgs(_cleanBaseConfirmDialogTag, FromAndroidResources.clean_base_question, null,
            CommonResources.common_yes_yes, CommonResources.common_cancel, true);
         var dialog = new ConfirmDialog(args, this);
         MainContainerGrid.Children.Add(dialog);
      }

      /// <summary>
      /// Same overlay pattern for the receipt cliche editor, which is removed on
      /// ReceiptClicheDialogClosed.
      /// </summary>
      private void ViewModelOnReceiptClicheDialogRequested(object obj)
      {
         var dialog = new ReceiptClicheDialog(_accountContext);
         dialog.ReceiptClicheDialogClosed += () => { MainContainerGrid.Children.Remove(dialog); };
         MainContainerGrid.Children.Add(dialog);
      }
      private void ViewModelOnBluetoothPreferencesRequested(object obj)
      {

      }

      /// <summary>
      /// Shows a confirmation the view model asked for under its own tag. The answer returns
      /// through the default branch of OnDialogResult, and that method also removes the dialog.
      /// </summary>
      private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs args)
      {
         var dialog = new ConfirmDialog(args, this);
         MainContainerGrid.Children.Add(dialog);
      }

      /// <summary>
      /// Same overlay pattern for the Shtrih connection control, which is removed on
      /// ShtrihControlClosed.
      /// </summary>
      private void ViewModelOnShtrihFiscalPreferencesRequested(object obj)
      {
         var dialog = new ShtrihConnectionControl(_accountContext);
         dialog.ShtrihControlClosed += () => { MainContainerGrid.Children.Remove(dialog); };
         MainContainerGrid.Children.Add(dialog);
      }
      
      /// <summary>
      /// Tags for the single-choice dialogs. Each tag pairs the click handler that opens a
      /// RadioDialog with the case in OnRadioDialogResult that stores the picked index, so a new
      /// choice needs all three pieces.
      /// </summary>
      private const string _checkPrintingDialogTag = "_checkPrintingDialogTag";
      private const string _taxOnPositionDialogTag = "_taxOnPositionDialogTag";
      private const string _printReceiptModeDialogTag = "_printReceiptModeDialogTag";
      private const string _printBankReceiptModeDialogTag = "_printBankReceiptModeDialogTag";
      private const string _priceListAreaWidthDialogTag = "_priceListAreaWidthDialogTag";
      private const string _priceListAreaPositionDialogTag = "_priceListAreaPositionDialogTag";
      private const string _ffdVersionDialogTag = "_ffdVersionDialogTag";
      private const string _productsViewModeDialogTag = "_productsViewModeDialogTag";
      private const string _thumbnailItemsCountDialogTag = "_thumbnailItemsCountDialogTag";
      private const string _cardsOrListDialogTag = "_cardsOrListDialogTag";
      private const string _checkViewTypeDialogTag = "_checkViewTypeDialogTag";
      /// <summary>
      /// Clicking the setting flips its toggle. The resulting Checked or Unchecked event reaches
      /// the view model through ScanSoundToggleButtonCheckedChanged, so the setting is not written
      /// here.
      /// </summary>
      private void ScanSoundOnClicked(object sender, RoutedEventArgs e)
      {
         ScanSoundToggleButton.IsChecked = !ScanSoundToggleButton.IsChecked;
      }

      /// <summary>
      /// Same flip-the-toggle pattern; the change reaches FastItemAddingPreferenceChecked through
      /// the two-way binding.
      /// </summary>
      private void FastItemAddingOnClick(object sender, RoutedEventArgs e)
      {
         FastItemAddingToggleButton.IsChecked = !FastItemAddingToggleButton.IsChecked;
      }

      private void FastItemAddingSoundOnClicked(object sender, RoutedEventArgs e)
      {
         FastItemAddingSoundToggleButton.IsChecked = !FastItemAddingSoundToggleButton.IsChecked;
      }

      private void OfferReferalOnClicked(object sender, RoutedEventArgs e)
      {
         OfferReferalToggleButton.IsChecked = !OfferReferalToggleButton.IsChecked;
      }

      /// <summary>
      /// Click handler for the card-payment setting. It scrolls to the bottom of the page, then
      /// turns the toggle off if it is on. It turns the toggle on only when CkeckPrintingEnabled is
      /// true, and otherwise leaves it off and shows a notice that receipt printing is required.
      /// </summary>
      private void SberbankPaymentOnClicked(object sender, RoutedEventArgs e)
      {
         PreferencesScrollViewer.ScrollToBottom();
         // IsChecked is bool?, so a null state counts as off and goes on to the checks below.
         if (SberbankPaymentToggleButton.IsChecked != null && SberbankPaymentToggleButton.IsChecked.Value)
         {
            SberbankPaymentToggleButton.IsChecked = !SberbankPaymentToggleButton.IsChecked;
         }
         else if (_viewModel.CkeckPrintingEnabled)
         {
            SberbankPaymentToggleButton.IsChecked = !SberbankPaymentToggleButton.IsChecked;
         }
         else
         {
            // The notice uses a generic tag and no close handler, so OnDialogResult's default
            // branch handles its result and removes it.
            var confirmDialog =
               new ConfirmDialog(
                  new ConfirmDialogRequestedArgs("confirm_dialog",
                     CommonResources.acuiring_ckeck_printer_required_message, null, null, null, true), this);
            MainContainerGrid.Children.Add(confirmDialog);
         }
      }
      

      /// <summary>
      /// This handler and the ones after it only forward to view model commands. Any dialog that
      /// follows is opened by the matching ViewModelOn handler when the view model raises its
      /// request event.
      /// </summary>
      private void RemovePriceListOnClicked(object sender, RoutedEventArgs e)
      {
         _viewModel.CleanBaseCommand();
      }


      private void SendLogsOnClicked(object sender, RoutedEventArgs e)
      {
         _viewModel.SendLogsCommand();
      }

      /// <summary>
      /// Builds a single-choice dialog from the current option list, the selected index and the
      /// title, then adds it on the UI thread. The pick returns through OnRadioDialogResult under
      /// _checkPrintingDialogTag and lands in SelectedReceiptPrintingState.
      /// </summary>
      private void CheckPrintingOnClicked(object sender, RoutedEventArgs e)
      {
         var args = new SingleChoiseRequestedArgs(_checkPrintingDialogTag, 
            _viewModel.ReceiptPrintingStates,
            _viewModel.SelectedReceiptPrintingState,
            _viewModel.FiscalPrintCheckPreferenceTitle);
         Application.Current.Dispatcher.RunOnUiThread(()=> {
            var dialog = new RadioDialog(args, this);
            // CloseOnClickAway lets a click outside the dialog dismiss it.
            dialog.Dialog.CloseOnClickAway = true;
            MainContainerGrid.Children.Add(dialog);            
         });
      }

      /// <summary>
      /// Like the other forwarders, this only calls the view model; nothing in the shown handler
      /// for BluetoothPreferencesRequested opens an overlay.
      /// </summary>
      private void BluetoothSettingsOnClicked(object sender, RoutedEventArgs e)
      {
         _viewModel.ShowBluetoothPreferencesCommand();
      }

      private void ConnectionAtolOnClicked(object sender, RoutedEventArgs e)
      {
         _viewModel.ShowAtolFiscalPreferencesCommand();
      }

      private void ConnectionShtrihOnClicked(object sender, RoutedEventArgs e)
      {
         _viewModel.ShowShtrihFiscalPreferencesCommand();
      }

      private void CheckClicheOnClicked(object sender, RoutedEventArgs e)
      {
         _viewModel.ShowReceiptClicheCommand();
      }

      /// <summary>
      /// Receives the result of every ConfirmDialog created with this page as its listener. The two
      /// page-owned tags act only on the positive button. Every other tag, including error and
      /// notice dialogs, goes to ConfirmDialogResultedCommand with the button mapped to
      /// ConfirmDialogButton, where any button other than Positive counts as Negative.
      /// </summary>
      public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
      {
         switch (tag)
         {
            case _cleanBaseConfirmDialogTag:
               if (button == DialogButton.Positive)
               {
                  _viewModel.TryCleanBaseCommand();
               }
               break;
            case _resetCategoriesOrderDialogTag:
               if (button == DialogButton.Positive)
               {
                  _viewModel.TryResetCategoriesOrderCommand();
               }
               break;
            // The default branch is how view-model-requested confirmations from
            // ViewModelOnConfirmDialogRequested get their answer back.
            default:
               _viewModel.ConfirmDialogResultedCommand(tag, button == DialogButton.Positive ? ConfirmDialogButton.Positive : ConfirmDialogButton.Negative);
               break;
         }
         // For every tag, ConfirmDialogResultCommand then receives the dialog's own DialogTag with
         // the same button mapping, and the dialog leaves the grid. A confirmed clean-base dialog
         // therefore triggers both TryCleanBaseCommand and this call.
         _viewModel.ConfirmDialogResultCommand(dialog.DialogTag, button == DialogButton.Positive ? ConfirmDialogButton.Positive : ConfirmDialogButton.Negative);
         MainContainerGrid.Children.Remove(dialog);
      }

      /// <summary>
      /// Stores the picked index in the view model property that matches the dialog's tag. The
      /// read-only binding for that property then refreshes the row's subtitle through its
      /// OnSelected handler. An unknown tag changes nothing, but the dialog is still removed.
      /// </summary>
      public void OnRadioDialogResult(RadioDialog dialog, int which, string tag)
      {
         switch (tag)
         {
            case _checkPrintingDialogTag:
               _viewModel.SelectedReceiptPrintingState = which;
               break;
            case _taxOnPositionDialogTag:
               _viewModel.SelectedTaxOnItemState = which;
               break;
            case _printReceiptModeDialogTag:
               _viewModel.SelectedPrintReceiptMode = which;
               break;
            case _printBankReceiptModeDialogTag:
               _viewModel.SelectedBankPrintReceiptMode = which;
               break;
            case _groupingByDialogTag:
               _viewModel.SelectedGroupingCriterion = which;
               break;
            case _priceListAreaWidthDialogTag:
               _viewModel.SelectedPriceListAreaWidth = which;
               break;
            case _priceListAreaPositionDialogTag:
               _viewModel.SelectedPriceListAreaPosition = which;
               break;
            case _ffdVersionDialogTag:
               _viewModel.SelectedFfdVersionState = which;
               break;
            case _productsViewModeDialogTag:
               _viewModel.SelectedProductsViewMode = which;
               break;
            case _thumbnailItemsCountDialogTag:
               _viewModel.SelectedThumbnailItemsCount = which;
               break;
            case _cardsOrListDialogTag:
               _viewModel.SelectedCardsOrList = which;
               break;
            case _checkViewTypeDialogTag:
               _viewModel.SelectedCheckViewType = which;
               break;
         }
         // Removal happens on every result. RadioDialogs need no close handler of their own
         // because this listener removes them.
         MainContainerGrid.Children.Remove(dialog);
      }

      /// <summary>
      /// ToggleButton flips IsChecked before it raises Click, so the new state already stands.
      /// Marking the click handled only stops it from bubbling on to Click handlers on ancestor
      /// elements.
      /// </summary>
      private void ScanSoundToggleButtonOnClicked(object sender, RoutedEventArgs e)
      {
            e.Handled = true;
      }

      private void FastItemAddingToggleButtonOnClicked(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
      }

      private void FastItemAddingSoundToggleButtonOnClicked(object sender, RoutedEventArgs e)
      {
            e.Handled = true;
      }

      private void OfferReferalToggleButtonOnClicked(object sender, RoutedEventArgs e)
      {
          e.Handled = true;
      }

      /// <summary>
      /// Same handled-marking pattern, applied to the left-handed mode toggle's click.
      /// </summary>
      private void LeftHandedModeToggleButtonOnClicked(object sender, RoutedEventArgs e)
      {
          e.Handled = true;
      }


      private void Ffd1_05ToggleButtonOnClicked(object sender, RoutedEventArgs e)
      {
          e.Handled = true;
      }

      /// <summary>
      /// Runs after the toggle has already flipped. A switch to off is always kept. A switch to on
      /// is kept only while CkeckPrintingEnabled is true; otherwise a notice appears and the toggle
      /// is flipped back off. Every branch marks the click handled.
      /// </summary>
      private void SberbankPaymentToggleButtonOnClicked(object sender, RoutedEventArgs e)
      {
         PreferencesScrollViewer.ScrollToBottom();
         // A non-null false here means the user just turned the toggle off, which needs no check.
         if (SberbankPaymentToggleButton.IsChecked != null && !SberbankPaymentToggleButton.IsChecked.Value)
         {
            e.Handled = true;
            return;
         }
         if (!_viewModel.CkeckPrintingEnabled)
         {
            var confirmDialog = new ConfirmDialog(new ConfirmDialogRequestedArgs("confirm_dialog", CommonResources.acuiring_ckeck_printer_required_message, null, null, null, true), this);
            MainContainerGrid.Children.Add(confirmDialog);
            e.Handled = true;
            // Flipping back raises Unchecked, so through SberbankPaymentToggleButtonCheckedChanged
            // the view model first receives true from the user's click and then false from this
            // line.
            SberbankPaymentToggleButton.IsChecked = !SberbankPaymentToggleButton.IsChecked;
         }
         else
         {
            e.Handled = true;
         }
      }

      /// <summary>
      /// Single-choice dialog for the per-item tax setting. The pick is stored in
      /// SelectedTaxOnItemState and shown by OnSelectedTaxOnItemStateChanged.
      /// </summary>
      private void TaxOnPositionClicked(object sender, RoutedEventArgs e)
      {
         SingleChoiseRequestedArgs args = new SingleChoiseRequestedArgs(_taxOnPositionDialogTag,
            _viewModel.TaxOnItemStates,
            _viewModel.SelectedTaxOnItemState,
            _viewModel.TaxOnItemTitle);
         Application.Current.Dispatcher.RunOnUiThread(() =>
         {
            var dialog = new RadioDialog(args, this);
            dialog.Dialog.CloseOnClickAway = true;
            MainContainerGrid.Children.Add(dialog);
         });
      }

      /// <summary>
      /// Single-choice dialog for the grouping criterion. OnSelectedGroupingCriterionChanged shows
      /// the chosen name as GroupBySubtitle.
      /// </summary>
      private void GroupByOnClicked(object sender, RoutedEventArgs e)
      {
         SingleChoiseRequestedArgs args = new SingleChoiseRequestedArgs(_groupingByDialogTag,
            _viewModel.GroupingCriteria,
            _viewModel.SelectedGroupingCriterion,
            _viewModel.GroupingPreferenceTitle);
         Application.Current.Dispatcher.RunOnUiThread(() =>
         {
            var dialog = new RadioDialog(args, this);
            dialog.Dialog.CloseOnClickAway = true;
            MainContainerGrid.Children.Add(dialog);
         });
      }

      /// <summary>
      /// Forwards to the view model; the settings overlay opens only when the view model raises
      /// SberbankPreferencesRequested.
      /// </summary>
      private void SberbankPaymentSettingsOnClicked(object sender, RoutedEventArgs e)
      {
         _viewModel.ShowSberbankPreferencesCommand();
      }

      /// <summary>
      /// Single-choice dialog for the price-list area width. The pick lands in
      /// SelectedPriceListAreaWidth, and OnSelectedPriceListAreaWidthChanged shows it as the
      /// subtitle.
      /// </summary>
      private void PriceListAreaWidthOnClicked(object sender, RoutedEventArgs e)
      {
         SingleChoiseRequestedArgs args = new SingleChoiseRequestedArgs(_priceListAreaWidthDialogTag,
            _viewModel.PriceListAreaWidthValues,
            _viewModel.SelectedPriceListAreaWidth,
            _viewModel.PriceListAreaWidthTitle);
         Application.Current.Dispatcher.RunOnUiThread(() =>
         {
            var dialog = new RadioDialog(args, this);
            dialog.Dialog.CloseOnClickAway = true;
            MainContainerGrid.Children.Add(dialog);
         });
      }

      /// <summary>
      /// Flips the scale toggle. ScaleEnabledToggleButtonCheckedChanged carries the change to
      /// ScaleEnabledPreferenceChecked.
      /// </summary>
      private void ScaleEnabledOnClicked(object sender, RoutedEventArgs e)
      {
         ScaleEnabledToggleButton.IsChecked = !ScaleEnabledToggleButton.IsChecked;
      }

      private void ScaleSettingsOnClicked(object sender, RoutedEventArgs e)
      {
         _viewModel.ShowScalePreferencesCommand();
      }

      private void ScaleEnabledToggleButtonOnClicked(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
      }

      /// <summary>
      /// Reports whether a COM class key with the given CLSID exists under HKEY_CLASSES_ROOT. It
      /// looks first under Wow6432Node, where 32-bit registrations appear on 64-bit Windows, and
      /// then under the plain CLSID path. Either one being present counts as registered.
      /// </summary>
      private static bool IsAlreadyRegistered()
      {
         using (RegistryKey hkcr = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default))
         {
            // The ?? falls back to the plain CLSID key only when the Wow6432Node lookup returns
            // null. A null result from both means false.
            using (RegistryKey regkeyCLSID =
               hkcr.OpenSubKey(@"Wow6432Node\CLSID\{DCD43EE6-B38D-11D3-9DE1-0000E8DBEDCE}") ??
               hkcr.OpenSubKey(@"CLSID\{DCD43EE6-B38D-11D3-9DE1-0000E8DBEDCE}"))
            {
               if (regkeyCLSID != null)
               {
                  regkeyCLSID.Dispose();
                  return true;
               }
            }
         }
         return false;
      }

      private void SoftKeyboardToggleButtonOnClicked(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
      }

      /// <summary>
      /// Flips the soft-keyboard toggle; the change reaches SoftKeyboardPreferenceChecked through
      /// its two-way binding.
      /// </summary>
      private void SoftKeyboardOnClicked(object sender, RoutedEventArgs e)
      {
         SoftKeyboardToggleButton.IsChecked = !SoftKeyboardToggleButton.IsChecked;
      }

      /// <summary>
      /// The position choice uses LeftHandedModeTitle as its dialog title, the same text
      /// OnLeftHandedModeTitleChanged puts on this row's title.
      /// </summary>
      private void PriceListAreaPositionOnClicked(object sender, RoutedEventArgs e)
      {
         SingleChoiseRequestedArgs args = new SingleChoiseRequestedArgs(_priceListAreaPositionDialogTag,
            _viewModel.PriceListAreaPositionValues,
            _viewModel.SelectedPriceListAreaPosition,
            _viewModel.LeftHandedModeTitle);
         Application.Current.Dispatcher.RunOnUiThread(() =>
         {
            var dialog = new RadioDialog(args, this);
            dialog.Dialog.CloseOnClickAway = true;
            MainContainerGrid.Children.Add(dialog);
         });
      }

      /// <summary>
      /// Single-choice dialog for the FFD version state. The pick is stored in
      /// SelectedFfdVersionState and shown by OnSelectedFfdVersionStateChanged.
      /// </summary>
      private void FfdVersionOnClicked(object sender, RoutedEventArgs e)
      {
         SingleChoiseRequestedArgs args = new SingleChoiseRequestedArgs(_ffdVersionDialogTag,
            _viewModel.FfdVersionStates,
            _viewModel.SelectedFfdVersionState,
            _viewModel.FfdVersionTitle);
         Application.Current.Dispatcher.RunOnUiThread(() =>
         {
            var dialog = new RadioDialog(args, this);
            dialog.Dialog.CloseOnClickAway = true;
            MainContainerGrid.Children.Add(dialog);
         });
      }

      /// <summary>
      /// Only forwards to the view model. A download begins if the view model raises
      /// DownloadInstallerRequested, which ViewModelOnDownloadInstallerRequested handles.
      /// </summary>
      private void CheckUpdateOnClicked(object sender, RoutedEventArgs e)
      {
         _viewModel.CheckUpdateCommand();
      }

      /// <summary>
      /// Runs after the toggle has flipped. With receipt printing enabled, turning the toggle on is
      /// kept if the driver is installed; otherwise UcsCheckedCommand starts the view model's flow
      /// and the click keeps bubbling. Turning it off is kept. With printing disabled, a notice is
      /// shown and the click also keeps bubbling.
      /// </summary>
      private void UcsPaymentToggleButtonOnClicked(object sender, RoutedEventArgs e)
      {
         PreferencesScrollViewer.ScrollToBottom();
         if (_viewModel.CkeckPrintingEnabled)
         {
            // The checks below run only when receipt printing is enabled; a null IsChecked is
            // treated like off.
            if (UcsPaymentToggleButton.IsChecked != null && UcsPaymentToggleButton.IsChecked.Value)
            {
               if (_viewModel.UcsDriverInstalled)
               {                
                  e.Handled = true;
               }
               else
               {
                  _viewModel.UcsCheckedCommand();
                  // Handled stays false, so ancestor elements' Click handlers still see this
                  // click.
                  e.Handled = false;
               }
            }
            else
            {
               e.Handled = true;
            }
         }
         else
         {
            // Without receipt printing the toggle is not flipped back here, unlike the Sberbank
            // toggle; it only shows the notice.
            var confirmDialog = new ConfirmDialog(new ConfirmDialogRequestedArgs("confirm_dialog", CommonResources.acuiring_ckeck_printer_required_message, null, null, null, true), this);
            MainContainerGrid.Children.Add(confirmDialog);
            e.Handled = false;
         }
      }

      /// <summary>
      /// Click handler for the UCS payment setting. It turns the toggle off if it is on. Otherwise
      /// it calls UcsCheckedCommand when receipt printing is enabled, or shows the
      /// printing-required notice.
      /// </summary>
      private void UcsPaymentOnClicked(object sender, RoutedEventArgs e)
      {
         PreferencesScrollViewer.ScrollToBottom();
         if (UcsPaymentToggleButton.IsChecked != null && UcsPaymentToggleButton.IsChecked.Value)
         {
            UcsPaymentToggleButton.IsChecked = !UcsPaymentToggleButton.IsChecked;
         }
         else if(_viewModel.CkeckPrintingEnabled)
         {
            // The toggle is not checked here. Whether it turns on is left to the view model,
            // through UcsPaymentPreferenceChecked and its binding.
            _viewModel.UcsCheckedCommand();
         }
         else
         {
            var confirmDialog = new ConfirmDialog(new ConfirmDialogRequestedArgs("confirm_dialog", CommonResources.acuiring_ckeck_printer_required_message, null, null, null, true), this);
            MainContainerGrid.Children.Add(confirmDialog);
         }
      }

      private void UcsPaymentSettingsOnClicked(object sender, RoutedEventArgs e)
      {
         _viewModel.ShowUcsPreferencesCommand();
      }

      /// <summary>
      /// Same handled-marking pattern; ShowHiddenElementsOnClicked below does the flip.
      /// </summary>
      private void ShowHiddenElementsToggleButtonOnClicked(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
      }

      private void ToggleTextSearchToggleButtonOnClicked(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
      }


      /// <summary>
      /// Flips the toggle; ShowHiddenElementsToggleButtonCheckedChanged writes the result to
      /// ShowHiddenPriceElementsChecked.
      /// </summary>
      private void ShowHiddenElementsOnClicked(object sender, RoutedEventArgs e)
      {
         ShowHiddenElementsToggleButton.IsChecked = !ShowHiddenElementsToggleButton.IsChecked;
      }

      private void ToggleTextSearchOnClicked(object sender, RoutedEventArgs e)
      {
         ToggleTextSearchToggleButton.IsChecked = !ToggleTextSearchToggleButton.IsChecked;
      }

      /// <summary>
      /// Only forwards to the view model; the confirmation comes from
      /// ViewModelOnResetCategoriesOrderDialogRequested.
      /// </summary>
      private void ResetCategoriesOrderOnClicked(object sender, RoutedEventArgs e)
      {
         _viewModel.ResetCategoriesOrderCommand();
      }

      /// <summary>
      /// Single-choice dialog for the products view mode. The pick lands in
      /// SelectedProductsViewMode and its subtitle.
      /// </summary>
      private void ProductsViewModeOnClicked(object sender, RoutedEventArgs e)
      {
         SingleChoiseRequestedArgs args = new SingleChoiseRequestedArgs(_productsViewModeDialogTag,
            _viewModel.ProductsViewModeValues,
            _viewModel.SelectedProductsViewMode,
            _viewModel.ProductsViewModeTitle);
         Application.Current.Dispatcher.RunOnUiThread(() =>
         {
            var dialog = new RadioDialog(args, this);
            dialog.Dialog.CloseOnClickAway = true;
            MainContainerGrid.Children.Add(dialog);
         });
      }

      /// <summary>
      /// Opens a multi-select dialog over the additional payment types, preloaded with the current
      /// selection. A dismissal removes it without changes; a result replaces
      /// SelectedAdditionalPaymentTypes and removes it. This dialog does not route through
      /// OnRadioDialogResult, so its tag "xz" is not matched anywhere in this class.
      /// </summary>
      private void AdditionalPaymentTypesOnClicked(object sender, RoutedEventArgs e)
      {
         Application.Current.Dispatcher.RunOnUiThread(() =>
         {
            var dialog = new MultiSelectDialog(
               new MultiChoiseRequestedArgs("xz", _viewModel.AdditionalPaymentTypesWithTitles, _viewModel.SelectedAdditionalPaymentTypes, null));
            dialog.Dialog.CloseOnClickAway = true;
            dialog.DialogClosed += () =>
            {
               MainContainerGrid.Children.Remove(dialog);

            };


            // args.Which replaces the whole selection. OnSelectedAdditionalPaymentTypesChanged
            // then rewrites the subtitle from it.
            dialog.MultiChoiseDialogResulted += (args) =>
            {
               _viewModel.SelectedAdditionalPaymentTypes = args.Which;
               MainContainerGrid.Children.Remove(dialog);
            };
            MainContainerGrid.Children.Add(dialog);
         });
      }

      /// <summary>
      /// Single-choice dialog for the thumbnail item count. The pick lands in
      /// SelectedThumbnailItemsCount.
      /// </summary>
      private void ThumbnailItemsCountOnClicked(object sender, RoutedEventArgs e)
      {
         SingleChoiseRequestedArgs args = new SingleChoiseRequestedArgs(_thumbnailItemsCountDialogTag,
            _viewModel.ThumbnailItemsCountValues,
            _viewModel.SelectedThumbnailItemsCount,
            _viewModel.ThumbnailItemsCountTitle);
         Application.Current.Dispatcher.RunOnUiThread(() =>
         {
            var dialog = new RadioDialog(args, this);
            dialog.Dialog.CloseOnClickAway = true;
            MainContainerGrid.Children.Add(dialog);
         });
      }

      /// <summary>
      /// Single-choice dialog for cards or list display. The pick lands in SelectedCardsOrList.
      /// </summary>
      private void CardsOrListOnClicked(object sender, RoutedEventArgs e)
      {
         SingleChoiseRequestedArgs args = new SingleChoiseRequestedArgs(_cardsOrListDialogTag,
            _viewModel.CardsOrListValues,
            _viewModel.SelectedCardsOrList,
            _viewModel.CardsOrListTitle);
         Application.Current.Dispatcher.RunOnUiThread(() =>
         {
            var dialog = new RadioDialog(args, this);
            dialog.Dialog.CloseOnClickAway = true;
            MainContainerGrid.Children.Add(dialog);
         });
      }

      private void StartOnStartupToggleButtonOnClicked(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
      }

      /// <summary>
      /// Flipping this toggle also edits the registry, because both binding directions for
      /// StartOnStartupChecked call AddToStartUp.
      /// </summary>
      private void StartOnStartupOnClicked(object sender, RoutedEventArgs e)
      {
         StartOnStartupToggleButton.IsChecked = !StartOnStartupToggleButton.IsChecked;
      }

      private void StartWithFullscreenToggleButtonOnClicked(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
      }

      /// <summary>
      /// Flips the fullscreen-on-start toggle; StartWithFullscreenToggleButtonCheckedChanged stores
      /// it in the view model.
      /// </summary>
      private void StartWithFullscreenClicked(object sender, RoutedEventArgs e)
      {
         StartWithFullscreenToggleButton.IsChecked = !StartWithFullscreenToggleButton.IsChecked;
      }


      private void PrintBarcodesOnCheckToggleButtonOnClicked(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
      }

      /// <summary>
      /// Flips the print-barcodes toggle; PrintBarcodesOnCheckToggleButtonCheckedChanged stores it.
      /// </summary>
      private void PrintBarcodesOnCheckOnClicked(object sender, RoutedEventArgs e)
      {
         PrintBarcodesOnCheckToggleButton.IsChecked = !PrintBarcodesOnCheckToggleButton.IsChecked;
      }

      /// <summary>
      /// Swaps the collapsed summary row for the full section. Nothing in this class collapses it
      /// again, so it stays expanded until the page is rebuilt.
      /// </summary>
      private void ExpandMainSettingsOnClicked(object sender, RoutedEventArgs e)
      {
         ExpandMainSettingsGrid.Visibility = Visibility.Collapsed;
         ExpandedMainSettingsGrid.Visibility = Visibility.Visible;
      }

      /// <summary>
      /// Same one-way expansion for the price settings section.
      /// </summary>
      private void ExpandPriceSettingsOnClicked(object sender, RoutedEventArgs e)
      {
         ExpandPriceSettingsGrid.Visibility = Visibility.Collapsed;
         ExpandedPriceSettingsGrid.Visibility = Visibility.Visible;
      }

      private void ExternalPaymentNoticeToggleClicked(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
      }

      /// <summary>
      /// Flips the external payment notice toggle; ExternalPaymentNoticeToggleButtonCheckedChanged
      /// writes ShowExternalPaymentNotice.
      /// </summary>
      private void ExternalPaymentNoticeClicked(object sender, RoutedEventArgs e)
      {
         ExternalPaymentNoticeToggleButton.IsChecked = !ExternalPaymentNoticeToggleButton.IsChecked;
      }

      /// <summary>
      /// Flips the receipt comment toggle; CheckCommentEnabledToggleButtonCheckedChanged writes
      /// CheckCommentEnabled.
      /// </summary>
      private void CheckCommentEnabledClicked(object sender, RoutedEventArgs e)
      {
         CheckCommentEnabledToggleButton.IsChecked = !CheckCommentEnabledToggleButton.IsChecked;
      }

      private void CheckCommentEnabledToggleClicked(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
      }

      /// <summary>
      /// Flips the seller info toggle; ShowSellerInfoToggleButtonCheckedChanged writes
      /// ShowSellerInfoChecked.
      /// </summary>
      private void ShowSellerInfoClicked(object sender, RoutedEventArgs e)
      {
         ShowSellerInfoToggleButton.IsChecked = !ShowSellerInfoToggleButton.IsChecked;
      }

      private void ShowSellerInfoToggleButtonClicked(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
      }

      /// <summary>
      /// While the dropdown is closed, the wheel is swallowed here and re-raised on
      /// PreferencesScrollViewer, so scrolling over the theme combobox scrolls the page. With the
      /// dropdown open, the event is left alone and scrolls the list.
      /// </summary>
      private void ThemesCombobox_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
      {
         if (!ThemesCombobox.IsDropDownOpen)
         {
            e.Handled = true;
            // A new MouseWheelEventArgs is needed because the original has already been marked
            // handled; it copies the device, timestamp and delta, so the page scrolls by the same
            // amount.
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
               RoutedEvent = UIElement.MouseWheelEvent,
               Source = sender
            };
            PreferencesScrollViewer.RaiseEvent(eventArg);
         }
      }

      /// <summary>
      /// Flips the discount-inside-price toggle;
      /// DiscountInsideProductPriceToggleButtonCheckedChanged stores it.
      /// </summary>
      private void DiscountInsideProductPriceOnClicked(object sender, RoutedEventArgs e)
      {
         DiscountInsideProductPriceToggleButton.IsChecked = !DiscountInsideProductPriceToggleButton.IsChecked;
      }

      private void DiscountInsideProductPriceToggleButtonOnClicked(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
      }

      /// <summary>
      /// Forwards to the view model; the VikiPrint overlay opens when the view model raises
      /// VikiPrintFiscalPreferencesRequested.
      /// </summary>
      private void ConnectionVikiPrintOnClicked(object sender, RoutedEventArgs e)
      {
         _viewModel.ShowVikiPrintFiscalPreferencesCommand();
      }

      /// <summary>
      /// Single-choice dialog for the receipt view type. The pick lands in SelectedCheckViewType.
      /// </summary>
      private void CheckViewTypeOnClicked(object sender, RoutedEventArgs e)
      {
         SingleChoiseRequestedArgs args = new SingleChoiseRequestedArgs(_checkViewTypeDialogTag,
            _viewModel.CheckViewTypeValues,
            _viewModel.SelectedCheckViewType,
            _viewModel.CheckViewTypeTitle);
         Application.Current.Dispatcher.RunOnUiThread(() =>
         {
            var dialog = new RadioDialog(args, this);
            dialog.Dialog.CloseOnClickAway = true;
            MainContainerGrid.Children.Add(dialog);
         });
      }

      /// <summary>
      /// Single-choice dialog for the receipt print mode. The pick lands in
      /// SelectedPrintReceiptMode.
      /// </summary>
      private void PrintReceiptModeClicked(object sender, RoutedEventArgs e)
      {
         SingleChoiseRequestedArgs args = new SingleChoiseRequestedArgs(_printReceiptModeDialogTag,
            _viewModel.PrintReceiptModes,
            _viewModel.SelectedPrintReceiptMode,
            _viewModel.PrintReceiptModeTitle);
         Application.Current.Dispatcher.RunOnUiThread(() =>
         {
            var dialog = new RadioDialog(args, this);
            dialog.Dialog.CloseOnClickAway = true;
            MainContainerGrid.Children.Add(dialog);
         });
      }

      /// <summary>
      /// Single-choice dialog for the bank receipt print mode. The pick lands in
      /// SelectedBankPrintReceiptMode.
      /// </summary>
      private void PrintBankReceiptModeClicked(object sender, RoutedEventArgs e)
      {
         SingleChoiseRequestedArgs args = new SingleChoiseRequestedArgs(_printBankReceiptModeDialogTag,
            _viewModel.PrintBankReceiptModes,
            _viewModel.SelectedBankPrintReceiptMode,
            _viewModel.PrintBankReceiptModeTitle);
         Application.Current.Dispatcher.RunOnUiThread(() =>
         {
            var dialog = new RadioDialog(args, this);
            dialog.Dialog.CloseOnClickAway = true;
            MainContainerGrid.Children.Add(dialog);
         });
      }

      /// <summary>
      /// Each VisibleChanged handler maps a view model flag to Visible or Collapsed. Collapsed also
      /// frees the row's space, so hidden settings leave no gap. The args are not read; the handler
      /// reads the current property value.
      /// </summary>
      private void OnPriceListAreaWidthPreferenceVisibleChanged(PropertyChangedEventArgs args)
      {
         PriceListAreaWidthPreference.Visibility = _viewModel.PriceListAreaWidthPreferenceVisible ? Visibility.Visible : Visibility.Collapsed;
      }

      private void OnThumbnailItemsCountPreferenceVisibleChanged(PropertyChangedEventArgs args)
      {
         ThumbnailItemsCountGrid.Visibility = _viewModel.ThumbnailItemsCountPreferenceVisible ? Visibility.Visible : Visibility.Collapsed;
      }

      private void OnSberbankPaymentPreferenceVisibleChanged(PropertyChangedEventArgs args)
      {
         SberbankPaymentSettingsGrid.Visibility = _viewModel.SberbankPaymentPreferenceVisible ? Visibility.Visible : Visibility.Collapsed;
      }

      private void OnUcsPaymentPreferenceVisibleChanged(PropertyChangedEventArgs args)
      {
         UcsPaymentSettingsGrid.Visibility = _viewModel.UcsPaymentPreferenceVisible ? Visibility.Visible : Visibility.Collapsed;
      }

      private void OnFastItemAddingPreferenceVisibleChanged(PropertyChangedEventArgs args)
      {
         FastItemAddingGrid.Visibility = _viewModel.FastItemAddingPreferenceVisible ? Visibility.Visible : Visibility.Collapsed;
      }

      private void OnItemAddedAlertPreferenceVisibleChanged(PropertyChangedEventArgs args)
      {
         // FasrItemAddingSoundGrid is the XAML name this row uses; renaming either side breaks the
         // generated field.
         FasrItemAddingSoundGrid.Visibility = _viewModel.ItemAddedAlertPreferenceVisible ? Visibility.Visible : Visibility.Collapsed;
      }

      private void OnAtolFiscalPreferenceVisibleChanged(PropertyChangedEventArgs args)
      {
         ConnectionAtolGrid.Visibility = _viewModel.AtolFiscalPreferenceVisible ? Visibility.Visible : Visibility.Collapsed;
      }

      private void OnPrintReceiptModePreferenceVisibleChanged(PropertyChangedEventArgs args)
      {
         PrintReceiptModeGrid.Visibility = _viewModel.PrintReceiptModePreferenceVisible ? Visibility.Visible : Visibility.Collapsed;
      }

      private void OnPrintBankReceiptModePreferenceVisibleChanged(PropertyChangedEventArgs args)
      {
         PrintBankReceiptModeGrid.Visibility = _viewModel.PrintBankReceiptModePreferenceVisible ? Visibility.Visible : Visibility.Collapsed;
      }

      private void OnShtrihFiscalPreferenceVisibleChanged(PropertyChangedEventArgs args)
      {
         ConnectionShtrihGrid.Visibility = _viewModel.ShtrihFiscalPreferenceVisible ? Visibility.Visible : Visibility.Collapsed;
      }

      private void OnVikiPrintFiscalPreferenceVisibleChanged(PropertyChangedEventArgs args)
      {
         ConnectionVikiPrintGrid.Visibility = _viewModel.VikiPrintFiscalPreferenceVisible ? Visibility.Visible : Visibility.Collapsed;
      }

      private void OnPrintBarcodesOnCheckVisibleChanged(PropertyChangedEventArgs args)
      {
         PrintBarcodesOnCheckGrid.Visibility = _viewModel.PrintBarcodesOnCheckVisible ? Visibility.Visible : Visibility.Collapsed;
      }

      /// <summary>
      /// Title handlers copy the view model's current text into a named TextBlock. Each one is
      /// registered for exactly one property in BindViewModel.
      /// </summary>
      private void OnPriceListScreenSettingsTitleChanged(PropertyChangedEventArgs args)
      {
         PriceListSettingsTitle.Text = _viewModel.PriceListScreenSettingsTitle;
      }

      private void OnPriceListAreaWidthTitleChanged(PropertyChangedEventArgs args)
      {
         PriceListAreaWidthTitle.Text = _viewModel.PriceListAreaWidthTitle;
      }

      /// <summary>
      /// This title goes to the shared window toolbar rather than a page control, so it needs
      /// NavigationWindow to be set.
      /// </summary>
      private void OnActionBarTitleChanged(PropertyChangedEventArgs args)
      {
         NavigationWindow.ToolbarTitle = _viewModel.ActionBarTitle;
      }

      private void OnAppVersionTitleChanged(PropertyChangedEventArgs args)
      {
         AppVersionTitle.Text = _viewModel.AppVersionTitle;
      }

      private void OnAppVersionSummaryChanged(PropertyChangedEventArgs args)
      {
         AppVersion.Text = _viewModel.AppVersionSummary;
      }

      private void OnScannerAlertPreferenceTitleChanged(PropertyChangedEventArgs args)
      {
         ScanSoundTitle.Text = _viewModel.ScannerAlertPreferenceTitle;
      }

      private void OnItemAddedAlertPreferenceTitleChanged(PropertyChangedEventArgs args)
      {
         FastItemAddingSoundTitle.Text = _viewModel.ItemAddedAlertPreferenceTitle;
      }

      private void OnFastItemAddingPreferenceTitleChanged(PropertyChangedEventArgs args)
      {
         FastItemAddingTitle.Text = _viewModel.FastItemAddingPreferenceTitle;
      }

      private void OnFfdVersionTitleChanged(PropertyChangedEventArgs args)
      {
         FfdVersionTitle.Text = _viewModel.FfdVersionTitle;
      }

      private void OnFfdVersionVisibleChanged(PropertyChangedEventArgs args)
      {
         FfdVersionGrid.Visibility = _viewModel.FfdVersionVisible ? Visibility.Visible : Visibility.Collapsed;
      }

      private void OnSberbankPaymentTitleChanged(PropertyChangedEventArgs args)
      {
         SberbankPaymentTitle.Text = _viewModel.SberbankPaymentTitle;
      }

      private void OnOfferReferralPreferenceTitleChanged(PropertyChangedEventArgs args)
      {
         OfferReferalTitle.Text = _viewModel.OfferReferralPreferenceTitle;
      }

      private void OnLeftHandedModeTitleChanged(PropertyChangedEventArgs args)
      {
         PriceListAreaPositionTitle.Text = _viewModel.LeftHandedModeTitle;
      }

      private void OnCleanBasePreferenceTitleChanged(PropertyChangedEventArgs args)
      {
         RemovePriceListTitle.Text = _viewModel.CleanBasePreferenceTitle;
      }

      private void OnSendLogsPreferenceTitleChanged(PropertyChangedEventArgs args)
      {
         SendLogsTitle.Text = _viewModel.SendLogsPreferenceTitle;
      }

      private void OnFiscalPrintCheckPreferenceTitleChanged(PropertyChangedEventArgs args)
      {
         CheckPrintingTitle.Text = _viewModel.FiscalPrintCheckPreferenceTitle;
      }

      private void OnReceiptClichePreferenceTitleChanged(PropertyChangedEventArgs args)
      {
         CheckClicheTitle.Text = _viewModel.ReceiptClichePreferenceTitle;
      }

      private void OnReceiptClichePreferenceVisibleChanged(PropertyChangedEventArgs args)
      {
         CheckClicheGrid.Visibility = _viewModel.ReceiptClichePreferenceVisible ? Visibility.Visible : Visibility.Collapsed;
      }

      private void OnDiscountInsideProductPricePreferenceVisibleChanged(PropertyChangedEventArgs args)
      {
         DiscountInsideProductPriceGrid.Visibility = _viewModel.DiscountInsideProductPricePreferenceVisible ? Visibility.Visible : Visibility.Collapsed;
      }

      private void OnOfferReferralVisibleChanged(PropertyChangedEventArgs args)
      {
         OfferReferralGrid.Visibility = _viewModel.OfferReferralVisible ? Visibility.Visible : Visibility.Collapsed;
      }

      /// <summary>
      /// Demo mode shows its banner and disables the receipt printing, scale and acquiring cards
      /// together. Leaving demo mode reverses all four changes, so the cards are never left half
      /// enabled.
      /// </summary>
      private void OnDemoModeViewVisibleChanged(PropertyChangedEventArgs args)
      {
         if (_viewModel.DemoModeViewVisible)
         {
            DemoModeView.Visibility = Visibility.Visible;
            CheckPrintingCard.IsEnabled = false;
            ScaleCard.IsEnabled = false;
            AcquiringCard.IsEnabled = false;
            return;
         }
         DemoModeView.Visibility = Visibility.Collapsed;
         CheckPrintingCard.IsEnabled = true;
         ScaleCard.IsEnabled = true;
         AcquiringCard.IsEnabled = true;
      }

      /// <summary>
      /// Category headers follow the same copy-the-title pattern as the rows.
      /// </summary>
      private void OnGeneralCategoryTitleChanged(PropertyChangedEventArgs args)
      {
         MainSettingsTitle.Text = _viewModel.GeneralCategoryTitle;
      }

      private void OnCheckPrinterCategoryTitleChanged(PropertyChangedEventArgs args)
      {
         PrinterSettingsTitle.Text = _viewModel.CheckPrinterCategoryTitle;
      }

      private void OnBluetoothPreferenceTitleChanged(PropertyChangedEventArgs args)
      {
         BluetoothSettingsTitle.Text = _viewModel.BluetoothPreferenceTitle;
      }

      private void OnAtolFiscalPreferenceTitleChanged(PropertyChangedEventArgs args)
      {
         ConnectionAtolTitle.Text = _viewModel.AtolFiscalPreferenceTitle;
      }

      private void OnShtrihFiscalPreferenceTitleChanged(PropertyChangedEventArgs args)
      {
         // The source property is spelled ShtrihFiscaPreferenceTitle; BindViewModel registers the
         // same spelling through nameof, so a rename must change both.
         ConnectionShtrihTitle.Text = _viewModel.ShtrihFiscaPreferenceTitle;
      }

      private void OnVikiFiscalPreferenceTitleChanged(PropertyChangedEventArgs args)
      {
         ConnectionVikiPrintTitle.Text = _viewModel.VikiFiscalPreferenceTitle;
      }

      private void OnTaxOnItemTitleChanged(PropertyChangedEventArgs args)
      {
         TaxOnPositionTitle.Text = _viewModel.TaxOnItemTitle;
      }

      private void OnPrintReceiptModeTitleChanged(PropertyChangedEventArgs args)
      {
         PrintReceiptModeTitle.Text = _viewModel.PrintReceiptModeTitle;
      }

      private void OnPrintBankReceiptModeTitleChanged(PropertyChangedEventArgs args)
      {
         PrintBankReceiptModeTitle.Text = _viewModel.PrintBankReceiptModeTitle;
      }

      private void OnGroupingPreferenceTitleChanged(PropertyChangedEventArgs args)
      {
         GroupByTitle.Text = _viewModel.GroupingPreferenceTitle;
      }

      private void OnSberbankPaymentSettingsTitleChanged(PropertyChangedEventArgs args)
      {
         SberbankPaymentSettingsTitle.Text = _viewModel.SberbankPaymentSettingsTitle;
      }

      private void OnAcquiringSettingsTitleChanged(PropertyChangedEventArgs args)
      {
         AcuiringSettingsTitle.Text = _viewModel.AcquiringSettingsTitle;
      }

      private void OnOtherSettingsTitleChanged(PropertyChangedEventArgs args)
      {
         OtherSettingsTitle.Text = _viewModel.OtherSettingsTitle;
      }

      private void OnScaleSettingsTitleChanged(PropertyChangedEventArgs args)
      {
         ScaleSettingsTitle.Text = _viewModel.ScaleSettingsTitle;
      }

      private void OnScaleEnabledTitleChanged(PropertyChangedEventArgs args)
      {
         ScaleEnabledTitle.Text = _viewModel.ScaleEnabledTitle;
      }

      private void OnScaleSettingsButtonTitleChanged(PropertyChangedEventArgs args)
      {
         ScaleSettingsButtonTitle.Text = _viewModel.ScaleSettingsButtonTitle;
      }

      private void OnSoftKeyboardButtonTitleChanged(PropertyChangedEventArgs args)
      {
         SoftKeyboardTitle.Text = _viewModel.SoftKeyboardButtonTitle;
      }

      private void OnUpdateAppTitleChanged(PropertyChangedEventArgs args)
      {
         CheckUpdateTitle.Text = _viewModel.UpdateAppTitle;
      }

      private void OnUcsPaymentTitleChanged(PropertyChangedEventArgs args)
      {
         UcsPaymentTitle.Text = _viewModel.UcsPaymentTitle;
      }

      private void OnUcsPreferencesTitleChanged(PropertyChangedEventArgs args)
      {
         UcsPaymentSettingsTitle.Text = _viewModel.UcsPreferencesTitle;
      }

      private void OnShowHiddenElementsTitleChanged(PropertyChangedEventArgs args)
      {
         ShowHiddenElementsTitle.Text = _viewModel.ShowHiddenElementsTitle;
      }

      private void OnToggleTextSearchTitleChanged(PropertyChangedEventArgs args)
      {
         ToggleTextSearchTitle.Text = _viewModel.ToggleTextSearchTitle;
      }

      private void OnResetCategoriesOrderTitleChanged(PropertyChangedEventArgs args)
      {
         ResetCategoriesOrderTitle.Text = _viewModel.ResetCategoriesOrderTitle;
      }

      private void OnProductsViewModeTitleChanged(PropertyChangedEventArgs args)
      {
         ProductsViewModeTitle.Text = _viewModel.ProductsViewModeTitle;
      }

      private void OnAdditionalPaymentTypesTitleChanged(PropertyChangedEventArgs args)
      {
         AdditionalPaymentTypesTitle.Text = _viewModel.AdditionalPaymentTypesTitle;
      }

      private void OnPrintBarcodesOnCheckTitleChanged(PropertyChangedEventArgs args)
      {
         PrintBarcodesOnCheckTitle.Text = _viewModel.PrintBarcodesOnCheckTitle;
      }

      private void OnCheckCommentPreferenceTitleChanged(PropertyChangedEventArgs args)
      {
         CheckCommentEnabledTitle.Text = _viewModel.CheckCommentPreferenceTitle;
      }

      private void OnThumbnailItemsCountTitleChanged(PropertyChangedEventArgs args)
      {
         ThumbnailItemsCountTitle.Text = _viewModel.ThumbnailItemsCountTitle;
      }

      private void OnCardsOrListTitleChanged(PropertyChangedEventArgs args)
      {
         CardsOrListTitle.Text = _viewModel.CardsOrListTitle;
      }

      private void OnCheckViewTypeTitleChanged(PropertyChangedEventArgs args)
      {
         CheckViewTypeTitle.Text = _viewModel.CheckViewTypeTitle;
      }

      private void OnStartOnStartupTitleChanged(PropertyChangedEventArgs args)
      {
         StartOnStartupTitle.Text = _viewModel.StartOnStartupTitle;
      }

      private void OnStartWithFullscreenTitleChanged(PropertyChangedEventArgs args)
      {
         StartWithFullscreenTitle.Text = _viewModel.StartWithFullscreenTitle;
      }

      private void OnExternalPaymentNoticeToggleTitleChanged(PropertyChangedEventArgs args)
      {
         ExternalPaymentNoticeToggleTitle.Text = _viewModel.ExternalPaymentNoticeToggleTitle;
      }

      private void OnDiscountInsideProductPriceTitleChanged(PropertyChangedEventArgs args)
      {
         DiscountInsideProductPriceTitle.Text = _viewModel.DiscountInsideProductPriceTitle;
      }

      /// <summary>
      /// Copies the demo-mode lock text into its label; OnDemoModeViewVisibleChanged controls
      /// whether that view is shown.
      /// </summary>
      private void OnLockedInDemoModeChanged(PropertyChangedEventArgs args)
      {
         LockedInDemoModeLabel.Text = _viewModel.LockedInDemoMode;
      }

      private void OnShowSellerInfoOnTitleChanged(PropertyChangedEventArgs args)
      {
         ShowSellerInfoTitle.Text = _viewModel.ShowSellerInfoOnTitle;
      }

      /// <summary>
      /// Subtitles show the option at the selected index; for example, with criteria [x, y, z] and
      /// SelectedGroupingCriterion 1, the subtitle reads y. An index outside the list throws.
      /// </summary>
      private void OnSelectedGroupingCriterionChanged(PropertyChangedEventArgs args)
      {
         GroupBySubtitle.Text = _viewModel.GroupingCriteria[_viewModel.SelectedGroupingCriterion];
      }

      /// <summary>
      /// An empty selection shows the shared "no" text. Otherwise the entries are joined with a
      /// comma and a space; for example, two entries a and b read "a, b".
      /// </summary>
      private void OnSelectedAdditionalPaymentTypesChanged(PropertyChangedEventArgs args)
      {
         AdditionalPaymentTypesSubtitle.Text = _viewModel.SelectedAdditionalPaymentTypes.Length == 0
            ? CommonResources.common_no
            : string.Join(", ", _viewModel.SelectedAdditionalPaymentTypes);
      }

      /// <summary>
      /// Same index lookup pattern for the tax setting: TaxOnItemStates at SelectedTaxOnItemState.
      /// </summary>
      private void OnSelectedTaxOnItemStateChanged(PropertyChangedEventArgs args)
      {
         TaxOnPositionSubtitle.Text = _viewModel.TaxOnItemStates[_viewModel.SelectedTaxOnItemState];
      }

      private void OnSelectedPrintReceiptModeChanged(PropertyChangedEventArgs args)
      {
         PrintReceiptModeSubtitle.Text = _viewModel.PrintReceiptModes[_viewModel.SelectedPrintReceiptMode];
      }

      private void OnSelectedBankPrintReceiptModeChanged(PropertyChangedEventArgs args)
      {
         PrintBankReceiptModeSubtitle.Text = _viewModel.PrintBankReceiptModes[_viewModel.SelectedBankPrintReceiptMode];
      }

      private void OnSelectedThumbnailItemsCountChanged(PropertyChangedEventArgs args)
      {
         ThumbnailItemsCountSubtitle.Text = _viewModel.ThumbnailItemsCountValues[_viewModel.SelectedThumbnailItemsCount];
      }

      private void OnSelectedPriceListAreaWidthChanged(PropertyChangedEventArgs args)
      {
         // Same index lookup for the price-list width; the list and index must stay in the same
         // order as the dialog built in PriceListAreaWidthOnClicked.
         PriceListAreaWidthSubtitle.Text = _viewModel.PriceListAreaWidthValues[_viewModel.SelectedPriceListAreaWidth];
      }

      private void OnSelectedCardsOrListChanged(PropertyChangedEventArgs args)
      {
         CardsOrListSubtitle.Text = _viewModel.CardsOrListValues[_viewModel.SelectedCardsOrList];
      }

      private void OnSelectedCheckViewTypeChanged(PropertyChangedEventArgs args)
      {
         CheckViewTypeSubtitle.Text = _viewModel.CheckViewTypeValues[_viewModel.SelectedCheckViewType];
      }

      private void OnSelectedPriceListAreaPositionChanged(PropertyChangedEventArgs args)
      {
         // Same index lookup for the price-list position, whose dialog in
         // PriceListAreaPositionOnClicked uses this same value list.
         PriceListAreaPositionSubtitle.Text = _viewModel.PriceListAreaPositionValues[_viewModel.SelectedPriceListAreaPosition];
      }

      private void OnSelectedFfdVersionStateChanged(PropertyChangedEventArgs args)
      {
         FfdVersionSubtitle.Text = _viewModel.FfdVersionStates[_viewModel.SelectedFfdVersionState];
      }

      private void OnSelectedProductsViewModeChanged(PropertyChangedEventArgs args)
      {
         ProductsViewModeSubtitle.Text = _viewModel.ProductsViewModeValues[_viewModel.SelectedProductsViewMode];
      }

      /// <summary>
      /// Start of the two-way toggle pattern that repeats below. The view-model-side handler copies
      /// the flag into the toggle. The CheckedChanged handler copies the toggle back. The Subscribe
      /// and Unsubscribe pair attaches or detaches one handler on both Checked and Unchecked, so a
      /// change in either direction is caught.
      /// </summary>
      private void OnFastItemAddingPreferenceCheckedChanged(PropertyChangedEventArgs args)
      {
         FastItemAddingToggleButton.IsChecked = _viewModel.FastItemAddingPreferenceChecked;
      }

      /// <summary>
      /// IsChecked is bool?; a null state is ignored and the view model keeps its value.
      /// </summary>
      private void FastItemAddingToggleButtonCheckedChanged(RoutedEventArgs args)
      {
         if (FastItemAddingToggleButton.IsChecked.HasValue)
         {
            _viewModel.FastItemAddingPreferenceChecked = FastItemAddingToggleButton.IsChecked.Value;
         }
      }

      /// <summary>
      /// BindViewModel wraps the builder's delegate in a new RoutedEventHandler for both subscribe
      /// and unsubscribe. Removal still matches, because two delegates wrapping the same target and
      /// method compare equal.
      /// </summary>
      private void SubscribeFastItemAddingToggleButton(RoutedEventHandler handler)
      {
         FastItemAddingToggleButton.Checked += handler;
         FastItemAddingToggleButton.Unchecked += handler;
      }

      private void UnsubscribeFastItemAddingToggleButton(RoutedEventHandler handler)
      {
         FastItemAddingToggleButton.Checked -= handler;
         FastItemAddingToggleButton.Unchecked -= handler;
      }

      /// <summary>
      /// Start-on-startup is the one toggle that also edits the registry in both directions, so the
      /// Run entry follows the setting whether the view model or the toggle changed first.
      /// </summary>
      private void OnStartOnStartupCheckedChanged(PropertyChangedEventArgs args)
      {
         StartOnStartupToggleButton.IsChecked = _viewModel.StartOnStartupChecked;
         AddToStartUp(_viewModel.StartOnStartupChecked);
      }

      /// <summary>
      /// AddToStartUp runs even when IsChecked is null; it then reapplies the view model's
      /// unchanged value.
      /// </summary>
      private void StartOnStartupToggleButtonCheckedChanged(RoutedEventArgs args)
      {
         if (StartOnStartupToggleButton.IsChecked.HasValue)
         {
            _viewModel.StartOnStartupChecked = StartOnStartupToggleButton.IsChecked.Value;
         }
         AddToStartUp(_viewModel.StartOnStartupChecked);
      }

      private void SubscribeStartOnStartupToggleButton(RoutedEventHandler handler)
      {
         StartOnStartupToggleButton.Checked += handler;
         StartOnStartupToggleButton.Unchecked += handler;
      }

      private void UnsubscribeStartOnStartupToggleButton(RoutedEventHandler handler)
      {
         StartOnStartupToggleButton.Checked -= handler;
         StartOnStartupToggleButton.Unchecked -= handler;
      }

      /// <summary>
      /// Same two-way pattern for ShowSellerInfoChecked.
      /// </summary>
      private void OnShowSellerInfoCheckedChanged(PropertyChangedEventArgs args)
      {
         ShowSellerInfoToggleButton.IsChecked = _viewModel.ShowSellerInfoChecked;
      }

      private void ShowSellerInfoToggleButtonCheckedChanged(RoutedEventArgs args)
      {
         if (ShowSellerInfoToggleButton.IsChecked.HasValue)
         {
            _viewModel.ShowSellerInfoChecked = ShowSellerInfoToggleButton.IsChecked.Value;
         }
      }

      private void SubscribeShowSellerInfoToggleButton(RoutedEventHandler handler)
      {
         ShowSellerInfoToggleButton.Checked += handler;
         ShowSellerInfoToggleButton.Unchecked += handler;
      }

      private void UnsubscribeShowSellerInfoToggleButton(RoutedEventHandler handler)
      {
         ShowSellerInfoToggleButton.Checked -= handler;
         ShowSellerInfoToggleButton.Unchecked -= handler;
      }

      /// <summary>
      /// Same two-way pattern for StartWithFullscreenChecked; unlike start-on-startup, it changes
      /// nothing outside the view model.
      /// </summary>
      private void OnStartWithFullscreenCheckedChanged(PropertyChangedEventArgs args)
      {
         StartWithFullscreenToggleButton.IsChecked = _viewModel.StartWithFullscreenChecked;
      }

      private void StartWithFullscreenToggleButtonCheckedChanged(RoutedEventArgs args)
      {
         if (StartWithFullscreenToggleButton.IsChecked.HasValue)
         {
            _viewModel.StartWithFullscreenChecked = StartWithFullscreenToggleButton.IsChecked.Value;
         }
      }

      private void SubscribeStartWithFullscreenToggleButton(RoutedEventHandler handler)
      {
         StartWithFullscreenToggleButton.Checked += handler;
         StartWithFullscreenToggleButton.Unchecked += handler;
      }

      private void UnsubscribeStartWithFullscreenToggleButton(RoutedEventHandler handler)
      {
         StartWithFullscreenToggleButton.Checked -= handler;
         StartWithFullscreenToggleButton.Unchecked -= handler;
      }

      /// <summary>
      /// Same two-way pattern; here the view model property is ShowExternalPaymentNotice, without a
      /// Checked suffix.
      /// </summary>
      private void OnShowExternalPaymentNoticeChanged(PropertyChangedEventArgs args)
      {
         ExternalPaymentNoticeToggleButton.IsChecked = _viewModel.ShowExternalPaymentNotice;
      }

      private void ExternalPaymentNoticeToggleButtonCheckedChanged(RoutedEventArgs args)
      {
         if (ExternalPaymentNoticeToggleButton.IsChecked.HasValue)
         {
            _viewModel.ShowExternalPaymentNotice = ExternalPaymentNoticeToggleButton.IsChecked.Value;
         }
      }

      private void SubscribeExternalPaymentNoticeToggleButton(RoutedEventHandler handler)
      {
         ExternalPaymentNoticeToggleButton.Checked += handler;
         ExternalPaymentNoticeToggleButton.Unchecked += handler;
      }

      private void UnsubscribeExternalPaymentNoticeToggleButton(RoutedEventHandler handler)
      {
         ExternalPaymentNoticeToggleButton.Checked -= handler;
         ExternalPaymentNoticeToggleButton.Unchecked -= handler;
      }

      /// <summary>
      /// Same two-way pattern for CheckCommentEnabled.
      /// </summary>
      private void OnCheckCommentEnabledChanged(PropertyChangedEventArgs args)
      {
         CheckCommentEnabledToggleButton.IsChecked = _viewModel.CheckCommentEnabled;
      }

      private void CheckCommentEnabledToggleButtonCheckedChanged(RoutedEventArgs args)
      {
         if (CheckCommentEnabledToggleButton.IsChecked.HasValue)
         {
            _viewModel.CheckCommentEnabled = CheckCommentEnabledToggleButton.IsChecked.Value;
         }
      }

      private void SubscribeCheckCommentEnabledToggleButton(RoutedEventHandler handler)
      {
         CheckCommentEnabledToggleButton.Checked += handler;
         CheckCommentEnabledToggleButton.Unchecked += handler;
      }

      private void UnsubscribeCheckCommentEnabledToggleButton(RoutedEventHandler handler)
      {
         CheckCommentEnabledToggleButton.Checked -= handler;
         CheckCommentEnabledToggleButton.Unchecked -= handler;
      }

      /// <summary>
      /// Same two-way pattern for ScannerAlertPreferenceChecked, toggled from ScanSoundOnClicked.
      /// </summary>
      private void OnScannerAlertPreferenceCheckedChanged(PropertyChangedEventArgs args)
      {
         ScanSoundToggleButton.IsChecked = _viewModel.ScannerAlertPreferenceChecked;
      }

      private void ScanSoundToggleButtonCheckedChanged(RoutedEventArgs args)
      {
         if (ScanSoundToggleButton.IsChecked.HasValue)
         {
            _viewModel.ScannerAlertPreferenceChecked = ScanSoundToggleButton.IsChecked.Value;
         }
      }

      private void SubscribeScanSoundToggleButton(RoutedEventHandler handler)
      {
         ScanSoundToggleButton.Checked += handler;
         ScanSoundToggleButton.Unchecked += handler;
      }

      private void UnsubscribeScanSoundToggleButton(RoutedEventHandler handler)
      {
         ScanSoundToggleButton.Checked -= handler;
         ScanSoundToggleButton.Unchecked -= handler;
      }

      /// <summary>
      /// Same two-way pattern; the fast item adding sound toggle maps to
      /// ItemAddedAlertPreferenceChecked.
      /// </summary>
      private void OnItemAddedAlertPreferenceCheckedChanged(PropertyChangedEventArgs args)
      {
         FastItemAddingSoundToggleButton.IsChecked = _viewModel.ItemAddedAlertPreferenceChecked;
      }

      private void FastItemAddingSoundToggleButtonCheckedChanged(RoutedEventArgs args)
      {
         if (FastItemAddingSoundToggleButton.IsChecked.HasValue)
         {
            _viewModel.ItemAddedAlertPreferenceChecked = FastItemAddingSoundToggleButton.IsChecked.Value;
         }
      }

      private void SubscribeFastItemAddingSoundToggleButton(RoutedEventHandler handler)
      {
         FastItemAddingSoundToggleButton.Checked += handler;
         FastItemAddingSoundToggleButton.Unchecked += handler;
      }

      private void UnsubscribeFastItemAddingSoundToggleButton(RoutedEventHandler handler)
      {
         FastItemAddingSoundToggleButton.Checked -= handler;
         FastItemAddingSoundToggleButton.Unchecked -= handler;
      }

      /// <summary>
      /// Same two-way pattern. SberbankPaymentToggleButtonOnClicked may flip the toggle back after
      /// a click, and that revert also passes through here.
      /// </summary>
      private void OnSberbankPaymentPreferenceCheckedChanged(PropertyChangedEventArgs args)
      {
         SberbankPaymentToggleButton.IsChecked = _viewModel.SberbankPaymentPreferenceChecked;
      }

      private void SberbankPaymentToggleButtonCheckedChanged(RoutedEventArgs args)
      {
         if (SberbankPaymentToggleButton.IsChecked.HasValue)
         {
            _viewModel.SberbankPaymentPreferenceChecked = SberbankPaymentToggleButton.IsChecked.Value;
         }
      }

      private void SubscribeSberbankPaymentToggleButton(RoutedEventHandler handler)
      {
         SberbankPaymentToggleButton.Checked += handler;
         SberbankPaymentToggleButton.Unchecked += handler;
      }

      private void UnsubscribeSberbankPaymentToggleButton(RoutedEventHandler handler)
      {
         SberbankPaymentToggleButton.Checked -= handler;
         SberbankPaymentToggleButton.Unchecked -= handler;
      }

      /// <summary>
      /// Same two-way pattern for UCS payment. The toggle's click handlers can defer turning it on
      /// to the view model, which then sets UcsPaymentPreferenceChecked and reaches the toggle
      /// through this handler.
      /// </summary>
      private void OnUcsPaymentPreferenceCheckedChanged(PropertyChangedEventArgs args)
      {
         UcsPaymentToggleButton.IsChecked = _viewModel.UcsPaymentPreferenceChecked;
      }

      private void UcsPaymentToggleButtonCheckedChanged(RoutedEventArgs args)
      {
         if (UcsPaymentToggleButton.IsChecked.HasValue)
         {
            _viewModel.UcsPaymentPreferenceChecked = UcsPaymentToggleButton.IsChecked.Value;
         }
      }

      private void SubscribeUcsPaymentToggleButton(RoutedEventHandler handler)
      {
         UcsPaymentToggleButton.Checked += handler;
         UcsPaymentToggleButton.Unchecked += handler;
      }

      private void UnsubscribeUcsPaymentToggleButton(RoutedEventHandler handler)
      {
         UcsPaymentToggleButton.Checked -= handler;
         UcsPaymentToggleButton.Unchecked -= handler;
      }

      /// <summary>
      /// Same two-way pattern; the view model property keeps the spelling
      /// OfferReferalPreferenceChecked, while its title uses OfferReferral.
      /// </summary>
      private void OnOfferReferalPreferenceCheckedChanged(PropertyChangedEventArgs args)
      {
         OfferReferalToggleButton.IsChecked = _viewModel.OfferReferalPreferenceChecked;
      }

      private void OfferReferalToggleButtonCheckedChanged(RoutedEventArgs args)
      {
         if (OfferReferalToggleButton.IsChecked.HasValue)
         {
            _viewModel.OfferReferalPreferenceChecked = OfferReferalToggleButton.IsChecked.Value;
         }
      }

      private void SubscribeOfferReferalToggleButton(RoutedEventHandler handler)
      {
         OfferReferalToggleButton.Checked += handler;
         OfferReferalToggleButton.Unchecked += handler;
      }

      private void UnsubscribeOfferReferalToggleButton(RoutedEventHandler handler)
      {
         OfferReferalToggleButton.Checked -= handler;
         OfferReferalToggleButton.Unchecked -= handler;
      }

      /// <summary>
      /// Same two-way pattern for ScaleEnabledPreferenceChecked.
      /// </summary>
      private void OnScaleEnabledPreferenceCheckedChanged(PropertyChangedEventArgs args)
      {
         ScaleEnabledToggleButton.IsChecked = _viewModel.ScaleEnabledPreferenceChecked;
      }

      private void ScaleEnabledToggleButtonCheckedChanged(RoutedEventArgs args)
      {
         if (ScaleEnabledToggleButton.IsChecked.HasValue)
         {
            _viewModel.ScaleEnabledPreferenceChecked = ScaleEnabledToggleButton.IsChecked.Value;
         }
      }

      private void SubscribeScaleEnabledToggleButton(RoutedEventHandler handler)
      {
         ScaleEnabledToggleButton.Checked += handler;
         ScaleEnabledToggleButton.Unchecked += handler;
      }

      private void UnsubscribeScaleEnabledToggleButton(RoutedEventHandler handler)
      {
         ScaleEnabledToggleButton.Checked -= handler;
         ScaleEnabledToggleButton.Unchecked -= handler;
      }

      /// <summary>
      /// Same two-way pattern for SoftKeyboardPreferenceChecked.
      /// </summary>
      private void OnSoftKeyboardPreferenceCheckedChanged(PropertyChangedEventArgs args)
      {
         SoftKeyboardToggleButton.IsChecked = _viewModel.SoftKeyboardPreferenceChecked;
      }

      private void SoftKeyboardToggleButtonCheckedChanged(RoutedEventArgs args)
      {
         if (SoftKeyboardToggleButton.IsChecked.HasValue)
         {
            _viewModel.SoftKeyboardPreferenceChecked = SoftKeyboardToggleButton.IsChecked.Value;
         }
      }

      private void SubscribeSoftKeyboardToggleButton(RoutedEventHandler handler)
      {
         SoftKeyboardToggleButton.Checked += handler;
         SoftKeyboardToggleButton.Unchecked += handler;
      }

      private void UnsubscribeSoftKeyboardToggleButton(RoutedEventHandler handler)
      {
         SoftKeyboardToggleButton.Checked -= handler;
         SoftKeyboardToggleButton.Unchecked -= handler;
      }

      /// <summary>
      /// Same two-way pattern; the toggle named ShowHiddenElements maps to
      /// ShowHiddenPriceElementsChecked.
      /// </summary>
      private void OnShowHiddenPriceElementsCheckedChanged(PropertyChangedEventArgs args)
      {
         ShowHiddenElementsToggleButton.IsChecked = _viewModel.ShowHiddenPriceElementsChecked;
      }

      private void ShowHiddenElementsToggleButtonCheckedChanged(RoutedEventArgs args)
      {
         if (ShowHiddenElementsToggleButton.IsChecked.HasValue)
         {
            _viewModel.ShowHiddenPriceElementsChecked = ShowHiddenElementsToggleButton.IsChecked.Value;
         }
      }

      private void SubscribeShowHiddenElementsToggleButton(RoutedEventHandler handler)
      {
         ShowHiddenElementsToggleButton.Checked += handler;
         ShowHiddenElementsToggleButton.Unchecked += handler;
      }

      private void UnsubscribeShowHiddenElementsToggleButton(RoutedEventHandler handler)
      {
         ShowHiddenElementsToggleButton.Checked -= handler;
         ShowHiddenElementsToggleButton.Unchecked -= handler;
      }

      /// <summary>
      /// Same two-way pattern for ToggleTextSearchChecked.
      /// </summary>
      private void OnToggleTextSearchCheckedChanged(PropertyChangedEventArgs args)
      {
         ToggleTextSearchToggleButton.IsChecked = _viewModel.ToggleTextSearchChecked;
      }

      private void ToggleTextSearchToggleButtonCheckedChanged(RoutedEventArgs args)
      {
         if (ToggleTextSearchToggleButton.IsChecked.HasValue)
         {
            _viewModel.ToggleTextSearchChecked = ToggleTextSearchToggleButton.IsChecked.Value;
         }
      }

      private void SubscribeToggleTextSearchToggleButton(RoutedEventHandler handler)
      {
         ToggleTextSearchToggleButton.Checked += handler;
         ToggleTextSearchToggleButton.Unchecked += handler;
      }

      private void UnsubscribeToggleTextSearchToggleButton(RoutedEventHandler handler)
      {
         ToggleTextSearchToggleButton.Checked -= handler;
         ToggleTextSearchToggleButton.Unchecked -= handler;
      }

      /// <summary>
      /// Same two-way pattern for PrintBarcodesOnCheckChecked.
      /// </summary>
      private void OnPrintBarcodesOnCheckCheckedChanged(PropertyChangedEventArgs args)
      {
         PrintBarcodesOnCheckToggleButton.IsChecked = _viewModel.PrintBarcodesOnCheckChecked;
      }

      private void PrintBarcodesOnCheckToggleButtonCheckedChanged(RoutedEventArgs args)
      {
         if (PrintBarcodesOnCheckToggleButton.IsChecked.HasValue)
         {
            _viewModel.PrintBarcodesOnCheckChecked = PrintBarcodesOnCheckToggleButton.IsChecked.Value;
         }
      }

      private void SubscribePrintBarcodesOnCheckToggleButton(RoutedEventHandler handler)
      {
         PrintBarcodesOnCheckToggleButton.Checked += handler;
         PrintBarcodesOnCheckToggleButton.Unchecked += handler;
      }

      private void UnsubscribePrintBarcodesOnCheckToggleButton(RoutedEventHandler handler)
      {
         PrintBarcodesOnCheckToggleButton.Checked -= handler;
         PrintBarcodesOnCheckToggleButton.Unchecked -= handler;
      }

      /// <summary>
      /// Same two-way pattern for DiscountInsideProductPriceChecked.
      /// </summary>
      private void OnDiscountInsideProductPriceCheckedChanged(PropertyChangedEventArgs args)
      {
         DiscountInsideProductPriceToggleButton.IsChecked = _viewModel.DiscountInsideProductPriceChecked;
      }

      private void DiscountInsideProductPriceToggleButtonCheckedChanged(RoutedEventArgs args)
      {
         if (DiscountInsideProductPriceToggleButton.IsChecked.HasValue)
         {
            _viewModel.DiscountInsideProductPriceChecked = DiscountInsideProductPriceToggleButton.IsChecked.Value;
         }
      }

      private void SubscribeDiscountInsideProductPriceToggleButton(RoutedEventHandler handler)
      {
         DiscountInsideProductPriceToggleButton.Checked += handler;
         DiscountInsideProductPriceToggleButton.Unchecked += handler;
      }

      private void UnsubscribeDiscountInsideProductPriceToggleButton(RoutedEventHandler handler)
      {
         DiscountInsideProductPriceToggleButton.Checked -= handler;
         DiscountInsideProductPriceToggleButton.Unchecked -= handler;
      }

      /// <summary>
      /// Same index lookup as the other subtitles, for the receipt printing state chosen through
      /// _checkPrintingDialogTag.
      /// </summary>
      private void OnSelectedReceiptPrintingStateChanged(PropertyChangedEventArgs args)
      {
         CheckPrintingSubtitle.Text = _viewModel.ReceiptPrintingStates[_viewModel.SelectedReceiptPrintingState];
      }

      /// <summary>
      /// Mirrors the view model's optional progress state onto the window's shared progress bar.
      /// With no value the bar is collapsed; otherwise its description, action text and visibility
      /// are set from the value.
      /// </summary>
      private void OnProgressBarChanged(PropertyChangedEventArgs args)
      {
         if (_viewModel.ProgressBar.HasNoValue)
         {
            NavigationWindow.ProgressBar.Visibility = Visibility.Collapsed;
            return;
         }
         // The action button appears only for text that is not blank; for example, an
         // ActionButtonText of "  " keeps the button hidden while the bar is shown.
         NavigationWindow.ProgressBar.ActionButtonVisible = !string.IsNullOrWhiteSpace(_viewModel.ProgressBar.Value.ActionButtonText);
         NavigationWindow.ProgressBar.ActionButtonText = _viewModel.ProgressBar.Value.ActionButtonText;
         NavigationWindow.ProgressBar.Description = _viewModel.ProgressBar.Value.Text;
         NavigationWindow.ProgressBar.Visibility = Visibility.Visible;
      }

      /// <summary>
      /// Selects the view model's theme in the combobox by its position in Themes; IndexOf gives -1
      /// when the theme is not in the list, which clears the selection. The navigation panel's
      /// current button is then refreshed.
      /// </summary>
      private void OnSelectedThemeChanged(PropertyChangedEventArgs args)
      {
         ThemesCombobox.SelectedIndex = _viewModel.Themes.IndexOf(_viewModel.SelectedTheme);
         NavigationWindow.NavigationPanel.UpdateCurrentNavigationButton();
      }

      /// <summary>
      /// Writes the theme at the combobox's selected position into the view model, then refreshes
      /// the navigation panel's current button as the other direction does.
      /// </summary>
      private void ThemesComboboxSelectionChanged(SelectionChangedEventArgs args)
      {
         _viewModel.SelectedTheme = _viewModel.Themes[ThemesCombobox.SelectedIndex];
         NavigationWindow.NavigationPanel.UpdateCurrentNavigationButton();
      }

      /// <summary>
      /// Subscribe and unsubscribe delegates for the theme combobox, passed to the two-way theme
      /// entry in BindViewModel like the toggle pairs.
      /// </summary>
      private void SubscribeThemesCombobox(SelectionChangedEventHandler handler)
      {
         ThemesCombobox.SelectionChanged += handler;
      }

      private void UnsubscribeThemesCombobox(SelectionChangedEventHandler handler)
      {
         ThemesCombobox.SelectionChanged -= handler;
      }

      /// <summary>
      /// Registers every view-model-to-page connection in one builder chain. Properties go to their
      /// OnChanged handlers, toggle pairs and the theme combobox go both ways, and view model
      /// request events go to the ViewModelOn handlers. The builder receives _binds for the
      /// registrations and Dispatcher.RunOnUiThread as its way onto the UI thread.
      /// </summary>
      private void BindViewModel()
      {
         // A new binding needs its handler here as well as in its own method. A property
         // registered twice would have both handlers invoked, and one left out never updates its
         // control.
         Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
            .ReadOnlyProperty(nameof(_viewModel.ShtrihFiscaPreferenceTitle), OnShtrihFiscalPreferenceTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.PriceListAreaWidthPreferenceVisible), OnPriceListAreaWidthPreferenceVisibleChanged)
            .ReadOnlyProperty(nameof(_viewModel.ThumbnailItemsCountPreferenceVisible), OnThumbnailItemsCountPreferenceVisibleChanged)
            .ReadOnlyProperty(nameof(_viewModel.SberbankPaymentPreferenceVisible), OnSberbankPaymentPreferenceVisibleChanged)
            .ReadOnlyProperty(nameof(_viewModel.UcsPaymentPreferenceVisible), OnUcsPaymentPreferenceVisibleChanged)
            .ReadOnlyProperty(nameof(_viewModel.FastItemAddingPreferenceVisible), OnFastItemAddingPreferenceVisibleChanged)
            .ReadOnlyProperty(nameof(_viewModel.ItemAddedAlertPreferenceVisible), OnItemAddedAlertPreferenceVisibleChanged)
            .ReadOnlyProperty(nameof(_viewModel.AtolFiscalPreferenceVisible), OnAtolFiscalPreferenceVisibleChanged)
            .ReadOnlyProperty(nameof(_viewModel.PrintReceiptModePreferenceVisible), OnPrintReceiptModePreferenceVisibleChanged)
            .ReadOnlyProperty(nameof(_viewModel.PrintBankReceiptModePreferenceVisible), OnPrintBankReceiptModePreferenceVisibleChanged)
            .ReadOnlyProperty(nameof(_viewModel.ShtrihFiscalPreferenceVisible), OnShtrihFiscalPreferenceVisibleChanged)
            .ReadOnlyProperty(nameof(_viewModel.VikiPrintFiscalPreferenceVisible), OnVikiPrintFiscalPreferenceVisibleChanged)
            .ReadOnlyProperty(nameof(_viewModel.PrintBarcodesOnCheckVisible), OnPrintBarcodesOnCheckVisibleChanged)
            .ReadOnlyProperty(nameof(_viewModel.PriceListScreenSettingsTitle), OnPriceListScreenSettingsTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.PriceListAreaWidthTitle), OnPriceListAreaWidthTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.ActionBarTitle), OnActionBarTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.AppVersionTitle), OnAppVersionTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.AppVersionSummary), OnAppVersionSummaryChanged)
            .ReadOnlyProperty(nameof(_viewModel.ScannerAlertPreferenceTitle), OnScannerAlertPreferenceTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.ItemAddedAlertPreferenceTitle), OnItemAddedAlertPreferenceTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.FastItemAddingPreferenceTitle), OnFastItemAddingPreferenceTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.FfdVersionTitle), OnFfdVersionTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.FfdVersionVisible), OnFfdVersionVisibleChanged)
            .ReadOnlyProperty(nameof(_viewModel.SberbankPaymentTitle), OnSberbankPaymentTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.OfferReferralPreferenceTitle), OnOfferReferralPreferenceTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.LeftHandedModeTitle), OnLeftHandedModeTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.CleanBasePreferenceTitle), OnCleanBasePreferenceTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.SendLogsPreferenceTitle), OnSendLogsPreferenceTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.FiscalPrintCheckPreferenceTitle), OnFiscalPrintCheckPreferenceTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.ReceiptClichePreferenceTitle), OnReceiptClichePreferenceTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.ReceiptClichePreferenceVisible), OnReceiptClichePreferenceVisibleChanged)
            .ReadOnlyProperty(nameof(_viewModel.DiscountInsideProductPricePreferenceVisible), OnDiscountInsideProductPricePreferenceVisibleChanged)
            .ReadOnlyProperty(nameof(_viewModel.OfferReferralVisible), OnOfferReferralVisibleChanged)
            .ReadOnlyProperty(nameof(_viewModel.DemoModeViewVisible), OnDemoModeViewVisibleChanged)
            .ReadOnlyProperty(nameof(_viewModel.GeneralCategoryTitle), OnGeneralCategoryTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.CheckPrinterCategoryTitle), OnCheckPrinterCategoryTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.BluetoothPreferenceTitle), OnBluetoothPreferenceTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.AtolFiscalPreferenceTitle), OnAtolFiscalPreferenceTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.VikiFiscalPreferenceTitle), OnVikiFiscalPreferenceTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.TaxOnItemTitle), OnTaxOnItemTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.PrintReceiptModeTitle), OnPrintReceiptModeTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.PrintBankReceiptModeTitle), OnPrintBankReceiptModeTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.GroupingPreferenceTitle), OnGroupingPreferenceTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.SberbankPaymentSettingsTitle), OnSberbankPaymentSettingsTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.AcquiringSettingsTitle), OnAcquiringSettingsTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.OtherSettingsTitle), OnOtherSettingsTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.ScaleSettingsTitle), OnScaleSettingsTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.ScaleEnabledTitle), OnScaleEnabledTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.ScaleSettingsButtonTitle), OnScaleSettingsButtonTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.SoftKeyboardButtonTitle), OnSoftKeyboardButtonTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.UpdateAppTitle), OnUpdateAppTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.UcsPaymentTitle), OnUcsPaymentTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.UcsPreferencesTitle), OnUcsPreferencesTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.ShowHiddenElementsTitle), OnShowHiddenElementsTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.ToggleTextSearchTitle), OnToggleTextSearchTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.ResetCategoriesOrderTitle), OnResetCategoriesOrderTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.ProductsViewModeTitle), OnProductsViewModeTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.AdditionalPaymentTypesTitle), OnAdditionalPaymentTypesTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.PrintBarcodesOnCheckTitle), OnPrintBarcodesOnCheckTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.CheckCommentPreferenceTitle), OnCheckCommentPreferenceTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.ThumbnailItemsCountTitle), OnThumbnailItemsCountTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.CardsOrListTitle), OnCardsOrListTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.CheckViewTypeTitle), OnCheckViewTypeTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.StartOnStartupTitle), OnStartOnStartupTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.StartWithFullscreenTitle), OnStartWithFullscreenTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.ExternalPaymentNoticeToggleTitle), OnExternalPaymentNoticeToggleTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.DiscountInsideProductPriceTitle), OnDiscountInsideProductPriceTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.LockedInDemoMode), OnLockedInDemoModeChanged)
            .ReadOnlyProperty(nameof(_viewModel.ShowSellerInfoOnTitle), OnShowSellerInfoOnTitleChanged)
            .ReadOnlyProperty(nameof(_viewModel.SelectedGroupingCriterion), OnSelectedGroupingCriterionChanged)
            .ReadOnlyProperty(nameof(_viewModel.SelectedAdditionalPaymentTypes), OnSelectedAdditionalPaymentTypesChanged)
            .ReadOnlyProperty(nameof(_viewModel.SelectedTaxOnItemState), OnSelectedTaxOnItemStateChanged)
            .ReadOnlyProperty(nameof(_viewModel.SelectedPrintReceiptMode), OnSelectedPrintReceiptModeChanged)
            .ReadOnlyProperty(nameof(_viewModel.SelectedBankPrintReceiptMode), OnSelectedBankPrintReceiptModeChanged)
            .ReadOnlyProperty(nameof(_viewModel.SelectedThumbnailItemsCount), OnSelectedThumbnailItemsCountChanged)
            .ReadOnlyProperty(nameof(_viewModel.SelectedPriceListAreaWidth), OnSelectedPriceListAreaWidthChanged)
            .ReadOnlyProperty(nameof(_viewModel.SelectedCardsOrList), OnSelectedCardsOrListChanged)
            .ReadOnlyProperty(nameof(_viewModel.SelectedCheckViewType), OnSelectedCheckViewTypeChanged)
            .ReadOnlyProperty(nameof(_viewModel.SelectedPriceListAreaPosition), OnSelectedPriceListAreaPositionChanged)
            .ReadOnlyProperty(nameof(_viewModel.SelectedFfdVersionState), OnSelectedFfdVersionStateChanged)
            .ReadOnlyProperty(nameof(_viewModel.SelectedProductsViewMode), OnSelectedProductsViewModeChanged)
            .TwoWay<RoutedEventArgs>(nameof(_viewModel.FastItemAddingPreferenceChecked), OnFastItemAddingPreferenceCheckedChanged, FastItemAddingToggleButtonCheckedChanged, h => SubscribeFastItemAddingToggleButton(new RoutedEventHandler(h)), h => UnsubscribeFastItemAddingToggleButton(new RoutedEventHandler(h)))
            .TwoWay<RoutedEventArgs>(nameof(_viewModel.StartOnStartupChecked), OnStartOnStartupCheckedChanged, StartOnStartupToggleButtonCheckedChanged, h => SubscribeStartOnStartupToggleButton(new RoutedEventHandler(h)), h => UnsubscribeStartOnStartupToggleButton(new RoutedEventHandler(h)))
            .TwoWay<RoutedEventArgs>(nameof(_viewModel.ShowSellerInfoChecked), OnShowSellerInfoCheckedChanged, ShowSellerInfoToggleButtonCheckedChanged, h => SubscribeShowSellerInfoToggleButton(new RoutedEventHandler(h)), h => UnsubscribeShowSellerInfoToggleButton(new RoutedEventHandler(h)))
            .TwoWay<RoutedEventArgs>(nameof(_viewModel.StartWithFullscreenChecked), OnStartWithFullscreenCheckedChanged, StartWithFullscreenToggleButtonCheckedChanged, h => SubscribeStartWithFullscreenToggleButton(new RoutedEventHandler(h)), h => UnsubscribeStartWithFullscreenToggleButton(new RoutedEventHandler(h)))
            .TwoWay<RoutedEventArgs>(nameof(_viewModel.ShowExternalPaymentNotice), OnShowExternalPaymentNoticeChanged, ExternalPaymentNoticeToggleButtonCheckedChanged, h => SubscribeExternalPaymentNoticeToggleButton(new RoutedEventHandler(h)), h => UnsubscribeExternalPaymentNoticeToggleButton(new RoutedEventHandler(h)))
            .TwoWay<RoutedEventArgs>(nameof(_viewModel.CheckCommentEnabled), OnCheckCommentEnabledChanged, CheckCommentEnabledToggleButtonCheckedChanged, h => SubscribeCheckCommentEnabledToggleButton(new RoutedEventHandler(h)), h => UnsubscribeCheckCommentEnabledToggleButton(new RoutedEventHandler(h)))
            .TwoWay<RoutedEventArgs>(nameof(_viewModel.ScannerAlertPreferenceChecked), OnScannerAlertPreferenceCheckedChanged, ScanSoundToggleButtonCheckedChanged, h => SubscribeScanSoundToggleButton(new RoutedEventHandler(h)), h => UnsubscribeScanSoundToggleButton(new RoutedEventHandler(h)))
            .TwoWay<RoutedEventArgs>(nameof(_viewModel.ItemAddedAlertPreferenceChecked), OnItemAddedAlertPreferenceCheckedChanged, FastItemAddingSoundToggleButtonCheckedChanged, h => SubscribeFastItemAddingSoundToggleButton(new RoutedEventHandler(h)), h => UnsubscribeFastItemAddingSoundToggleButton(new RoutedEventHandler(h)))
            .TwoWay<RoutedEventArgs>(nameof(_viewModel.SberbankPaymentPreferenceChecked), OnSberbankPaymentPreferenceCheckedChanged, SberbankPaymentToggleButtonCheckedChanged, h => SubscribeSberbankPaymentToggleButton(new RoutedEventHandler(h)), h => UnsubscribeSberbankPaymentToggleButton(new RoutedEventHandler(h)))
            .TwoWay<RoutedEventArgs>(nameof(_viewModel.UcsPaymentPreferenceChecked), OnUcsPaymentPreferenceCheckedChanged, UcsPaymentToggleButtonCheckedChanged, h => SubscribeUcsPaymentToggleButton(new RoutedEventHandler(h)), h => UnsubscribeUcsPaymentToggleButton(new RoutedEventHandler(h)))
            .TwoWay<RoutedEventArgs>(nameof(_viewModel.OfferReferalPreferenceChecked), OnOfferReferalPreferenceCheckedChanged, OfferReferalToggleButtonCheckedChanged, h => SubscribeOfferReferalToggleButton(new RoutedEventHandler(h)), h => UnsubscribeOfferReferalToggleButton(new RoutedEventHandler(h)))
            .TwoWay<RoutedEventArgs>(nameof(_viewModel.ScaleEnabledPreferenceChecked), OnScaleEnabledPreferenceCheckedChanged, ScaleEnabledToggleButtonCheckedChanged, h => SubscribeScaleEnabledToggleButton(new RoutedEventHandler(h)), h => UnsubscribeScaleEnabledToggleButton(new RoutedEventHandler(h)))
            .TwoWay<RoutedEventArgs>(nameof(_viewModel.SoftKeyboardPreferenceChecked), OnSoftKeyboardPreferenceCheckedChanged, SoftKeyboardToggleButtonCheckedChanged, h => SubscribeSoftKeyboardToggleButton(new RoutedEventHandler(h)), h => UnsubscribeSoftKeyboardToggleButton(new RoutedEventHandler(h)))
            .TwoWay<RoutedEventArgs>(nameof(_viewModel.ShowHiddenPriceElementsChecked), OnShowHiddenPriceElementsCheckedChanged, ShowHiddenElementsToggleButtonCheckedChanged, h => SubscribeShowHiddenElementsToggleButton(new RoutedEventHandler(h)), h => UnsubscribeShowHiddenElementsToggleButton(new RoutedEventHandler(h)))
            .TwoWay<RoutedEventArgs>(nameof(_viewModel.ToggleTextSearchChecked), OnToggleTextSearchCheckedChanged, ToggleTextSearchToggleButtonCheckedChanged, h => SubscribeToggleTextSearchToggleButton(new RoutedEventHandler(h)), h => UnsubscribeToggleTextSearchToggleButton(new RoutedEventHandler(h)))
            .TwoWay<RoutedEventArgs>(nameof(_viewModel.PrintBarcodesOnCheckChecked), OnPrintBarcodesOnCheckCheckedChanged, PrintBarcodesOnCheckToggleButtonCheckedChanged, h => SubscribePrintBarcodesOnCheckToggleButton(new RoutedEventHandler(h)), h => UnsubscribePrintBarcodesOnCheckToggleButton(new RoutedEventHandler(h)))
            .TwoWay<RoutedEventArgs>(nameof(_viewModel.DiscountInsideProductPriceChecked), OnDiscountInsideProductPriceCheckedChanged, DiscountInsideProductPriceToggleButtonCheckedChanged, h => SubscribeDiscountInsideProductPriceToggleButton(new RoutedEventHandler(h)), h => UnsubscribeDiscountInsideProductPriceToggleButton(new RoutedEventHandler(h)))
            .ReadOnlyProperty(nameof(_viewModel.SelectedReceiptPrintingState), OnSelectedReceiptPrintingStateChanged)
            .ReadOnlyProperty(nameof(_viewModel.ProgressBar), OnProgressBarChanged)
            .TwoWay<SelectionChangedEventArgs>(nameof(_viewModel.SelectedTheme), OnSelectedThemeChanged, ThemesComboboxSelectionChanged, h => SubscribeThemesCombobox(new SelectionChangedEventHandler(h)), h => UnsubscribeThemesCombobox(new SelectionChangedEventHandler(h)))
            .Subscribe(_viewModel.VikiPrintFiscalPreferencesRequested, ViewModelOnVikiPrintFiscalPreferencesRequested)
            .Subscribe(_viewModel.StartupWizardDialogRequested, ViewModelOnStartupWizardDialogRequested)
            .Subscribe(_viewModel.Atol10PreferenceRequested, ViewModelOnAtol10PreferenceRequested)
            .Subscribe(_viewModel.DownloadInstallerRequested, ViewModelOnDownloadInstallerRequested)
            .Subscribe(_viewModel.DownloadUcsDriversRequested, ViewModelOnDownloadUcsDriversRequested)
            .Subscribe(_viewModel.ResetCategoriesOrderDialogRequested, ViewModelOnResetCategoriesOrderDialogRequested)
            .Subscribe(_viewModel.UcsConnectionTypeRequested, ViewModelOnUcsConnectionTypeRequested)
            .Subscribe(_viewModel.UcsTerminalModelRequested, ViewModelOnUcsTerminalModelRequested)
            .Subscribe(_viewModel.UcsPreferencesRequested, ViewModelOnUcsPreferencesRequested)
            .Subscribe(_viewModel.ToastRequested, ViewModelOnToastRequested)
            .Subscribe(_viewModel.SberbankPreferencesRequested, ViewModelOnSberbankPreferencesRequested)
            .Subscribe(_viewModel.SendLogsRequested, ViewModelOnSendLogsRequested)
            .Subscribe(_viewModel.CleanBaseDialogRequested, ViewModelOnCleanBaseDialogRequested)
            .Subscribe(_viewModel.ReceiptClicheDialogRequested, ViewModelOnReceiptClicheDialogRequested)
            .Subscribe(_viewModel.BluetoothPreferencesRequested, ViewModelOnBluetoothPreferencesRequested)
            .Subscribe(_viewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested)
            .Subscribe(_viewModel.ShtrihFiscalPreferencesRequested, ViewModelOnShtrihFiscalPreferencesRequested);
      }
   }
}
