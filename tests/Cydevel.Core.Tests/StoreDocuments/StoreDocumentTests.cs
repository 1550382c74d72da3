/*
 * Tests store documents end to end: creating a placement from the list, editing it on the edit
 * tabs, then saving, applying, deleting, filtering and retrying after a failed upload.
 * CreatePlacement plays the view's part by picking the placement type when asked and opening the
 * edit hub on the id the list hands back. The edit-side view models work on an editing copy that
 * IStoreDocumentService holds under the document's id. What reached the server is read back with
 * GetStoreDocument or through the filtered list in Listed, and waiting uses the Until from
 * StocktakeTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Features.StoreDocuments.Models;
using Cydevel.Core.Features.StoreDocuments.Services;
using Cydevel.Core.Features.StoreDocuments.ViewModels;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Core.Tests.Sale;
using Xunit;
using static Cydevel.Core.Tests.Stocktake.StocktakeTests;

namespace Cydevel.Core.Tests.StoreDocuments
{
    public class StoreDocumentTests
    {
        private const string MilkBarcode = "4600000000024";

        /// <summary>Starts a placement from the list and opens its edit screen, as the list's requests ask the view to.</summary>
        private static async Task<(Guid Id, StoreDocumentEditTabHubViewModel Hub)> CreatePlacement(SignedInProgram program)
        {
            var list = program.AccountResolver.Resolve<StoreDocumentListViewModel>();
            Guid? id = null;
            // The type dialog is answered with Placement at once, as a user would choose it.
            list.DocumentCreatingTypeDialogRequested.Subscribe(_ => list.CreatingDocumentTypeSelectedCommand(StoreDocumentType.Placement));
            list.StartCreateDocumentWithTypeRequested.Subscribe(d => id = d);
            list.CreateDocumentButtonClickedCommand();
            // The new document's id arrives through StartCreateDocumentWithTypeRequested, possibly
            // after the click has returned, hence the wait.
            await Until(() => id.HasValue);

            var hub = program.AccountResolver.Resolve<StoreDocumentEditTabHubViewModel>();
            // The hub is initialised on that id, then created and then started, in the order a
            // view would call them.
            hub.InitCommand(id.Value);
            hub.CreateCommand();
            hub.StartCommand();
            return (id.Value, hub);
        }

        private static async Task<List<Cydevel.Core.Features.StoreDocuments.Models.Get.StoreDocumentGet>> Listed(SignedInProgram program, int type, int status)
        {
            var list = program.AccountResolver.Resolve<StoreDocumentListViewModel>();
            list.CreateCommand(true);
            // The filter has two selections of one value each: the first is the document type and
            // the second is the status.
            await list.FilteringSelected(new List<List<int>> { new List<int> { type }, new List<int> { status } });
            await Until(() => list.ProgressBar == null);
            // The list is returned as a copy after the progress bar clears, so later list changes
            // do not alter it.
            return list.StoreDocuments.ToList();
        }

        [Fact]
        public async Task PlacementIsCreatedEditedSavedFilteredAndApplied()
        {
            using (var program = await SignInAndSync())
            {
                var (id, hub) = await CreatePlacement(program);
                var screen = program.AccountResolver.Resolve<EditStoreDocumentScreenViewModel>();
                screen.Init(id);
                screen.StartCommand();
                var priceList = program.AccountResolver.Resolve<StoreDocumentPriceListViewModel>();
                priceList.Init(new ProgramSearcher(), id);
                priceList.StartCommand();
                // Each product picked opens the line screen, where it is added with amount 3 at 50
                // each, so the line total is 3 × 50 = 150.
                priceList.ShowItemRequested.Subscribe(a =>
                {
                    var item = program.AccountResolver.Resolve<StoreDocumentItemViewModel>();
                    item.Init(StoreDocumentItemViewModel.Mode.Adding, id, a.ProductServerId, a.Amount, null);
                    item.AmountChangedCommand(3);
                    item.PriceChangedCommand(50);
                    item.ConfirmButtonClickedCommand();
                    priceList.ItemClosedCommand();
                });
                // Scanning milk on the edit screen picks the product for the price list's handler
                // above.
                screen.UsbScannerInputCommand(MilkBarcode);

                var description = program.AccountResolver.Resolve<StoreDocumentEditDescriptionViewModel>();
                description.Init(id);
                description.CommentEnteredCommand("From the supplier");
                var files = program.AccountResolver.Resolve<StoreDocumentEditAttachedFilesViewModel>();
                files.Init(id);
                files.StartCommand();
                var invoice = Path.Combine(program.Root.Folder, "invoice.txt");
                // The file is written first because the upload reads it from this path.
                File.WriteAllText(invoice, "invoice 7");
                files.SelectFilesResultCommand(new[] { ("invoice.txt", invoice) });

                var closed = false;
                hub.CloseRequested.Subscribe(_ => closed = true);
                // TotalAmount counts lines, not units, so one line of 3 milk gives "1".
                Assert.Equal("1", hub.TotalAmount);
                // Saving closes both the hub and the edit screen, which the wait below checks.
                hub.SaveButtonClickedCommand();
                await Until(() => closed && screen.IsClosed);
                files.StopCommand();
                priceList.StopCommand();
                screen.StopCommand();
                hub.StopCommand();

                var saved = await program.AccountResolver.Resolve<IStoreDocumentService>().GetStoreDocument(id);
                Assert.True(saved.Success, saved.Error);
                // Saved without being applied, the document stays a draft and keeps its comment,
                // line and attachment.
                Assert.Equal(StoreDocumentStatus.Draft, saved.Value.Document.Status);
                Assert.Equal("From the supplier", saved.Value.Document.Comment);
                var line = saved.Value.Items.Single();
                Assert.Equal((3m, 50m, 150m), (line.Amount, line.PricePerUnit, line.Total));
                Assert.Equal("invoice.txt", saved.Value.Attachments.Single().Title);
                // The type and status filters each narrow the list: placement plus draft finds the
                // document, while retrieval of any status finds nothing.
                Assert.Equal(id, (await Listed(program, (int)DocumentTypeFilteringMode.Placement, (int)DocumentStatusFilteringMode.Draft)).Single().Id);
                Assert.Empty(await Listed(program, (int)DocumentTypeFilteringMode.Retrieval, (int)DocumentStatusFilteringMode.All));

                var info = program.AccountResolver.Resolve<StoreDocumentInfoTabHubViewModel>();
                Guid? editId = null;
                info.EditDocumentDialogRequested.Subscribe(e => editId = e);
                info.InitCommand(id);
                info.StartCommand();
                var document = program.AccountResolver.Resolve<StoreDocumentDescriptionViewModel>();
                document.Init(id);
                document.StartCommand();
                // The draft status text shows that the description has loaded; the edit button,
                // awaited next, is visible while the document is a draft.
                await Until(() => document.StatusText == CommonResources.document_draft);
                document.StopCommand();
                await Until(() => info.EditDocumentButtonVisible);
                // Asking to edit raises EditDocumentDialogRequested with the id the edit hub is
                // then opened on.
                info.EditDocumentCommand();
                await Until(() => editId.HasValue);
                var edit = program.AccountResolver.Resolve<StoreDocumentEditTabHubViewModel>();
                edit.InitCommand(editId.Value);
                edit.CreateCommand();
                closed = false;
                edit.CloseRequested.Subscribe(_ => closed = true);
                // Applying from the edit hub closes it, and the info hub then hides its edit
                // button for the applied document.
                edit.ApplyButtonClickedCommand();
                await Until(() => closed);
                await Until(() => !info.EditDocumentButtonVisible);
                info.StopCommand();

                Assert.Equal(id, (await Listed(program, (int)DocumentTypeFilteringMode.All, (int)DocumentStatusFilteringMode.Applied)).Single().Id);
            }
        }

        /// <summary>A document with no items is neither saved nor applied: the screen says so and stays open.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task DocumentWithoutItemsIsRefused(bool apply)
        {
            using (var program = await SignInAndSync())
            {
                var (id, hub) = await CreatePlacement(program);
                string said = null;
                var closed = false;
                hub.ConfirmDialogRequested.Subscribe(a => said = a.Message);
                hub.CloseRequested.Subscribe(_ => closed = true);

                // Both save and apply check for items first. The refusal comes back through
                // ConfirmDialogRequested during the call, so no wait is needed.
                if (apply) hub.ApplyButtonClickedCommand();
                else hub.SaveButtonClickedCommand();

                Assert.Equal(Cydevel.Core.Resources.Strings.CommonResources.document_no_items_error, said);
                Assert.False(closed);
                // Nothing reached the server, so fetching the document fails.
                Assert.True((await program.AccountResolver.Resolve<IStoreDocumentService>().GetStoreDocument(id)).Failure);
            }
        }

        /// <summary>
        /// A deleted document stays deleted: applying it again is refused, the edit screen offers a
        /// retry and keeps the local copy.
        /// </summary>
        [Fact]
        public async Task DeletedDocumentCannotBeApplied()
        {
            using (var program = await SignInAndSync())
            {
                var service = program.AccountResolver.Resolve<IStoreDocumentService>();
                var (id, hub) = await CreatePlacement(program);
                var item = program.AccountResolver.Resolve<StoreDocumentItemViewModel>();
                // One milk line with amount 2 is enough for the apply to go through.
                item.Init(StoreDocumentItemViewModel.Mode.Adding, id, SaleTests.Milk, 2, null);
                item.ConfirmButtonClickedCommand();
                var applied = false;
                hub.CloseRequested.Subscribe(_ => applied = true);
                hub.ApplyButtonClickedCommand();
                await Until(() => applied);
                hub.StopCommand();

                var edit = program.AccountResolver.Resolve<StoreDocumentEditTabHubViewModel>();
                // EditStoreDocument makes an editing copy of the server's document, and the copy's
                // Id opens the edit hub.
                edit.InitCommand(service.EditStoreDocument((await service.GetStoreDocument(id)).Value).Id);
                edit.CreateCommand();
                var deleted = false;
                edit.CloseRequested.Subscribe(_ => deleted = true);
                edit.DeleteButtonClickedCommand();
                await Until(() => deleted);
                // Deleting closes the hub and leaves the document on the server marked Deleted.
                Assert.Equal(StoreDocumentStatus.Deleted, (await service.GetStoreDocument(id)).Value.Document.Status);

                var again = program.AccountResolver.Resolve<StoreDocumentEditTabHubViewModel>();
                again.InitCommand(service.EditStoreDocument((await service.GetStoreDocument(id)).Value).Id);
                again.CreateCommand();
                var closed = false;
                again.CloseRequested.Subscribe(_ => closed = true);
                ConfirmDialogRequestedArgs refused = null;
                again.ConfirmDialogRequested.Subscribe(a => refused = a);
                again.ApplyButtonClickedCommand();
                // The wait needs both the refusal and an empty progress bar, so the apply attempt
                // has fully finished.
                await Until(() => refused != null && again.ProgressBar.HasNoValue);

                // The dialog offers a positive button to retry. The hub stays open, the editing
                // copy is kept and the server still shows the document as Deleted.
                Assert.NotNull(refused.PositiveButtonLabel);
                Assert.False(closed);
                Assert.NotNull(service.GetEditingStoreDocument(id));
                Assert.Equal(StoreDocumentStatus.Deleted, (await service.GetStoreDocument(id)).Value.Document.Status);
            }
        }

        /// <summary>
        /// A save or apply that fails on an upload keeps the document for a retry: a new document
        /// is a draft from then on, and a file already deleted on the server is not deleted again.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task RetryAfterFailedUploadSucceeds(bool apply)
        {
            using (var program = await SignInAndSync())
            {
                var service = program.AccountResolver.Resolve<IStoreDocumentService>();
                var (id, hub) = await CreatePlacement(program);
                // The hub is stopped here; the line and the file are then added through the item
                // screen and the service directly.
                hub.StopCommand();
                var item = program.AccountResolver.Resolve<StoreDocumentItemViewModel>();
                item.Init(StoreDocumentItemViewModel.Mode.Adding, id, SaleTests.Milk, 2, null);
                item.ConfirmButtonClickedCommand();
                var invoice = Path.Combine(program.Root.Folder, "invoice.txt");
                // The path is attached before any file exists on disk, so the upload in the first
                // save fails.
                service.AttachFilesToEditingStoreDocument(service.GetEditingStoreDocument(id), new[] { ("invoice.txt", invoice) });

                Assert.True((await service.SaveStoreDocument(service.GetEditingStoreDocument(id))).Failure);
                // The failed save keeps the editing copy, now marked Draft, and that copy is what
                // a retry sends.
                Assert.Equal(StoreDocumentStatus.Draft, service.GetEditingStoreDocument(id).Status);
                // Writing the file lets the same editing copy be saved again.
                File.WriteAllText(invoice, "invoice 7");
                var saved = await service.SaveStoreDocument(service.GetEditingStoreDocument(id));
                Assert.True(saved.Success, saved.Error);

                // Reopening the saved document gives a draft with invoice.txt attached.
                var draft = service.GetEditingStoreDocument(service.EditStoreDocument((await service.GetStoreDocument(id)).Value).Id);
                service.RemoveFileFromEditingStoreDocument(draft, draft.AttachedFiles.Single().Id);
                var scan = Path.Combine(program.Root.Folder, "scan.txt");
                // invoice.txt is removed and scan.txt is attached, again before it exists, so the
                // next send fails on the upload.
                service.AttachFilesToEditingStoreDocument(draft, new[] { ("scan.txt", scan) });
                // Saves or applies, depending on the case, and each time sends the current editing
                // copy.
                Task<Result> Send() => apply
                    ? service.ApplyStoreDocument(service.GetEditingStoreDocument(id))
                    : service.SaveStoreDocument(service.GetEditingStoreDocument(id));

                Assert.True((await Send()).Failure);
                File.WriteAllText(scan, "scan 7");
                var retried = await Send();
                Assert.True(retried.Success, retried.Error);
                // After the retry only scan.txt is attached, so both the removal of invoice.txt
                // and the upload took effect.
                Assert.Equal("scan.txt", (await service.GetStoreDocument(id)).Value.Attachments.Single().Title);
            }
        }

        /// <summary>Deleting from the screen of a line no longer in the document only closes the screen.</summary>
        [Fact]
        public async Task DeletingMissingLineClosesTheScreen()
        {
            using (var program = await SignInAndSync())
            {
                var (id, _) = await CreatePlacement(program);
                var item = program.AccountResolver.Resolve<StoreDocumentItemViewModel>();
                // Opens Editing mode on a random line id; the document has no lines at all.
                item.Init(StoreDocumentItemViewModel.Mode.Editing, id, SaleTests.Milk, 2, Guid.NewGuid());

                // In Editing mode this button deletes the line, and with no such line it only
                // closes the screen.
                item.CancelButtonClickedCommand();

                Assert.True(item.IsClosed);
                Assert.Empty(program.AccountResolver.Resolve<IStoreDocumentService>().GetEditingStoreDocument(id).ItemsList);
            }
        }

        /// <summary>
        /// The description offers every store, starting at the document's own, and the store chosen
        /// is the one written to the document.
        /// </summary>
        [Fact]
        public async Task DescriptionOffersEveryStoreAndWritesTheChosenOne()
        {
            using (var program = await SignInAndSync())
            {
                var (id, _) = await CreatePlacement(program);
                var user = program.AccountResolver.Resolve<IUserService>();
                var description = program.AccountResolver.Resolve<StoreDocumentEditDescriptionViewModel>();
                description.Init(id);

                // The expected choices are every department's title in order, followed by the
                // reserve store.
                var stores = user.Departments.Select(d => d.Title).Append(CommonResources.stocktake_reserve).ToArray();
                Assert.Equal(stores, description.Departments);
                // The initial selection is an index into Departments that points at the current
                // department.
                Assert.Equal(user.CurrentDepartment.Title, description.Departments[description.SelectedDestinationDepartment]);

                // Index 1 is the second department, which must exist for this check. The editing
                // copy's destination store becomes that department's StoreId.
                description.SelectedDestinationDepartment = 1;
                Assert.Equal(user.Departments[1].StoreId, program.AccountResolver.Resolve<IStoreDocumentService>().GetEditingStoreDocument(id).DestinationStoreId);
            }
        }
    }
}
