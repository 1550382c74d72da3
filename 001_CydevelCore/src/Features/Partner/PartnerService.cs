/*
 * Tracks the current partner, its outlets (exposed as Departments), its suppliers and the
 * partner's locally stored PartnerSettings. LoadFromDatabase restores this state silently from the
 * partner kept on the account. LoadPartner fetches the partner through the account's
 * INetworkManager and stores it on the account; SetPartner(AccountContext) replays the partner the
 * account already holds. Both raise change events only for the parts that actually differ. Each
 * Set... method changes one settings field and persists the whole settings row under a shared
 * AsyncLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Nito.AsyncEx;
using EventArgs = System.EventArgs;

namespace Cydevel.Core.Features.Partner
{
	internal sealed class PartnerService : IPartnerService
	{
		private readonly IPartnerSettingsRepository _partnerSettingsRepository;
		private readonly IAccountContextService<INetworkManager> _networkManager;
		private readonly TenantContext _tenantContext;
		private Maybe<Api.Cydevel.Data.Partner> _partner;
		private Maybe<PartnerSettings> _partnerSettings;
		/// <summary>
		/// Serializes the settings setters, so two concurrent updates of the shared PartnerSettings
		/// object cannot interleave their change and save.
		/// </summary>
		private readonly AsyncLock _lock = new AsyncLock();

		public Event ProductsGroupByModeChanged { get; } = new Event();

		public PartnerService(IPartnerSettingsRepository partnerSettingsRepository, IAccountContextService<INetworkManager> networkManager, TenantContext tenantContext)
		{
			_partnerSettingsRepository = partnerSettingsRepository ?? throw new ArgumentNullException(nameof(partnerSettingsRepository));
			_networkManager = networkManager ?? throw new ArgumentNullException(nameof(networkManager));
			_tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
		}

		public void LoadFromDatabase(AccountContext accountContext)
		{
			// If the account has no partner, nothing changes and the earlier state is kept; unlike
			// the load methods, this raises no change events.
			Maybe<Api.Cydevel.Data.Partner> partner = accountContext.Account.Partner;
			if (partner.HasValue)
			{
				_partner = partner;
				_partnerSettings = _partnerSettingsRepository.Get(_partner.Value.Id);
				Departments = _partner.Value.Outlets;
				Suppliers = _partner.Value.Suppliers;
			}
		}

		/// <summary>
		/// Unlike PartnerSettings, this reads _partner.Value without checking HasValue first.
		/// </summary>
		public Api.Cydevel.Data.Partner Partner => _partner.Value;
		public Database.ApplicationDatabase.Entities.Tenant Tenant => _tenantContext.Tenant;

		public PartnerSettings PartnerSettings
		{
			get
			{
				if (!_partnerSettings.HasValue)
				{
					return null;
				}
				return _partnerSettings.Value;
			}
		}

		public async Task<Result> LoadPartner(AccountContext accountContext, Api.Cydevel.Data.User user)
		{
			// The network manager comes from the given account's resolver, not from whichever
			// account is current.
			var result = await _networkManager.GetService(accountContext).GetPartner(user.PartnerId).ConfigureAwait(false);
			if (result.Failure)
			{
				// On failure the result is returned as is, and no state, on the account or here,
				// is touched.
				return result;
			}
			var partner = result.Value;
			accountContext.Account.Partner = partner;
			var departments = partner.Outlets;
			var suppliers = partner.Suppliers;
			// Settings are reloaded before any event is raised; the repository's Get returns
			// defaults for a partner with no stored row.
			_partnerSettings = _partnerSettingsRepository.Get(partner.Id);
			var partnerArgs = SetPartner(partner);
			var depArgs = SetDepartments(departments, accountContext, user);
			var supplArgs = SetSuppliers(suppliers);
			// All three setters run before any handler, so each handler sees partner, departments
			// and suppliers already updated together; a null args value means that part was
			// unchanged.
			if (partnerArgs != null)
				PartnerChanged?.Invoke(this, partnerArgs);
			if (depArgs != null)
				DepartmentsChanged?.Invoke(this, depArgs);
			if (supplArgs != null)
				SuppliersChanged?.Invoke(this, supplArgs);
			return result;
		}

		/// <summary>
		/// Repeats LoadPartner's steps for the partner already on the account and its own user,
		/// without a network call; the body has no await, so it finishes synchronously.
		/// </summary>
		public async Task SetPartner(AccountContext accountContext)
		{
			var partner = accountContext.Account.Partner;
			var departments = partner.Outlets;
			var suppliers = partner.Suppliers;
			_partnerSettings = _partnerSettingsRepository.Get(partner.Id);
			var partnerArgs = SetPartner(partner);
			var depArgs = SetDepartments(departments, accountContext, accountContext.Account.User);
			var supplArgs = SetSuppliers(suppliers);
			if (partnerArgs != null)
				PartnerChanged?.Invoke(this, partnerArgs);
			if (depArgs != null)
				DepartmentsChanged?.Invoke(this, depArgs);
			if (supplArgs != null)
				SuppliersChanged?.Invoke(this, supplArgs);
		}
		
		public event EventHandler<PartnerChangedArgs> PartnerChanged;
		public event EventHandler<DepartmentsChangedArgs> DepartmentsChanged;
		public event EventHandler<SuppliersChangedArgs> SuppliersChanged;
		public event EventHandler StocktakeCategoryIdChanged;

		public IReadOnlyList<Outlet> Departments
		{
			get;
			private set;
		} = new Outlet[0];

		public IReadOnlyList<Supplier> Suppliers
		{
			get;
			private set;
		} = new Supplier[0];

		private PartnerChangedArgs SetPartner(Api.Cydevel.Data.Partner partner)
		{
			if (partner == null)
			{
				throw new ArgumentNullException(nameof(partner));
			}
			// IsEqualTo decides sameness: an equal partner leaves _partner as it was and yields no
			// event.
			if (_partner.HasValue && _partner.Value.IsEqualTo(partner))
			{
				return null;
			}
			var old = _partner;
			_partner = partner;

			return new PartnerChangedArgs(old, partner);
		}

		private SuppliersChangedArgs SetSuppliers(Supplier[] suppliers)
		{
			if (suppliers == null)
			{
				throw new ArgumentNullException(nameof(suppliers));
			}

			// Different counts always mean a change. With equal counts, both lists are sorted by
			// Id and compared pairwise, so order does not matter. Before [B(2), A(1)] and after
			// [A(1), B(2)] both sort to [A, B] and, if IsEqualsTo holds, no event is raised. Two
			// empty lists, such as the initial empty array against a partner with no suppliers,
			// also count as the same.
			if (Suppliers.Count == suppliers.Length)
			{
				var suppliersBefore = Suppliers.OrderBy(d => d.Id).ToList();
				var suppliersAfter = suppliers.OrderBy(d => d.Id).ToList();
				var same = true;
				for (var i = 0; i < suppliers.Length; i++)
				{
					if (!suppliersBefore[i].IsEqualsTo(suppliersAfter[i]))
					{
						same = false;
						break;
					}
				}
				if (same)
				{
					return null;
				}
			}
			var old = Suppliers;
			// The caller's array is kept as is, not copied.
			Suppliers = suppliers;

			return new SuppliersChangedArgs(old, suppliers);
		}

		private DepartmentsChangedArgs SetDepartments(IReadOnlyList<Outlet> departments, AccountContext accountContext, Api.Cydevel.Data.User user)
		{
			if (departments == null)
			{
				throw new ArgumentNullException(nameof(departments));
			}

			// Same Id-sorted pairwise check as for suppliers, using the static Outlet.IsEqualsTo.
			if (Departments.Count == departments.Count)
			{
				var departmentsBefore = Departments.OrderBy(d => d.Id).ToList();
				var departmentsAfter = departments.OrderBy(d => d.Id).ToList();
				var same = true;
				for (var i = 0; i < departments.Count; i++)
				{
					if (!Outlet.IsEqualsTo(departmentsBefore[i], departmentsAfter[i]))
					{
						same = false;
						break;
					}
				}
				if (same)
				{
					return null;
				}
			}
			var old = Departments;
			Departments = departments;

			// These args also carry the account context and user, which the partner and supplier
			// args do not.
			return new DepartmentsChangedArgs(old, departments, accountContext, user);
		}

		public async Task SetPriceListAllTabCategoryId(Guid categoryId)
		{
			await _lock.Lock(async () =>
			{
				// When no settings are held, the call does nothing and saves nothing; the other
				// setters follow the same rule.
				if (_partnerSettings.HasNoValue)
				{
					return;
				}
				_partnerSettings.Value.PriceListAllTabCategoryId = categoryId;
				// The whole settings row is rewritten, so every field set earlier in memory is
				// saved too.
				await _partnerSettingsRepository.InsertOrUpdateAsync(_partnerSettings.Value).ConfigureAwait(false);
			});
		}

		public async Task SetPriceListFavoritesTabCategoryId(Guid categoryId)
		{
			await _lock.Lock(async () =>
			{
				if (_partnerSettings.HasNoValue)
				{
					return;
				}
				_partnerSettings.Value.PriceListFavoritesTabCategoryId = categoryId;
				await _partnerSettingsRepository.InsertOrUpdateAsync(_partnerSettings.Value).ConfigureAwait(false);
			});
		}

		public async Task SetPriceListStoreTabCategoryId(Guid categoryId)
		{
			await _lock.Lock(async () =>
			{
				if (_partnerSettings.HasNoValue)
				{
					return;
				}
				_partnerSettings.Value.PriceListStoreTabCategoryId = categoryId;
				await _partnerSettingsRepository.InsertOrUpdateAsync(_partnerSettings.Value).ConfigureAwait(false);
			});
		}

		public async Task SetStocktakeCategoryId(Guid categoryId)
		{
			await _lock.Lock(async () =>
			{
				if (_partnerSettings.HasNoValue)
				{
					return;
				}
				_partnerSettings.Value.StocktakeCategoryId = categoryId;
				await _partnerSettingsRepository.InsertOrUpdateAsync(_partnerSettings.Value).ConfigureAwait(false);
				// Raised only after the save completes and while the lock is still held.
				StocktakeCategoryIdChanged?.Invoke(this, EventArgs.Empty);
			});
		}

		public async Task SetProductsGroupByMode(ProductsGroupByMode mode)
		{
			await _lock.Lock(async () =>
			{
				if (_partnerSettings.HasNoValue)
				{
					return;
				}
				_partnerSettings.Value.ProductsGroupByMode = mode;
				// The save is started first but awaited only after ProductsGroupByModeChanged
				// fires, so subscribers see the new mode before it is stored, and a failing save
				// throws after they were already notified.
				var task = _partnerSettingsRepository.InsertOrUpdateAsync(_partnerSettings.Value);
				ProductsGroupByModeChanged.OnNext();
				await task.ConfigureAwait(false);
			});
		}

		public async Task SetPriceListAllTabGroupByUnitId(Guid unitId)
		{
			await _lock.Lock(async () =>
			{
				if (_partnerSettings.HasNoValue)
				{
					return;
				}
				_partnerSettings.Value.PriceListAllTabGroupByUnitId = unitId;
				await _partnerSettingsRepository.InsertOrUpdateAsync(_partnerSettings.Value).ConfigureAwait(false);
			});
		}

		public async Task SetPriceListFavoritesTabGroupByUnitId(Guid unitId)
		{
			await _lock.Lock(async () =>
			{
				if (_partnerSettings.HasNoValue)
				{
					return;
				}
				_partnerSettings.Value.PriceListFavoritesTabGroupByUnitId = unitId;
				await _partnerSettingsRepository.InsertOrUpdateAsync(_partnerSettings.Value).ConfigureAwait(false);
			});
		}

		public async Task SetPriceListStoreTabGroupByUnitId(Guid unitId)
		{
			await _lock.Lock(async () =>
			{
				if (_partnerSettings.HasNoValue)
				{
					return;
				}
				_partnerSettings.Value.PriceListStoreTabGroupByUnitId = unitId;
				await _partnerSettingsRepository.InsertOrUpdateAsync(_partnerSettings.Value).ConfigureAwait(false);
			});
		}

		public async Task SetStocktakeGroupByUnitId(Guid unitId)
		{
			await _lock.Lock(async () =>
			{
				if (_partnerSettings.HasNoValue)
				{
					return;
				}
				_partnerSettings.Value.StocktakeGroupByUnitId = unitId;
				await _partnerSettingsRepository.InsertOrUpdateAsync(_partnerSettings.Value).ConfigureAwait(false);
			});
		}
	}
}
