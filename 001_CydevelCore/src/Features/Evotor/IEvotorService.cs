/*
 * Declares Evotor sale operations: opening a sale or a payback and printing one, each from an
 * IReadOnlySale, plus reading the authenticated user, all wrapped in Result.
 */
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Helpers;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.Evotor
{
    public interface IEvotorService
    {
        Task<Result<EvotorResult<string>>> OpenSaleOnEvotor(IReadOnlySale sale);
        Task<Result<EvotorResult<string>>> OpenPaybackOnEvotor(IReadOnlySale sale);
        Task<Result<PrintCheckResult>> PrintSaleOnEvotor(IReadOnlySale sale);
        Task<Result<EvotorUser>> GetAuthenticatedUser();
    }
}
