using System;
using System.Collections.Generic;
using Cydevel.Core.Features.StoreDocuments.Models.Attachments;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Features.StoreDocuments.Models.Post
{
    /// <summary>
    /// A store document being created or edited: kept in the tenant database until it is sent,
    /// and sent to the server as it stands. Its items live in their own table, its attachments
    /// as JSON.
    /// </summary>
    public sealed class StoreDocument
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        [Ignore]
        public List<StoreDocumentAttachment> AttachedFiles { get; set; }

        [JsonIgnore]
        public string AttachedFilesJson
        {
            get => JsonConvert.SerializeObject(AttachedFiles ?? new List<StoreDocumentAttachment>());
            set => AttachedFiles = string.IsNullOrWhiteSpace(value) ? new List<StoreDocumentAttachment>() : JsonConvert.DeserializeObject<List<StoreDocumentAttachment>>(value);
        }

        /// <summary>
        /// Ids of the attachments removed from the document since it was loaded.
        /// </summary>
        [Ignore]
        public List<Guid> DeletedAttachedFiles { get; set; }

        [JsonIgnore]
        public string DeletedAttachedFilesJson
        {
            get => JsonConvert.SerializeObject(DeletedAttachedFiles ?? new List<Guid>());
            set => DeletedAttachedFiles = string.IsNullOrWhiteSpace(value) ? new List<Guid>() : JsonConvert.DeserializeObject<List<Guid>>(value);
        }

        [JsonIgnore]
        public StoreDocumentStatus Status { get; set; }

        public StoreDocumentType Type { get; set; }

        [JsonIgnore]
        public string Number { get; set; }

        /// <summary>
        /// True to apply the document to the stock on sending, false to keep it a draft.
        /// </summary>
        public bool Apply { get; set; }

        public Guid? SourceStoreId { get; set; }

        public Guid? DestinationStoreId { get; set; }

        public string Comment { get; set; }

        public DateTime? AppliedOn { get; set; }

        [Ignore]
        public List<StoreDocumentItem> ItemsList { get; set; }
    }
}
