/*
 * Clears the local price list data and then notifies subscribers. The event starts with an empty
 * handler, so raising it needs no null check; if cleaning throws, the event is not raised.
 */
using System;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.PriceList
{
    internal sealed class LocalBaseCleanerService : ILocalBaseCleanerService
    {
        private readonly IPriceList _priceList;
        public event EventHandler LocalBaseCleaned = (a, b) => { };

        public LocalBaseCleanerService(IPriceList priceList)
        {
            if (priceList == null)
            {
                throw new ArgumentNullException(nameof(priceList));
            }

            _priceList = priceList;
        }

        public async Task CleanLocalBase()
        {
            await _priceList.CleanLocalBaseAsync();
            LocalBaseCleaned(this, EventArgs.Empty);
        }
    }
}
