/*
 * Backs the store-document editing screen: after Init stores the document id, StartCommand loads
 * the document being edited and subscribes to document, department and price-list-view changes,
 * and StopCommand ends them. Change events for other documents are ignored. Local changes replace
 * the cached document, and the title is refreshed from it. Remote completion of editing, local
 * cancellation or a department switch set IsClosed. The title, the stocktake check visibility and
 * the price list width follow the device layout and are recomputed on start and on every
 * orientation change.
 */
using System;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.StoreDocuments.Services;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Core.Features.StoreDocuments.Models.Post;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Database.ApplicationDatabase;

namespace Cydevel.Core.Features.StoreDocuments.ViewModels
{
    public sealed class EditStoreDocumentScreenViewModel : NotifyObject
    {
        private readonly IAppDeviceService _appDeviceService;
        private readonly IStoreDocumentService _storeDocumentService;
        private readonly IUserService _userService;

        private bool _isStocktakeCheckVisible;
        private string _title;
        private bool _isClosed;
        private TabletModePriceListAreaWidth _priceListAreaWidth;
        /// <summary>
        /// Set by Init. It filters incoming change events and selects which editing document
        /// StartCommand loads, so Init has to run before StartCommand.
        /// </summary>
        private Guid _storeDocumentId;

        /// <summary>
        /// Holds the subscriptions made in StartCommand, so that StopCommand can end them all with
        /// one Dispose.
        /// </summary>
        private readonly Disposable _startCommandDisposable = new Disposable();
        /// <summary>
        /// Loaded in StartCommand and replaced by each local change event for this document.
        /// UpdateTitle reads it, so the title can only be computed after StartCommand has loaded
        /// it.
        /// </summary>
        private Models.Post.StoreDocument _storeDocument;
        private readonly ICydevelFiscalService _cydevelFiscalService;

        public EditStoreDocumentScreenViewModel(IAppDeviceService appDeviceService,
            IStoreDocumentService storeDocumentService,
            IUserService userService,
            ICydevelFiscalService cydevelFiscalService)
        {
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
            _storeDocumentService = storeDocumentService ?? throw new ArgumentNullException(nameof(storeDocumentService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));

        }

        public bool IsStocktakeCheckVisible
        {
            get => _isStocktakeCheckVisible;
            set => this.Set(ref _isStocktakeCheckVisible, value);
        }

        public bool IsTablet => _appDeviceService.IsTablet;

        public string Title
        {
            get => _title;
            set => this.Set(ref _title, value);
        }

        /// <summary>
        /// Becomes true when editing completes remotely, when local editing is canceled, or when
        /// the current department changes. Nothing in this class sets it back to false.
        /// </summary>
        public bool IsClosed
        {
            get => _isClosed;
            private set => this.Set(ref _isClosed, value);
        }

        public TabletModePriceListAreaWidth PriceListAreaWidth
        {
            get => _priceListAreaWidth;
            set => this.Set(ref _priceListAreaWidth, value);
        }

        public bool LeftHandedMode => _userService.ApplicationSettings.LeftHandedMode;

        /// <summary>
        /// The price list area is shown only in split-screen landscape mode; in every other layout
        /// it is Full.
        /// </summary>
        private void ApplyPriceListView() => PriceListAreaWidth = _appDeviceService.IsSplitScreenMode && _appDeviceService.IsLandscapeOrientation
            ? (TabletModePriceListAreaWidth)_userService.ApplicationSettings.PriceListAreaWidth
            : TabletModePriceListAreaWidth.Full;

        public void Init(Guid storeDocumentId)
        {
            _storeDocumentId = storeDocumentId;
        }


        public void StartCommand()
        {
            _storeDocumentService.StoreDocumentChanged
                .Subscribe(e =>
                {
                    // Events for other document ids return here, before the cached document or
                    // IsClosed can be touched.
                    if (_storeDocumentId != e.DocumentId)
                        return;
                    // Only local events carry a document. Remote events leave the cached copy as
                    // it is, but they still reach the switch below.
                    if (e is StoreDocumentChangedArgs.LocalDocumentChanged localDocumentChanged)
                    {
                        _storeDocument = localDocumentChanged.Document;
                    }
                    // A completing or canceling event closes the screen without refreshing the
                    // title. Every other event for this document rebuilds the title, for example
                    // to pick up a new item count.
                    switch (e)
                    {
                        case StoreDocumentChangedArgs.RemoteDocumentChanged.EditingCompleted _:
                        case StoreDocumentChangedArgs.LocalDocumentChanged.EditingCanceled _:
                            IsClosed = true;
                            break;
                        default:
                            UpdateTitle();
                            break;
                    }
                }).AttachTo(_startCommandDisposable);
            // The subscription above is made before this load.
            _storeDocument = _storeDocumentService.GetEditingStoreDocument(_storeDocumentId);
            // This is a plain .NET event rather than a disposable subscription, so StopCommand
            // must remove the handler explicitly.
            _userService.CurrentDepartmentChanged += UserServiceOnCurrentDepartmentChanged;
            _userService.PhoneModePriceListViewChanged.Subscribe(UserServiceOnPriceListViewChanged)
                .AttachTo(_startCommandDisposable);
            _userService.TabletModePriceListViewChanged.Subscribe(UserServiceOnPriceListViewChanged)
                .AttachTo(_startCommandDisposable);
            // These three calls need the document loaded at the previous step, because UpdateTitle
            // dereferences it.
            UpdateCheckVisibility();
            UpdateTitle();
            ApplyPriceListView();

        }

        /// <summary>
        /// Both the phone-mode and tablet-mode view-changed streams land here. The argument is
        /// ignored and the width is simply recomputed from the current settings and layout.
        /// </summary>
        private void UserServiceOnPriceListViewChanged(object a) => ApplyPriceListView();

        private void UserServiceOnCurrentDepartmentChanged(object sender, AccountContext e)
        {
            IsClosed = true;
        }


        public void StopCommand()
        {
            _startCommandDisposable.Dispose();
            // Disposing the container does not detach the department handler, so it is removed
            // separately here.
            _userService.CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;
        }

        public void UsbScannerInputCommand(string barcode)
        {
            _cydevelFiscalService.USBScannerInput(barcode);
        }

        public void ScreenOrientationChangedCommand()
        {
            UpdateTitle();
            UpdateCheckVisibility();
            ApplyPriceListView();
        }

        private void UpdateTitle()
        {
            // Outside split screen the title is just the type name, or "" when that is null. In
            // split screen the item count is appended: a type name with 12 items gives "{name} -
            // 12 {sku label}".
            Title = _appDeviceService.IsSplitScreenMode == false
                ? _storeDocument.Type.GetTypeName() ?? ""
                : $"{_storeDocument.Type.GetTypeName()} - {_storeDocument.ItemsList.Count} {CommonResources.common_sku}";
        }

        private void UpdateCheckVisibility()
        {
            // The stocktake check is shown exactly when the device is in split-screen mode.
            IsStocktakeCheckVisible = _appDeviceService.IsSplitScreenMode;
        }
    }
}
