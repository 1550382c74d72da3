/*
 * Maps each store document type to its localized display name.
 */
using Cydevel.Core.Features.StoreDocuments.Models;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.StoreDocuments
{
    public static class StoreDocumentTypeExtensions
    {
        /// <summary>
        /// The name shown for a document type; null for a value the enum does not name.
        /// </summary>
        public static string GetTypeName(this StoreDocumentType type)
        {
            // Each named type returns its own resource string; a value added to the enum but not
            // listed here also falls to default.
            switch (type)
            {
                case StoreDocumentType.Movement:
                    return CommonResources.document_type_movement;
                case StoreDocumentType.Retrieval:
                    return CommonResources.document_type_retrieval;
                case StoreDocumentType.Placement:
                    return CommonResources.document_type_placement;
                case StoreDocumentType.Sale:
                    return CommonResources.document_type_sale;
                case StoreDocumentType.Return:
                    return CommonResources.document_type_return;
                // Callers showing the name must allow for the null returned here.
                default:
                    return null;
            }
        }
    }
}
