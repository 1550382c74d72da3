using System;
using Cydevel.Core.Features.Login;

namespace Cydevel.Core.Features.Infrastructure
{
    /// <summary>
    /// Converts with the signed-in user's offset from UTC (User.TimeDifference), read at each call
    /// so a reloaded user takes effect at once.
    /// </summary>
    public sealed class TimeConverter : ITimeConverter
    {
        private readonly AccountContext _accountContext;

        public TimeConverter(AccountContext accountContext)
        {
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
        }

        /// <summary>
        /// A value already marked as UTC is returned unchanged.
        /// </summary>
        public DateTime ToUtc(DateTime dateTime)
        {
            if (dateTime.Kind == DateTimeKind.Utc)
            {
                return dateTime;
            }

            return DateTime.SpecifyKind(dateTime - GetOffset(), DateTimeKind.Utc);
        }

        public DateTime ToLocalTime(DateTime dateTime)
        {
            return DateTime.SpecifyKind(dateTime + GetOffset(), DateTimeKind.Unspecified);
        }

        private TimeSpan GetOffset()
        {
            return _accountContext.Account.User?.TimeDifference ?? TimeSpan.Zero;
        }
    }
}
