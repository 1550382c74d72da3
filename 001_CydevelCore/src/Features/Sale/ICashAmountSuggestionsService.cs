/*
 * Three nullable decimal cash suggestions and an event for their changes.
 */
using System;

namespace Cydevel.Core.Features.Sale
{
    public interface ICashAmountSuggestionsService
    {
        Tuple<decimal?, decimal?, decimal?> CurrentSuggestions { get; }

        event EventHandler CurrentSuggestionsChanged;
    }
}
