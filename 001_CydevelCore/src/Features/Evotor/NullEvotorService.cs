/*
 * Implements the Evotor service with no terminal work at all: each call returns an already
 * completed task holding a failed Result with one shared message, so awaiting callers take their
 * usual failure path at once.
 */
using System.Threading.Tasks;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.Evotor
{
    /// <summary>
    /// For platforms without an Evotor terminal: every call fails with a result that says so.
    /// </summary>
    public sealed class NullEvotorService : IEvotorService
    {
        private const string _notAvailable = "Evotor is not available on this device";

        /// <summary>
        /// The failure sits on the outer Result, not in EvotorResult, because no terminal was ever
        /// asked.
        /// </summary>
        public Task<Result<EvotorResult<string>>> OpenSaleOnEvotor(IReadOnlySale sale)
            => Task.FromResult(Result.Fail<EvotorResult<string>>(_notAvailable));

        public Task<Result<EvotorResult<string>>> OpenPaybackOnEvotor(IReadOnlySale sale)
            => Task.FromResult(Result.Fail<EvotorResult<string>>(_notAvailable));

        public Task<Result<PrintCheckResult>> PrintSaleOnEvotor(IReadOnlySale sale)
            => Task.FromResult(Result.Fail<PrintCheckResult>(_notAvailable));

        /// <summary>
        /// Callers wanting the signed-in terminal user get no user here, only the failure text.
        /// </summary>
        public Task<Result<EvotorUser>> GetAuthenticatedUser()
            => Task.FromResult(Result.Fail<EvotorUser>(_notAvailable));
    }
}
