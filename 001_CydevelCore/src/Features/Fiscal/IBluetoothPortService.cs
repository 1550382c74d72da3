using System.Threading.Tasks;

namespace Cydevel.Core.Features.Fiscal
{
    public interface IBluetoothPortService
    {
        // For WPF
        Task<string[][]> GetAvailableDevices();
    }

    /// <summary>
    /// Приоритеты обработчиков срабатывания фискальных сканеров. Обработчик с наивысшим приоритетом сработает первым.
    /// </summary>
    public enum FiscalBarcodeHandlerPriority
    {
        /// <summary>
        /// Порядок вызова обработчиков соответствует порядку подписки на событие.
        /// </summary>
        OrderedBySubscribing,

        PriceList = 1,

        CurrentSalePaymentTab = 2,

        PriceListItem = 3,

        ReferralScreen = 4,

        IssueBonusCard = 5,

        IssueBonusCardReferrer = 6,

        Stocktaking = 7,

        StocktakingItem = 8,

        RefundScreen = 9,

        /// <summary>
        /// MarkingCodeScanning = 10 is the highest value and so fires first among the listed
        /// handlers.
        /// </summary>
        MarkingCodeScanning = 10
    }
}
