/*
 * Hosts a discount entry box with a percent button and a currency-amount button, and reports the
 * user's actions through three public callbacks rather than events. The control never reads the
 * entered value itself. The box's preview-text handler and the window-level Enter handler are
 * attached on Loaded and detached on Unloaded, so they exist only while the control is in the
 * visual tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Helpers.PreviewTextBox;

namespace Cydevel.Wpf.Features.Sale
{
    public partial class CheckDiscountControl : UserControl
    {
        public Action OnCloseRequested;
        public Action AbsoluteDiscountClicked;
        public Action PercentDiscountClicked;

        private Window _window;

        /// <summary>
        /// currencySymbol becomes the label of the absolute-discount button. With softKeyboardOn,
        /// the box is given KeyboardGrid as its area and told not to handle lost focus.
        /// </summary>
        public CheckDiscountControl(bool softKeyboardOn, string currencySymbol)
        {
            this.InitializeComponent();

            Title.Text = CommonResources.discount;
            PercentDiscountButton.Content = CommonResources.common_percent_sign;
            AbsoluteDiscountButton.Content = currencySymbol;
            OkButton.Content = CommonResources.common_ok;
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
            if (softKeyboardOn)
            {
                CheckDiscountEditText.AreaGrid = KeyboardGrid;
                CheckDiscountEditText.NeedHandleLostFocus = false;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            CheckDiscountEditText.PreviewTextChanged += OnCheckDiscountTextChanged;

            // The window is looked up on load rather than in the constructor, because the control
            // has no parent window until it joins the tree. A null result skips Enter handling
            // entirely.
            _window = Window.GetWindow(this);
            if (_window == null)
                return;

            _window.KeyDown += HandleKeyDown;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_window != null)
                _window.KeyDown -= HandleKeyDown;
            CheckDiscountEditText.PreviewTextChanged -= OnCheckDiscountTextChanged;
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            // Enter pressed anywhere in the owning window asks to close, not only Enter pressed in
            // the box, exactly as OK does.
            if (e.Key != Key.Return)
                return;

            OnCloseRequested?.Invoke();
        }

        private void OnCheckDiscountTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            // The hint overlays the box only while the proposed text is empty.
            CheckDiscountEditTextHint.Visibility = string.IsNullOrEmpty(e.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OkButtonOnClick(object sender, RoutedEventArgs e)
        {
            OnCloseRequested?.Invoke();
        }

        private void AbsoluteDiscountButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Focus goes back to the box before the callback runs, so typing can continue after a
            // discount type is picked.
            CheckDiscountEditText.Focus();
             AbsoluteDiscountClicked?.Invoke();
        }

        private void PercentDiscountButtonOnClick(object sender, RoutedEventArgs e)
        {
            CheckDiscountEditText.Focus();
            PercentDiscountClicked?.Invoke();
        }
    }
}
