/*
 * Holds how one sale's total is split into four parts (cash, cashless, bonus and other) and moves
 * money between those parts. The constructor and every setter reject negative values, so each
 * rebalancing step must keep every part at zero or above, or it throws partway through. AddSumm
 * and SubtractSumm change the total. The four DistributeBy methods set one part to a given value
 * and take the difference from, or give it to, the other parts, so Total stays the same. Equality
 * compares the four sums, the other-payment type and the transaction info.
 */
using System;
using Cydevel.Core.Helpers;
using Newtonsoft.Json;

namespace Cydevel.Core.Features.Sale.Domain
{
    public sealed class Payment : IReadOnlyPayment, IEquatable<Payment>
    {
        private decimal _cash;
        private decimal _cashless;
        private decimal _bonus;
        private decimal _other;

        public Payment(decimal cash, decimal cashless, decimal bonus, decimal other, OtherPaymentType otherPaymentType,
            Maybe<TransactionInfo> transactionInfo)
        {
            // All four arguments are checked before anything is assigned, so a bad argument leaves
            // no half-built object and the exception names the parameter.
            if (cash < decimal.Zero) throw new ArgumentOutOfRangeException(nameof(cash));
            if (cashless < decimal.Zero) throw new ArgumentOutOfRangeException(nameof(cashless));
            if (bonus < decimal.Zero) throw new ArgumentOutOfRangeException(nameof(bonus));
            if (other < decimal.Zero) throw new ArgumentOutOfRangeException(nameof(other));

            Cash = cash;
            Cashless = cashless;
            TransactionInfo = transactionInfo;
            Bonus = bonus;
            Other = other;
            OtherPaymentType = otherPaymentType;
        }

        public decimal Cash
        {
            get => _cash;
            set
            {
                if (value < decimal.Zero)
                {
                    throw new ArgumentOutOfRangeException(nameof(Cash));
                }

                _cash = value;
            }
        }

        public decimal Cashless
        {
            get => _cashless;
            set
            {
                if (value < decimal.Zero)
                {
                    throw new ArgumentOutOfRangeException(nameof(Cashless));
                }

                _cashless = value;
            }
        }

        public decimal Bonus
        {
            get => _bonus;
            set
            {
                if (value < decimal.Zero)
                {
                    throw new ArgumentOutOfRangeException(nameof(Bonus));
                }

                _bonus = value;
            }
        }
        
        public decimal Other
        {
            get => _other;
            set
            {
                if (value < decimal.Zero)
                {
                    throw new ArgumentOutOfRangeException(nameof(Other));
                }

                _other = value;
            }
        }

        public OtherPaymentType OtherPaymentType { get; set; }

        public decimal Total => Cash + Cashless + Bonus + Other;

        public Maybe<TransactionInfo> TransactionInfo { get; set; }

        /// <summary>
        /// Puts the whole addition into a single part. If the payment is entirely cashless it stays
        /// cashless, and if it is entirely other it stays other. Otherwise, including a zero total,
        /// it goes to cash. Example: Cashless 100 and nothing else, add 20, gives Cashless 120.
        /// Cash 50 and Cashless 50, add 20, gives Cash 70.
        /// </summary>
        public void AddSumm(decimal summ)
        {
            if (summ < decimal.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(summ));
            }

            if (summ == decimal.Zero)
            {
                return;
            }

            // Total must be nonzero here, because with everything at zero Cashless == Total would
            // hold and the sum would wrongly go to cashless.
            if (Total != decimal.Zero && Cashless == Total)
            {
                Cashless += summ;
            }
            else if (Total != decimal.Zero && Other == Total)
            {
                Other += summ;
            }
            else
            {
                Cash += summ;
            }
        }

        /// <summary>
        /// Takes money away in a fixed order: cash first, then cashless, then other, then bonus
        /// last. Because summ may not exceed Total, Bonus never goes negative. Example: Cash 10,
        /// Cashless 20, Other 5, Bonus 15, subtract 40. That is more than 35, so Bonus becomes 15 -
        /// 5 = 10 and the rest become zero.
        /// </summary>
        public void SubtractSumm(decimal summ)
        {
            if (summ < decimal.Zero || summ > Total)
            {
                throw new ArgumentOutOfRangeException(nameof(summ));
            }

            if (summ == decimal.Zero)
            {
                return;
            }

            // нал-оплата
            if (summ <= Cash)
            {
                Cash -= summ;
                return;
            }

            // нал-оплата и безнал-списание/возврат
            if (summ <= Cash + Cashless)
            {
                // Cashless is reduced by the part cash cannot cover before Cash is zeroed.
                // Swapping these lines would subtract the full sum from Cashless.
                Cashless -= summ - Cash;
                Cash = decimal.Zero;
                return;
            }

            // нал-оплата и безнал-списание/возврат и проч-списание/возврат
            if (summ <= Cash + Cashless + Other)
            {
                Other -= summ - Cash - Cashless;
                Cashless = decimal.Zero;
                Cash = decimal.Zero;
                return;
            }

            // нал-оплата и безнал-списание/возврат и проч-списание/возврат и бонусное списание/возврат
            Bonus -= summ - (Cash + Cashless + Other);
            Cash = decimal.Zero;
            Cashless = decimal.Zero;
            Other = decimal.Zero;
        }

