/*
 * Read-only card queries over one game state and its tuning data. They answer which active heroes
 * to show and in what order, a card's rarity and level, the upgrade requirement for its current
 * level, and whether the currency balance covers it. Upgrade cost is looked up by rarity and then
 * by current level, and an unowned card reads as level 0. None of these methods write to the
 * state; commands such as the level-up command call them to check a request before changing
 * anything.
 */
using System.Linq;
using System.Collections.Generic;
using GameServer.Match3;

namespace GameServer
{
    public struct CardFunctions
    {
        GameStateData gs;
        TuningData tuning;

        public CardFunctions(GameStateData gs, TuningData tuning)
        {
            this.gs = gs;
            this.tuning = tuning;
        }

        public static CardFunctions Create(GameStateData gs, TuningData tuning)
        {
            return new CardFunctions(gs, tuning);
        }

        /// <summary>
        /// Orders the active heroes by GameplaySortOrder. For each block type it takes the first
        /// active hero whose color matches, so each listed color yields at most one hero, and
        /// colors missing from the sort order are left out. Example: a sort order of Block2, Block1
        /// with active heroes of colors Block1 and Block2 returns the Block2 hero first.
        /// </summary>
        public IReadOnlyList<string> GetActiveCards()
        {
             List<string> sortedActiveCards = new List<string>();
             HeroesTuningData heroesTuning = tuning.heroes;

            //Ensure Active Cards are defaulted to the sort-order of heroes
            for (int i = 0; i < heroesTuning.GameplaySortOrder.Count; i++)
            {
                Match3.BlockType currentBlock = heroesTuning.GameplaySortOrder[i];
                string heroId = gs.Cards.Active.Find(x => heroesTuning.Heroes[x].Color == currentBlock);
                if (!string.IsNullOrEmpty(heroId))
                {
                    sortedActiveCards.Add(heroId);
                }
            }
			
            return sortedActiveCards;
        }

        public int GetCardRarity(string cardId)
        {
            return tuning.heroes.Heroes[cardId].Rarity;
        }

        /// <summary>
        /// Requirements form a table indexed by rarity, then by current level. An out-of-range
        /// rarity or level yields a new default Requirement, and CanAffordUpgrade reports false for
        /// any Requirement whose Price is null.
        /// </summary>
        HeroUpgradesTuningData.Requirement GetCardLevelUpgradeRequirements(string cardId, int level)
        {
            int rarity = GetCardRarity(cardId);

            if (rarity < tuning.heroUpgrades.Requirements.Count
                && level < tuning.heroUpgrades.Requirements[rarity].Count)
            {
                return tuning.heroUpgrades.Requirements[rarity][level];
            }

            return new HeroUpgradesTuningData.Requirement();
        }

        public HeroUpgradesTuningData.Requirement GetCardLevelUpgradeRequirements(string cardId)
        {
            return GetCardLevelUpgradeRequirements(cardId, GetCardLevel(cardId));
        }

        public IReadOnlyList<string> OwnedCards()
        {
            return new List<string>(gs.Cards.Owned.Keys);
        }

        /// <summary>
        /// Unowned cards report level 0, the same as an owned card at level 0.
        /// </summary>
        public int GetCardLevel(string cardId)
        {
            if (gs.Cards.Owned.ContainsKey(cardId))
            {
                return gs.Cards.Owned[cardId].GetLevel();
            }

            return 0;
        }

        public bool IsCardAtMaxLevel(string cardId)
        {
            // A card counts as maxed once its level reaches the number of requirement rows for its
            // rarity. Example: 5 rows means levels 0 to 4 still have a row and level 5 does not.
            return GetCardLevel(cardId) >= tuning.heroUpgrades.Requirements[GetCardRarity(cardId)].Count;
        }

        /// <summary>
        /// Gives the same answer as CanAffordUpgrade(string).
        /// </summary>
        public bool CanAffordCurrencyForUpgrade(string cardId)
        {
            bool affordable;
            CanAffordUpgrade(cardId, out affordable);
            return affordable;
        }

        public bool CanAffordUpgrade(string cardId)
        {
            bool affordable;
            CanAffordUpgrade(cardId, out affordable);
            return affordable;
        }

        /// <summary>
        /// False for unowned cards. Otherwise it is true only when the requirement for the card's
        /// current level has a Price and the balance covers it.
        /// </summary>
        public void CanAffordUpgrade(string cardId, out bool canAfford)
        {
            CardsStateData.Card card;
            if (!gs.Cards.Owned.TryGetValue(cardId, out card))
            {
                canAfford = false;
                return;
            }

            HeroUpgradesTuningData.Requirement requirement = GetCardLevelUpgradeRequirements(cardId);

            if (requirement.Price != null)
            {
                canAfford = gs.Currency.balance.SufficientFunds(requirement.Price);
            }
            else
            {
                canAfford = false;
            }
        }

        /// <summary>
        /// Each owned card is checked against the whole balance on its own. Two cards can both
        /// count even when the balance covers only one of the two prices.
        /// </summary>
        public int GetNumberOfHeroesEligibleToUpgrade()
        {
            int pendingCount = 0;
            foreach (string cardId in gs.Cards.Owned.Keys)
            {
                //card has necessary requirements to upgrade
                if (CanAffordUpgrade(cardId))
                {
                    pendingCount = pendingCount + 1;
                }
            }
            return pendingCount;
        }

        public bool IsCardOwned(string cardId)
        {
            return gs.Cards.Owned.ContainsKey(cardId);
        }

        public int GetMaxLevel(string cardId)
        {
            return tuning.heroes.Heroes[cardId].LevelSchedule.Count + 1;
        }

        public int GetDisplayHeroLevelTotal()
        {
            int total = 0;
            foreach(CardsStateData.Card card in gs.Cards.Owned.Values)
            {
                //we add one because level refers to upgrade level. (The display level is actually (upgrade level + 1). A hero who is level 0, shows level 1)
                //this is so we can look up the hero at index 0 when we display the level for upgrades in the tuning data or when we spawn a hero for the first time at level 0 in gameplay.
                int level = card.GetLevel() + 1;
                // Example: owned cards at upgrade levels 0, 0 and 2 give 1 + 1 + 3 = 5.
                total += level;
            }
            return total;
        }

        public List<string> ActiveDeckCards()
        {
            return new List<string>();
        }
    }
}
