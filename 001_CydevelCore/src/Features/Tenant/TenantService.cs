/*
 * Hands out one TenantContext per tenant name, built by the composition root with its own
 * container, and tracks which context is current. Contexts are cached through weak references, so
 * a context can be rebuilt once nothing else holds it. The current one is also held strongly, so
 * it stays cached. An AsyncLock guards every public member. SetCurrentTenant switches the context,
 * persists the tenant through the repository and then raises CurrentTenantContextChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DependencyInjection;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Features.Ioc;
using Entities = Cydevel.Core.Database.ApplicationDatabase.Entities;

namespace Cydevel.Core.Features.Tenant
{
    internal sealed class TenantService : ITenantService
    {
        private readonly ITenantRepository _tenantRepository;
        private readonly IResolver _applicationResolver;
        /// <summary>
        /// Keyed by tenant name. An entry whose target has been collected is treated as missing and
        /// is replaced on the next lookup.
        /// </summary>
        private readonly Dictionary<string, WeakReference<TenantContext>> _tenantContexts = new Dictionary<string, WeakReference<TenantContext>>();
        private readonly Dictionary<string, WeakReference<Entities.Tenant>> _tenants = new Dictionary<string, WeakReference<Entities.Tenant>>();
        private readonly AsyncLock _lock = new AsyncLock();
        private readonly ITenantCompositionRootService _tenantCompositionRootService;

        /// <summary>
        /// Holds the current context strongly, which keeps its weak cache entry alive.
        /// </summary>
        private Maybe<TenantContext> _currentTenantContext;
        public Event<TenantContextChangedArgs> CurrentTenantContextChanged { get; } = new Event<TenantContextChangedArgs>();

        public TenantService(ITenantRepository tenantRepository,
            IResolver applicationResolver,
            ITenantCompositionRootService tenantCompositionRootService)
        {
            _tenantCompositionRootService = tenantCompositionRootService ?? throw new ArgumentNullException(nameof(tenantCompositionRootService));
            _applicationResolver = applicationResolver ?? throw new ArgumentNullException(nameof(applicationResolver));
            _tenantRepository = tenantRepository ?? throw new ArgumentNullException(nameof(tenantRepository));
            Init();
        }


        /// <summary>
        /// Started from the constructor without being awaited. If the repository has a current
        /// tenant, its context is built and cached. Otherwise the current context stays unset.
        /// </summary>
        private async void Init()
        {
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                var currentTenant = await _tenantRepository.GetCurrentTenantAsync().ConfigureAwait(false);
                if (currentTenant.HasValue)
                {
                    _currentTenantContext = _tenantCompositionRootService.CreateAndConfigureContainer(_applicationResolver, currentTenant.Value).Resolve<TenantContext>();
                    var tenants = await _tenantRepository.GetTenantsAsync().ConfigureAwait(false);
                    foreach (var tenant in tenants)
                    {
                        _tenants[tenant.Name] = new WeakReference<Entities.Tenant>(tenant);
                    }
                    _tenantContexts[currentTenant.Value.Name] = new WeakReference<TenantContext>(_currentTenantContext.Value);
                }
            }
        }

        public TenantContext GetTenantContext(Entities.Tenant tenant) => GetTenantContext(tenant.Name);
        public Task<TenantContext> GetTenantContextAsync(Entities.Tenant tenant) => GetTenantContextAsync(tenant.Name);

        public TenantContext GetTenantContext(string tenantName)
        {
            using (_lock.Lock())
            {
                // Only used when nothing usable is cached. First throws if the repository has no
                // tenant with this name.
                return GetTenantContext(tenantName, () => _tenantRepository.GetTenants().First(t => t.Name == tenantName));
            }
        }

        public async Task<TenantContext> GetTenantContextAsync(string tenantName)
        {
            using (await _lock.LockAsync().ConfigureAwait(false))

            {
                return await GetTenantContextAsync(tenantName, () => _tenantRepository.GetTenants().First(t => t.Name == tenantName)).ConfigureAwait(false);
            }
        }

        private TenantContext GetTenantContext(string tenantName, Func<Entities.Tenant> getTenant)
        {
            // A cache hit returns the same instance, so repeated calls share its resolver and
            // Cache.
            if (_tenantContexts.TryGetValue(tenantName, out var weakTenantContext) && weakTenantContext.TryGetTarget(out var tenantContext))
            {
                return tenantContext;
            }
            var tenant = getTenant();
            tenantContext = _tenantCompositionRootService.CreateAndConfigureContainer(_applicationResolver, tenant).Resolve<TenantContext>();
            _tenantContexts[tenantName] = new WeakReference<TenantContext>(tenantContext);
            return tenantContext;
        }

        /// <summary>
        /// The lookup runs on a task started with StartNew. It takes no lock of its own, so callers
        /// hold the lock around it.
        /// </summary>
        private Task<TenantContext> GetTenantContextAsync(string tenantName, Func<Entities.Tenant> getTenant) => System.Threading.Tasks.Task.Factory.StartNew(() => GetTenantContext(tenantName, getTenant));

        public Maybe<TenantContext> GetCurrentTenantContext()
        {
            using (_lock.Lock())
            {
                return _currentTenantContext;
            }
        }

        public async Task<Maybe<TenantContext>> GetCurrentTenantContextAsync()
        {
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                return _currentTenantContext;
            }
        }

        public List<Entities.Tenant> GetTenants()
        {
            using (_lock.Lock())
            {
                return _tenantRepository.GetTenants();
            }
        }

        public async System.Threading.Tasks.Task<List<Entities.Tenant>> GetTenantsAsync()
        {
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                return await _tenantRepository.GetTenantsAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The whole switch happens under the lock. The event is raised in finally, after the using
        /// block has released the lock, so handlers can call this service's locked members again.
        /// </summary>
        public async Task<TenantContext> SetCurrentTenant(Entities.Tenant tenant)
        {
            var currentTenantContextChanged = false;
            Maybe<TenantContext> oldTenantContext = null;
            Maybe<TenantContext> newTenantContext = null;
            try
            {
                using (await _lock.LockAsync().ConfigureAwait(false))
                {
                    // The supplied tenant serves as the fallback, so a tenant that is not yet in
                    // the repository can still get a context.
                    var tenantContext = await GetTenantContextAsync(tenant.Name, () => tenant);
                    oldTenantContext = _currentTenantContext;
                    newTenantContext = tenantContext;
                    _currentTenantContext = tenantContext;
                    // Makes the tenant the repository's last entry, which is what later
                    // GetCurrentTenant calls report.
                    await _tenantRepository.SetTenant(tenant).ConfigureAwait(false);
                    currentTenantContextChanged = true;
                    return tenantContext;
                }
            }
            finally
            {
                // The flag is set only after persisting succeeds. If any earlier step throws, no
                // event is raised.
                if (currentTenantContextChanged)
                {
                    CurrentTenantContextChanged.OnNext(new TenantContextChangedArgs(oldTenantContext, newTenantContext));
                }
            }
        }
    }
}
