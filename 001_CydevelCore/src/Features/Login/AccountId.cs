/*
 * Identifies an account by a tenant and a login, both of which must be non-blank, and round-trips
 * through JSON text via Serialize, Deserialize and the two implicit string conversions. Equality
 * and hashing compare both parts with ordinal string comparison.
 */
using System;
using Newtonsoft.Json;

namespace Cydevel.Core.Features.Login
{
	public sealed class AccountId : IEquatable<AccountId>
	{
		public AccountId(string tenant, string login)
		{
			Tenant = !string.IsNullOrWhiteSpace(tenant) ? tenant : throw new ArgumentNullException(nameof(tenant));
			Login = !string.IsNullOrWhiteSpace(login) ? login : throw new ArgumentNullException(nameof(login));
		}

		public string Tenant { get; }
		public string Login { get; }

		public override string ToString()
		{
			// Plain concatenation with no separator, e.g. tenant "acme" and login "bob" give
			// "acmebob"; this text, not the JSON form, feeds the account database file name.
			return Tenant + Login;
		}

		public string Serialize()
		{
			return JsonConvert.SerializeObject(this);
		}

		public static AccountId Deserialize(string accountId)
		{
			// Blank input yields null rather than an exception. Newtonsoft builds the object
			// through the constructor, so JSON that lacks either field throws
			// ArgumentNullException.
			return !string.IsNullOrWhiteSpace(accountId) ? JsonConvert.DeserializeObject<AccountId>(accountId) : null;
		}

		public static implicit operator string(AccountId accountId)
		{
			return accountId.Serialize();
		}

		public static implicit operator AccountId(string accountId)
		{
			return Deserialize(accountId);
		}


		public static bool operator ==(AccountId a, AccountId b)
		{
			return Equals(a, b);
		}

		public static bool operator !=(AccountId a, AccountId b)
		{
			return !(a == b);
		}

		public bool Equals(AccountId other)
		{
			if (other is null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return string.Equals(Tenant, other.Tenant) && string.Equals(Login, other.Login);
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

			return obj is AccountId && Equals((AccountId)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return ((Tenant != null ? Tenant.GetHashCode() : 0) * 397) ^ (Login != null ? Login.GetHashCode() : 0);
			}
		}
	}
}
