/*
 * Edits the header and footer text printed on fiscal receipts through a view model resolved from
 * the account's resolver. On load the captions are localized, the view model is started and both
 * text boxes are bound two-way to it. On unload the bindings are disposed and the view model is
 * stopped. Enter adds at most one line break, a button toggles an on-screen keyboard and resizes
 * the container, and the host learns of closing through ReceiptClicheDialogClosed.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Helpers.PreviewTextBox;
using Wosk;

namespace Cydevel.Wpf.Features.Settings
{
    public partial class ReceiptClicheDialog : UserControl
    {
        /// <summary>
        /// Collects every subscription made in BindViewModel so OnUnloaded can drop them in one
        /// call.
        /// </summary>
        private readonly Disposable _binds = new Disposable();
        private FiscalCheckClicheViewModel _viewModel;
        /// <summary>
        /// Raised by both Cancel and OK; when nothing is attached, closing does nothing visible.
        /// </summary>
        public Action ReceiptClicheDialogClosed;
        private AccountContext _accountContext;
        /// <summary>
        /// Null while the keyboard is hidden; created on show and reset to null on both hide paths.
        /// </summary>
        private WoskKeyboard _keyboard = null;

        public ReceiptClicheDialog(AccountContext accountContext)
        {
            _accountContext = accountContext;
            _viewModel = accountContext.Resolver.Resolve<FiscalCheckClicheViewModel>();

            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // The control itself, not the view model, is the binding source; view-model values
            // reach the text boxes only through BindViewModel.
            DataContext = this;
        }

        #region Lifecycle

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Localization, start and binding run in this order on every Loaded, and OnUnloaded
            // undoes binding and start in reverse.
            ApplyLocalization();
            _viewModel.StartCommand();
            BindViewModel();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _binds.Dispose();
            _viewModel.StopCommand();
        }

        #endregion

        #region Bindings

        private void BindViewModel()
        {
            // For Header and Footer, the first lambda copies the view-model value into the text
            // box and the second copies the text box back on each TextChanged event.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .TwoWay(nameof(_viewModel.Header),
                        _ => CheckHeaderEditText.Text = _viewModel.Header,
                        (TextChangedEventArgs _) => _viewModel.Header = CheckHeaderEditText.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => CheckHeaderEditText.TextChanged += h,
                                      h => CheckHeaderEditText.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .TwoWay(nameof(_viewModel.Footer),
                        _ => CheckFooterEditText.Text = _viewModel.Footer,
                        (TextChangedEventArgs _) => _viewModel.Footer = CheckFooterEditText.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => CheckFooterEditText.TextChanged += h,
                                      h => CheckFooterEditText.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs));
        }

        #endregion

        #region Localization

        private void ApplyLocalization()
        {
            DialogTitle.Text = CommonResources.settings_check_cliche;
            CancelButton.Content = CommonResources.common_cancel;
            ConfirmButton.Content = CommonResources.common_ok;
            CheckHeaderTitle.Text = CommonResources.check_header_title;
            CheckFooterTitle.Text = CommonResources.check_footer_title;
        }

        #endregion

        #region Input handlers

        private void CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            // Closes without ApplyCommand, so the edits are not applied.
            ReceiptClicheDialogClosed?.Invoke();
        }

        private void ConfirmButtonClicked(object sender, RoutedEventArgs e)
        {
            // ApplyCommand runs before the close event, so the view model has applied the text by
            // the time the host reacts.
            _viewModel.ApplyCommand();
            ReceiptClicheDialogClosed?.Invoke();
        }
        
        /// <summary>
        /// Caps each text box at two lines. Enter on "Shop" appends a newline and puts the caret at
        /// the end, and a second Enter finds the break and is swallowed. The sender must be a
        /// PreviewTextBox, or the cast throws.
        /// </summary>
        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            // The platform newline and a bare "\n" both count, so text containing either form
            // blocks another break.
            if (((PreviewTextBox) sender).Text.Contains(Environment.NewLine) || ((PreviewTextBox) sender).Text.Contains("\n"))
            {
                e.Handled = true;
                return;
            }
            ((PreviewTextBox)sender).AppendText(Environment.NewLine);
            ((PreviewTextBox)sender).CaretIndex = ((PreviewTextBox) sender).Text.Length;
            e.Handled = true;
        }

        #endregion

        #region Keyboard

        private void KeyboardButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Hide branch: detaches and drops the keyboard and shrinks the container back to 300
            // by 230.
            if (KeyboardGrid.Visibility == Visibility.Visible)
            {
                KeyboardGrid.Children.Remove(_keyboard);
                KeyboardGrid.Visibility = Visibility.Collapsed;
                ContainerGrid.Width = 300;
                ContainerGrid.Height = 230;
                _keyboard = null;
                return;
            }

            // Show branch enlarges the container to 780 by 460 to make room for the keyboard.
            ContainerGrid.Width = 780;
            ContainerGrid.Height = 460;
            KeyboardGrid.Visibility = Visibility.Visible;
            
            if (_keyboard == null)
            {
                _keyboard = new WoskKeyboard(false);
                // The keyboard's own close button repeats the hide branch, so both ways of hiding
                // leave the same state.
                _keyboard.CloseClicked += (o, a) =>
                {
                    KeyboardGrid.Children.Remove(_keyboard);
                    KeyboardGrid.Visibility = Visibility.Collapsed;
                    ContainerGrid.Width = 300;
                    ContainerGrid.Height = 230;
                    _keyboard = null;
                };
            }
            
            // Removing and then re-adding keeps a single keyboard instance in the grid.
            if (KeyboardGrid.Children.Contains(_keyboard))
            {
                KeyboardGrid.Children.Remove(_keyboard);
            }

            if (!KeyboardGrid.Children.Contains(_keyboard))
            {
                KeyboardGrid.Children.Add(_keyboard);
                KeyboardGrid.Visibility = Visibility.Visible;
            }
        }
        
        #endregion
    }
}
