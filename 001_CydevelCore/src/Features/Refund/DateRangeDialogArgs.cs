/*
 * Value struct holding a start and a finish DateTime, set together by the constructor; the struct
 * places no ordering rule on them.
 */
using System;

namespace Cydevel.Core.Features.Refund
{
    public struct DateRangeDialogArgs
    {
        public DateTime StartRange { get; set; }

        public DateTime FinishRange { get; set; }

        public DateRangeDialogArgs(DateTime startRange, DateTime finishRange)
        {
            StartRange = startRange;
            FinishRange = finishRange;
        }
    }
}
