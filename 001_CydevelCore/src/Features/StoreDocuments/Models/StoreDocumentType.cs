/*
 * Store document kinds numbered 1 to 5, so zero matches no named value.
 */
namespace Cydevel.Core.Features.StoreDocuments.Models
{
    public enum StoreDocumentType
    {
        Movement = 1,
        Retrieval = 2,
        Placement = 3,
        Sale = 4,
        Return = 5,
    }
}
