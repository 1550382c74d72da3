/*
 * Shows one online order and drives its status changes. Init gives the model the order and
 * refreshes every bound property. Each of the ready, finish and cancel commands asks the view for
 * a confirmation tagged with its own constant. ConfirmDialogResultCommand turns a positive answer
 * into ChangeStatus with the matching service call. ChangeStatus shows a progress bar during the
 * call, then either reports the error or updates the order and asks the view to close.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Database.AccountDatabase.Entities.InternetFranchise;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.InternetFranchise
{
    /// <summary>
    /// One online order: its customer, items and total, and the status changes the outlet makes.
    /// Each change is confirmed first; a done change closes the screen.
    /// </summary>
    public sealed class OrderViewModel : NotifyObject
    {
        /// <summary>
        /// These tags tell ConfirmDialogResultCommand which dialog answered. The error tag matches
        /// none of its cases, so closing the error dialog changes nothing.
        /// </summary>
        private const string _readyDialogTag = "_readyDialogTag";
        private const string _finishDialogTag = "_finishDialogTag";
        private const string _cancelDialogTag = "_cancelDialogTag";
        private const string _errorDialogTag = "_errorDialogTag";

        private readonly IInternetFranchiseOrderService _internetFranchiseOrderService;
        private readonly IPriceList _priceList;
        /// <summary>
        /// Before Init runs, this empty order has empty Items and History arrays, so Items and
        /// Total work without null checks.
        /// </summary>
        private Order _order = new Order();
        private ProgressBarInfo _progressBarInfo;

        public OrderViewModel(IInternetFranchiseOrderService internetFranchiseOrderService, IPriceList priceList)
        {
            _internetFranchiseOrderService = internetFranchiseOrderService ?? throw new ArgumentNullException(nameof(internetFranchiseOrderService));
            _priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
        }

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();

        /// <summary>
        /// Carries true when the order's status was changed.
        /// </summary>
        public ViewRequest<bool> CloseRequested { get; } = new ViewRequest<bool>();

        public Order Order => _order;

        public string Number => _order.Number;

        public string CustomerName => _order.CustomerName;

        public string CustomerPhone => _order.CustomerPhone;

        public string Notes => _order.Notes;

        public string CreationDate => ValuesConverter.GetFormatDateTimeString(_order.CreationDateTime);

        /// <summary>
        /// A paid order shows 0 to pay. For an unpaid order with items 2 × 50 and 1 × 70, Total is
        /// 170, and the text is the resource followed by "170.00" in the current culture.
        /// </summary>
        public string TotalTitle => CommonResources.order_to_pay + " " + ValuesConverter.GetFormatPrice(_order.IsPaid ? 0M : _order.Total);

        public string PaymentTitle => _order.IsOnlinePayment
            ? FromAndroidResources.order_online_payment_true
            : FromAndroidResources.order_online_payment_false;

        /// <summary>
        /// One line for each item: its title, amount and price.
        /// </summary>
        public string[] Items => _order.Items
            .Select(t => $"{_priceList.GetPriceListItemByServerId(t.ProductId)?.Title ?? string.Empty}: {ValuesConverter.GetFormatCount(t.Amount)} x {ValuesConverter.GetFormatPrice(t.Price)}")
            .ToArray();

        /// <summary>
        /// The buttons follow the status: InWork shows ready and cancel, Ready shows finish and
        /// cancel, and Canceled or Done show none.
        /// </summary>
        public bool ReadyButtonVisible => _order.Status == OrderStatus.InWork;

        public bool FinishButtonVisible => _order.Status == OrderStatus.Ready;

        public bool CancelButtonVisible => _order.Status == OrderStatus.InWork || _order.Status == OrderStatus.Ready;

        public ProgressBarInfo ProgressBarInfo
        {
            get => _progressBarInfo;
            // Set raises the change notification that the view uses to show or hide the progress
            // bar.
            private set => Set(ref _progressBarInfo, value);
        }

        public void Init(Order order)
        {
            _order = order ?? throw new ArgumentNullException(nameof(order));
            // An empty property name marks every property as changed, so the view reads Number,
            // Items, the button visibilities and the rest again.
            OnPropertyChanged(string.Empty);
        }

        public void ReadyCommand()
            => ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_readyDialogTag, FromAndroidResources.order_change_status_to_ready,
                null, CommonResources.common_yes_yes, CommonResources.common_no_no));

        public void FinishCommand()
            => ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_finishDialogTag, FromAndroidResources.order_change_status_to_finish,
                null, CommonResources.common_yes_yes, CommonResources.common_no_no));

        public void CancelCommand()
            => ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_cancelDialogTag, FromAndroidResources.order_change_status_to_canceled,
                null, CommonResources.common_yes_yes, CommonResources.common_no_no));

        public async Task ConfirmDialogResultCommand(string tag, ConfirmDialogButton button)
        {
            // Any answer other than Positive leaves the order and its status as they were.
            if (button != ConfirmDialogButton.Positive)
                return;

            switch (tag)
            {
                case _readyDialogTag:
                    // Ready and cancel send only the server id. Finish sends the whole order, so
                    // the Payment set on it goes with the request.
                    await ChangeStatus(() => _internetFranchiseOrderService.MakeIFOrderReady(_order.ServerId), OrderStatus.Ready).ConfigureAwait(false);
                    break;
                case _finishDialogTag:
                    await ChangeStatus(() => _internetFranchiseOrderService.FinishIFOrder(_order), OrderStatus.Done).ConfigureAwait(false);
                    break;
                case _cancelDialogTag:
                    await ChangeStatus(() => _internetFranchiseOrderService.CancelIFOrder(_order.ServerId), OrderStatus.Canceled).ConfigureAwait(false);
                    break;
            }
        }

        public void CloseCommand() => CloseRequested.OnNext(false);

        /// <summary>
        /// The change delegate is called only here, so the progress bar always surrounds the server
        /// call.
        /// </summary>
        private async Task ChangeStatus(Func<Task<Result>> change, OrderStatus newStatus)
        {
            ProgressBarInfo = new ProgressBarInfo(FromAndroidResources.order_change_status);
            Result result;
            try
            {
                result = await change().ConfigureAwait(false);
            }
            finally
            {
                // The progress bar is cleared in finally. If change throws, the bar is hidden and
                // the exception leaves this method without touching the status.
                ProgressBarInfo = null;
            }

            if (result.Failure)
            {
                // The service's error text is shown under the error tag. The order keeps its old
                // status and the screen stays open.
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_errorDialogTag, result.Error));
                return;
            }

            // The status is changed on the same Order instance that Init received, and only after
            // the server succeeded. Any list holding that instance then sees the new status, and
            // the screen closes with true.
            _order.Status = newStatus;
            OnPropertyChanged(string.Empty);
            CloseRequested.OnNext(true);
        }
    }
}
