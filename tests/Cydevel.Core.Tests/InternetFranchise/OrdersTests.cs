/*
 * Walks internet-franchise orders from the department list to the order screen and back. The list
 * loads grouped by status, an in-work order is opened and marked ready through a confirmed dialog,
 * and a refresh of the list then shows it among the ready ones. Sign-in, sync and polling come
 * from StocktakeTests.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Features.InternetFranchise;
using Cydevel.Core.Helpers.ViewModel;
using Xunit;
using static Cydevel.Core.Tests.Stocktake.StocktakeTests;
using OrderStatus = Cydevel.Core.Database.AccountDatabase.Entities.InternetFranchise.OrderStatus;

namespace Cydevel.Core.Tests.InternetFranchise
{
    public class OrdersTests
    {
        /// <summary>
        /// Flattens the groups of one status into their order numbers, sorted so that comparisons
        /// ignore list order.
        /// </summary>
        private static string[] Numbers(OrdersListViewModel list, OrderStatus status)
            => list.Orders.Where(g => g.Status == status).SelectMany(g => g.Orders).Select(o => o.Number).OrderBy(n => n).ToArray();

        [Fact]
        public async Task DepartmentOrdersAreListedAndMovedForward()
        {
            using (var program = await SignInAndSync())
            {
                var list = program.AccountResolver.Resolve<OrdersListViewModel>();
                Order opened = null;
                list.OpenOrderActivity.Subscribe(o => opened = o);
                list.StartCommand();
                await Until(() => list.ProgressBarInfo == null && list.Orders.Count > 0);
                Assert.Equal(new[] { "IF-1001" }, Numbers(list, OrderStatus.InWork));
                Assert.Equal(new[] { "IF-1002" }, Numbers(list, OrderStatus.Ready));

                list.OrderClickedCommand(list.Orders.Single(g => g.Status == OrderStatus.InWork).Orders.Single());
                var order = program.AccountResolver.Resolve<OrderViewModel>();
                // The order view model is initialised with the order the list emitted on click.
                order.Init(opened);
                ConfirmDialogRequestedArgs asked = null;
                bool? closed = null;
                order.ConfirmDialogRequested.Subscribe(a => asked = a);
                order.CloseRequested.Subscribe(c => closed = c);
                Assert.True(order.ReadyButtonVisible);
                order.ReadyCommand();
                // Answering the ready dialog positively with its own tag completes the move and
                // requests closing with true.
                await order.ConfirmDialogResultCommand(asked.Tag, ConfirmDialogButton.Positive);
                Assert.True(closed);
                list.OrderClosedCommand();

                list.StartRefreshing();
                // Polls until both orders are ready after the refresh.
                await Until(() => Numbers(list, OrderStatus.Ready).Length == 2);
                Assert.Empty(Numbers(list, OrderStatus.InWork));
                list.StopCommand();
            }
        }
    }
}
