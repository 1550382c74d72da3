/*
 * Lets the user type an amount of money to give back and hands it to the host through events. A
 * preview handler filters each text change, and it is attached only while the control is loaded.
 * Enter or the confirm button raises OnOkRequested with the raw box text, and cancel raises
 * OnCloseRequested. With the soft keyboard on, the box is tied to the on-screen keyboard grid.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Wpf.Features.Refund
{
    public partial class BackMoneyControl
    {
        /// <summary>
        /// Matches any run of characters other than digits, comma and dot, so a match means the
        /// input is rejected.
        /// </summary>
        private readonly Regex _regexForNumbers = new Regex("[^0-9,.]+");
        public event EventHandler OnCloseRequested;
        public event EventHandler<string> OnOkRequested;

        public BackMoneyControl(bool softKeyboardOn)
        {
            InitializeComponent();

            EnterSummTitle.Text = CommonResources.ucs_enter_summ_to_back_money;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // Without the soft keyboard, the text box keeps its default keyboard area and
            // lost-focus handling.
            if (!softKeyboardOn)
                return;
            MoneySumm.AreaGrid = KeyboardGrid;
            MoneySumm.NeedHandleLostFocus = false;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            MoneySumm.PreviewTextChanged += OnMoneySummChanged;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            MoneySumm.PreviewTextChanged -= OnMoneySummChanged;
        }

        private void OnMoneySummChanged(object sender, Wpf.Helpers.PreviewTextBox.PreviewTextChangedEventArgs e)
        {
            // Null or empty text is never blocked.
            if (string.IsNullOrEmpty(e.Text))
            {
                e.Handled = false;
                return;
            }

            // Once the box holds 12 or more characters, text at least as long as the current
            // content is refused. For example, at 12 characters a 12-character change is blocked.
            if (MoneySumm.Text.Length >= 12 && e.Text.Length >= MoneySumm.Text.Length)
            {
                e.Handled = true;
                return;
            }

            e.Handled = _regexForNumbers.IsMatch(e.Text); //regex that matches disallowed text
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Spaces are swallowed here because they never reach the text filter.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }

            if (e.Key != Key.Return)
                return;
            OnOkRequested?.Invoke(this, MoneySumm.Text);
        }

        private void CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            OnCloseRequested?.Invoke(this, EventArgs.Empty);
        }

        private void ConfirmButtonClicked(object sender, RoutedEventArgs e)
        {
            OnOkRequested?.Invoke(this, MoneySumm.Text);
        }
    }
}
