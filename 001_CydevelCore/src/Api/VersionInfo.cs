/*
 * Describes the latest and current app versions, each with a version string, optional expiry and
 * platform name.
 */
using System;

namespace Cydevel.Core.Api
{
    public class VersionInfo
    {
        public VersionData Latest { get; set; }

        public VersionData Current { get; set; }
    }

    public class VersionData
    {
        public string Version { get; set; }

        public DateTime? Expires { get; set; }

        public string Platform { get; set; }
    }
}
