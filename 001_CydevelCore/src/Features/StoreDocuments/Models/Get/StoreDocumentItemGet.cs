/*
 * Store document line item from the API: product, unit and accounting unit, cost of sales per
 * unit, per base unit and in total, and the amount in the chosen unit and in the base unit with
 * their ratio.
 */
using System;

namespace Cydevel.Core.Features.StoreDocuments.Models.Get
{
    public class StoreDocumentItemGet
    {
        public Guid Id { get; set; }
        public Guid ProductId { get; set; }
        public decimal CostOfSalesPerUnit { get; set; }
        public decimal CostOfSalesPerBaseUnit { get; set; }
        public decimal TotalCostOfSales { get; set; }
        public string UnitTitle { get; set; }
        public Guid AccountingUnitId { get; set; }
        public string AccountingUnitTitle { get; set; }
        public StoreDocumentUnitGet[] Units { get; set; }
        public decimal Amount { get; set; }
        public decimal AmountInBaseUnit { get; set; }
        public decimal BaseToUnitRatio { get; set; }
    }
}
