/*
 * Immutable value object for a transaction, identified by a required number and an optional
 * reference. Equality compares both strings ordinally, with null equal to null. The hash combines
 * the same two fields, so equal instances hash alike and can serve as dictionary keys.
 */
using System;

namespace Cydevel.Core.Features.Sale.Domain
{
    public sealed class TransactionInfo: IEquatable<TransactionInfo>
    {
        public TransactionInfo(string transactionNumber, string transactionRef = null)
        {
            // Null, empty or whitespace-only numbers are rejected; the reference may be null.
            if (string.IsNullOrWhiteSpace(transactionNumber))
            {
                throw new ArgumentException(nameof(transactionNumber));
            }
            TransactionNumber = transactionNumber;
            TransactionRef = transactionRef;
        }

        public string TransactionNumber { get; }
        public string TransactionRef { get; }

        public bool Equals(TransactionInfo other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return string.Equals(TransactionNumber, other.TransactionNumber) &&
                   string.Equals(TransactionRef, other.TransactionRef);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            return obj is TransactionInfo && Equals((TransactionInfo) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiply by 397 wrap on overflow instead of throwing; a null
                // reference contributes 0.
                return ((TransactionNumber?.GetHashCode() ?? 0)*397) ^ (TransactionRef?.GetHashCode() ?? 0);
            }
        }

        public static bool operator ==(TransactionInfo left, TransactionInfo right)
        {
            // Calls static object.Equals, which handles nulls on either side before reaching the
            // override.
            return Equals(left, right);
        }

        public static bool operator !=(TransactionInfo left, TransactionInfo right)
        {
            return !Equals(left, right);
        }
    }
}
