using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Features.PriceList;
using Xunit;

namespace Cydevel.Core.Tests.PriceList
{
    public class CatalogueSynchronizationTests
    {
        [Fact]
        public async Task FullSynchronizationFillsTheTenantDatabase()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var sync = program.TenantResolver.Resolve<IFullSynchronizationService>();
                var priceList = program.TenantResolver.Resolve<IPriceList>();

                var result = await sync.FullSynchronization();

                Assert.True(result.Success, result.Error);
                Assert.True(priceList.IsSynchronized);
                Assert.Equal(8, priceList.Count);
                Assert.Equal(3, priceList.Categories.Count);
            }
        }
    }
}
