/*
 * Lets the user type a custom price, pre-filled with the unit price, and either returns the raw
 * text through CustomPriceControlConfirmed or signals CustomPriceControlCanceled. Input is
 * screened in two places. The key handler marks Space as handled and turns Enter into
 * confirmation. The preview-text handler, attached on Loaded, flags text that holds the culture's
 * group separator or that ValuesConverter cannot parse as a price. Confirmation passes the text
 * unparsed, so the receiver does its own conversion.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Helpers.PreviewTextBox;

namespace Cydevel.Wpf.Features.Sale
{
    public partial class CustomPriceControl
    {
        public Action CustomPriceControlCanceled;
        public Action<string> CustomPriceControlConfirmed;
        private readonly Regex _regexForNumbers = new Regex("[^0-9]+");
        /// <summary>
        /// Shown in the title as the initial price; null shows the no-price text instead.
        /// </summary>
        private readonly decimal? _initialPrice;
        private readonly decimal? _unitPrice;
        private readonly TenantContext _tenantContext;

        public CustomPriceControl(decimal? initialPrice, decimal? unitPrice, bool initialPricePerUnitVisible, bool softKeyboardOn, TenantContext tenantContext)
        {
            this.InitializeComponent();
            _initialPrice = initialPrice;
            _unitPrice = unitPrice;
            _tenantContext = tenantContext;

            Loaded += OnLoaded;
            
            CustomPriceTitle.Visibility = initialPricePerUnitVisible ? Visibility.Visible : Visibility.Collapsed;

            if (softKeyboardOn)
            {
                CustomPrice.AreaGrid = KeyboardGrid;
                CustomPrice.NeedHandleLostFocus = false;
            }
            
            // This runs after the fields are set because the title reads _initialPrice and
            // _tenantContext.
            ApplyLocalization();

            // The box starts with the current unit price, ready to be typed over.
            if (_unitPrice != null)
            {
                CustomPrice.Text = _unitPrice.Value.GetFormatPrice(true);
                // The handler that keeps the hint in sync is attached only on Loaded, so the hint
                // must be hidden here for the pre-filled text.
                CustomPriceHint.Visibility = Visibility.Collapsed;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            CustomPrice.PreviewTextChanged += OnCustomPriceTextChanged;
        }

        private void OnCustomPriceTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            // The separator is read on every change, so the culture current at typing time
            // applies.
            var thousandSeparator = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator);
            // Cultures that group digits with a non-breaking space are matched against a plain
            // space, the character produced by a keyboard.
            if (thousandSeparator == 160) // non-breaking space (nbsp)
                thousandSeparator = ' '; // regular space

            // Text containing a group separator is flagged before any parsing. For example, with
            // ',' as the separator, '1,000' stops here and the hint is left as it was.
            if (e.Text.Contains(thousandSeparator.ToString()))
            {
                e.Handled = true;
                return;
            }

            // The hint follows the new text even when the parse below then flags that text.
            if (!string.IsNullOrEmpty(e.Text))
                CustomPriceHint.Visibility = Visibility.Collapsed;
            else
                CustomPriceHint.Visibility = Visibility.Visible;

            // Handled is true exactly when TryParsePrice fails; the parsed value itself is
            // discarded.
            e.Handled = !ValuesConverter.TryParsePrice(e.Text, out _);
        }

        private void ApplyLocalization()
        {
            CustomPriceHint.Text = CommonResources.enter_custom_price;
            CustomPriceTitle.Text = $"{CommonResources.initial_price}: {(_initialPrice == null ? CommonResources.common_no_price : ValuesConverter.GetFormatPriceWithCurrency(_initialPrice.Value, _tenantContext.Tenant.GetCurrencySymbol()))}";
            ConfirmButton.Content = CommonResources.common_ok;
            CancelButton.Content = CommonResources.common_cancel;
        }

        private void CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            CustomPriceControlCanceled?.Invoke();
        }

        private void ConfirmButtonClicked(object sender, RoutedEventArgs e)
        {
            CustomPriceControlConfirmed?.Invoke(CustomPrice.Text);
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Space is marked handled. Enter then confirms with the current text, unchecked, the
            // same way the OK button does.
            if (e.Key == Key.Space)
                e.Handled = true;
            if (e.Key != Key.Return)
                return;

            CustomPriceControlConfirmed?.Invoke(CustomPrice.Text);
        }
    }
}
