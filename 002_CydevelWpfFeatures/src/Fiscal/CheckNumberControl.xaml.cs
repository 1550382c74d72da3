/*
 * Hosts a check-number field that accepts only digits and, once it holds four or more characters,
 * refuses any candidate text that is not shorter. The filter is attached to the field's
 * PreviewTextChanged when the control loads and removed when it unloads, so repeated load cycles
 * keep one subscription. Enter and the confirm button both raise OnOkRequested with the raw field
 * text, and cancel raises OnCloseRequested.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Helpers.PreviewTextBox;


namespace Cydevel.Wpf.Features.Fiscal
{
    /// <summary>
    /// User control with dialog
    /// </summary>
    public partial class CheckNumberControl
    {
        /// <summary>
        /// Matches any run of non-digit characters, so IsMatch is true whenever the text holds
        /// anything other than 0-9.
        /// </summary>
        private readonly Regex _regexForNumbers = new Regex("[^0-9]+");

        public CheckNumberControl(bool softKeyboardOn)
        {
            InitializeComponent();
            EnterNumberTitle.Text = CommonResources.ucs_enter_check_number;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            if (softKeyboardOn)
            {
                CheckNumber.AreaGrid = KeyboardGrid;
                CheckNumber.NeedHandleLostFocus = false;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            CheckNumber.PreviewTextChanged += OnCheckNumberChanged;
        }

        private void OnCheckNumberChanged(object sender, PreviewTextChangedEventArgs e)
        {
            // Empty candidate text is let through so the field can be cleared.
            if (string.IsNullOrEmpty(e.Text))
            {
                e.Handled = false;
                return;
            }

            // Example: with "1234" in the field, a candidate "12345" or "5678" is refused here,
            // while "123" falls through to the digit check.
            if (CheckNumber.Text.Length >= 4 && e.Text.Length >= CheckNumber.Text.Length)
            {
                e.Handled = true;
                return;
            }
            e.Handled = _regexForNumbers.IsMatch(e.Text);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            CheckNumber.PreviewTextChanged -= OnCheckNumberChanged;
        }

        public event EventHandler OnCloseRequested;
        public event EventHandler<string> OnOkRequested;

        /// <summary>
        /// Space is swallowed, and Return submits the current text unchecked, so the receiver may
        /// get an empty string.
        /// </summary>
        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }

            if (e.Key != Key.Return)
                return;

            OnOkRequested?.Invoke(this, CheckNumber.Text);
        }

        private void CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            OnCloseRequested?.Invoke(this, EventArgs.Empty);
        }

        private void ConfirmButtonClicked(object sender, RoutedEventArgs e)
        {
            OnOkRequested?.Invoke(this, CheckNumber.Text);
        }
    }
}
