using System;

namespace Cydevel.Core.Features.StoreDocuments.Models.Post
{
    /// <summary>
    /// The server's answer to a sent store document: its id and the number it was given.
    /// </summary>
    public sealed class StoreDocumentPostResponse
    {
        public Guid Id { get; set; }

        public string Number { get; set; }
    }
}
