/*
 * Row model for a refund-all action: it holds one StatisticSale and raises RefundAllClicked with
 * that sale when RefundAllClickedCommand is called.
 */
using System;
namespace Cydevel.Core.Item.ViewModels.Sale.Features;
using Cydevel.Core.Api.Cydevel.Data;

public class RefundAllItemElement
    {
        private readonly StatisticSale _sale;

        public RefundAllItemElement(StatisticSale sale)
        {
            _sale = sale;
        }

        public event EventHandler<StatisticSale> RefundAllClicked;

        public void RefundAllClickedCommand()
        {
            RefundAllClicked?.Invoke(this, _sale);
        }
    }
