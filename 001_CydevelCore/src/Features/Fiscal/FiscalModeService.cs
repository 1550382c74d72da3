/*
 * Resolves the fiscal driver on every call. It reads the configured register from the settings and
 * searches the injected drivers for it, so a changed setting takes effect on the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fiscal;

namespace Cydevel.Core.Features.Fiscal
{
    /// <summary>
    /// Picks, among the local drivers the platform registers, the one whose
    /// <see cref="ILocalFiscalService.Driver"/> is the register set in <see cref="IFiscalSettingsRepository.PrinterDriver"/>.
    /// </summary>
    public sealed class FiscalModeService : IFiscalModeService
    {
        private readonly IEnumerable<ILocalFiscalService> _localFiscalServices;
        private readonly IFiscalSettingsRepository _fiscalSettingsRepository;

        public FiscalModeService(IEnumerable<ILocalFiscalService> localFiscalServices,
                                 IFiscalSettingsRepository fiscalSettingsRepository)
        {
            _localFiscalServices = localFiscalServices ?? throw new ArgumentNullException(nameof(localFiscalServices));
            _fiscalSettingsRepository = fiscalSettingsRepository ?? throw new ArgumentNullException(nameof(fiscalSettingsRepository));
        }

        public IFiscalService GetFiscalService()
        {
            var driver = _fiscalSettingsRepository.PrinterDriver;

            // When several drivers report the same register, the first in enumeration order wins.
            // When none does, a NullFiscalService for that register is returned, so callers never
            // get null and get error results instead.
            return _localFiscalServices.FirstOrDefault(service => service.Driver == driver)
                   ?? new NullFiscalService(driver);
        }
    }
}
