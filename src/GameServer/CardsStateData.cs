using System;
using Newtonsoft.Json;
using dortelor.tech;

namespace GameServer
{
	public class CardsStateData
	{
        [JsonProperty]
        internal hhDictionary<string, CardsStateData.Card> Owned;
    
		[JsonProperty]
		internal System.Collections.Generic.List<string> Active;
		
		/// <summary>
		/// Resets both lists; tutorial players get the tuned starting heroes, others get a fixed
		/// set of five. Owned.Add throws on a duplicate id.
		/// </summary>
		internal void Create( CommandContext context )
		{
			Owned = new dortelor.tech.hhDictionary<string, CardsStateData.Card>();

			Active = new System.Collections.Generic.List<string>();

			if ( context.tuning.userConfig.TutorialEnabled )
			{
                for ( int i = 0; i < context.tuning.heroes.StartingHeroes.Count; ++i )
                {
                    var cardId = context.tuning.heroes.StartingHeroes[i];
                    var card = new Card( cardId );
                    Owned.Add( cardId, card );
                    Active.Add( cardId );
                }
			}
            else
            {
                var cardHeroIds = new System.Collections.Generic.List<string>
                {
                    "Hero001","Hero002","Hero003",
                    "Hero004", "Hero005"
                };
				for ( int i=0; i<cardHeroIds.Count; ++i )
				{
					var cardId = cardHeroIds[i];
					var card = new Card( cardId );
					Owned.Add( cardId, card );
					Active.Add( cardId );
				}
			}
		}

		public class Card
		{
		    [JsonProperty]
		    string CardId;
		    [JsonProperty]
		    int Level;

			public Card()
			{
				CardId = null;
				// Level -1 marks a card built by the parameterless constructor, which is used when
				// loading from JSON.
				Level = -1;
			}

			public Card( string cardId, int level = 0 )
			{
				CardId = cardId;
				Level = level;
			}

			public int GetLevel()
			{
				return Level;
			}
			
			internal void SetLevel( int level )
			{
				Level = level;
			}
		}
	}
}
