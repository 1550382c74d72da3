/*
 * Stateless helper for the money side of a sale line: gross price as amount times unit price
 * rounded by RoundPrice, conversion between a percent discount (a fraction from 0 to 1) and an
 * absolute one, net price, and capping of an absolute discount when the quantity changes. The
 * conversion, net-price and new-amount methods first run the matching validation, which throws
 * ArgumentOutOfRangeException on a negative amount or price or on a discount out of range. IsValid
 * wraps the same checks as a boolean. Absolute discounts are bounded by the rounded gross price,
 * so checks and conversions agree with GrossPrice.
 */
using System;
using MethodBoundaryAspect.Fody.Attributes;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Core.Features.Sale.Domain
{
    public sealed class SaleItemCalculator
    {
        public decimal ConvertToAbsoluteDiscount(decimal percentDiscount, decimal amount,
            decimal sellPricePerUnit)
        {
            ValidateForPercentDiscount(percentDiscount, amount, sellPricePerUnit);
            // Rounded so the result is a money value; e.g. 0.1 of a 30.00 gross gives 3.00.
            return ((percentDiscount * GrossPrice(amount, sellPricePerUnit))).RoundPrice();
        }

        public decimal ConvertToPercentDiscount(decimal absoluteDiscount, decimal amount,
            decimal sellPricePerUnit)
        {
            ValidateForAbsoluteDiscount(absoluteDiscount, amount, sellPricePerUnit);
            var gross = GrossPrice(amount, sellPricePerUnit);
            // A zero amount or zero price gives a zero gross; returning 0 avoids dividing by zero.
            if (gross == 0)
            {
                return 0;
            }
            // Not rounded, so the fraction keeps full decimal precision; 3.00 off 30.00 gives 0.1.
            return absoluteDiscount / gross;
        }

        /// <summary>
        /// Caps an absolute discount at the rounded gross for the given amount; a percent discount
        /// passes through unchanged because it scales with the price.
        /// </summary>
        public decimal GetDiscout(DiscountType discountType, decimal discount, decimal sellPricePerUnit, decimal amount)
        {
            switch (discountType)
            {
                case DiscountType.Absolute:
                    return discount > (sellPricePerUnit * amount).RoundPrice() ? (sellPricePerUnit * amount).RoundPrice() : discount;
                case DiscountType.Percent:
                    return discount;
                default:
                    throw new ArgumentOutOfRangeException("discountType", discountType, null);
            }
        }

        public decimal GetDiscountForNewAmount(DiscountType discountType, decimal discount, decimal sellPricePerUnit,
            decimal oldAmount, decimal newAmount)
        {
            if (newAmount < 0)
            {
                throw new ArgumentOutOfRangeException("newAmount");
            }
            // Validates against the old amount, for which the discount was set; a new amount of
            // zero passes the check above.
            Validate(discountType, discount, oldAmount, sellPricePerUnit);
            if (oldAmount == newAmount)
            {
                return discount;
            }

            switch (discountType)
            {
                case DiscountType.Absolute:
                   // An absolute discount larger than the new gross is cut to it; a smaller one is
                   // kept, so raising the amount never changes it.
                   return discount > (sellPricePerUnit * newAmount).RoundPrice() ? (sellPricePerUnit * newAmount).RoundPrice(): discount;
                case DiscountType.Percent:
                    // A fraction stays within range for any amount, so it is returned as is.
                    return discount;
                default:
                    throw new ArgumentOutOfRangeException("discountType", discountType, null);
            }
        }

        public decimal NetPriceForAbsoluteDiscount(decimal absoluteDiscount, decimal amount,
            decimal sellPricePerUnit)
        {
            ValidateForAbsoluteDiscount(absoluteDiscount, amount, sellPricePerUnit);
            // Validation has already ensured the discount does not exceed gross, so the result is
            // never negative.
            return GrossPrice(amount, sellPricePerUnit) - absoluteDiscount;
        }

        public decimal NetPriceForPercentDiscount(decimal percentDiscount, decimal amount,
            decimal sellPricePerUnit)
        {
            ValidateForPercentDiscount(percentDiscount, amount, sellPricePerUnit);
            // Goes through the rounded absolute discount, so the net price matches what
            // ConvertToAbsoluteDiscount reports for the same inputs.
            var absoluteDiscount = ConvertToAbsoluteDiscount(percentDiscount, amount, sellPricePerUnit);
            return NetPriceForAbsoluteDiscount(absoluteDiscount,amount, sellPricePerUnit);
        }

        public decimal GrossPrice(decimal amount, decimal sellPricePerUnit)
        {
            // Rounds the product once; e.g. 1.5 units at 10.00 gives 15.00, and all bounds and
            // conversions use this rounded figure.
            return (amount * sellPricePerUnit).RoundPrice();
        }

        public decimal NetPrice(DiscountType discountType, decimal discount,
            decimal amount, decimal sellPricePerUnit)
        {
            switch (discountType)
            {
                case DiscountType.Absolute:
                    return NetPriceForAbsoluteDiscount(discount,amount, sellPricePerUnit);
                case DiscountType.Percent:
                    return NetPriceForPercentDiscount(discount, amount, sellPricePerUnit);
                default:
                    throw new ArgumentOutOfRangeException("discountType", discountType, null);
            }
        }

        public void ValidateForPercentDiscount(decimal percentDiscount, decimal amount,
            decimal sellPricePerUnit)
        {
            if (amount < 0)
            {
                throw new ArgumentOutOfRangeException("amount");
            }

            if (sellPricePerUnit < 0)
            {
                throw new ArgumentOutOfRangeException("sellPricePerUnit");
            }
            // A value of 1 means the whole price, so 0.2 is 20%.
            if (percentDiscount < 0 || percentDiscount > 1)
            {
                throw new ArgumentOutOfRangeException("percentDiscount");
            }
        }

        public void ValidateForAbsoluteDiscount(decimal absoluteDiscount, decimal amount,
            decimal sellPricePerUnit)
        {
            if (amount < 0)
            {
                throw new ArgumentOutOfRangeException("amount");
            }

            if (sellPricePerUnit < 0)
            {
                throw new ArgumentOutOfRangeException("sellPricePerUnit");
            }
            // The upper bound is the rounded gross price, so a discount equal to the whole gross,
            // leaving a net of zero, is allowed.
            if (absoluteDiscount < 0 || absoluteDiscount > GrossPrice(amount, sellPricePerUnit))
            {
                throw new ArgumentOutOfRangeException("absoluteDiscount");
            }
        }

        public void Validate(DiscountType discountType, decimal discount,
            decimal amount, decimal sellPricePerUnit)
        {
            switch (discountType)
            {
                case DiscountType.Absolute:
                    ValidateForAbsoluteDiscount(discount, amount, sellPricePerUnit);
                    break;
                case DiscountType.Percent:
                    ValidateForPercentDiscount(discount, amount, sellPricePerUnit);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("discountType", discountType, null);
            }
        }

        /// <summary>
        /// Only ArgumentException and its subclasses, which include the ArgumentOutOfRangeException
        /// every check throws, become false; other exceptions propagate.
        /// </summary>
        public bool IsValid(DiscountType discountType, decimal discount, decimal amount, decimal sellPricePerUnit)
        {
            try
            {
                Validate(discountType, discount, amount, sellPricePerUnit);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
