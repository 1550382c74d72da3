/*
 * Binds the app's side drawer to whichever account is current. It shows the signed-in user and the
 * avatars of up to three other accounts, the current outlet and its price list, badge counts for
 * unsent, deferred and order items, and which menu section is open. It asks the view to act by
 * raising ViewRequest signals such as dialogs, screen changes and closing the drawer.
 * CreateCommand restores saved state and subscribes to account switches. StartCommand sets up the
 * device's fiscal driver and calls LoadTenant, which attaches handlers to that account's services
 * and fills every property. UnloadTenant detaches them, and an account switch runs unload, then
 * load, then a screen reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.InternetFranchise;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Referral;
using Cydevel.Core.Features.Refund;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Features.Stocktake;
using Cydevel.Core.Features.StoreDocuments.Services;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.User;
using Cydevel.Core.Features.WhatsNew;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Infrastructure
{
	public sealed class DrawerViewModel : NotifyObject
	{
		/// <summary>
		/// Most dependencies are IAccountContextService wrappers, and each use goes through
		/// GetService with an AccountContext, so one wrapper serves whichever account is passed;
		/// the handlers here pass _currentAccountContext.
		/// </summary>
		private readonly IAccountContextService<IPriceList> _priceList;
		private readonly IAccountContextService<IFullSynchronizationService> _fullSynchronizationService;
		private readonly IAccountContextService<IAppCheckUpdateService> _appCheckUpdateService;
		private readonly IAppDeviceService _appDeviceService;
		private readonly IAnalyticsService _analyticsService;
		private readonly Lazy<global::Fiscal.IFiscalService> _fiscalService;
		private readonly IAccountContextService<IStocktakeService> _stocktakeService;
		private readonly IAccountContextService<IUserService> _userService;
		private readonly IAccountContextService<IFullSynchronizationByUserService> _fullSynchronizationByUserService;
		private readonly IAccountContextService<IInternetFranchiseOrderService> _internetFranchiseOrderService;
		private readonly IAccountContextService<IWhatsNewService> _whatsNewService;
		private readonly IAccountService _accountService;
		private readonly ILoginHelper _loginHelper;

		private readonly IAccountContextService<ICydevelFiscalService> _cydevelFiscalService;
		private readonly IAccountContextService<ISaleRegistrationService> _saleRegistrationService;
		private readonly IAccountContextService<IRefundRegistrationService> _refundRegistrationService;
		private readonly IAccountContextService<IReferralService> _referralService;
		private readonly IAccountContextService<ICurrentSaleService> _currentSaleService;
		private readonly IApplicationSettingsService _applicationSettingsService;
		private readonly IAccountContextService<IStoreDocumentService> _storeDocumentservice;
		private readonly IAccountContextService<ITimeConverter> _timeConverter;

		/// <summary>
		/// Only written by RestoreCurrentCydevelScreenCommand.
		/// </summary>
		private CydevelScreenId _currentCydevelScreen;
		private bool _secondScreenVisible;
		private string _secondScreenTitle;
		private bool _leftDrawerShown;

		private bool _secondUserVisible;
		private bool _thirdUserVisible;
		private string _userName;
		private string _userAvatar;
		private string _currentTradePoint;
		private string _secondUserAvatar;
		private string _thirdUserAvatar;

		/// <summary>
		/// Paired with _unsendCount, which is a string rather than a number because counts of 99
		/// and above are shown as "99+".
		/// </summary>
		private bool _unsendCountVisible;
		private string _unsendCount;

		private IReadOnlyList<Outlet> _tradePoints;
		private bool _tradePointsMenuVisible;
		private bool _changeUserMenuVisible;
		private bool _cashboxMenuItemVisible;
		private bool _referralMenuItemVisible;
		private bool _mainMenuVisible;
		private bool _ordersMenuItemVisible;
		private bool _bonusCardMenuItemVisibility;
		private string _ordersCount;
		private bool _ordersCountVisible;
		/// <summary>
		/// Index into TradePoints found with FindIndex, so it is -1 when the current department's
		/// Id is not in the list, for example when only the placeholder outlet is shown.
		/// </summary>
		private int  _selectedTradePoint;
		/// <summary>
		/// Written only by LoadTenant; every event handler and command that takes no context
		/// argument resolves services through this field, so it must be set before any of them
		/// runs.
		/// </summary>
		private AccountContext _currentAccountContext;
		private int _selectedUser;
		private IReadOnlyList<Account> _accounts;
		/// <summary>
		/// Holds only the account-switch subscription made in CreateCommand; DestroyCommand
		/// disposes it, while per-account handlers are removed separately by UnloadTenant.
		/// </summary>
		private readonly Disposable _createCommandSubscriptions = new Disposable();
		/// <summary>
		/// Collects the observable subscriptions that LoadTenant makes for one account;
		/// UnloadTenant disposes it before detaching the event handlers.
		/// </summary>
		private readonly Disposable _binds = new Disposable();
		/// <summary>
		/// Each request carries a tag string, and the view reports the user's answer back through
		/// ConfirmDialogResultCommand with that same tag.
		/// </summary>
		public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } =
			new ViewRequest<ConfirmDialogRequestedArgs>();
		public ViewRequest<AccountContext> ShowWhatsNewRequested { get; } =
			new ViewRequest<AccountContext>();
		private bool _fourthUserVisible;
		private string _fourthUserAvatar;
		private readonly IAppThemeService _appThemeService;
		public ViewRequest CloseLeftDrawerRequested { get; } = new ViewRequest();
		public ViewRequest<AccountContext> ShowStartupWizardRequested { get; } =
			new ViewRequest<AccountContext>();
		/// <summary>
		/// The tag given to both update dialogs raised after the version check;
		/// ConfirmDialogResultCommand matches it to decide whether to open the new version.
		/// </summary>
		private const string _updateAppDialogTag = "_updateAppDialogTag";

		private bool _tradePointArrowVisible;
		private bool _userArrowVisible;
		/// <summary>
		/// Set just before a reload that follows an account switch. CydevelScreenOnResumedCommand
		/// then skips closing the drawer once and clears it.
		/// </summary>
		private bool _notReloadScreen;

		private bool _addUserVisible;
		private bool _showStartupWizardVisible;
		private bool _isFiscalMenuItemCheckable;
		private bool _drawerHeaderInactive;
		private string _deferredCount;
		private  bool _deferredCountVisible;
		private bool _ucsAcquiringMenuItemVisible;
		private bool _unfinishedDocumentVisible;
		private ExplanatoryMessageType _messageType;
		private bool _isMainWindowMaximizeToggle;
		public ViewRequest MarkPriceListMenuItemRequested { get; } = new ViewRequest();
		public ViewRequest CloseInSecondScreenRequested { get; } = new ViewRequest();
		public ViewRequest GoToNewVersionRequested { get; } = new ViewRequest();
		/// <summary>
		/// Carries the screen to reload together with the account it must be built for; raised
		/// after an account switch with the price list screen.
		/// </summary>
		public ViewRequest<Tuple<CydevelScreenId, AccountContext>> ReloadScreenRequested { get; } =
			new ViewRequest<Tuple<CydevelScreenId, AccountContext>>();

		public ViewRequest<Tuple<CydevelScreenId, AccountContext>> ShowCydevelScreenRequested { get; } =
			new ViewRequest<Tuple<CydevelScreenId, AccountContext>>();

		public ViewRequest<LoginMode> LoginRequested { get; } = new ViewRequest<LoginMode>();
		/// <summary>
		/// Raised from StartCommand's finally block, so the view is told start-up finished even
		/// when a step before it throws.
		/// </summary>
		public ViewRequest AppDataStarted { get;  } = new ViewRequest();

		/// <summary>
		/// Every argument is checked for null and causes an ArgumentNullException; nothing is
		/// subscribed or loaded here, that work waits for CreateCommand and StartCommand.
		/// </summary>
		public DrawerViewModel(IAccountContextService<IAppCheckUpdateService> appCheckUpdateService,
			IAppDeviceService appDeviceService,
			IAnalyticsService analyticsService,
			IAccountContextService<IStocktakeService> stocktakeService,
			IAccountContextService<IUserService> userService,
			IAccountContextService<IPriceList> priceList,
			IAccountContextService<IFullSynchronizationService> fullSynchronizationService,
			IAccountContextService<IFullSynchronizationByUserService> fullSynchronizationByUserService,
			IAccountContextService<IInternetFranchiseOrderService> internetFranchiseOrderService,
			IAccountContextService<IWhatsNewService> whatsNewService,
			IAccountService accountService,
			ILoginHelper loginHelper,
			IAccountContextService<ICydevelFiscalService> cydevelFiscalService,
			IAccountContextService<ISaleRegistrationService> saleRegistrationService,
			IAccountContextService<IReferralService> referralService,
			Lazy<global::Fiscal.IFiscalService> fiscalService,
			IAccountContextService<ICurrentSaleService> currentSaleService,
			IApplicationSettingsService applicationSettingsService,
			IAccountContextService<IStoreDocumentService> storeDocumentservice,
			IAccountContextService<ITimeConverter> timeConverter,
			IAppThemeService themeService,
			IAccountContextService<IRefundRegistrationService> refundRegistrationService,
			IAccountContextService<TenantContext> tenantContext, IApplicationNetworkManager applicationNetworkManager,
			IAccountContextService<ITenantService> tenantService,
			IHeartBeatService heartBeatService)
		{
			_currentSaleService = currentSaleService ?? throw new ArgumentNullException(nameof(currentSaleService));
			_applicationSettingsService = applicationSettingsService
			                              ?? throw new ArgumentNullException(nameof(applicationSettingsService));
			_storeDocumentservice =
				storeDocumentservice ?? throw new ArgumentNullException(nameof(storeDocumentservice));
			_timeConverter = timeConverter ?? throw new ArgumentNullException(nameof(timeConverter));
			_fiscalService = fiscalService ?? throw new ArgumentNullException(nameof(fiscalService));
			_priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
			_fullSynchronizationService = fullSynchronizationService ??
			                              throw new ArgumentNullException(nameof(fullSynchronizationService));
			_referralService = referralService ?? throw new ArgumentNullException(nameof(referralService));
			_saleRegistrationService = saleRegistrationService ??
			                           throw new ArgumentNullException(nameof(saleRegistrationService));
			_appCheckUpdateService = appCheckUpdateService ??
			                         throw new ArgumentNullException(nameof(appCheckUpdateService));
			_appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
			_analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
			_stocktakeService = stocktakeService ?? throw new ArgumentNullException(nameof(stocktakeService));
			_userService = userService ?? throw new ArgumentNullException(nameof(userService));
			_fullSynchronizationByUserService = fullSynchronizationByUserService ??
			                                    throw new ArgumentNullException(
				                                    nameof(fullSynchronizationByUserService));
			_internetFranchiseOrderService = internetFranchiseOrderService ??
			                                 throw new ArgumentNullException(nameof(internetFranchiseOrderService));
			_whatsNewService = whatsNewService ?? throw new ArgumentNullException(nameof(whatsNewService));
			_accountService = accountService ?? throw new ArgumentNullException(nameof(accountService));
			_loginHelper = loginHelper ?? throw new ArgumentNullException(nameof(loginHelper));
			_cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));  
			_appThemeService = themeService ?? throw new ArgumentNullException(nameof(themeService));
			_refundRegistrationService = refundRegistrationService ??
			                             throw new ArgumentNullException(nameof(refundRegistrationService));
			_tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
			_applicationNetworkManager = applicationNetworkManager ??
			                             throw new ArgumentNullException(nameof(applicationNetworkManager));
			_tenantService = tenantService ?? throw new ArgumentNullException(nameof(tenantService));
			_heartBeatService = heartBeatService ?? throw new ArgumentNullException(nameof(heartBeatService));
		}

		/// <summary>
		/// Reads the application settings on every call and returns true when either of the two
		/// payment flags is on.
		/// </summary>
		public bool IsAcquiringEnabled()
		{
			return _applicationSettingsService.ApplicationSettings.SberbankPaymentOn || _applicationSettingsService.ApplicationSettings.UcsPaymentOn;
		}

		/// <summary>
		/// Resolves the tenant context for the account last loaded by LoadTenant.
		/// </summary>
		public TenantContext GetCurrentTenantContext()
		{
			return _tenantContext.GetService(_currentAccountContext);
		}

		public void RestoreCurrentCydevelScreenCommand(CydevelScreenId screen)
		{
			_currentCydevelScreen = screen;
		}

		/// <summary>
		/// For the price list screen the view is first asked to mark its menu item, then the screen
		/// request is sent paired with the current account context.
		/// </summary>
		public void ShowCydevelScreenCommand(CydevelScreenId screen)
		{
			if (screen == CydevelScreenId.PriceList)
			{
				MarkPriceListMenuItemRequested.OnNext(null);
			}

			ShowCydevelScreenRequested.OnNext(Tuple.Create(screen, _currentAccountContext));
		}
		private readonly IApplicationNetworkManager _applicationNetworkManager;
		private readonly IAccountContextService<TenantContext> _tenantContext;
		private readonly IAccountContextService<ITenantService> _tenantService;
		private readonly IHeartBeatService _heartBeatService;
		/// <summary>
		/// The subset of the user's price lists that belong to the current outlet, built by
		/// ApplyDepartmentPricesLists.
		/// </summary>
		private IReadOnlyList<OutletPricesList> _tradePointPricesLists;
		private bool _tradePointPriceListsVisible;
		private int _selectedTradePointPriceList;
		private bool _pricesListsMenuVisible;
		private string _currentTradePointPricesList;
		private bool _demoModeViewVisible;
		private PriceListAreaWidth _priceListAreaWidth;
		private bool _leftHandMode;
		private string _atol10Settings;

		/// <summary>
		/// Replaced in CreateCommand when saved JSON is supplied; otherwise the defaults apply and
		/// VersionWasChecked starts false.
		/// </summary>
		private SavedData _savedData = new SavedData();

		/// <summary>
		/// The only state that survives a SaveDataCommand / CreateCommand round trip, stored as
		/// JSON.
		/// </summary>
		private sealed class SavedData
		{
			public bool RestoreAtolConnectSettingsRequested { get; set; }
			/// <summary>
			/// Once true, LoadTenant skips the remote version check, so restoring saved state does
			/// not repeat the update prompt.
			/// </summary>
			public bool VersionWasChecked { get; set; }
		}

		/// <summary>
		/// Serializes the saved state and hands the string to the caller to persist; the same
		/// string is meant to come back through CreateCommand.
		/// </summary>
		public void SaveDataCommand(Action<string> save)
		{
			save(_savedData.JsonSerialize());
		}

		public void CreateCommand(string savedData)
		{
			// A null, empty or whitespace-only string keeps the fresh SavedData instead of
			// deserializing it.
			if (!string.IsNullOrWhiteSpace(savedData))
			{
				_savedData = savedData.JsonDeserialize<SavedData>();
			}

			// On an account switch the old account is unloaded first so its handlers stop firing,
			// then the new one is loaded, which also sets _currentAccountContext, and only then is
			// a price list reload requested for the new account.
			_accountService.CurrentAccountContextChanged.Subscribe(e =>
			{
				UnloadTenant(e.Old.Value);
				MarkPriceListMenuItemRequested.OnNext(null);
				LoadTenant(e.New.Value);
				// Set before the reload request so that the screen resume caused by that reload
				// finds it and skips closing the drawer exactly once.
				_notReloadScreen = true;
				ReloadScreenRequested.OnNext(Tuple.Create(CydevelScreenId.PriceList, e.New.Value));
			}).AttachTo(_createCommandSubscriptions);
		}

		/// <summary>
		/// Disposes only the account-switch subscription; per-account handlers still need
		/// StopCommand to be detached.
		/// </summary>
		public void DestroyCommand()
		{
			_createCommandSubscriptions.Dispose();
		}

		/// <summary>
		/// Reads the current account, applies device-specific fiscal setup and user preferences,
		/// then loads the account into the drawer.
		/// </summary>
		public void StartCommand()
		{
			try
			{
				var accountContext = _accountService.GetCurrentAccountContext().Value;

				// The fiscal menu item is made non-checkable for exactly one device type and
				// checkable for all others.
				IsFiscalMenuItemCheckable = !(_appDeviceService.DeviceType == DeviceType.Evotor);
				// A full synchronization is started only for accounts that are not in demo mode
				// and whose price list already reports being synchronized.
				if (!accountContext.IsDemoMode && _priceList.GetService(accountContext).IsSynchronized)
				{
					_fullSynchronizationService.GetService(accountContext).FullSynchronization();
				}

				IsMainWindowMaximizeToggle = _userService.GetService(accountContext).ApplicationSettings.StartWithFullscreen;

				// On the first matched device type the printer driver is set and check printing
				// turned on only once, because the user's SigmaWasChecked flag is stored and
				// tested; on the second device type the same setup is repeated at every start.
				if (_appDeviceService.DeviceType == DeviceType.Sigma &&
				    !_userService.GetService(accountContext).ApplicationSettings.SigmaWasChecked)
				{
					_userService.GetService(accountContext).SetSigmaWasChecked(true);
					_cydevelFiscalService.GetService(accountContext).PrinterDriver = global::Fiscal.PrinterDriver.Sigma;
					_cydevelFiscalService.GetService(accountContext).SetCheckPrintingEnabled(true);
				}
				else if (_appDeviceService.DeviceType == DeviceType.Modulkassa)
				{
					_cydevelFiscalService.GetService(accountContext).PrinterDriver = global::Fiscal.PrinterDriver.KassaModulBzz;
					_cydevelFiscalService.GetService(accountContext).SetCheckPrintingEnabled(true);
				}

				// Must run before the wizard check below, because ShowStartupWizardRequested sends
				// _currentAccountContext and only LoadTenant sets that field.
				LoadTenant(accountContext);
				// The program has opened for a signed-in account: from now on the server is told it is alive.
				_heartBeatService.Start();
				if (_applicationSettingsService.ApplicationSettings.IsFirstStart)
				{
					ShowStartupWizardRequested.OnNext(_currentAccountContext);
				}
			}
			finally
			{
				// Runs whether or not the steps above succeeded, so the view never waits forever
				// for start-up to finish.
				AppDataStarted?.OnNext(null);
			}
		}

		/// <summary>
		/// Makes accountContext current, attaches this view model's handlers to that account's
		/// services and to the app-wide settings events, then fills every drawer property; each
		/// attach here has a matching detach in UnloadTenant.
		/// </summary>
		private void LoadTenant(AccountContext accountContext)
		{
			_currentAccountContext = accountContext;

			_cydevelFiscalService.GetService(accountContext).CheckPrintingEnabledChanged +=
				CydevelFiscalServiceOnCheckPrintingEnabledChanged;
			_referralService.GetService(accountContext).ReferralEnabledChanged +=
				ReferralServiceOnReferralEnabledChanged;
			_userService.GetService(accountContext).CurrentDepartmentChanged += UserServiceOnCurrentDepartmentChanged;
			_userService.GetService(accountContext).DepartmentsChanged += UserServiceOnDepartmentsChanged;
			_userService.GetService(accountContext).UserChanged += UserServiceOnUserChanged;
			_userService.GetService(accountContext).PartnerDepartmentsChanged += OnPartnerDepartmentsChanged;
			_userService.GetService(accountContext).CurrentDepartmentPricesListChanged +=
				CurrentDepartmentPriceListChanged;
			_internetFranchiseOrderService.GetService(accountContext).NeedUpdateOrdersCount +=
				HandleNeedUpdateOrdersCount;
			_saleRegistrationService.GetService(accountContext).UnsendedSales.CollectionChanged +=
				UnsendedSalesOnCollectionChanged;
			_refundRegistrationService.GetService(accountContext).UnsendedRefunds.CollectionChanged +=
				UnsendedRefundsOnCollectionChanged;
			_currentSaleService.GetService(accountContext).Sales.CollectionChanged +=
				OnDeferredSalesCollectionChanged;
			// These settings events are app-wide rather than per account, yet are attached on each
			// load; UnloadTenant removes them, so repeated account switches do not stack duplicate
			// handlers.
			_applicationSettingsService.UcsAcquiringEnabledChanged += OnUcsAcquiringEnabledChanged;
			_applicationSettingsService.PriceListAreaWidthChanged += OnPriceAreaWidthChanged;
			// The handler ignores the event value and rereads the stored setting, so the property
			// always mirrors the settings object.
			_applicationSettingsService.LeftHandModeChanged.Subscribe(e =>
			{
				LeftHandMode = _applicationSettingsService.ApplicationSettings.LeftHandedMode;
			}).AttachTo(_binds);
			// The lambda captures the accountContext argument rather than the field, so it keeps
			// querying the account it was attached for.
			_storeDocumentservice.GetService(accountContext).StoreDocumentChanged.Subscribe(e =>
			{
				UnfinishedDocumentVisible = _storeDocumentservice.GetService(accountContext).HasEditingStoreDocuments;
			}).AttachTo(_binds);

			// The version check runs at most once per saved state, because VersionWasChecked is
			// set right after the request is started, before any result arrives.
			if (!_savedData.VersionWasChecked)
			{
				_appCheckUpdateService.GetService(_currentAccountContext).GetVersionInfo().ContinueWith(task =>
				{
					// Only a completed, non-faulted result is used, and three device types never
					// get update prompts at all.
					if (task.IsCompleted && task.Status != TaskStatus.Faulted &&
					    _appDeviceService.DeviceType != DeviceType.Evotor && // Исключить обновления на Эвоторе
					    _appDeviceService.DeviceType != DeviceType.Modulkassa &&
					    _appDeviceService.DeviceType !=
					    DeviceType.Multipos) // Исключить обновления на Мультипоз
					{
						// An expiring version shows its local expiry date and time joined by " -
						// "; a version that must be updated shows fixed text. Both dialogs use
						// _updateAppDialogTag, so choosing OK leads to GoToNewVersionRequested.
						if (task.Result.Status == CurrentVersionInfo.VersionStatus.Expires)
						{
							ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_updateAppDialogTag,
								string.Format(CommonResources.common_version_expires,
									_timeConverter.GetService(accountContext).ToLocalTime(task.Result.Expires)
										.ToShortDateString() + " - " +
									_timeConverter.GetService(accountContext).ToLocalTime(task.Result.Expires)
										.ToLongTimeString()),
								null,
								CommonResources.common_update, CommonResources.common_later));
						}
						else if (task.Result.Status == CurrentVersionInfo.VersionStatus.UpdateNeeded)
						{
							ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_updateAppDialogTag,
								CommonResources.common_need_update_text,
								null,
								CommonResources.common_update, CommonResources.common_later));
						}
					}
				});
			}

			// Set even when the check above was skipped, and before its result arrives, so later
			// account switches do not check again.
			_savedData.VersionWasChecked = true;
			if (_whatsNewService.GetService(_currentAccountContext).NeedShowWhatsNew)
			{
				ShowWhatsNewRequested.OnNext(_currentAccountContext);
			}

			// Fire-and-forget: RefreshCurrentTenant is async void, so loading carries on without
			// waiting for the server reply.
			RefreshCurrentTenant();
			InstallMainMenuCommand();
			_analyticsService.Login();
			// ApplyUsers must come before ApplyUser, which reads Accounts[1..3]; ApplyDepartments
			// must come before ApplyCurrentDepartment, which searches TradePoints for the current
			// outlet.
			ApplyUsers(accountContext);
			ApplyUser(accountContext);
			ApplyDepartments(accountContext);
			ApplyCurrentDepartment(accountContext);
			ApplyDepartmentPricesLists(accountContext);
			DrawerHeaderInactive = false;
			DemoModeViewVisible = accountContext.IsDemoMode;
			UnfinishedDocumentVisible = _storeDocumentservice.GetService(accountContext).HasEditingStoreDocuments;
			PriceListAreaWidth = _applicationSettingsService.ApplicationSettings.PriceListAreaWidth;
			LeftHandMode = _applicationSettingsService.ApplicationSettings.LeftHandedMode;
			Atol10Settings = _cydevelFiscalService.GetService(accountContext).Atol10ConnectSettings;
		}

		/// <summary>
		/// Fetches the tenant from the server by the stored tenant's name and, if the referral flag
		/// or currency differs, saves a new tenant record and asks the user to restart. Any
		/// exception is caught and ignored, so a failed request leaves the stored tenant as it was.
		/// </summary>
		private async void RefreshCurrentTenant()
		{
			try
			{
				var currentTenant = _tenantContext.GetService(_currentAccountContext).Tenant;
				var result = await _applicationNetworkManager.GetTenantModel(currentTenant.Name).ConfigureAwait(false);
				if (result.Success && result.Value != null)
				{
					// A null currency from the server counts as "RUB", so a stored "RUB" tenant
					// and a server reply without a currency compare equal and nothing is saved.
					if (currentTenant.ReferralEnabled != result.Value.UseReferral || currentTenant.Currency != (result.Value.Currency ?? "RUB"))
					{
						var tenant = new Cydevel.Core.Database.ApplicationDatabase.Entities.Tenant
						{
							Name = result.Value.Name,
							Currency = result.Value.Currency ?? "RUB",
							ReferralEnabled = result.Value.UseReferral,
						};
						await _tenantService.GetService(_currentAccountContext).SetCurrentTenant(tenant).ConfigureAwait(false);
						// This dialog's tag is not handled in ConfirmDialogResultCommand, so the
						// answer has no effect in this class.
						ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs("tag_for_restart_app_dialog",
							CommonResources.need_restart_app_after_tenant_changed, null, null, null, false));
					}
				}
			
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The badge is the sum of unsent sales and unsent refunds, capped for display: 60 + 38 =
		/// 98 shows "98", while 60 + 39 = 99 shows "99+" because only values below 99 are shown as
		/// numbers; a zero sum hides the badge.
		/// </summary>
		private void UnsendedRefundsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			var unsentCount = _saleRegistrationService.GetService(_currentAccountContext).UnsendedSales.Count +
			                  _refundRegistrationService.GetService(_currentAccountContext).UnsendedRefunds.Count;
			UnsendCountVisible = unsentCount != 0;
			UnsendCount = unsentCount < 99 ? unsentCount.ToString() : $"{99}+";
		}

		private void UserServiceOnUserChanged(object sender, UserChangedArgs e)
		{
		}

		/// <summary>
		/// Reacts to the app-wide setting changing by recomputing whether the acquiring menu item
		/// is shown.
		/// </summary>
		private void OnUcsAcquiringEnabledChanged(object sender, EventArgs e)
		{
			RefreshUcsAcquiringMenuItemVisibility();
		}

		private void OnPriceAreaWidthChanged(object sender, EventArgs e)
		{
			PriceListAreaWidth = _applicationSettingsService.ApplicationSettings.PriceListAreaWidth;
		}

		/// <summary>
		/// The number of deferred sales, shown with the same "99+" cap and hidden when zero.
		/// </summary>
		private void OnDeferredSalesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			var deferredSalesCount = _currentSaleService.GetService(_currentAccountContext).Sales.Count;
			DeferredCountVisible = deferredSalesCount != 0;
			DeferredCount = deferredSalesCount < 99 ? deferredSalesCount.ToString() : $"{99}+";
		}

		/// <summary>
		/// Expects Accounts to hold the current account at index 0, as built by ApplyUsers; slots 1
		/// to 3 show the other accounts' avatars. For example, with 3 accounts the second and third
		/// slots are shown and the fourth is hidden; any fifth account gets no slot.
		/// </summary>
		private void ApplyUser(AccountContext accountContext)
		{
			UserName = _userService.GetService(accountContext).User.FullName;
			UserAvatar = _userService.GetService(accountContext).User.AvatarUrl;
			// The add-user entry appears when only one account is signed in, or always on the
			// Windows platform.
			AddUserVisible = Accounts.Count == 1 || _appDeviceService.Platform == Platform.Windows;

			SecondUserVisible = Accounts.Count > 1;
			if (SecondUserVisible)
			{
				SecondUserAvatar = Accounts[1].User.AvatarUrl;
			}

			ThirdUserVisible = Accounts.Count > 2;
			if (ThirdUserVisible)
			{
				ThirdUserAvatar = Accounts[2].User.AvatarUrl;
			}

			FourthUserVisible = Accounts.Count > 3;
			if (FourthUserVisible)
			{
				FourthUserAvatar = Accounts[3].User.AvatarUrl;
			}
		}

		/// <summary>
		/// Same calculation as UnsendedRefundsOnCollectionChanged, so a change to either collection
		/// refreshes the shared badge.
		/// </summary>
		private void UnsendedSalesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
		{
			var unsentCount = _saleRegistrationService.GetService(_currentAccountContext).UnsendedSales.Count +
			                  _refundRegistrationService.GetService(_currentAccountContext).UnsendedRefunds.Count;
			UnsendCountVisible = unsentCount != 0;
			UnsendCount = unsentCount < 99 ? unsentCount.ToString() : $"{99}+";
		}

		/// <summary>
		/// Detaches the current account's handlers; the account-switch subscription from
		/// CreateCommand stays until DestroyCommand.
		/// </summary>
		public void StopCommand()
		{
			UnloadTenant(_currentAccountContext);
		}

		/// <summary>
		/// Disposes the observable subscriptions first, then removes each handler that LoadTenant
		/// attached for the same account; it must receive the same context that was loaded, or the
		/// detaches target another account's services.
		/// </summary>
		private void UnloadTenant(AccountContext accountContext)
		{
			_binds.Dispose();
			_cydevelFiscalService.GetService(accountContext).CheckPrintingEnabledChanged -=
				CydevelFiscalServiceOnCheckPrintingEnabledChanged;
			_referralService.GetService(accountContext).ReferralEnabledChanged -=
				ReferralServiceOnReferralEnabledChanged;
			_userService.GetService(accountContext).CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;
			_userService.GetService(accountContext).DepartmentsChanged -= UserServiceOnDepartmentsChanged;
			_userService.GetService(accountContext).UserChanged -= UserServiceOnUserChanged;
			_userService.GetService(accountContext).PartnerDepartmentsChanged -= OnPartnerDepartmentsChanged;
			_userService.GetService(accountContext).CurrentDepartmentPricesListChanged -=
				CurrentDepartmentPriceListChanged;
			_internetFranchiseOrderService.GetService(accountContext).NeedUpdateOrdersCount -=
				HandleNeedUpdateOrdersCount;
			_currentSaleService.GetService(accountContext).Sales.CollectionChanged -=
				OnDeferredSalesCollectionChanged;
			_saleRegistrationService.GetService(accountContext).UnsendedSales.CollectionChanged -=
				UnsendedSalesOnCollectionChanged;
			_refundRegistrationService.GetService(accountContext).UnsendedRefunds.CollectionChanged -=
				UnsendedRefundsOnCollectionChanged;
			_applicationSettingsService.UcsAcquiringEnabledChanged -= OnUcsAcquiringEnabledChanged;
			_applicationSettingsService.PriceListAreaWidthChanged -= OnPriceAreaWidthChanged;
		}

		/// <summary>
		/// A change to partner departments can alter the outlet list, the selected outlet and its
		/// price lists, so all three are rebuilt in dependency order.
		/// </summary>
		private void OnPartnerDepartmentsChanged(object sender, AccountContext e)
		{
			ApplyDepartments(e);
			ApplyCurrentDepartment(e);
			ApplyDepartmentPricesLists(e);
		}

		private void CurrentDepartmentPriceListChanged(object sender, AccountContext e)
		{
			ApplyDepartmentPricesLists(e);
		}

		private void UserServiceOnDepartmentsChanged(object sender, AccountContext e)
		{
			ApplyDepartments(e);
			ApplyCurrentDepartment(e);
			ApplyDepartmentPricesLists(e);
		}

		/// <summary>
		/// An empty department list is replaced by one placeholder outlet titled with a resource
		/// string, so TradePoints is never empty; the selector arrow appears only with two or more
		/// outlets.
		/// </summary>
		private void ApplyDepartments(AccountContext accountContext)
		{
			var departments = _userService.GetService(accountContext).Departments.ToList();
			if (departments.Count == 0)
			{
				var outlet = new Outlet {Title = FromAndroidResources.no_trade_point};
				departments.Add(outlet);
			}

			TradePoints = departments;
			TradePointArrowVisible = TradePoints.Count > 1;
		}

		/// <summary>
		/// With no price lists the selector is hidden and the list emptied. Otherwise the selector
		/// is shown only when the current department, found by Id, has at least one additional
		/// price list; a missing department or null array makes the comparison false.
		/// </summary>
		private void ApplyDepartmentPricesLists(AccountContext accountContext)
		{
			var pricesLists = _userService.GetService(accountContext).PricesLists;
			if (pricesLists.Count == 0)
			{
				TradePointPricesListsVisible = false;
				TradePointPricesLists = new List<OutletPricesList>();

				return;
			}

			TradePointPricesListsVisible = _userService.GetService(accountContext).Departments.FirstOrDefault(t => t.Id == _userService.GetService(accountContext).CurrentDepartment.Id)?.AdditionalPriceListIds?.Length > 0;
			// Keeps only the current department's main price list and its additional ones; for
			// example, with a main list 1 and additional lists 4 and 7, the lists {1, 2, 4, 7}
			// become {1, 4, 7}.
			TradePointPricesLists = pricesLists.Where(t =>
				_userService.GetService(accountContext).CurrentDepartment.PriceListId == t.Id ||
				_userService.GetService(accountContext).CurrentDepartment.AdditionalPriceListIds.Contains(t.Id)).ToList();
			// Shows the title of the chosen price list; when the chosen Id is not in the filtered
			// set the deleted-list resource text is shown, or an empty string if that resource is
			// null.
			CurrentTradePointPricesList = TradePointPricesLists
				              .FirstOrDefault(t => t.Id == _userService.GetService(accountContext).CurrentDepartmentPriceList)?.Title ??
			              CommonResources.prices_list_deleted ?? "";
			// When no price list has been chosen, the department's main list is used as the
			// selection; FindIndex gives -1 when that Id is not in the filtered set.
			SelectedTradePointPricesList = TradePointPricesLists.ToList().FindIndex(t =>
				t.Id == (_userService.GetService(accountContext).CurrentDepartmentPriceList ??
				         _userService.GetService(accountContext).CurrentDepartment.PriceListId));
		}
		/// <summary>
		/// Puts the current account first and keeps the others in their stored order, removing
		/// every entry with the same AccountId; for example [A, B, C] with B current becomes [B, A,
		/// C].
		/// </summary>
		private void ApplyUsers(AccountContext accountContext)
		{
			var accounts = new List<Account>(_accountService.GetAccounts());
			var currentAccount = accountContext.Account;
			accounts.RemoveAll(t => t.AccountId == currentAccount.AccountId);
			accounts.Insert(0, currentAccount);
			Accounts = accounts;
			UserArrowVisible = Accounts.Count > 1;
		}

		/// <summary>
		/// Rebuilds from _currentAccountContext rather than the event's context, then closes the
		/// drawer because the outlet change is complete.
		/// </summary>
		private void UserServiceOnCurrentDepartmentChanged(object sender, AccountContext e)
		{
			ApplyDepartments(_currentAccountContext);
			ApplyCurrentDepartment(_currentAccountContext);
			ApplyDepartmentPricesLists(_currentAccountContext);
			CloseLeftDrawerRequested.OnNext(EventArgs.Empty);
		}

		/// <summary>
		/// Starts a fresh orders-count check without awaiting it, builds the "Title, City" header
		/// line and selects the current outlet by Id within TradePoints.
		/// </summary>
		private void ApplyCurrentDepartment(AccountContext accountContext)
		{
			_internetFranchiseOrderService.GetService(accountContext).CheckOrdersCountAsync();
			CurrentTradePoint = _userService.GetService(accountContext).CurrentDepartment.Title + ", " +
			                    _userService.GetService(accountContext).CurrentDepartment.City;
			var currentOutletId = _userService.GetService(accountContext).CurrentDepartment.Id;
			SelectedTradePoint =
				TradePoints.ToList().FindIndex(t => t.Id == currentOutletId);
		}

		/// <summary>
		/// Uses the count carried by the event, capped the same way: 150 orders show "99+", zero
		/// hides the badge.
		/// </summary>
		private void HandleNeedUpdateOrdersCount(object sender, NeedUpdateOrdersCountArgs e)
		{
			var ordersCount = e.OrdersCount;
			OrdersCountVisible = ordersCount != 0;
			OrdersCount = ordersCount < 99 ? ordersCount.ToString() : $"{99}+";
		}

		private void CydevelFiscalServiceOnCheckPrintingEnabledChanged(object sender, EventArgs e)
		{
			RefreshCashboxMenuItemVisibility();
		}

		/// <summary>
		/// The bonus-card item follows the account's referral flag; ReferralMenuItemVisible is
		/// refreshed from the same flag only when a menu section is installed.
		/// </summary>
		private void ReferralServiceOnReferralEnabledChanged(object sender, EventArgs e)
		{
			BonusCardMenuItemVisibility = _referralService.GetService(_currentAccountContext).ReferralEnabled;
		}

		/// <summary>
		/// Forwards a scanned barcode to the current account's fiscal service unchanged.
		/// </summary>
		public void UsbScannerInputCommand(string barcode)
		{
			_cydevelFiscalService.GetService(_currentAccountContext).USBScannerInput(barcode);
		}

		/// <summary>
		/// Starts a fast user-adding login for the current tenant, then closes the drawer.
		/// </summary>
		public void AddUserSelectedCommand()
		{
			_loginHelper.Login(new Cydevel.Core.Features.Login.LoginMode.Login.FastUserAdding(shouldStartLogin: true, _tenantContext.GetService(_currentAccountContext).Tenant));
			CloseLeftDrawerRequested.OnNext(EventArgs.Empty);
		}

		/// <summary>
		/// The click commands only dim the header; the matching selected commands restore it after
		/// starting the login.
		/// </summary>
		public void SecondUserClickedCommand()
		{
			DrawerHeaderInactive = true;
		}

		public void ThirdUserClickedCommand()
		{
			DrawerHeaderInactive = true;
		}

		public void FourthUserClickedCommand()
		{
			DrawerHeaderInactive = true;
		}

		/// <summary>
		/// Does nothing when the slot is hidden. For an account that is not logged in, the avatar
		/// change is raised again so the view rebinds it before the login to that account starts.
		/// Accounts is not reordered here; UserLoginedCommand does that.
		/// </summary>
		public void SecondUserSelectedCommand()
		{
			if (!SecondUserVisible)
			{
				return;
			}

			if (!Accounts[1].IsLoggedIn())
			{
				OnPropertyChanged(nameof(SecondUserAvatar));
			}

			_loginHelper.Login(new Cydevel.Core.Features.Login.LoginMode.Login.LoginTo(shouldStartLogin: true, Accounts[1]));
			DrawerHeaderInactive = false;
		}

		/// <summary>
		/// With an index, that entry is removed before the selected account is put first; with
		/// null, nothing is removed, so [A, B] with C becomes [C, A, B]. Only Accounts changes
		/// here, and the avatar properties are refreshed by ApplyUser.
		/// </summary>
		private void UpSelectedUser(Account selectedUser, int? index)
		{
			var accounts = Accounts.ToList();
			if (index.HasValue)
			{
				accounts.RemoveAt(index.Value);
			}

			accounts.Insert(0, selectedUser);
			Accounts = accounts;
		}

		public void ThirdUserSelectedCommand()
		{
			if (!ThirdUserVisible)
			{
				return;
			}

			if (!Accounts[2].IsLoggedIn())
			{
				OnPropertyChanged(nameof(ThirdUserAvatar));
			}

			_loginHelper.Login(new Cydevel.Core.Features.Login.LoginMode.Login.LoginTo(shouldStartLogin: true, Accounts[2]));
			DrawerHeaderInactive = false;
		}

		public void FourthUserSelectedCommand()
		{
			if (!FourthUserVisible)
			{
				return;
			}

			if (!Accounts[3].IsLoggedIn())
			{
				OnPropertyChanged(nameof(FourthUserAvatar));
			}

			_loginHelper.Login(new Cydevel.Core.Features.Login.LoginMode.Login.LoginTo(shouldStartLogin: true, Accounts[3]));
			DrawerHeaderInactive = false;
		}

		public void UserLoginedCommand(Account account)
		{
			UpSelectedUser(account, null);
		}

		/// <summary>
		/// The index comes from the view's outlet list. Choosing the outlet that is already current
		/// just closes the drawer. Otherwise the department is switched on a background task, and
		/// after it finishes the main menu is rebuilt and the drawer closed.
		/// </summary>
		public async void SelectOutletCommand(int index)
		{
			var tradePointId = TradePoints[index].Id;
			var tradePoint = TradePoints.FirstOrDefault(t => t.Id == tradePointId);
			if (tradePoint == null || tradePoint.Id == _userService.GetService(_currentAccountContext).CurrentDepartment.Id)
			{
				// Не обновлять
				CloseLeftDrawerRequested.OnNext(EventArgs.Empty);
				return;
			}

			await Task.Factory.StartNew(() =>
			{
				_userService.GetService(_currentAccountContext).SetCurrentDepartment(tradePoint.Id);
			});
			
			InstallMainMenu();
			CloseLeftDrawerRequested.OnNext(EventArgs.Empty);
		}

		/// <summary>
		/// An index of -1 means nothing is selected and is ignored. A price list change is refused,
		/// with a dialog, while the current sale has items or any deferred sale exists. Otherwise
		/// the list is switched in the background, then the main menu is rebuilt and the drawer
		/// closed.
		/// </summary>
		public async void SelectOutletPricesList(int index)
		{
			if (index == -1)
			{
				return;
			}

			if (_currentSaleService.GetService(_currentAccountContext).SaleItems.Count > 0)
			{
				ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs("error - sale has items", CommonResources.drawer_change_prices_list_sale_has_items));
				return;
			}
			if (_currentSaleService.GetService(_currentAccountContext).Sales.Count > 0)
			{
				ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs("error - deferred sale has items", CommonResources.drawer_change_prices_list_deferred_sale_has_items));
				return;
			}
			var pricesListId = TradePointPricesLists[index].Id;

			await Task.Factory.StartNew(() =>
			{
				_userService.GetService(_currentAccountContext).SetCurrentDepartmentPriceList(pricesListId);
			});

			InstallMainMenu();
			CloseLeftDrawerRequested.OnNext(EventArgs.Empty);
		}

		/// <summary>
		/// The SelectedUser change is raised first so the view rereads the stored selection. Index
		/// 0 adds a user, index 1 is the current user and only closes the drawer, and index n of 2
		/// or more logs in to Accounts[n - 1], so index 2 picks Accounts[1].
		/// </summary>
		public void SelectUserActionCommand(int index)
		{
			OnPropertyChanged(nameof(SelectedUser));
			switch (index)
			{
				case 0:
					CloseLeftDrawerRequested.OnNext(EventArgs.Empty);
					_loginHelper.Login(new Cydevel.Core.Features.Login.LoginMode.Login.FastUserAdding(shouldStartLogin: true, _tenantContext.GetService(_currentAccountContext).Tenant));
					break;
				case 1: //Текущий User
					CloseLeftDrawerRequested.OnNext(EventArgs.Empty);
					break;
				default:
					_loginHelper.Login(new Cydevel.Core.Features.Login.LoginMode.Login.LoginTo(shouldStartLogin: true, Accounts[index - 1]));
					break;
			}
		}

		/// <summary>
		/// The cashbox item is always shown on three device types, and on any other device only
		/// while check printing is enabled for the current account.
		/// </summary>
		private void RefreshCashboxMenuItemVisibility()
		{
			CashboxMenuItemVisible = _appDeviceService.DeviceType == DeviceType.Evotor ||
			                         _appDeviceService.DeviceType == DeviceType.Sigma ||
			                         _appDeviceService.DeviceType == DeviceType.Modulkassa ||
			                         _cydevelFiscalService.GetService(_currentAccountContext).CheckPrintingEnabled;
		}

		private void RefreshUcsAcquiringMenuItemVisibility()
		{
			UcsAcquiringMenuItemVisible = _applicationSettingsService.ApplicationSettings.UcsPaymentOn;
		}

		private void RefreshReferralMenuItemVisibility()
		{
			ReferralMenuItemVisible = _referralService.GetService(_currentAccountContext).ReferralEnabled;
		}

		private void RefreshOrdersMenuItemVisibility()
		{
			OrdersMenuItemVisible = _userService.GetService(_currentAccountContext).CurrentDepartment.IsPickupPoint;
		}

		/// <summary>
		/// The four menu sections are mutually exclusive: each Install method sets its own flag
		/// true and the other three false, and refreshes the item visibilities so they match the
		/// current account.
		/// </summary>
		private void InstallMainMenu()
		{
			MainMenuVisible = true;
			RefreshCashboxMenuItemVisibility();
			RefreshReferralMenuItemVisibility();
			RefreshOrdersMenuItemVisibility();
			RefreshUcsAcquiringMenuItemVisibility();
			TradePointsMenuVisible = false;
			ChangeUserMenuVisible = false;
			PricesListsMenuVisible = false;
		}

		private void InstallTradePointsMenu()
		{
			TradePointsMenuVisible = true;
			RefreshCashboxMenuItemVisibility();
			RefreshReferralMenuItemVisibility();
			RefreshUcsAcquiringMenuItemVisibility();
			RefreshOrdersMenuItemVisibility();
			MainMenuVisible = false;
			ChangeUserMenuVisible = false;
			PricesListsMenuVisible = false;
		}

		private void InstallChangeUserMenu()
		{
			ChangeUserMenuVisible = true;
			RefreshCashboxMenuItemVisibility();
			RefreshReferralMenuItemVisibility();
			RefreshUcsAcquiringMenuItemVisibility();
			RefreshOrdersMenuItemVisibility();
			MainMenuVisible = false;
			TradePointsMenuVisible = false;
			PricesListsMenuVisible = false;
		}

		private void InstallPricesListsMenu()
		{
			PricesListsMenuVisible = true;
			RefreshCashboxMenuItemVisibility();
			RefreshReferralMenuItemVisibility();
			RefreshUcsAcquiringMenuItemVisibility();
			RefreshOrdersMenuItemVisibility();
			MainMenuVisible = false;
			TradePointsMenuVisible = false;
			ChangeUserMenuVisible = false;
		}

		public void InstallMainMenuCommand()
		{
			InstallMainMenu();
		}

		/// <summary>
		/// Consumes the skip flag once after an account-switch reload; otherwise it waits 100 ms
		/// and then asks the view to close the drawer.
		/// </summary>
		public async void CydevelScreenOnResumedCommand()
		{
			if (_notReloadScreen)
			{
				_notReloadScreen = false;
				return;
			}

			await Task.Delay(100);
			CloseLeftDrawerRequested.OnNext(EventArgs.Empty);
		}

		/// <summary>
		/// The synchronization task is started first, the price list screen is shown straight away,
		/// and only then is the task awaited, so navigation does not wait for synchronization to
		/// finish.
		/// </summary>
		public async void StartSynchronizationCommand()
		{
			var result = _fullSynchronizationByUserService.GetService(_currentAccountContext).FullSynchronizationByUser();
			ShowCydevelScreenCommand(CydevelScreenId.PriceList);
			await result;
		}

		/// <summary>
		/// Logs out the current account in a mode that switches to another user where possible
		/// without starting a login, then closes the drawer.
		/// </summary>
		public void LogoutCommand()
		{
			var accountContext = _currentAccountContext;
			_loginHelper.Logout(new Cydevel.Core.Features.Login.LoginMode.Logout.SwitchToAnotherUserIfPossible(shouldStartLogin: false, accountContext.Account), accountContext);
			CloseLeftDrawerRequested.OnNext(null);
		}

		/// <summary>
		/// Only OK on an update dialog acts; every other tag or button, including the restart and
		/// price-list dialogs, is ignored.
		/// </summary>
		public async void ConfirmDialogResultCommand(string tag, ConfirmDialogButton button)
		{
			if (tag == _updateAppDialogTag && button == ConfirmDialogButton.Ok)
			{
				GoToNewVersionRequested.OnNext(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Toggles between the outlet menu and the main menu; ignored with one outlet or fewer,
		/// which includes the placeholder outlet case.
		/// </summary>
		public void TradePointLayoutClickCommand()
		{
			if (TradePoints.Count <= 1)
			{
				return;
			}

			if (!TradePointsMenuVisible)
			{
				InstallTradePointsMenu();
			}
			else
			{
				InstallMainMenu();
			}
		}

		/// <summary>
		/// Toggles between the account menu and the main menu; ignored while only the current
		/// account is signed in.
		/// </summary>
		public void ChangeUserLayoutClickCommand()
		{
			if (Accounts.Count <= 1)
			{
				return;
			}

			if (!ChangeUserMenuVisible)
			{
				InstallChangeUserMenu();
			}
			else
			{
				InstallMainMenu();
			}
		}

		/// <summary>
		/// Toggles between the price list menu and the main menu; ignored unless the current outlet
		/// has at least two price lists.
		/// </summary>
		public void PricesListsLayoutClickCommand()
		{
			if (TradePointPricesLists.Count <= 1)
			{
				return;
			}

			if (!PricesListsMenuVisible)
			{
				InstallPricesListsMenu();
			}
			else
			{
				InstallMainMenu();
			}
		}

		public void NeedCloseLeftDrawerCommand()
		{
			CloseLeftDrawerRequested.OnNext(EventArgs.Empty);
		}

		public void CloseInSecondScreenCommand()
		{
			CloseInSecondScreenRequested.OnNext(EventArgs.Empty);
		}

		/// <summary>
		/// Tracks the drawer's open state reported by the view; DraweerToggleClosedCommand clears
		/// it.
		/// </summary>
		public void DrawerToggleOpenedCommand()
		{
			LeftDrawerShown = true;
		}

		public void DraweerToggleClosedCommand()
		{
			LeftDrawerShown = false;
		}

		public DeviceType DeviceType => _appDeviceService.DeviceType;

		public string Atol10Settings
		{
			get => _atol10Settings;
			set => Set(ref _atol10Settings, value);
		}

		public bool LeftHandMode
		{
			get => _leftHandMode;
			set => Set(ref _leftHandMode, value);
		}

		public PriceListAreaWidth PriceListAreaWidth
		{
			get => _priceListAreaWidth;
			set => Set(ref _priceListAreaWidth, value);
		}

		public bool IsFiscalMenuItemCheckable
		{
			get => _isFiscalMenuItemCheckable;
			set => Set(ref _isFiscalMenuItemCheckable, value);
		}

		public bool IsTablet => _appDeviceService.IsTablet;

		public bool IsMainWindowMaximizeToggle
		{
			get => _isMainWindowMaximizeToggle;
			set => Set(ref _isMainWindowMaximizeToggle, value);
		}

		public bool AddUserVisible
		{
			get => _addUserVisible;
			set => Set(ref _addUserVisible, value);
		}

		public string TradePointsTitle => CommonResources.common_tradepoint;
		public string TradePointPriceListsTitle => CommonResources.drawer_trade_point_price_lists_title;
		public string DemoModeTitle => CommonResources.drawer_demo_mode;

		public bool TradePointPricesListsVisible
		{
			get => _tradePointPriceListsVisible;
			set => Set(ref _tradePointPriceListsVisible, value);
		}

		public bool DemoModeViewVisible
		{
			get => _demoModeViewVisible;
			set => Set(ref _demoModeViewVisible, value);
		}

		public IReadOnlyList<OutletPricesList> TradePointPricesLists
		{
			get { return _tradePointPricesLists; }
			set { Set(ref _tradePointPricesLists, value); }
		}

		public int SelectedTradePointPricesList
		{
			get { return _selectedTradePointPriceList; }
			set { Set(ref _selectedTradePointPriceList, value); }
		}

		public bool SecondUserVisible
		{
			get { return _secondUserVisible; }
			set { Set(ref _secondUserVisible, value); }
		}

		public bool ThirdUserVisible
		{
			get { return _thirdUserVisible; }
			set { Set(ref _thirdUserVisible, value); }
		}

		public bool FourthUserVisible
		{
			get { return _fourthUserVisible; }
			set { Set(ref _fourthUserVisible, value); }
		}

		public bool DrawerHeaderInactive
		{
			get { return _drawerHeaderInactive; }
			set { Set(ref _drawerHeaderInactive, value); }
		}

		public string UserName
		{
			get => _userName;
			set => Set(ref _userName, value);
		}

		public string UserAvatar
		{
			get => _userAvatar;
			set => Set(ref _userAvatar, value);
		}

		public string SecondUserAvatar
		{
			get => _secondUserAvatar;
			set => Set(ref _secondUserAvatar, value);
		}

		public string ThirdUserAvatar
		{
			get => _thirdUserAvatar;
			set => Set(ref _thirdUserAvatar, value);
		}
		public string FourthUserAvatar
		{
			get => _fourthUserAvatar;
			set => Set(ref _fourthUserAvatar, value);
		}
		public string CurrentTradePoint
		{
			get => _currentTradePoint;
			set => Set(ref _currentTradePoint, value);
		}

		public string CurrentTradePointPricesList
		{
			get => _currentTradePointPricesList;
			set => Set(ref _currentTradePointPricesList, value);
		}

		public bool LeftDrawerShown
		{
			get { return _leftDrawerShown; }
			set { Set(ref _leftDrawerShown, value); }
		}

		public bool DeferredCountVisible
		{
			get { return _deferredCountVisible; }
			set { Set(ref _deferredCountVisible, value); }
		}

		public bool UnsendCountVisible
		{
			get { return _unsendCountVisible; }
			set { Set(ref _unsendCountVisible, value); }
		}

		public bool UserArrowVisible
		{
			get { return _userArrowVisible; }
			set { Set(ref _userArrowVisible, value); }
		}

		public bool TradePointArrowVisible
		{
			get { return _tradePointArrowVisible; }
			set { Set(ref _tradePointArrowVisible, value); }
		}

		/// <summary>
		/// Read live from the settings on each access; this class raises no change notification for
		/// it.
		/// </summary>
		public bool SoftKeyboardOn => _applicationSettingsService.ApplicationSettings.SoftKeyboardOn;

		public string DeferredCount
		{
			get { return _deferredCount; }
			set { Set(ref _deferredCount, value); }
		}

		public string UnsendCount
		{
			get { return _unsendCount; }
			set { Set(ref _unsendCount, value); }
		}

		public bool UnfinishedDocumentVisible
		{
			get { return _unfinishedDocumentVisible; }
			set { Set(ref _unfinishedDocumentVisible, value); }
		}

		public bool OrdersCountVisible
		{
			get { return _ordersCountVisible; }
			set { Set(ref _ordersCountVisible, value); }
		}

		public string OrdersCount
		{
			get { return _ordersCount; }
			set { Set(ref _ordersCount, value); }
		}

		public bool CashboxMenuItemVisible
		{
			get { return _cashboxMenuItemVisible; }
			set { Set(ref _cashboxMenuItemVisible, value); }
		}

		public bool ReferralMenuItemVisible
		{
			get { return _referralMenuItemVisible; }
			set { Set(ref _referralMenuItemVisible, value); }
		}

		public bool UcsAcquiringMenuItemVisible
		{
			get { return _ucsAcquiringMenuItemVisible; }
			set { Set(ref _ucsAcquiringMenuItemVisible, value); }
		}

		public bool OrdersMenuItemVisible
		{
			get { return _ordersMenuItemVisible; }
			set { Set(ref _ordersMenuItemVisible, value); }
		}

		public bool BonusCardMenuItemVisibility
		{
			get { return _bonusCardMenuItemVisibility; }
			set { Set(ref _bonusCardMenuItemVisibility, value); }
		}

		public bool SecondScreenVisible
		{
			get { return _secondScreenVisible; }
			set { Set(ref _secondScreenVisible, value); }
		}

		public string SecondScreenTitle
		{
			get { return _secondScreenTitle; }
			set { Set(ref _secondScreenTitle, value); }
		}

		public ExplanatoryMessageType MessageType
		{
			get { return _messageType; }
			set { Set(ref _messageType, value); }
		}

		public bool TradePointsMenuVisible
		{
			get { return _tradePointsMenuVisible; }
			set { Set(ref _tradePointsMenuVisible, value); }
		}

		public bool MainMenuVisible
		{
			get { return _mainMenuVisible; }
			set { Set(ref _mainMenuVisible, value); }
		}

		public bool ChangeUserMenuVisible
		{
			get { return _changeUserMenuVisible; }
			set { Set(ref _changeUserMenuVisible, value); }
		}

		public bool PricesListsMenuVisible
		{
			get { return _pricesListsMenuVisible; }
			set { Set(ref _pricesListsMenuVisible, value); }
		}
		public IReadOnlyList<Outlet> TradePoints
		{
			get { return _tradePoints; }
			set { Set(ref _tradePoints, value); }
		}
		public IReadOnlyList<Account> Accounts
		{
			get { return _accounts; }
			set { Set(ref _accounts, value); }
		}

		public int SelectedTradePoint
		{
			get { return _selectedTradePoint; }
			set { Set(ref _selectedTradePoint, value); }
		}

		public int SelectedUser
		{
			get { return _selectedUser; }
			set { Set(ref _selectedUser, value); }
		}

		public void OpenInSecondScreenCommand()
		{
		}

		/// <summary>
		/// Lets the user reopen the startup wizard for the current account at any time, not only on
		/// the first start.
		/// </summary>
		public void OnStartupWizardClick()
		{
			ShowStartupWizardRequested.OnNext(_currentAccountContext);
		}
	}
}
