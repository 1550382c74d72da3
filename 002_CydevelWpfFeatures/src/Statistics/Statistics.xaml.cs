/*
 * Code-behind for a statistics view that shows totals, range labels, legends, progress bars and
 * several plot views for one sales type. The constructor resolves a CommonStatisticsViewModel from
 * the account's resolver and passes it the sales type. On Loaded, the update methods are bound to
 * view model property names, the view model's command is started, and two selectors are linked to
 * each other. Each bound property change copies the view model value onto its controls. On
 * Unloaded, the command stops, the bindings are disposed and the selector handlers are detached.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Statistics;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.Statistics
{
    public partial class Statistics
    {
        // --------------------------------- Fields ---------------------------------

        #region Fields

        private readonly CommonStatisticsViewModel _viewModel;
        /// <summary>
        /// Holds every subscription made in CreatePropertyBinds, so OnUnloaded can release them
        /// with one Dispose call.
        /// </summary>
        private readonly Disposable                _binds = new Disposable();

        #endregion


        // --------------------------------- Constructors ---------------------------------

        #region Constructors

        public Statistics(AccountContext accountContext, SalesType salesType)
        {
            // The view model comes from the resolver of the given account context, not from the
            // DataContext.
            _viewModel = accountContext.Resolver.Resolve<CommonStatisticsViewModel>();
            // The sales type is handed to the view model once, here; later selections pick only
            // the statistic type within it.
            _viewModel.InitCommand(salesType);
            InitializeComponent();
            Loaded   += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #endregion


        // --------------------------------- Event Handlers ---------------------------------

        #region Event Handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Bindings are set up before CreateCommand, so any property change it raises already
            // reaches a control.
            CreatePropertyBinds();
            _viewModel.CreateCommand();
            // Both selectors start at index 0 (Total), the type CreateCommand loads. They are set
            // before the handlers are attached, so this starting selection sends no command to the
            // view model.
            MoneyListBox.SelectedIndex             = 0;
            SaleStatisticTypeCombobox.SelectedIndex = 0;
            MoneyListBox.SelectionChanged          += SaleStatisticTypeForMoneySelected;
            SaleStatisticTypeCombobox.SelectionChanged += SaleStatisticTypeComboboxOnSelectionChanged;
        }

        /// <summary>
        /// Undoes OnLoaded in reverse order: it stops the view model, drops the property bindings
        /// so no more updates reach the controls, and then detaches the selector handlers.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            _viewModel.StopCommand();
            _binds.Dispose();
            MoneyListBox.SelectionChanged          -= SaleStatisticTypeForMoneySelected;
            SaleStatisticTypeCombobox.SelectionChanged -= SaleStatisticTypeComboboxOnSelectionChanged;
        }

        /// <summary>
        /// Both selectors list Total, Refunds, Sales in that order. Index 0 maps to Total, 1 to
        /// Refunds, and anything else to Sales, including -1 when the selection is cleared.
        /// </summary>
        private void SaleStatisticTypeForMoneySelected(object sender, SelectionChangedEventArgs e)
        {
            // The cast needs the sender to be a ListBox; this handler is attached only to
            // MoneyListBox.
            int selectedIndex = ((ListBox)sender).SelectedIndex;
            // The other selector is brought to the same index first; its handler then sends the
            // command, so one choice sends it once.
            if (SaleStatisticTypeCombobox.SelectedIndex != selectedIndex)
            {
                // Example: the user picks Refunds (index 1) in the list box while the combobox
                // shows 0. The combobox is set to 1 and this call returns. The combobox handler
                // then finds both at 1 and sends Refunds.
                SaleStatisticTypeCombobox.SelectedIndex = selectedIndex;
                return;
            }
            // Reached only when both selectors already agree, so the command goes out once per
            // choice.
            _viewModel.SaleStatisticTypeForMoneySelectedCommand(
                selectedIndex == 1 ? SaleStatisticType.Refunds : selectedIndex == 0 ? SaleStatisticType.Total : SaleStatisticType.Sales);
        }

        /// <summary>
        /// Mirrors SaleStatisticTypeForMoneySelected with the roles of the two selectors swapped,
        /// using the same index-to-type mapping.
        /// </summary>
        private void SaleStatisticTypeComboboxOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex = SaleStatisticTypeCombobox.SelectedIndex;
            // Example: the combobox moves to index 2 while the list box is at 0. The list box is
            // set to 2 and this call returns. The list box handler then sees a match and sends
            // Sales.
            if (MoneyListBox.SelectedIndex != selectedIndex)
            {
                MoneyListBox.SelectedIndex = selectedIndex;
                return;
            }
            _viewModel.SaleStatisticTypeForMoneySelectedCommand(
                selectedIndex == 1 ? SaleStatisticType.Refunds : selectedIndex == 0 ? SaleStatisticType.Total : SaleStatisticType.Sales);
        }

        /// <summary>
        /// The cast needs the sender to be an ExplanatoryControl, otherwise it throws. Only its tag
        /// is forwarded, so the view model tells buttons apart by tag.
        /// </summary>
        private void ExplanatoryControl_OnButtonClicked(object sender, EventArgs e)
        {
            _viewModel.ExplanatoryButtonClickedCommand(((Cydevel.Wpf.Helpers.Controls.ExplanatoryControl)sender).ExplanatoryTag);
        }

        #endregion

        /// <summary>
        /// Public entry point that lets the owner ask the view model to reload without reloading
        /// the view.
        /// </summary>
        public void RefreshData()
        {
            _viewModel.ReloadStatistics();
        }

        // --------------------------------- Private Methods ---------------------------------

        #region Private Methods

        private void ViewModelOnStartSyncRequested(object parameter)
        {
        }

        #endregion


        #region Setup Property

        private void UpdateRangeBegin(PropertyChangedEventArgs args)
        {
            // A chained assignment gives the Total, Average, Refunds and Sales panels the same
            // range start text.
            TotalRangeBegin.Text   = AverageRangeBegin.Text = RefundsRangeBegin.Text = SalesRangeBegin.Text = _viewModel.RangeBegin;
        }

        private void UpdateRangeEnd(PropertyChangedEventArgs args)
        {
            // The same chained assignment as UpdateRangeBegin, for the range end text of all four
            // panels.
            TotalRangeEnd.Text   = AverageRangeEnd.Text = RefundsRangeEnd.Text = SalesRangeEnd.Text = _viewModel.RangeEnd;
        }

        private void UpdatePieSlicesPlotModel(PropertyChangedEventArgs args)
        {
            // Each plot update replaces the whole model on its plot view with the view model's
            // current instance.
            PieSlicesPlotView.Model = _viewModel.PieSlicesPlotModel;
        }

        private void UpdateAverageReceiptPlotModel(PropertyChangedEventArgs args)
        {
            AverageReceiptRectanglePlotView.Model = _viewModel.AverageReceiptPlotModel;
        }

        private void UpdateSalesPlotModel(PropertyChangedEventArgs args)
        {
            SalesPlotView.Model = _viewModel.SalesPlotModel;
        }

        private void UpdateRefundsPlotModel(PropertyChangedEventArgs args)
        {
            RefundsPlotView.Model = _viewModel.RefundsPlotModel;
        }

        private void UpdateTotalPlotModel(PropertyChangedEventArgs args)
        {
            TotalPlotView.Model = _viewModel.TotalPlotModel;
        }

        private void UpdateLegendCash(PropertyChangedEventArgs args)
        {
            LegendCash.Text = _viewModel.LegendCashText;
        }

        private void UpdateLegendCashless(PropertyChangedEventArgs args)
        {
            LegendCashless.Text = _viewModel.LegendCashlessText;
        }

        private void UpdateLegendBonus(PropertyChangedEventArgs args)
        {
            LegendBonus.Text = _viewModel.LegendBonusText;
        }

        private void UpdateLegendAdditional(PropertyChangedEventArgs args)
        {
            LegendAdditional.Text = _viewModel.LegendAdditionalText;
        }

        private void UpdateLegendAdditionalVisible(PropertyChangedEventArgs args)
        {
            // Shows the additional-payment legend row only while the view model flags it visible.
            OtherGrid.Visibility = _viewModel.LegendAdditionalVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UpdateLegendTotal(PropertyChangedEventArgs args)
        {
            LegendTotalText.Text = _viewModel.LegendTotalText;
        }

        private void UpdateAverageReceiptGraphVisible(PropertyChangedEventArgs args)
        {
            // The two average-receipt displays swap. With the graph visible, the graph and the
            // small total show and the big total is collapsed. With the graph hidden, only the big
            // total shows.
            AverageReceiptGraphGrid.Visibility  = _viewModel.AverageReceiptGraphVisible ? Visibility.Visible : Visibility.Collapsed;
            AverageReceiptTotal.Visibility      = _viewModel.AverageReceiptGraphVisible ? Visibility.Visible : Visibility.Collapsed;
            AverageReceiptTotalBig.Visibility   = _viewModel.AverageReceiptGraphVisible ? Visibility.Collapsed : Visibility.Visible;
        }

        private void UpdateAverageReceiptTotalBig(PropertyChangedEventArgs args)
        {
            // AverageReceiptTotal is bound twice, here and in UpdateAverageReceiptTotal, so a
            // single change refreshes both the big and the small text.
            AverageReceiptTotalBig.Text = _viewModel.AverageReceiptTotal;
        }

        private void UpdateExplanatoryInfo(PropertyChangedEventArgs args)
        {
            // A null ExplanatoryInfo collapses the control. Otherwise every field of the info,
            // including the tag later returned on button click, is passed to Show.
            if (_viewModel.ExplanatoryInfo == null)
            {
                ExplanatoryControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                ExplanatoryControl.Show(_viewModel.ExplanatoryInfo.Title,
                                        _viewModel.ExplanatoryInfo.Description,
                                        _viewModel.ExplanatoryInfo.ButtonText,
                                        _viewModel.ExplanatoryInfo.ButtonAction,
                                        _viewModel.ExplanatoryInfo.Tag, _viewModel.ExplanatoryInfo.MessageType);
            }
        }

        private void UpdateProgressBar(PropertyChangedEventArgs args)
        {
            // A null ProgressBarInfo hides the bar and clears its description to an empty string,
            // so no stale text remains for the next time it is shown.
            ProgressBarControl.Visibility            = _viewModel.ProgressBarInfo == null ? Visibility.Collapsed : Visibility.Visible;
            ProgressBarControl.Description           = _viewModel.ProgressBarInfo == null ? "" : _viewModel.ProgressBarInfo.Text;
        }

        private void UpdatePaymentTypesProgressBar(PropertyChangedEventArgs args)
        {
            // The pie-chart progress bar follows PaymentTypesProgressBarInfo, set while the pie
            // chart of a newly chosen Total/Refunds/Sales type loads.
            PaymentTypesProgressBarControl.Visibility = _viewModel.PaymentTypesProgressBarInfo == null ? Visibility.Collapsed : Visibility.Visible;
            // As in UpdateProgressBar, the description is reset to an empty string when the info
            // is null.
            PaymentTypesProgressBarControl.Description = _viewModel.PaymentTypesProgressBarInfo == null ? "" : _viewModel.PaymentTypesProgressBarInfo.Text;
        }

        private void UpdateSalesTotal(PropertyChangedEventArgs args)
        {
            // The Sales, Refunds, Total and Average total texts each copy one view model string
            // property.
            SalesTotal.Text = _viewModel.SalesTotal;
        }

        private void UpdateRefundsTotal(PropertyChangedEventArgs args)
        {
            RefundsTotal.Text = _viewModel.RefundsTotal;
        }

        private void UpdateTotalTotal(PropertyChangedEventArgs args)
        {
            TotalTotal.Text = _viewModel.TotalTotal;
        }

        private void UpdateAverageReceiptTotal(PropertyChangedEventArgs args)
        {
            AverageReceiptTotal.Text = _viewModel.AverageReceiptTotal;
        }
        #endregion

        private void CreatePropertyBinds()
        {
            // Each ReadOnlyProperty pairs a view model property name with the method that runs
            // when that property changes, and updates go through Dispatcher.RunOnUiThread. Every
            // registration is added to _binds. AverageReceiptTotal appears twice because two
            // controls show it.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.RangeBegin), UpdateRangeBegin)
                .ReadOnlyProperty(nameof(_viewModel.RangeEnd), UpdateRangeEnd)
                .ReadOnlyProperty(nameof(_viewModel.PieSlicesPlotModel), UpdatePieSlicesPlotModel)
                .ReadOnlyProperty(nameof(_viewModel.AverageReceiptPlotModel), UpdateAverageReceiptPlotModel)
                .ReadOnlyProperty(nameof(_viewModel.SalesPlotModel), UpdateSalesPlotModel)
                .ReadOnlyProperty(nameof(_viewModel.RefundsPlotModel), UpdateRefundsPlotModel)
                .ReadOnlyProperty(nameof(_viewModel.TotalPlotModel), UpdateTotalPlotModel)
                .ReadOnlyProperty(nameof(_viewModel.LegendCashText), UpdateLegendCash)
                .ReadOnlyProperty(nameof(_viewModel.LegendCashlessText), UpdateLegendCashless)
                .ReadOnlyProperty(nameof(_viewModel.LegendBonusText), UpdateLegendBonus)
                .ReadOnlyProperty(nameof(_viewModel.LegendAdditionalText), UpdateLegendAdditional)
                .ReadOnlyProperty(nameof(_viewModel.LegendAdditionalVisible), UpdateLegendAdditionalVisible)
                .ReadOnlyProperty(nameof(_viewModel.LegendTotalText), UpdateLegendTotal)
                .ReadOnlyProperty(nameof(_viewModel.AverageReceiptGraphVisible), UpdateAverageReceiptGraphVisible)
                .ReadOnlyProperty(nameof(_viewModel.AverageReceiptTotal), UpdateAverageReceiptTotalBig)
                .ReadOnlyProperty(nameof(_viewModel.ExplanatoryInfo), UpdateExplanatoryInfo)
                .ReadOnlyProperty(nameof(_viewModel.ProgressBarInfo), UpdateProgressBar)
                .ReadOnlyProperty(nameof(_viewModel.PaymentTypesProgressBarInfo), UpdatePaymentTypesProgressBar)
                .ReadOnlyProperty(nameof(_viewModel.SalesTotal), UpdateSalesTotal)
                .ReadOnlyProperty(nameof(_viewModel.RefundsTotal), UpdateRefundsTotal)
                .ReadOnlyProperty(nameof(_viewModel.TotalTotal), UpdateTotalTotal)
                .ReadOnlyProperty(nameof(_viewModel.AverageReceiptTotal), UpdateAverageReceiptTotal)
                .Subscribe(_viewModel.StartSyncRequest, ViewModelOnStartSyncRequested);
        }
    }
}
