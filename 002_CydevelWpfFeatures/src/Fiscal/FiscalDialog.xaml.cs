/*
 * Shows a cash-in or cash-out amount dialog whose behaviour is chosen by the tag string passed to
 * the constructor, which must equal one of the two private tag constants or construction fails in
 * ApplyLocalization. The tag picks the title and confirm caption, and on cancel, confirm or Enter
 * it picks which IFiscalDialogListener method is called. Typed text is filtered in
 * PaySumOnPreviewTextChanged, and confirmation parses the field as a decimal, treating an empty
 * field as zero.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Helpers.PreviewTextBox;


namespace Cydevel.Wpf.Features.Fiscal
{
    /// <summary>
    /// User control with dialog
    /// </summary>
    public partial class FiscalDialog
    {
        /// <summary>
        /// Implemented by the owner; for a given dialog only the income pair or only the outcome
        /// pair of methods is ever called, as fixed by its tag.
        /// </summary>
        public interface IFiscalDialogListener
        {
            void OnIncomeConfirmButtonClicked(FiscalDialog dialog, decimal income);
            void OnOutcomeConfirmButtonClicked(FiscalDialog dialog, decimal outcome);
            void OnIcomeCancelButtonClicked(FiscalDialog dialog);
            void OnOutcomeCancelButtonClicked(FiscalDialog dialog);
        }

        /// <summary>
        /// Tags are compared by string value in every switch, so callers must pass exactly these
        /// strings.
        /// </summary>
        private const string _outcomeDialogTag = "_outcomeDialogTag";
        private const string _incomeDialogTag = "_incomeDialogTag";

        private readonly string _dialogTag;
        private readonly IFiscalDialogListener _listener;


        public FiscalDialog(string dialogTag, IFiscalDialogListener listener, bool softKeyboardOn)
        {
            _dialogTag = dialogTag;
            // Every handler calls _listener without a null check, so a listener is required.
            _listener = listener;
            InitializeComponent();
            ApplyLocalization();
            if (softKeyboardOn)
            {
                PaySum.AreaGrid = KeyboardGrid;
                PaySum.NeedHandleLostFocus = false;
            }
        }

        private void ApplyLocalization()
        {
            switch (_dialogTag)
            {
                case _outcomeDialogTag:
                    PayDialogTitle.Text = FiscalResources.CashOutcomeDialogTitle;
                    ConfirmButton.Content = FiscalResources.CashOutcomeDialogConfirmButton;
                    break;
                case _incomeDialogTag:
                    PayDialogTitle.Text = FiscalResources.CashIncomeDialogTitle;
                    ConfirmButton.Content = FiscalResources.CashIncomeDialogConfirmButton;
                    break;
                // Any other tag throws here, which happens inside the constructor.
                default: throw new ArgumentOutOfRangeException(nameof(_dialogTag));
            }

            CancelButton.Content = CommonResources.common_cancel;
        }

        private void CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            switch (_dialogTag)
            {
                case _incomeDialogTag:
                    _listener.OnIcomeCancelButtonClicked(this);
                    break;
                case _outcomeDialogTag:
                    _listener.OnOutcomeCancelButtonClicked(this);
                    break;
                default: throw new ArgumentOutOfRangeException(nameof(_dialogTag));
            }
        }

        private void ConfirmButtonClicked(object sender, RoutedEventArgs e)
        {
            switch (_dialogTag)
            {
                case _incomeDialogTag:
                    // decimal.Parse uses the current culture; empty text becomes "0", while text
                    // it cannot parse throws FormatException.
                    _listener.OnIncomeConfirmButtonClicked(this, decimal.Parse(!string.IsNullOrEmpty(PaySum.Text) ? PaySum.Text : "0"));
                    break;
                case _outcomeDialogTag:
                    _listener.OnOutcomeConfirmButtonClicked(this, decimal.Parse(!string.IsNullOrEmpty(PaySum.Text) ? PaySum.Text : "0"));
                    break;
                default: throw new ArgumentOutOfRangeException(nameof(_dialogTag));
            }
        }


        private void PaySumOnPreviewTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            // A non-breaking space (char 160) as the culture's currency group separator is mapped
            // to an ordinary space before the check below.
            var groupSeparator = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator);
            if (groupSeparator == (char)160) groupSeparator = ' ';

            // Any candidate containing the group separator, such as "1 000" when the separator is
            // a space, is refused before parsing, so amounts are entered without grouping.
            if (e.Text.Contains(groupSeparator.ToString()))
            {
                e.Handled = true;
                return;
            }

            // Otherwise the text is accepted only if ValuesConverter.TryParsePrice succeeds; the
            // parsed value is discarded.
            e.Handled = !ValuesConverter.TryParsePrice(e.Text, out _);
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            // Space is swallowed without returning; the Return branch below cannot match it.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }

            if (e.Key == Key.Return)
            {
                // Return repeats the confirm-button path with the same empty-as-zero parse.
                switch (_dialogTag)
                {
                    case _incomeDialogTag:
                        _listener.OnIncomeConfirmButtonClicked(this, decimal.Parse(!string.IsNullOrEmpty(PaySum.Text) ? PaySum.Text : "0"));
                        break;
                    case _outcomeDialogTag:
                        _listener.OnOutcomeConfirmButtonClicked(this, decimal.Parse(!string.IsNullOrEmpty(PaySum.Text) ? PaySum.Text : "0"));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(_dialogTag));
                }
            }
        }
    }
}
