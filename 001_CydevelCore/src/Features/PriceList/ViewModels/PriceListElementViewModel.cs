/*
 * Common base type for category and product entries shown in price-list collections.
 */
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Features.PriceList.ViewModels
{
	public abstract class PriceListElementViewModel : NotifyObject
	{
	}
}
