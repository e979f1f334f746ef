/*
 * Card tuning: per-card definitions keyed by string id, an ordered id list, starter ids, ids
 * grouped by a string key, deck sizes, and nested lists of level upgrade requirements giving
 * duplicates, price and XP.
 */
using System.Collections.Generic;
using dortelor.tech;
using JsonFx.Json;
using GameServer.Match3;

namespace GameServer
{
    public class CardsTuningData
    {
		public List<List<LevelUpgradeRequirements>> UpgradeRequirements;
		public List<string> CardsInOrder;
        public hhDictionary<string, CardDef> Cards;
		public List<string> StarterCards;
		public hhDictionary<string, List<string>> CardsByPosition;
        public DeckInfo Deck;

        public class LevelUpgradeRequirements
        {
            public int Duplicates;

            public CurrencyDict Price;

            public int XP;
        }

        public class CardDef
        {
            public int Division;
            public int Rarity;
            public int Position;
			public int SalaryCost;
			/// <summary>
			/// Defaults to true, so a card whose data leaves this out stays enabled.
			/// </summary>
			public bool Enabled = true;
        }
    }

    public class DeckInfo
    {
        public int Size;
        public int MatchSize;
    }
}
