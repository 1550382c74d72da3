using System;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.Partner
{
	/// <summary>
	/// PrevPartner is empty on the first assignment; NewPartner is always set.
	/// </summary>
	public sealed class PartnerChangedArgs : EventArgs
	{
		public Maybe<Api.Cydevel.Data.Partner> PrevPartner { get; }
		public Api.Cydevel.Data.Partner NewPartner { get; }

		public PartnerChangedArgs(Maybe<Api.Cydevel.Data.Partner> prevPartner, Api.Cydevel.Data.Partner newPartner)
		{
			PrevPartner = prevPartner;
			NewPartner = newPartner ?? throw new ArgumentNullException(nameof(newPartner));
		}
	}
}
