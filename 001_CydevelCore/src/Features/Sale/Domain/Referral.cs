/*
 * Holds a referral's session, card, client and card strategies, derives the card's own strategy
 * and the unblocked strategies from them, and copies itself through a JSON round trip.
 */
using Cydevel.Core.Api.Cydevel.Data;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Cydevel.Core.Features.Sale.Domain
{
    public class Referral
    {
        public Referral(
            ReferralSession session,
            ReferralCard card,
            ReferralCardStrategy[] cardStrategies,
            ReferralClient client)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session));

            if (card == null)
                throw new ArgumentNullException(nameof(card));

            if (cardStrategies == null)
                throw new ArgumentNullException(nameof(cardStrategies));

            // An empty array is rejected because CardStrategy looks up the card's strategy in this
            // array; client, by contrast, is not checked for null.
            if (cardStrategies.Length == 0)
                throw new ArgumentException(nameof(cardStrategies));

            Session = session;
            Card = card;
            CardStrategies = cardStrategies;
            Client = client;

            // Filtered once here, so later changes to a strategy's IsBlocked do not change this
            // array.
            ActiveCardStrategies = cardStrategies.Where(t => !t.IsBlocked).ToArray();
        }

        // Properties
        public ReferralSession Session { get; set; }
        public ReferralCard Card { get; }

        [JsonIgnore]
        public ReferralCardStrategy CardStrategy
        {
            // First throws InvalidOperationException when no strategy's Id equals
            // Card.CardStrategyId.
            get { return CardStrategies.First(t => t.Id == Card.CardStrategyId); }
        }

        public ReferralCardStrategy[] CardStrategies { get; }
        [JsonIgnore]
        public ReferralCardStrategy[] ActiveCardStrategies { get; }
        public ReferralClient Client { get; }

        // Methods
        public Referral Copy()
        {
            // The JsonIgnore properties are left out of the JSON, and deserializing goes through
            // the constructor, which derives ActiveCardStrategies again.
            var json = JsonConvert.SerializeObject(this);
            return JsonConvert.DeserializeObject<Referral>(json);
        }
    }
}
