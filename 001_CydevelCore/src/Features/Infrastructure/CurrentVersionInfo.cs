using System;

namespace Cydevel.Core.Features.Infrastructure
{
    /// <summary>
    /// What the update check found for the running version. Expires and DaysToExpires are set only
    /// when Status is Expires.
    /// </summary>
    public sealed class CurrentVersionInfo
    {
        public enum VersionStatus
        {
            None,
            Expires,
            UpdateNeeded
        }

        public VersionStatus Status { get; set; }

        public DateTime Expires { get; set; }

        public int DaysToExpires { get; set; }
    }
}
