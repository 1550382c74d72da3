/*
 * Converts DateTime values between UTC and local time.
 */
using System;

namespace Cydevel.Core.Features.Infrastructure
{
    public interface ITimeConverter
    {
        DateTime ToUtc(DateTime dateTime);

        DateTime ToLocalTime(DateTime dateTime);
    }
}
