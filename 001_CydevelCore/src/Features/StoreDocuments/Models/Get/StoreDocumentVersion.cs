/*
 * One edit entry of a store document: snapshot, editor and edit time. GetLocalEditDatetime
 * converts the edit time to local time through the supplied converter.
 */
using System;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Core.Features.StoreDocuments.Models.Get
{
    public sealed class StoreDocumentVersion
    {
        public Guid? SnapshotId { get; set; }
        public string EditedBy { get; set; }
        public DateTime EditedDate { get; set; }
        public DateTime GetLocalEditDatetime(ITimeConverter timeConverter)
        {
            return timeConverter.ToLocalTime(EditedDate);
        }
    }
}
