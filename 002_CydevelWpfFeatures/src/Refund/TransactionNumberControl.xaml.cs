/*
 * Lets the user enter a transaction number and passes it to the host through events. Enter or the
 * confirm button raises OnOkRequested with the box's text, and the cancel button raises
 * OnCloseRequested. Typed text is filtered through the box's PreviewTextChanged event, which is
 * hooked only while the control is loaded.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Helpers.PreviewTextBox;

namespace Cydevel.Wpf.Features.Refund
{
    /// <summary>
    /// Interaction logic for TransactionNumberControl.xaml
    /// </summary>
    public partial class TransactionNumberControl
    {
        #region Events

        public event EventHandler OnCloseRequested;
        public event EventHandler<string> OnOkRequested;

        #endregion

        /// <summary>
        /// Matches any run of non-digits, so a single non-digit character in the incoming text is
        /// enough to reject it.
        /// </summary>
        private readonly Regex _regexForNumbers = new Regex(@"[^0-9]+");

        public TransactionNumberControl(bool softKeyboardOn)
        {
            InitializeComponent();

            TransactionNumberTitle.Text = CommonResources.transaction_number_title;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // With the soft keyboard on, the box is tied to KeyboardGrid and its lost-focus
            // handling is turned off.
            if (softKeyboardOn)
            {
                TransactionNumber.AreaGrid = KeyboardGrid;
                TransactionNumber.NeedHandleLostFocus = false;
            }
        }

        #region Event handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Paired with OnUnloaded, so loading the control again never adds a second
            // subscription.
            TransactionNumber.PreviewTextChanged += OnTransactionNumberTextChanged;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            TransactionNumber.PreviewTextChanged -= OnTransactionNumberTextChanged;
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Space is swallowed here. Return raises OnOkRequested but leaves the key unhandled,
            // and other keys pass through.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }

            if (e.Key != Key.Return)
            {
                return;
            }

            OnOkRequested?.Invoke(this, TransactionNumber.Text);
        }

        private void OnTransactionNumberTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            // Empty text is let through. Once the box holds 12 or more characters, incoming text
            // at least that long is marked handled. For example, 12 characters present and 12
            // incoming is blocked, and "12a" is blocked by the regex.
            if (string.IsNullOrEmpty(e.Text))
            {
                e.Handled = false;
            }
            else
            {
                if (TransactionNumber.Text.Length >= 12 && e.Text.Length >= TransactionNumber.Text.Length)
                {
                    e.Handled = true;
                    return;
                }

                e.Handled = _regexForNumbers.IsMatch(e.Text);
            }
        }

        private void CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            OnCloseRequested?.Invoke(this, EventArgs.Empty);
        }

        private void ConfirmButtonClicked(object sender, RoutedEventArgs e)
        {
            OnOkRequested?.Invoke(this,TransactionNumber.Text);
        }

        #endregion
    }
}
