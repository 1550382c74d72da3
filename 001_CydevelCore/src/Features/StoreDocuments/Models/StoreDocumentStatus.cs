/*
 * Explicit values start at 1 and Creating is -99, so default(StoreDocumentStatus) is 0, which
 * matches no named member.
 */
namespace Cydevel.Core.Features.StoreDocuments.Models
{
    public enum StoreDocumentStatus
    {
        Creating = -99,
        Draft = 1,
        Applied = 2,
        Deleted = 3,
    }
}