        /// <summary>
        /// Sets Cash to cashPayment and keeps Total unchanged. Money freed from cash goes to
        /// cashless. Money needed is taken whole from cashless if it fits, else whole from other,
        /// else by emptying cashless and then taking from other, and only then from bonus. Example:
        /// Cashless 30, Other 50, Bonus 20, cashPayment 60. The difference of 60 fits neither part
        /// alone, so Other becomes 20, Cashless 0 and Cash 60.
        /// </summary>
        public void DistributeByCash(decimal cashPayment)
        {
            if (cashPayment < decimal.Zero || cashPayment > Total)
            {
                throw new ArgumentOutOfRangeException(nameof(cashPayment));
            }

            if (cashPayment == Cash)
            {
                return;
            }

            decimal diff = cashPayment - Cash;

            if (diff < decimal.Zero)
            {
                Cashless += -diff;
            }
            else if (diff <= Cashless)
            {
                Cashless -= diff;
            }
            else if (diff <= Other)
            {
                Other -= diff;
            }
            else if (diff <= Cashless + Other)
            {
                Other -= diff - Cashless;
                Cashless = decimal.Zero;
            }
            else
            {
                // cashPayment ≤ Total ensures the difference here is at most Cashless + Other +
                // Bonus, so Bonus stays non-negative.
                Bonus -= diff - Cashless - Other;
                Cashless = decimal.Zero;
                Other = decimal.Zero;
            }

            Cash = cashPayment;
        }

        /// <summary>
        /// Mirrors DistributeByCash with cash and cashless swapped. Freed money goes to cash, and
        /// money needed comes from cash, then other, then both, then bonus.
        /// </summary>
        public void DistributeByCashless(decimal cashlessPayment)
        {
            if (cashlessPayment < decimal.Zero || cashlessPayment > Total)
            {
                throw new ArgumentOutOfRangeException(nameof(cashlessPayment));
            }

            if (cashlessPayment == Cashless)
            {
                return;
            }

            decimal diff = cashlessPayment - Cashless;

            if (diff < decimal.Zero)
            {
                Cash += -diff;
            }
            else if (diff <= Cash)
            {
                Cash -= diff;
            }
            else if (diff <= Other)
            {
                Other -= diff;
            }
            else if (diff <= Cash + Other)
            {
                Other -= diff - Cash;
                Cash = decimal.Zero;
            }
            else
            {
                Bonus -= diff - Cash - Other;
                Cash = decimal.Zero;
                Other = decimal.Zero;
            }

            Cashless = cashlessPayment;
        }

        /// <summary>
        /// Bonus is the fixed part here, so cashless is the last resort instead of bonus. Lowering
        /// the bonus always moves the freed money into cash.
        /// </summary>
        public void DistributeByBonus(decimal bonusPayment)
        {
            if (bonusPayment < decimal.Zero || bonusPayment > Total)
            {
                throw new ArgumentOutOfRangeException(nameof(bonusPayment));
            }

            if (bonusPayment == Bonus)
            {
                return;
            }

            decimal diff = bonusPayment - Bonus;

            if (diff < decimal.Zero)
            {
                Cash += -diff;
            }
            else if (diff <= Cash)
            {
                Cash -= diff;
            }
            else if (diff <= Other)
            {
                Other -= diff;
            }
            else if (diff <= Cash + Other)
            {
                Other -= diff - Cash;
                Cash = decimal.Zero;
            }
            else
            {
                Cashless -= diff - Cash - Other;
                Cash = decimal.Zero;
                Other = decimal.Zero;
            }

            Bonus = bonusPayment;
        }

        /// <summary>
        /// The other-payment type is stored before the early return, so calling this with an
        /// unchanged amount still updates the type. Freed money goes to cash, and money needed
        /// comes from cash, then cashless, then both, then bonus.
        /// </summary>
        public void DistributeByOther(decimal otherPayment, OtherPaymentType otherPaymentType)
        {
            if (otherPayment < decimal.Zero || otherPayment > Total)
            {
                throw new ArgumentOutOfRangeException(nameof(otherPayment));
            }

            OtherPaymentType = otherPaymentType;

            if (otherPayment == Other)
            {
                return;
            }

            decimal diff = otherPayment - Other;

            if (diff < decimal.Zero)
            {
                Cash += -diff;
            }
            else if (diff <= Cash)
            {
                Cash -= diff;
            }
            else if (diff <= Cashless)
            {
                Cashless -= diff;
            }
            else if (diff <= Cash + Cashless)
            {
                Cashless -= diff - Cash;
                Cash = decimal.Zero;
            }
            else
            {
                Bonus -= diff - Cash - Cashless;
                Cash = decimal.Zero;
                Cashless = decimal.Zero;
            }

            Other = otherPayment;
        }

        /// <summary>
        /// Compares every stored value, including the type and the transaction info, not only
        /// Total. Two payments with the same total but a different split are unequal.
        /// </summary>
        public bool Equals(Payment other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Cash == other.Cash
                && Cashless == other.Cashless
                && Bonus == other.Bonus
                && Other == other.Other
                && OtherPaymentType == other.OtherPaymentType
                && TransactionInfo.Equals(other.TransactionInfo);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is Payment a && Equals(a);
        }

        /// <summary>
        /// Hashes only Cash, Cashless and Bonus. Equal payments agree on these, so equal objects
        /// still get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return ((Cash.GetHashCode() * 397) ^ Cashless.GetHashCode()) * 397 ^ Bonus.GetHashCode();
        }

        /// <summary>
        /// The static object.Equals handles null on either side before calling the overridden
        /// Equals, so comparing two nulls gives true.
        /// </summary>
        public static bool operator ==(Payment left, Payment right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Payment left, Payment right)
        {
            return !Equals(left, right);
        }
    }
}
