/*
 * Models one line of a sale: product identity, unit data, quantity, price per unit and a discount
 * kept either as an absolute sum or as a fraction of the gross price. Price and discount
 * arithmetic is handed to a private SaleItemCalculator, which validates input and rounds through
 * RoundPrice. Changing DiscountType converts the stored Discount into the new kind. Changing
 * Amount caps an absolute discount at the new gross price, so Discount stays consistent with
 * quantity and price. Copy makes a shallow clone that shares the calculator and the arrays with
 * the source item.
 */
using System;
using MethodBoundaryAspect.Fody.Attributes;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Core.Features.Sale.Domain
{
    public sealed class SaleItem
    {
        private readonly SaleItemCalculator _saleItemCalculator = new SaleItemCalculator();
        /// <summary>
        /// Backing field that SetDiscount writes directly, skipping the conversion done by the
        /// DiscountType setter.
        /// </summary>
        private DiscountType _discountType;
        private decimal _amount;

        public SaleItem(Guid id, Guid serverProductId, string title, decimal sellPricePerUnit,
            decimal initialPricePerUnit,
            DiscountType discountType, decimal discount,
            decimal amount,
            string unitTitle, decimal baseToUnitRatio, SaleItemComponent[] components,
            ProductBarcode[] barcodes, string article,
            bool isPriceSetManually, bool isMarked = false, bool isExcisable = false, string markingCode = null)
        {
            // Checks the inputs before any field is assigned, so an out-of-range discount, a
            // negative amount or a negative price throws and no half-built item exists.
            _saleItemCalculator.Validate(discountType, discount, amount, sellPricePerUnit);

            ServerProductId = serverProductId;
            Title = title;
            SellPricePerUnit = sellPricePerUnit;
            InitialPricePerUnit = initialPricePerUnit;
            UnitTitle = unitTitle;
            BaseToUnitRatio = baseToUnitRatio;
            _amount = amount;
            Components = components;
            Barcodes = barcodes;
            IsMarked = isMarked;
            IsExcisable = isExcisable;
            MarkingCode = markingCode;
            Article = article;
            Id = id;
            IsPriceSetManually = isPriceSetManually;
            // Runs last because its absolute-discount bound reads GrossPrice, which needs Amount
            // and SellPricePerUnit to be set already.
            SetDiscount(discountType, discount);
        }

        public Guid Id { get; }
        public string Title { get; }
        public string UnitTitle { get; set; }

        public decimal BaseToUnitRatio { get; set; }

        public bool IsPriceSetManually { get; set; }
        public Guid ServerProductId { get; }

        public decimal SellPricePerUnit { get; set; }

        public decimal InitialPricePerUnit { get; }

        public SaleItemComponent[] Components { get; }

        public ProductBarcode[] Barcodes { get; }

        public string Article { get; }

        /// <summary>
        /// Gross price minus the discount in absolute form; e.g. 3 units at 10.00 with 0.1 percent
        /// gives 30.00 - 3.00 = 27.00.
        /// </summary>
        public decimal NetPrice => _saleItemCalculator.NetPrice(DiscountType, Discount, Amount, SellPricePerUnit);

        public decimal GrossPrice => _saleItemCalculator.GrossPrice(Amount, SellPricePerUnit);

        public decimal Discount { get; private set; }

        /// <summary>
        /// Discount as a money sum, whatever kind is stored; a percent of 0.25 on 2 units at 8.00
        /// yields 4.00.
        /// </summary>
        public decimal AbsoluteDiscount
        {
            get
            {
                switch (DiscountType)
                {
                    case DiscountType.Absolute:
                        return Discount;
                    case DiscountType.Percent:
                        return _saleItemCalculator.ConvertToAbsoluteDiscount(Discount, Amount, SellPricePerUnit);
                    default:
                        throw new ArgumentOutOfRangeException("unknown DiscountType");
                }
            }
        }

        /// <summary>
        /// Shallow copy: the clone shares the Components and Barcodes arrays and the calculator
        /// with this item, so editing those arrays affects both.
        /// </summary>
        public SaleItem Copy()
        {
            return (SaleItem) MemberwiseClone();
        }

        /// <summary>
        /// Discount as a fraction of the gross price; an absolute 3.00 on a 30.00 gross gives 0.1,
        /// and a zero gross gives 0.
        /// </summary>
        public decimal PercentDiscount
        {
            get
            {
                switch (DiscountType)
                {
                    case DiscountType.Absolute:
                        return _saleItemCalculator.ConvertToPercentDiscount(Discount, Amount, SellPricePerUnit);
                    case DiscountType.Percent:
                        return Discount;
                    default:
                        throw new ArgumentOutOfRangeException("unknown DiscountType");
                }
            }
        }

        public DiscountType DiscountType
        {
            get { return _discountType; }
            set
            {
                // Same kind means no conversion, so setting the current type again leaves Discount
                // untouched.
                if (value == _discountType)
                {
                    return;
                }
                // Converts the stored Discount into the new kind before switching, keeping its
                // money value; Percent to Absolute rounds, so switching back can give a slightly
                // different fraction.
                switch (value)
                {
                    case Domain.DiscountType.Absolute:
                        // The current kind is Percent here, so Discount is a fraction being turned
                        // into a sum.
                        Discount = _saleItemCalculator.ConvertToAbsoluteDiscount(Discount, Amount, SellPricePerUnit);
                        break;
                    case Domain.DiscountType.Percent:
                        Discount = _saleItemCalculator.ConvertToPercentDiscount(Discount, Amount, SellPricePerUnit);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("unknown DiscountType");
                }
                // Assigned only after the conversion returns, so a throw leaves both the type and
                // Discount as they were.
                _discountType = value;
            }
        }

        public bool IsMarked { get; set; }
        public bool IsExcisable { get; set; }
        public string MarkingCode { get; set; }
        public void SetMarkingCode(string markingCode)
        {
            MarkingCode = markingCode;
        }

        public decimal Amount
        {
            get { return _amount; }
            set
            {
                // Zero or negative quantities are refused; the calculator accepts zero, but a line
                // item must have a positive amount.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                var oldAmount = _amount;
                _amount = value;
                // An absolute discount above the new gross is cut down to it; e.g. 15.00 off 2
                // units at 10.00, dropping to 1 unit, becomes 10.00.
                Discount = _saleItemCalculator.GetDiscountForNewAmount(DiscountType, Discount, SellPricePerUnit, oldAmount, value);
            }
        }

        public void SetDiscount(DiscountType discountType, decimal discount)
        {
            // Percent discounts are fractions from 0 to 1 (0.15 means 15%); absolute ones may not
            // exceed GrossPrice for the current Amount and price.
            if (discount < 0)
            {
                throw new ArgumentOutOfRangeException("discount");
            }
            if (discountType == DiscountType.Percent && discount > 1)
            {
                throw new ArgumentOutOfRangeException("discount");
            }
            if (discountType == DiscountType.Absolute && discount > GrossPrice)
            {
                throw new ArgumentOutOfRangeException("discount");
            }

            // Writes the backing field, so the value is stored as given with no conversion, unlike
            // the DiscountType setter.
            _discountType = discountType;
            Discount = discount;
        }

        public string GetItemNameWithUnit(string unitTitle)
        {
            // Uses the unit title passed in, not the item's own UnitTitle.
            return ValuesConverter.GetItemNameWithUnit(Title, unitTitle);
        }
    }
}
