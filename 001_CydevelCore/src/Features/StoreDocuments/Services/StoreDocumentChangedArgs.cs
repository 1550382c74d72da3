/*
 * Defines a tree of argument types for store document changes, split into changes from a remote
 * source and changes made locally. Private constructors on the abstract levels let only their own
 * nested types derive from them, so handlers can match on a known set of cases. Every case carries
 * a DocumentId, and local cases also hold the document itself.
 */
using System;
using Cydevel.Core.Features.StoreDocuments.Models.Post;

namespace Cydevel.Core.Features.StoreDocuments.Services
{
	public abstract class StoreDocumentChangedArgs
	{
		/// <summary>
		/// Private, so the only types derived directly from this class are the ones nested inside
		/// it.
		/// </summary>
		StoreDocumentChangedArgs()
		{ }

		#region FromRemote
		public abstract class RemoteDocumentChanged : StoreDocumentChangedArgs
		{
			RemoteDocumentChanged()
			{ }

			public sealed class AttachmentsChanged : RemoteDocumentChanged
			{ }

			public abstract class EditingCompleted : RemoteDocumentChanged
			{
				EditingCompleted()
				{ }

				public sealed class StatusApplied : EditingCompleted
				{ }

				public sealed class StatusSaved : EditingCompleted
				{ }

				public sealed class StatusDeleted : EditingCompleted
				{ }
			}
		}
		#endregion

		#region FromLocal
		public abstract class LocalDocumentChanged : StoreDocumentChangedArgs
		{
			StoreDocument _document;
			LocalDocumentChanged()
			{ }

			public StoreDocument Document
			{
				get { return _document; }
				// Setting the document also copies its Id into DocumentId, so value must be
				// non-null.
				set
				{
					_document = value;
					DocumentId = value.Id;
				}
			}

			public sealed class PropertiesChanged : LocalDocumentChanged
			{ }

			public abstract class Created : LocalDocumentChanged
			{
				Created()
				{ }

				public sealed class ForNew : Created
				{ }

				public sealed class ForEdit : Created
				{ }
			}

			public abstract class EditingCanceled : LocalDocumentChanged
			{
				EditingCanceled()
				{ }

				public sealed class Deleted : EditingCanceled
				{ }

				public sealed class Hided : EditingCanceled
				{ }
			}

			public abstract class ItemsChanged : LocalDocumentChanged
			{
				public StoreDocumentItem Item { get; set; }
			}

			public sealed class ItemAdded : ItemsChanged
			{
				public int Index { get; set; }
			}

			public sealed class ItemRemoved : ItemsChanged
			{
				public int Index { get; set; }
			}

			public sealed class ItemReplaced : ItemsChanged
			{
				/// <summary>
				/// Records the item's new and old positions, stored as given without range checks.
				/// </summary>
				public int NewIndex { get; set; }
				public int OldIndex { get; set; }
			}
		}
		#endregion

		public Guid DocumentId { get; set; }
	}
}
