/*
 * Keeps the signed-in user, the outlets that user may work in, the current outlet and the price
 * list chosen for it, and passes most settings writes on to the application settings or partner
 * service. Loading from local storage, loading from the server, applying an account and switching
 * outlets all share the fields below. Most of these paths run inside one AsyncLock, but
 * SetUser(Account) and the partner-outlets handler do not. Each path first settles the current
 * outlet, then the price list: the saved choice when valid, otherwise a fallback that is written
 * back into the settings. Each path then raises the matching change events. The constructor
 * attaches two event handlers and starts the local load, and Dispose detaches those handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fiscal;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Partner;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Resources.Strings;
using Nito.AsyncEx;
using PrinterDriver = Fiscal.PrinterDriver;

namespace Cydevel.Core.Features.User
{
	using User = global::Cydevel.Core.Api.Cydevel.Data.User;

	/// <summary>
	/// Disposing only detaches the two event handlers that the constructor attached; the cached
	/// user, outlet and price-list state stay as they are.
	/// </summary>
	internal sealed class UserService : IUserService, IDisposable
	{
		private readonly IApplicationSettingsService _applicationSettingsService;
		private readonly AccountContext _accountContext;
		private readonly IPartnerService _partnerService;
		private readonly INetworkManager _networkManager;
		private readonly IUserSettingsRepository _userSettingsRepository;
		private readonly IPriceListRepository _priceListRepository;
		private readonly ILoginHelper _loginHelper;
		private readonly IGlobalAlertDialogService _globalAlertDialogService;
		private readonly IAppDeviceService _appDeviceService;
		private readonly ILogger _logger;
		/// <summary>
		/// Serializes the local load, server load, outlet switch request, outlet switch and
		/// settings saves, all of which read and replace the current-outlet fields below.
		/// </summary>
		private readonly AsyncLock _lock = new AsyncLock();
		/// <summary>
		/// Per-user saved settings, empty until a user is loaded; several members read .Value
		/// directly and so need a user to have been loaded first.
		/// </summary>
		private Maybe<UserSettings> _userSettings;
		/// <summary>
		/// Outlet the user is working in; null until one is picked from the saved id or from the
		/// user's outlets.
		/// </summary>
		private Outlet _currentDepartment;
		/// <summary>
		/// Price list in use for the current outlet, exposed as CurrentDepartmentPriceList: the
		/// saved choice when it belongs to the outlet, otherwise a fallback.
		/// </summary>
		private Guid? _currentDepartmentPriceListId;
		/// <summary>
		/// Outlet price lists, read from the repository by the local load and SetUser(Account), or
		/// replaced by the server copy in LoadUser.
		/// </summary>
		private IReadOnlyList<OutletPricesList> _pricesLists;

		public UserService(
			IApplicationSettingsService applicationSettingsService,
			AccountContext accountContext,
			IPartnerService partnerService,
			INetworkManager networkManager,
			IUserSettingsRepository userSettingsRepository,
			ILoginHelper loginHelper,
			IGlobalAlertDialogService globalAlertDialogService,
			IPriceListRepository priceListRepository,
			ILogger logger,
			IAppDeviceService appDeviceService)
		{
			_applicationSettingsService = applicationSettingsService ?? throw new ArgumentNullException(nameof(applicationSettingsService));
			_accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
			_partnerService = partnerService ?? throw new ArgumentNullException(nameof(partnerService));
			_networkManager = networkManager ?? throw new ArgumentNullException(nameof(networkManager));
			_appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
			_userSettingsRepository = userSettingsRepository ?? throw new ArgumentNullException(nameof(userSettingsRepository));
			_loginHelper = loginHelper ?? throw new ArgumentNullException(nameof(loginHelper));
			_globalAlertDialogService = globalAlertDialogService ?? throw new ArgumentNullException(nameof(globalAlertDialogService));
			_priceListRepository = priceListRepository ?? throw new ArgumentNullException(nameof(priceListRepository));
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));

			// Both handlers are detached again in Dispose.
			networkManager.CurrentDepartmentSwitchRequsted += NetworkManagerOnCurrentDepartmentSwitchRequsted;
			partnerService.DepartmentsChanged += PartnerServiceOnDepartmentsChanged;

			// Not awaited: the constructor returns while the load may still run, and because the
			// load takes _lock, locked calls that come after it wait for it.
			LoadFromDatabase();
		}

		/// <summary>
		/// Re-picks the current outlet and its price list after the partner's outlet set changes,
		/// then raises PartnerDepartmentsChanged; this handler does not take _lock.
		/// </summary>
		private void PartnerServiceOnDepartmentsChanged(object sender, DepartmentsChangedArgs e)
		{
			// Nothing to redo before any outlet has been chosen, or when no unlocked outlet is
			// left.
			if (_currentDepartment == null || UnlockedDepartments?.Count == 0)
				return;

			var departments = UnlockedDepartments;
			// Keeps the same outlet if it is still unlocked, otherwise the first unlocked one.
			// Example: current A with unlocked [B, C] gives B.
			var newCurrentDepartment = departments.FirstOrDefault(d => d.Id == _currentDepartment.Id) ?? departments[0];
			_currentDepartment = newCurrentDepartment;

			// The saved choice wins only when settings exist, have an entry for this outlet, and
			// that entry is the outlet's main list or one of its additional lists; otherwise the
			// main list is used. Example: saved X, main M, additional [X] gives X; saved Y gives
			// M.
			_currentDepartmentPriceListId = _userSettings.HasValue && _userSettings.Value.SelectedPriceLists?.ContainsKey(newCurrentDepartment.Id) == true
				&& (newCurrentDepartment.PriceListId == _userSettings.Value.SelectedPriceLists[newCurrentDepartment.Id]
				|| newCurrentDepartment.AdditionalPriceListIds.ToList().Contains(_userSettings.Value.SelectedPriceLists[newCurrentDepartment.Id] ?? Guid.Empty))
				? _userSettings.Value.SelectedPriceLists[newCurrentDepartment.Id]
				: newCurrentDepartment.PriceListId;

			// If the picked id is not among the known price lists, the outlet's main list is used
			// when known, else the first known additional list, and that choice is written into
			// the saved settings; if neither is known, the picked id stays.
			if (_userSettings.HasValue && _userSettings.Value.SelectedPriceLists != null && PricesLists.FirstOrDefault(t => t.Id == _currentDepartmentPriceListId) == null)
			{
				if (PricesLists.FirstOrDefault(t => t.Id == _currentDepartment.PriceListId) != null)
				{
					_userSettings.Value.SelectedPriceLists[_currentDepartment.Id] = _currentDepartment.PriceListId;
					_currentDepartmentPriceListId = _currentDepartment.PriceListId;
				}
				else if (_currentDepartment.AdditionalPriceListIds.Any())
				{
					foreach (var additionalPricesList in _currentDepartment.AdditionalPriceListIds)
					{
						if (PricesLists.FirstOrDefault(t => t.Id == additionalPricesList) != null)
						{
							_userSettings.Value.SelectedPriceLists[_currentDepartment.Id] = additionalPricesList;
							_currentDepartmentPriceListId = additionalPricesList;
							break;
						}
					}
				}
			}
			// Raised on every pass that gets past the early return, whether or not the outlet or
			// price list changed.
			PartnerDepartmentsChanged?.Invoke(this, _accountContext);
		}

		/// <summary>
		/// When the server asks for an outlet switch, drops the current outlet under the lock and
		/// shows the server's message only if some unlocked outlet is still left.
		/// </summary>
		private void NetworkManagerOnCurrentDepartmentSwitchRequsted(object sender, CurrentDepartmentSwitchRequestedArgs currentDepartmentSwitchRequstedArgs)
		{
			_lock.Lock(() =>
			{
				// Either moves to another unlocked outlet or forces logout when none remains.
				DeleteCurrentDepartment();

				if (UnlockedDepartments.Count > 0)
					_globalAlertDialogService.ShowDialog(currentDepartmentSwitchRequstedArgs.Message);
			});
		}

		/// <summary>
		/// Restores the partner data, price lists, user settings and current outlet from local
		/// storage; does nothing when the account has no user.
		/// </summary>
		private async void LoadFromDatabase()
		{
			using (await _lock.LockAsync().ConfigureAwait(false))
			{
				if (_accountContext.Account.User != null)
				{
					// Must run first: UnlockedDepartments filters the partner's outlets by the
					// user's outlet ids.
					_partnerService.LoadFromDatabase(_accountContext);
					_pricesLists = _priceListRepository.GetOutletsPricesLists();
					// Read before the outlet is picked, since the saved outlet id and per-outlet
					// price-list choices come from these settings.
					_userSettings = _userSettingsRepository.GetUserSettings(_accountContext.Account.User.Id);

					if (UnlockedDepartments.Count > 0)
					{
						// Takes the saved current shop when it is among the unlocked ones,
						// otherwise the first unlocked shop.
						_currentDepartment = UnlockedDepartments.FirstOrDefault(d => d.Id == _userSettings.Value.CurrentDepartmentServerId) ?? UnlockedDepartments[0];

						// Kept so the price-list event below fires only for a first or different
						// selection.
						var oldPriceListGuid = _currentDepartmentPriceListId;
						// Same choice rule as in the partner-outlets handler: the saved entry
						// counts only if it is the outlet's main list or one of its additional
						// lists.
						_currentDepartmentPriceListId = _userSettings.Value.SelectedPriceLists != null
							&& _userSettings.Value.SelectedPriceLists.ContainsKey(_currentDepartment.Id)
							&& (_currentDepartment.PriceListId == _userSettings.Value.SelectedPriceLists[_currentDepartment.Id]
							|| _currentDepartment.AdditionalPriceListIds.ToList()
								.Contains(_userSettings.Value.SelectedPriceLists[_currentDepartment.Id]
								?? Guid.Empty))
							? _userSettings.Value.SelectedPriceLists[_currentDepartment.Id]
							: _currentDepartment.PriceListId;

						// Same fallback as in the partner-outlets handler: main list if known,
						// else the first known additional list, stored back into the settings.
						if (_userSettings.Value.SelectedPriceLists != null && PricesLists.FirstOrDefault(t => t.Id == _currentDepartmentPriceListId) == null)
						{
							if (PricesLists.FirstOrDefault(t => t.Id == _currentDepartment.PriceListId) != null)
							{
								_userSettings.Value.SelectedPriceLists[_currentDepartment.Id] = _currentDepartment.PriceListId;
								_currentDepartmentPriceListId = _currentDepartment.PriceListId;
							}
							else if (_currentDepartment.AdditionalPriceListIds.Any())
							{
								foreach (var additionalPricesList in _currentDepartment.AdditionalPriceListIds)
								{
									if (PricesLists.FirstOrDefault(t => t.Id == additionalPricesList) != null)
									{
										_userSettings.Value.SelectedPriceLists[_currentDepartment.Id] = additionalPricesList;
										_currentDepartmentPriceListId = additionalPricesList;
										break;
									}
								}
							}
						}

						// A null previous value counts as a change, so the first resolution always
						// notifies listeners.
						if (oldPriceListGuid == null || oldPriceListGuid != _currentDepartmentPriceListId)
							CurrentDepartmentPricesListChanged?.Invoke(this, _accountContext);
					}
				}
			}
		}

		/// <summary>
		/// Keeps the partner's outlets whose ids are in the user's outlet list, in the partner's
		/// order, as a new list on every call.
		/// </summary>
		private static List<Outlet> GetDepartmentFilteredByUser(IEnumerable<Outlet> departments, User user) =>
			departments.Where(t => user.Outlets.Contains(t.Id)).ToList();

		public User User => _accountContext.Account.User;

		public IReadOnlyList<Outlet> Departments => UnlockedDepartments;

		public IReadOnlyList<OutletPricesList> PricesLists => _pricesLists;

		/// <summary>
		/// Recomputed on each read, so it follows the latest partner outlets and the user's current
		/// outlet ids.
		/// </summary>
		private IReadOnlyList<Outlet> UnlockedDepartments => GetDepartmentFilteredByUser(_partnerService.Departments, User);

		/// <summary>
		/// Under the lock, fetches the user from the server, then refreshes the account user,
		/// partner, price lists, current outlet and its price list, raises events and saves.
		/// Returns the first failure met, or the user-data result on success.
		/// </summary>
		public Task<Result> LoadUser(Guid userServerId, bool calledFromLogin) => _lock.LockAsync<Result>(async () =>
		{
			var oldUser = _accountContext.Account.User;
			// A missing previous user counts as having no outlets, so the outlet comparison near
			// the end reports a change for any user who has outlets.
			var oldOutletsIds = oldUser?.Outlets ?? new Guid[0];

			// The local clock reading is marked as UTC without any conversion.
			var dateTime = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc);
			var userDataResult = await _networkManager.GetUserData(userServerId, dateTime).ConfigureAwait(false);
			if (userDataResult.Failure)
				return userDataResult;

			// Only sellers, senior sellers and partners go on; any other role fails with the
			// admin-login message before anything is changed.
			if (userDataResult.Value.Role != UserRole.Seller
				&& userDataResult.Value.Role != UserRole.Partner
				&& userDataResult.Value.Role != UserRole.SeniorSeller)
				return Result.Fail(Resources.Strings.ApiResponseResources.login_admin_error);

			var userData = userDataResult.Value;

			// A user without outlets fails; outside login this also forces a logout first.
			if (userData.Outlets.Length == 0)
			{
				if (!calledFromLogin)
				{
					_logger.Log($"LOGOUT: user outlets count == 0, userId = {userData.Id}");
					_loginHelper.Logout(new Login.LoginMode.Logout.Force(false, _accountContext.Account, ApiResponseResources.no_available_departments), _accountContext);
				}

				return Result.Fail(ApiResponseResources.no_departments_login);
			}

			// The account user is replaced before the partner load below, which is handed this new
			// user.
			_accountContext.Account.User = userData;

			var newUser = userData;

			// Reuses the cached settings only when they belong to the same server user; otherwise
			// reads that user's settings from the repository.
			var userSettings = _userSettings.HasValue && _userSettings.Value.UserServerId == userServerId
				? _userSettings.Value
				: _userSettingsRepository.GetUserSettings(userServerId);

			var oldCurrentDepartmentId = userSettings.CurrentDepartmentServerId;
			// Keeps the saved outlet if the user still has it, else takes the user's first outlet.
			// Example: saved B with outlets [A, B] gives B; saved C gives A.
			var newCurrentDepartmentId = GetNewCurrentDepartment(oldCurrentDepartmentId, userData.Outlets);

			// Worked out now, while the old user is known, but raised only after the outlet and
			// price lists are settled.
			var userChanged = SetUser(oldUser, newUser);

			var partnerResult = await _partnerService.LoadPartner(_accountContext, newUser).ConfigureAwait(false);
			if (partnerResult.Failure)
				return partnerResult;

			var pricesListsResult = await _networkManager.GetOutletsPricesLists().ConfigureAwait(false);

			if (pricesListsResult.Failure)
				return pricesListsResult;

			// The server lists are stored locally first; the old field value is kept for the list
			// comparison near the end.
			_priceListRepository.UpdateOutletPricesLists(pricesListsResult.Value);

			var oldPricesLists = _pricesLists;
			_pricesLists = pricesListsResult.Value;

			if (newCurrentDepartmentId != null)
			{
				// First needs the picked id among the partner outlets the user may use; otherwise
				// it throws InvalidOperationException inside the locked task.
				_currentDepartment = UnlockedDepartments.First(d => d.Id == newCurrentDepartmentId.Value);
				var oldPriceListGuid = _currentDepartmentPriceListId;
				// Same choice rule as the other paths, but applied to the settings object picked
				// above rather than the cached field.
				_currentDepartmentPriceListId = userSettings.SelectedPriceLists != null
					&& userSettings.SelectedPriceLists.ContainsKey(newCurrentDepartmentId)
					&& (_currentDepartment.PriceListId == userSettings.SelectedPriceLists[newCurrentDepartmentId]
					|| _currentDepartment.AdditionalPriceListIds.ToList()
						.Contains(userSettings.SelectedPriceLists[newCurrentDepartmentId]
						?? Guid.Empty))
					? userSettings.SelectedPriceLists[newCurrentDepartmentId]
					: _currentDepartment.PriceListId;

				// Same fallback as the other paths; the fallback is written into this settings
				// object.
				if (userSettings.SelectedPriceLists != null
					&& PricesLists.FirstOrDefault(t => t.Id == _currentDepartmentPriceListId) == null)
				{
					if (PricesLists.FirstOrDefault(t => t.Id == _currentDepartment.PriceListId) != null)
					{
						userSettings.SelectedPriceLists[_currentDepartment.Id] = _currentDepartment.PriceListId;
						_currentDepartmentPriceListId = _currentDepartment.PriceListId;
					}
					else if (_currentDepartment.AdditionalPriceListIds.Any())
					{
						foreach (var additionalPricesList in _currentDepartment.AdditionalPriceListIds)
						{
							if (PricesLists.FirstOrDefault(t => t.Id == additionalPricesList) != null)
							{
								userSettings.SelectedPriceLists[_currentDepartment.Id] = additionalPricesList;
								_currentDepartmentPriceListId = additionalPricesList;
								break;
							}
						}
					}
				}

				if (oldPriceListGuid == null || oldPriceListGuid != _currentDepartmentPriceListId)
					CurrentDepartmentPricesListChanged?.Invoke(this, _accountContext);
			}

			// The picked outlet id is written and these settings become the cached copy even when
			// nothing else changed.
			userSettings.CurrentDepartmentServerId = newCurrentDepartmentId;
			_userSettings = userSettings;

			if (userChanged != null)
				OnUserChanged(userChanged);

			// Compares outlet ids regardless of order, so [A, B] and [B, A] raise nothing.
			if (!oldOutletsIds.OrderBy(t => t).SequenceEqual(userData.Outlets.OrderBy(t => t)))
				DepartmentsChanged?.Invoke(this, _accountContext);

			// The outlet-changed dialog shows only when a previously saved outlet was replaced,
			// not on the first pick.
			if (newCurrentDepartmentId != null && (oldCurrentDepartmentId != newCurrentDepartmentId))
			{
				CurrentDepartmentChanged?.Invoke(this, _accountContext);
				if (oldCurrentDepartmentId != null)
					_globalAlertDialogService.ShowDialog(CommonResources.trade_point_was_changed);
			}

			// This can raise a second price-list event in the same call, after the one raised for
			// the outlet above.
			if (oldPricesLists == null || !oldPricesLists.Equals(_pricesLists))
				CurrentDepartmentPricesListChanged?.Invoke(this, _accountContext);

			// The account is saved here only for a changed user outside the login flow.
			if (userChanged != null && !calledFromLogin)
				await _accountContext.SaveAccount().ConfigureAwait(false);

			// Settings are saved only when the current outlet id changed.
			if (oldCurrentDepartmentId != newCurrentDepartmentId)
				await _userSettingsRepository.InsertOrUpdateUserSettingsAsync(userSettings).ConfigureAwait(false);

			return userDataResult;
		});

		/// <summary>
		/// Applies an account that is already at hand without server calls: it uses the account's
		/// user, reloads the partner data and the local price lists, and then runs the same outlet,
		/// price-list and event steps as LoadUser. It does not take the lock and shows no dialog.
		/// </summary>
		public async Task SetUser(Account account)
		{
			var oldUser = _accountContext.Account.User;
			var oldOutletsIds = oldUser?.Outlets ?? new Guid[0];
			// The settings are looked up by the user id from the account's token rather than the
			// id on the user object.
			var serverId = account.DeserializedToken.UserId;
			var newUser = account.User;

			var userSettings = _userSettings.HasValue && _userSettings.Value.UserServerId == serverId
				? _userSettings.Value
				: _userSettingsRepository.GetUserSettings(serverId);

			var oldCurrentDepartmentId = userSettings.CurrentDepartmentServerId;
			var newCurrentDepartmentId = GetNewCurrentDepartment(oldCurrentDepartmentId, account.User.Outlets);

			var userChanged = SetUser(oldUser, newUser);

			// Must finish before the outlet lookup below, which goes through UnlockedDepartments.
			await _partnerService.SetPartner(_accountContext).ConfigureAwait(false);

			var oldPricesLists = _pricesLists;

			// Price lists come from local storage here, not from the server.
			_pricesLists = _priceListRepository.GetOutletsPricesLists();

			if (newCurrentDepartmentId != null)
			{
				_currentDepartment = UnlockedDepartments.First(d => d.Id == newCurrentDepartmentId.Value);
				var oldPriceListGuid = _currentDepartmentPriceListId;
				_currentDepartmentPriceListId = userSettings.SelectedPriceLists != null
					&& userSettings.SelectedPriceLists.ContainsKey(newCurrentDepartmentId)
					&& (_currentDepartment.PriceListId == userSettings.SelectedPriceLists[newCurrentDepartmentId]
					|| _currentDepartment.AdditionalPriceListIds.ToList().Contains(userSettings.SelectedPriceLists[newCurrentDepartmentId] ?? Guid.Empty))
					? userSettings.SelectedPriceLists[newCurrentDepartmentId]
					: _currentDepartment.PriceListId;

				if (userSettings.SelectedPriceLists != null && PricesLists.FirstOrDefault(t => t.Id == _currentDepartmentPriceListId) == null)
				{
					if (PricesLists.FirstOrDefault(t => t.Id == _currentDepartment.PriceListId) != null)
					{
						userSettings.SelectedPriceLists[_currentDepartment.Id] = _currentDepartment.PriceListId;
						_currentDepartmentPriceListId = _currentDepartment.PriceListId;
					}
					else if (_currentDepartment.AdditionalPriceListIds.Any())
					{
						foreach (var additionalPricesList in _currentDepartment.AdditionalPriceListIds)
						{
							if (PricesLists.FirstOrDefault(t => t.Id == additionalPricesList) != null)
							{
								userSettings.SelectedPriceLists[_currentDepartment.Id] = additionalPricesList;
								_currentDepartmentPriceListId = additionalPricesList;
								break;
							}
						}
					}
				}

				if (oldPriceListGuid == null || oldPriceListGuid != _currentDepartmentPriceListId)
					CurrentDepartmentPricesListChanged?.Invoke(this, _accountContext);
			}

			userSettings.CurrentDepartmentServerId = newCurrentDepartmentId;
			_userSettings = userSettings;

			if (userChanged != null)
				OnUserChanged(userChanged);

			if (!oldOutletsIds.OrderBy(t => t).SequenceEqual(account.User.Outlets.OrderBy(t => t)))
				DepartmentsChanged?.Invoke(this, _accountContext);

			// Unlike LoadUser, no dialog is shown when the outlet changes.
			if (newCurrentDepartmentId != null && oldCurrentDepartmentId != newCurrentDepartmentId)
				CurrentDepartmentChanged?.Invoke(this, _accountContext);

			if (oldPricesLists == null || !oldPricesLists.Equals(_pricesLists))
				CurrentDepartmentPricesListChanged?.Invoke(this, _accountContext);

			if (oldCurrentDepartmentId != newCurrentDepartmentId)
				await _userSettingsRepository.InsertOrUpdateUserSettingsAsync(userSettings).ConfigureAwait(false);
		}

		/// <summary>
		/// Picks the outlet to use: the previous id if it is still listed, else the first listed
		/// id, or null for an empty list. Example: previous null with [A, B] gives A; previous B
		/// with [A] gives A; anything with [] gives null.
		/// </summary>
		private Guid? GetNewCurrentDepartment(Guid? oldCurrentDepartmentServerId, IReadOnlyList<Guid> departmentServerIds)
		{
			if (oldCurrentDepartmentServerId == null && departmentServerIds.Count > 0)
				return departmentServerIds.First();
			if (oldCurrentDepartmentServerId != null && departmentServerIds.Count == 0)
				return null;
			if (oldCurrentDepartmentServerId == null && departmentServerIds.Count == 0)
				return null;
			if (oldCurrentDepartmentServerId != null && departmentServerIds.Count > 0)
				return departmentServerIds.Contains(oldCurrentDepartmentServerId.Value)
					? oldCurrentDepartmentServerId
					: departmentServerIds.First();

			// The four checks above cover every mix of a null or set id with an empty or non-empty
			// list, so this is not reached.
			throw new InvalidOperationException();
		}

		public void SetSigmaWasChecked(bool wasChecked)
		{
			_applicationSettingsService.SetSigmaWasChecked(wasChecked);
		}

		public event EventHandler<UserChangedArgs> UserChanged;
		public event EventHandler<AccountContext> DepartmentsChanged;
		public event EventHandler<AccountContext> CurrentDepartmentChanged;
		public event EventHandler<AccountContext> CurrentDepartmentPricesListChanged;
		public event EventHandler<AccountContext> PartnerDepartmentsChanged;

		/// <summary>
		/// Null until some path has settled a price list.
		/// </summary>
		public Guid? CurrentDepartmentPriceList => _currentDepartmentPriceListId;

		/// <summary>
		/// These settings events are passed straight through from the application settings service.
		/// </summary>
		public Event PhoneModePriceListViewChanged => _applicationSettingsService.PhoneModePriceListViewChanged;

		public Event TabletModePriceListViewChanged => _applicationSettingsService.TabletModePriceListViewChanged;

		public Event ProductsViewModeChanged => _applicationSettingsService.ProductsViewModeChanged;

		public Event KeepScreenOnChanged => _applicationSettingsService.KeepScreenOnChanged;

		public Event ThumbnailItemsCountChanged => _applicationSettingsService.ThumbnailItemsCountChanged;

		/// <summary>
		/// The plain setters in this class pass their value unchanged to the application settings
		/// service; the category-id setters go to the partner service instead.
		/// </summary>
		public void SetTabletMode(TabletMode tabletMode)
		{
			_applicationSettingsService.SetTabletMode(tabletMode);
		}

		public void SetPhoneModePriceListView(PriceListView phoneModePriceListView)
		{
			_applicationSettingsService.SetPhoneModePriceListView(phoneModePriceListView);
		}

		public void SetTabletModePriceListView(PriceListView tabletModePriceListView)
		{
			_applicationSettingsService.SetTabletModePriceListView(tabletModePriceListView);
		}

		public void SetPriceListAreaWidth(PriceListAreaWidth priceListAreaWidth)
		{
			_applicationSettingsService.SetPriceListAreaWidth(priceListAreaWidth);
		}

		public void SetProductsViewMode(ProductsViewMode productsViewMode)
		{
			_applicationSettingsService.SetProductsViewMode(productsViewMode);
		}

		/// <summary>
		/// Tab category ids are kept by the partner service, not in the application settings.
		/// </summary>
		public Task SetPriceListAllTabCategoryId(Guid categoryId) => _partnerService.SetPriceListAllTabCategoryId(categoryId);

		public Task SetPriceListFavoritesTabCategoryId(Guid categoryId) => _partnerService.SetPriceListFavoritesTabCategoryId(categoryId);

		public Task SetPriceListStoreTabCategoryId(Guid categoryId) => _partnerService.SetPriceListStoreTabCategoryId(categoryId);

		public void SetItemAddedAlertOn(bool on)
		{
			_applicationSettingsService.SetItemAddedAlertOn(on);
		}

		public void SetFastPhoneItemAddingOn(bool on)
		{
			_applicationSettingsService.SetFastPhoneItemAddingOn(on);
		}

		public void SetStartOnStartupOn(bool on)
		{
			_applicationSettingsService.SetStartOnStartupOn(on);
		}

		public void SetIsFirstStartOn(bool on)
		{
			_applicationSettingsService.SetIsFirstStartOn(on);
		}

		public void SetStartWithFullscreenOn(bool on)
		{
			_applicationSettingsService.SetStartWithFullscreenOn(on);
		}

		public void SetExternalPaymentNoticeOn(bool on)
		{
			_applicationSettingsService.SetExternalPaymentNoticeOn(on);
		}

		public void SetCheckCommentEnabled(bool on)
		{
			_applicationSettingsService.SetCheckCommentEnabled(on);
		}

		public void SetDiscountInsideProductPrice(bool on)
		{
			_applicationSettingsService.SetDiscountInsideProductPrice(on);
		}

		public void SetPriceListSortMode(PriceListSortMode mode)
		{
			_applicationSettingsService.SetPriceListSortMode(mode);
		}

		/// <summary>
		/// Under the lock, records the chosen price list for the current outlet, notifies on a
		/// change and saves the settings; it needs a loaded user, a current outlet and an existing
		/// map of saved choices.
		/// </summary>
		public void SetCurrentDepartmentPriceList(Guid selectedPriceListId) => _lock.LockAsync(async () =>
		{
			var oldSelectedPriceListId = _currentDepartmentPriceListId;
			_currentDepartmentPriceListId = selectedPriceListId;
			// Adds or overwrites the saved choice for the current outlet.
			_userSettings.Value.SelectedPriceLists[_currentDepartment.Id] = selectedPriceListId;

			// Listeners hear a real change, and also the first choice when none existed before.
			if (oldSelectedPriceListId == null || oldSelectedPriceListId != selectedPriceListId)
				CurrentDepartmentPricesListChanged?.Invoke(this, _accountContext);
			await _userSettingsRepository.InsertOrUpdateUserSettingsAsync(_userSettings.Value).ConfigureAwait(false);
		});

		public void SetPrintBarcodesOnCheck(bool on)
		{
			_applicationSettingsService.SetPrintBarcodesOnCheck(on);
		}

		public void SetShowSellerInfoOn(bool on)
		{
			_applicationSettingsService.SetShowSellerInfoOn(on);
		}

		public void SetCheckViewType(CheckViewType type)
		{
			_applicationSettingsService.SetCheckViewType(type);
		}

		public void SetPhoneTabletModeOn(bool on)
		{
			_applicationSettingsService.SetPhoneTabletModeOn(on);
		}

		public void SetSberbankPaymentOn(bool sberbankPaymentOn)
		{
			_applicationSettingsService.SetSberbankPaymentOn(sberbankPaymentOn);
		}

		public void SetAdditionalPaymentTypes(AdditionalPaymentType[] types)
		{
			_applicationSettingsService.SetAdditionalPaymentTypes(types);
		}

		public void SetUcsPaymentOn(bool ucsPaymentOn)
		{
			_applicationSettingsService.SetUcsPaymentOn(ucsPaymentOn);
		}

		public Task SetStocktakeCategoryId(Guid categoryId)
		{
			return _partnerService.SetStocktakeCategoryId(categoryId);
		}

		public void SetKeepScreenOn(bool keepScreenOn)
		{
			_applicationSettingsService.SetKeepScreenOn(keepScreenOn);
		}

		public void SetOfferReferalOn(bool offerReferalEnabled)
		{
			_applicationSettingsService.SetOfferReferalOn(offerReferalEnabled);
		}

		public void SetScaleOn(bool scaleEnabled)
		{
			_applicationSettingsService.SetScaleOn(scaleEnabled);
		}

		public void SetSoftKeyboardOn(bool on)
		{
			_applicationSettingsService.SetSoftKeyboardOn(on);
		}

		/// <summary>
		/// Builds change args for a first user or a different one; returns null when an old user
		/// exists and IsEqualTo treats both as equal, and throws for a null new user.
		/// </summary>
		private UserChangedArgs SetUser(User oldUser, User newUser)
		{
			if (newUser == null)
				throw new ArgumentNullException(nameof(newUser));

			if (oldUser != null && User.IsEqualTo(oldUser, newUser))
				return null;

			return new UserChangedArgs(oldUser, newUser);
		}

		private void OnUserChanged(UserChangedArgs e)
		{
			UserChanged?.Invoke(this, e);
		}

		public ApplicationSettings ApplicationSettings => _applicationSettingsService.ApplicationSettings;

		public Database.TenantDatabase.Entities.PartnerSettings PartnerSettings => _partnerService.PartnerSettings;

		/// <summary>
		/// The cached settings; these exist only after a user has been loaded.
		/// </summary>
		public UserSettings UserSettings => _userSettings.Value;

		/// <summary>
		/// Keeps the labels of the enabled payment types that have an entry in
		/// AllAdditionalPaymentTypes; enabled types without one are left out.
		/// </summary>
		public string[] AdditionalPaymentTypesNames =>
			AllAdditionalPaymentTypes.Where(t => ApplicationSettings.AdditionalPaymentTypes.Contains(t.Key)).ToDictionary(i => i.Key, i => i.Value).Values.ToArray();

		/// <summary>
		/// Built again on every read, mapping each extra payment type to its localized label.
		/// </summary>
		public Dictionary<AdditionalPaymentType, string> AllAdditionalPaymentTypes =>
			new Dictionary<AdditionalPaymentType, string>
			{
				[AdditionalPaymentType.Advance] = CommonResources.additional_payment_advance,
				[AdditionalPaymentType.Credit] = CommonResources.additional_payment_credit,
				[AdditionalPaymentType.Other] = CommonResources.additional_payment_other,
				[AdditionalPaymentType.YandexEda] = CommonResources.additional_payment_yandex_eda,
				[AdditionalPaymentType.DeliveryClub] = CommonResources.additional_payment_delivery_club,
				[AdditionalPaymentType.OkoloCheremushki] = CommonResources.additional_payment_okolo_cheremushki,
				[AdditionalPaymentType.DD] = CommonResources.additional_payment_dd,
				[AdditionalPaymentType.Foodport] = CommonResources.additional_payment_foodport,
				[AdditionalPaymentType.Megamarket] = CommonResources.additional_payment_megamarket
			};

		/// <summary>
		/// Under the lock, sets the flag on the cached settings and saves them; a user must already
		/// be loaded.
		/// </summary>
		public Task SetWhatsNew(bool whatsNewFlag) => _lock.LockAsync(async () =>
		{
			_userSettings.Value.WhatsNew = whatsNewFlag;
			await _userSettingsRepository.InsertOrUpdateUserSettingsAsync(_userSettings.Value).ConfigureAwait(false);
		});

		public void SetLeftHandedMode(bool on)
		{
			_applicationSettingsService.SetLeftHandModeEnabled(on);
		}

		public void SetShowHiddenPriceElementsOn(bool on)
		{
			_applicationSettingsService.SetShowHiddenPriceElementsEnabled(on);
		}

		public void SetToggleTextSearchOn(bool on)
		{
			_applicationSettingsService.SetToggleTextSearchEnabled(on);
		}

		public void SetScannerAlertOn(bool scannerAlertOn)
		{
			_applicationSettingsService.SetScannerAlertOn(scannerAlertOn);
		}

		public void SetLastPriceWindowTabNumber(int lastPriceWindowTabNumber)
		{
			_applicationSettingsService.SetLastPriceWindowTabNumber(lastPriceWindowTabNumber);
		}

		public void SetFfdVersion(FfdVersion ffdVersion)
		{
			_applicationSettingsService.SetFfdVersion(ffdVersion);
		}

		public void SetCurrentTheme(AppThemeEnum currentTheme)
		{
			_applicationSettingsService.SetCurrentTheme(currentTheme);
		}

		/// <summary>
		/// Removes the current outlet from the user's outlet ids and saves the account, then moves
		/// to another unlocked outlet or forces logout when none remains. It is called from the
		/// switch-request handler while the lock is held.
		/// </summary>
		private void DeleteCurrentDepartment()
		{
			var oldCurrentDepartment = _currentDepartment;
			if (oldCurrentDepartment == null)
				return;

			var oldCurrentDepartmentId = oldCurrentDepartment.Id;
			var outlets = _accountContext.Account.User.Outlets.ToList();
			outlets.RemoveAll(t => t == oldCurrentDepartmentId);
			_accountContext.Account.User.Outlets = outlets.ToArray();
			// The account save runs on the thread pool, and this thread waits for it before the
			// next outlet is chosen.
			Task.Run(() => _accountContext.SaveAccount()).Wait();

			// The removed id is already gone from the user's outlets, so GetNewCurrentDepartment
			// returns the first remaining unlocked id, or null when none is left.
			var departments = UnlockedDepartments;
			var newCurrentDepartmentId = GetNewCurrentDepartment(oldCurrentDepartment.Id, departments.Select(d => d.Id).ToList());

			if (newCurrentDepartmentId != null)
			{
				_currentDepartment = departments.First(d => d.Id == newCurrentDepartmentId.Value);
				// Only the outlet and its saved id change here; the price-list field keeps its
				// earlier value.
				_userSettings.Value.CurrentDepartmentServerId = newCurrentDepartmentId;
			}
			else
			{
				_logger.Log($"LOGOUT: new user departmentId == null");
				_loginHelper.Logout(new Login.LoginMode.Logout.Force(false, _accountContext.Account, ApiResponseResources.department_unavailable_or_blocked), _accountContext);
			}

			if (newCurrentDepartmentId != null && oldCurrentDepartmentId != newCurrentDepartmentId)
				CurrentDepartmentChanged?.Invoke(this, _accountContext);

			// The old id was just removed, so it always differs from the new one and the save
			// always starts here.
			if (oldCurrentDepartmentId != newCurrentDepartmentId)
				_userSettingsRepository.InsertOrUpdateUserSettingsAsync(_userSettings.Value);
		}

		public Outlet CurrentDepartment => _currentDepartment;

		/// <summary>
		/// All four must hold: receipts print on request, the device type is Regular or Sigma, the
		/// driver is Atol10, and check printing is enabled.
		/// </summary>
		public bool IsPrintingByRequest()
			=> ApplicationSettings.PrintReceiptMode == PrintReceiptMode.PrintOnRequest
				&& (_appDeviceService.DeviceType == DeviceType.Regular || _appDeviceService.DeviceType == DeviceType.Sigma)
				&& ApplicationSettings.PrinterDriver == PrinterDriver.Atol10
				&& ApplicationSettings.CheckPrintingEnabled;

		/// <summary>
		/// Under the lock, switches to the given outlet, picks its price list by the same rule and
		/// fallback as the loading paths, stores the outlet id, notifies and saves. The id must be
		/// an unlocked outlet, or First throws inside the locked task.
		/// </summary>
		public void SetCurrentDepartment(Guid departmentServerId) => _lock.LockAsync(async () =>
		{
			var oldCurrentDepartment = _currentDepartment;
			var departments = UnlockedDepartments;
			_currentDepartment = departments.First(d => d.Id == departmentServerId);

			_currentDepartmentPriceListId = _userSettings.Value.SelectedPriceLists != null
				&& _userSettings.Value.SelectedPriceLists.ContainsKey(departmentServerId)
				&& (_currentDepartment.PriceListId == _userSettings.Value.SelectedPriceLists[departmentServerId]
				|| _currentDepartment.AdditionalPriceListIds.ToList().Contains(_userSettings.Value.SelectedPriceLists[departmentServerId] ?? Guid.Empty))
				? _userSettings.Value.SelectedPriceLists[departmentServerId]
				: _currentDepartment.PriceListId;

			if (_userSettings.HasValue && _userSettings.Value.SelectedPriceLists != null && PricesLists.FirstOrDefault(t => t.Id == _currentDepartmentPriceListId) == null)
			{
				if (PricesLists.FirstOrDefault(t => t.Id == _currentDepartment.PriceListId) != null)
				{
					_userSettings.Value.SelectedPriceLists[_currentDepartment.Id] = _currentDepartment.PriceListId;
					_currentDepartmentPriceListId = _currentDepartment.PriceListId;
				}
				else if (_currentDepartment.AdditionalPriceListIds.Any())
				{
					foreach (var additionalPricesList in _currentDepartment.AdditionalPriceListIds)
					{
						if (PricesLists.FirstOrDefault(t => t.Id == additionalPricesList) != null)
						{
							_userSettings.Value.SelectedPriceLists[_currentDepartment.Id] = additionalPricesList;
							_currentDepartmentPriceListId = additionalPricesList;
							break;
						}
					}
				}
			}

			_userSettings.Value.CurrentDepartmentServerId = departmentServerId;
			// Raised for the first outlet or a real switch; this method raises no price-list event
			// even when the selection changes.
			if (oldCurrentDepartment == null || oldCurrentDepartment.Id != _currentDepartment.Id)
				CurrentDepartmentChanged?.Invoke(this, _accountContext);

			// Settings are saved on every call, whether or not anything changed.
			await _userSettingsRepository.InsertOrUpdateUserSettingsAsync(_userSettings.Value).ConfigureAwait(false);
		});

		/// <summary>
		/// Detaches the two handlers attached in the constructor; nothing else is released.
		/// </summary>
		public void Dispose()
		{
			_networkManager.CurrentDepartmentSwitchRequsted -= NetworkManagerOnCurrentDepartmentSwitchRequsted;
			_partnerService.DepartmentsChanged -= PartnerServiceOnDepartmentsChanged;
		}
	}
}
