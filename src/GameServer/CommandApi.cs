/*
 * Defines the game's state-changing commands as nested classes, each built with its arguments and
 * then run through Execute against the game state and a command context carrying tuning data.
 * Plain commands return nothing, while result commands return a value such as granted rewards or a
 * new card level. Commands that validate their request reject it by throwing
 * InvalidCommandException. The groups cover cards, crates and mission-crate goal progress, debug
 * grants, encounter battles, energy claims, the user profile, new-state creation and tutorial
 * steps. Encounter battles come in pairs: the start command records EncounterInput, and the
 * complete command requires a matching record and then clears it.
 */
using dortelor.tech;
using System;
using System.Collections.Generic;
using UnityEngine;
using GameServer;

namespace GameServer
{
    public class CommandApi
    {
        public class SetDeckContents : Command
        {
            List<string> cardIds;

            public SetDeckContents(List<string> cardIds)
            {
                this.cardIds = cardIds;
            }

            internal override void Execute(GameStateData gs, CommandContext context)
            {
                hhDictionary<string, CardsStateData.Card> owned = gs.Cards.Owned;
                // Throws on the first listed card that is not owned. An empty list passes without
                // an exception.
                foreach (string cardId in cardIds) {
                    if (!owned.ContainsKey(cardId))
                        throw new InvalidCommandException("Card not owned.");
                }
            }
        }

        public class SetBattingOrder : Command
        {
            List<int> order;

            public SetBattingOrder(List<int> order)
            {
                // The list is copied, so later changes to the caller's list do not reach this
                // command.
                this.order = new List<int>(order);
            }

            internal override void Execute(GameStateData gs, CommandContext context)
            {
            }
        }

        public class SwapActiveDeckCard : Command
        {
            string cardIdIn;
            string cardIdOut;

            public SwapActiveDeckCard(string cardIdIn, string cardIdOut)
            {
                this.cardIdIn = cardIdIn;
                this.cardIdOut = cardIdOut;
            }


            internal override void Execute(GameStateData gs, CommandContext context)
            {
                throw new InvalidCommandException("Not Implemented!");
            }
        }

        /// <summary>
        /// Raises an owned card by one level after checking that the balance covers the price for
        /// its current level. It returns that price together with the new level.
        /// </summary>
        public class LevelUpCard : ResultCommand<LevelUpCard.Result>
        {
            string cardId;
            public struct Result
            {
                public int NewCardLevel;
                public CurrencyDict Price;

                public Result(CurrencyDict price, int newCardLevel)
                {
                    NewCardLevel = newCardLevel;
                    Price = price;
                }
            }

            public LevelUpCard(string cardId)
            {
                this.cardId = cardId;
            }

            internal override Result Execute(GameStateData gs, CommandContext context)
            {
                CardFunctions cardFunctions = new CardFunctions(gs, context.tuning);
                CardsStateData.Card card;
                // Unowned cards are rejected here with their own message. CanAffordUpgrade would
                // also report false for them, but the exception would then carry the currency
                // message.
                if (!gs.Cards.Owned.TryGetValue(cardId, out card))
                    throw new InvalidCommandException($"Could not find card '{cardId}'.");

                bool canAfford;
                cardFunctions.CanAffordUpgrade(cardId, out canAfford);
                if (!canAfford)
                {
                    throw new InvalidCommandException($"Not enough currency '{cardId}'.");
                }

                // The requirement must be read before SetLevel, because it is looked up by the
                // card's current level; read afterwards it would give the next level's price.
                // Example: a card at level 2 pays Requirements[rarity][2] and ends at level 3.
                HeroUpgradesTuningData.Requirement requirement = cardFunctions.GetCardLevelUpgradeRequirements(cardId);
                card.SetLevel(card.GetLevel() + 1);

                //remove currency
                CurrencyFunctions.Create(gs).SubtractFromBalance(context, requirement.Price);

                // The result carries the price that was charged and the level read back after the
                // change.
                return new Result(requirement.Price, card.GetLevel());
            }
        }

        public class GrantCard : ResultCommand<GrantedRewards>
        {
            string cardId;


            public GrantCard(string cardId)
            {
                this.cardId = cardId;
            }

            internal override GrantedRewards Execute(GameStateData gs, CommandContext context)
            {
                GrantedRewards granted = new GrantedRewards();
                // RewardFunctions.GrantCard records what it grants into the fresh GrantedRewards
                // through the ref parameter, and that object is returned.
                RewardFunctions.GrantCard(gs.Cards, context.tuning.heroes, cardId, ref granted);
                return granted;
            }
        }

        /// <summary>
        /// Makes an owned card active in place of an active hero that shares its block color.
        /// </summary>
        public class SetCardActive : Command
        {
            string cardId;

            public SetCardActive(string cardId)
            {
                this.cardId = cardId;
            }

            internal override void Execute(GameStateData gs, CommandContext context)
            {
                if (!gs.Cards.Owned.ContainsKey(cardId))
                    throw new InvalidCommandException($"Card not owned '{cardId}'.");

                string oldHeroId = null;

                //remove prev
                Match3.BlockType blockType = context.tuning.heroes.Heroes[cardId].Color;
                // The loop does not stop at the first match. If several active heroes share the
                // color, the last one found is the one removed.
                foreach (var heroId in gs.Cards.Active)
                {
                    if (context.tuning.heroes.Heroes[heroId].Color == blockType)
                    {
                        oldHeroId = heroId;
                    }
                }

                if (oldHeroId != null)
                {
                    gs.Cards.Active.Remove(oldHeroId);
                }

                // When the card itself is the only active hero of its color, it is removed above
                // and added back, ending up at the end of the list. With no same-color hero it is
                // simply appended.
                gs.Cards.Active.Add(cardId);
            }
        }

        public class AddFreeCrate : Command
        {
            override internal void Execute(GameStateData gs, CommandContext context)
            {
                CrateFunctions cratesFunctions = CrateFunctions.Create(gs, context.tuning);
                string crateType = "Free";
                string crateName = cratesFunctions.GetCrateKey(crateType);

                // Adds a crate of type "Free" under the key GetCrateKey returns for that type,
                // passing this command's time.
                cratesFunctions.AddCrates(context, commandTime, crateType, crateName);
            }
        }

        public class OpenFreeCrate : ResultCommand<GrantedRewards>
        {
            override internal GrantedRewards Execute(GameStateData gs, CommandContext context)
            {
                GrantedRewards granted = new GrantedRewards();
                granted.SetCurrency(new CurrencyDict());
                // The result already holds an empty CurrencyDict before OpenCrateHelper fills it
                // through the ref parameter.
                CrateFunctions.Create(gs, context.tuning).OpenCrateHelper(context, commandTime, "Free", ref granted);
                return granted;
            }
        }

        public class AddGoalCrate : Command
        {
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                CrateFunctions cratesFunctions = CrateFunctions.Create(gs, context.tuning);
                string crateType = "Goal";
                string crateName = cratesFunctions.GetCrateKey(crateType);

                cratesFunctions.AddCrates(context, commandTime, crateType, crateName);
            }
        }

        public class OpenGoalCrate : ResultCommand<GrantedRewards>
        {

            internal override GrantedRewards Execute(GameStateData gs, CommandContext context)
            {
                GrantedRewards granted = new GrantedRewards();
                granted.SetCurrency(new CurrencyDict());

                string crateType = "Goal";

                CrateStateData.MissionCrateState missionCrate = gs.Crates.MissionCrate;
                // The goal crate opens only when a mission crate exists and its Progress has
                // reached Target, such as 10 of 10. Otherwise nothing is granted and the result
                // holds only the empty currency set.
                if (missionCrate != null && missionCrate.Progress >= missionCrate.Target)
                {
                    CrateFunctions.Create(gs, context.tuning).OpenCrateHelper(context, commandTime, crateType, ref granted);
                }
                return granted;
            }
        }

        // Mission Crates can have multiple goals
        public class GoalCrateLogDamageApplied : Command
        {
            int damageApplied;

            public GoalCrateLogDamageApplied(int damage)
            {
                this.damageApplied = damage;
            }

            internal override void Execute(GameStateData gs, CommandContext context)
            {
                CrateStateData.MissionCrateState missionCrate = gs.Crates.MissionCrate;
                // Damage counts only toward a DealDamage goal, and a completed mission crate gains
                // no more progress.
                if ((missionCrate.Goal == CrateStateData.GoalTypes.DealDamage) && (!missionCrate.isComplete))
                {
                    missionCrate.Progress += damageApplied;
                }
            }
        }

        /// <summary>
        /// Each call adds one to Progress at most. Any defeated enemy counts for DefeatEnemies,
        /// while each DefeatBlockN goal counts only enemies of the matching block type: a Block3
        /// enemy advances DefeatBlock3 but not DefeatBlock2.
        /// </summary>
        public class GoalCrateLogEnemyDefeated : Command
        {
            Match3.BlockType blockType;

            public GoalCrateLogEnemyDefeated(Match3.BlockType type)
            {
                this.blockType = type;
            }

            internal override void Execute(GameStateData gs, CommandContext context)
            {
                CrateStateData.MissionCrateState missionCrate = gs.Crates.MissionCrate;

                // Goals of other kinds match none of the branches and leave Progress unchanged.
                if ((missionCrate.Goal != CrateStateData.GoalTypes.None) && (!missionCrate.isComplete))
                {
                    if (missionCrate.Goal == CrateStateData.GoalTypes.DefeatEnemies)
                    {
                        ++missionCrate.Progress;
                    }
                    else if ((missionCrate.Goal == CrateStateData.GoalTypes.DefeatBlock1) && (blockType == Match3.BlockType.Block1))
                    {
                        ++missionCrate.Progress;
                    }
                    else if ((missionCrate.Goal == CrateStateData.GoalTypes.DefeatBlock2) && (blockType == Match3.BlockType.Block2))
                    {
                        ++missionCrate.Progress;
                    }
                    else if ((missionCrate.Goal == CrateStateData.GoalTypes.DefeatBlock3) && (blockType == Match3.BlockType.Block3))
                    {
                        ++missionCrate.Progress;
                    }
                    else if ((missionCrate.Goal == CrateStateData.GoalTypes.DefeatBlock4) && (blockType == Match3.BlockType.Block4))
                    {
                        ++missionCrate.Progress;
                    }
                    else if ((missionCrate.Goal == CrateStateData.GoalTypes.DefeatBlock5) && (blockType == Match3.BlockType.Block5))
                    {
                        ++missionCrate.Progress;
                    }
                }
            }
        }

        public class GoalCrateLogSkillsActivated : Command
        {
            /// <summary>
            /// Maps each block type to the number of skill activations reported for it.
            /// </summary>
            hhDictionary<Match3.BlockType, int> skillsDict;

            public GoalCrateLogSkillsActivated(hhDictionary<Match3.BlockType, int> skillsDict)
            {
                this.skillsDict = skillsDict;
            }

            internal override void Execute(GameStateData gs, CommandContext context)
            {
                CrateStateData.MissionCrateState missionCrate = gs.Crates.MissionCrate;

                if ((missionCrate.Goal != CrateStateData.GoalTypes.None) && (!missionCrate.isComplete))
                {
                    // ActivateSkills adds the sum of all counts, for example 2 for Block1 plus 3
                    // for Block4 adds 5. Each ActivateBlockN goal adds only that block's count.
                    if (missionCrate.Goal == CrateStateData.GoalTypes.ActivateSkills)
                    {
                        foreach (int i in skillsDict.Values)
                        {
                            missionCrate.Progress += i;
                        }
                    }
                    else if (missionCrate.Goal == CrateStateData.GoalTypes.ActivateBlock1)
                    {
                        missionCrate.Progress += skillsDict[Match3.BlockType.Block1];
                    }
                    else if (missionCrate.Goal == CrateStateData.GoalTypes.ActivateBlock2)
                    {
                        missionCrate.Progress += skillsDict[Match3.BlockType.Block2];
                    }
                    else if (missionCrate.Goal == CrateStateData.GoalTypes.ActivateBlock3)
                    {
                        missionCrate.Progress += skillsDict[Match3.BlockType.Block3];
                    }
                    else if (missionCrate.Goal == CrateStateData.GoalTypes.ActivateBlock4)
                    {
                        missionCrate.Progress += skillsDict[Match3.BlockType.Block4];
                    }
                    else if (missionCrate.Goal == CrateStateData.GoalTypes.ActivateBlock5)
                    {
                        missionCrate.Progress += skillsDict[Match3.BlockType.Block5];
                    }
                }
            }
        }

        public class GoalCrateLogBoostersUsed : Command
        {
            int boostersUsed;

            public GoalCrateLogBoostersUsed(int boostersUsed)
            {
                this.boostersUsed = boostersUsed;
            }

            internal override void Execute(GameStateData gs, CommandContext context)
            {
                CrateStateData.MissionCrateState missionCrate = gs.Crates.MissionCrate;

                if ((missionCrate.Goal != CrateStateData.GoalTypes.None) && (!missionCrate.isComplete))
                {
                    // Only a DestroyBoosters goal gains progress, by the number of boosters
                    // reported.
                    if (missionCrate.Goal == CrateStateData.GoalTypes.DestroyBoosters)
                    {
                        missionCrate.Progress += boostersUsed;
                    }
                }
            }
        }

        public class Debug_GrantCards : ResultCommand<GrantedRewards>
        {
            public List<string> cards;

            public Debug_GrantCards(List<string> cards)
            {
                this.cards = cards;
            }

            internal override GrantedRewards Execute(GameStateData gs, CommandContext context)
            {
                GrantedRewards granted = new GrantedRewards();
                // Grants the cards in list order and gathers every grant into one GrantedRewards.
                for (int i = 0; i < cards.Count; ++i)
                {
                    RewardFunctions.GrantCard(gs.Cards, context.tuning.heroes, cards[i], ref granted);
                }
                return granted;
            }
        }

        public class Debug_GrantAllCards : ResultCommand<GrantedRewards>
        {
            internal override GrantedRewards Execute(GameStateData gs, CommandContext context)
            {

                // Runs Debug_GrantCards over the tuning's CardsInOrder list and returns its
                // combined result.
                return new
                    Debug_GrantCards(context.tuning.cards.CardsInOrder).Execute(gs, context);
            }
        }

        public class Debug_GrantCurrency : Command
        {
            private CurrencyDict currency;

            public Debug_GrantCurrency(CurrencyDict currency)
            {
                this.currency = currency;
            }
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                // Adds the given amounts to the balance through CurrencyFunctions, using the
                // command context.
                CurrencyFunctions.Create(gs).AddToBalance(context, currency);
            }
        }

        public class Debug_AbortTutorial : Command
        {
            /// <summary>
            /// Marks the tutorial complete and gives the player the five listed heroes.
            /// </summary>
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                //Tutorial
                gs.Tutorial.isComplete = true;

                //Cards
                GrantedRewards granted = new GrantedRewards();
                List<string> cards = new List<string>()
                {
                    "Hero001",
                    "Hero002",
                    "Hero003",
                    "Hero004",
                    "Hero005"
                };

                foreach (string card in cards)
                {
                    // A hero that is already owned is skipped entirely, so it is neither granted
                    // again nor added to Active. Only newly granted heroes become active.
                    if (!gs.Cards.Owned.ContainsKey(card))
                    {
                        RewardFunctions.GrantCard(gs.Cards, context.tuning.heroes, card, ref granted);
                        gs.Cards.Active.Add(card);
                    }
                }
            }
        }

        public class Debug_ChangeHeroLevel : Command
        {
            string heroId;
            int delta;

            public Debug_ChangeHeroLevel(string _heroId, int _delta)
            {
                heroId = _heroId;
                delta = _delta;
            }

            internal override void Execute(GameStateData gs, CommandContext context)
            {
                if (gs.Cards.Owned.ContainsKey(heroId))
                {
                    CardsStateData.Card card = gs.Cards.Owned[heroId];
                    int cardLevel = card.GetLevel();
                    // delta may be negative: a level of 4 with delta -1 becomes 3. An unowned hero
                    // is left untouched.
                    cardLevel += delta;

                    card.SetLevel(cardLevel);
                }
            }

        }
        // ~~~~~~~~~~~~~~~~~~~~~
        // ~~~ ENCOUNTERS ~~~~~~
        // ~~~~~~~~~~~~~~~~~~~~~
        // ~~~ ENCOUNTERS ~~~~~~
        public class StartEncounterBattle : Command
        {
            string encounterId;
            int battleIndex = -1;

            public StartEncounterBattle(string encounterId, int battleIndex)
            {
                this.encounterId = encounterId;
                this.battleIndex = battleIndex;
            }
            /// <summary>
            /// Order matters here. Affordability is checked first, then the started battle is
            /// recorded in EncounterInput, which CompleteEncounterBattle later requires, and only
            /// then is the cost subtracted.
            /// </summary>
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                EncounterFunctions encounterFunctions = EncounterFunctions.Create(gs, context.tuning);
                CurrencyFunctions currencyFunctions = CurrencyFunctions.Create(gs);
                if (!encounterFunctions.GetCanAffordAtIndex(encounterId, battleIndex))
                {
                    throw new InvalidCommandException($"Can't Afford to Start Encounter: {encounterId}!");
                }
                gs.EncounterInput = new EncounterInputStateData(encounterId, battleIndex);

                //Grant if capped energy
                CurrencyDict cost = encounterFunctions.GetCostAtIndex(encounterId, battleIndex);
                bool wasCapped = false;

                int currentEnergy;
                if (gs.Currency.balance.TryGetValue("Energy", out currentEnergy) && cost.ContainsKey("Energy"))
                {
                    // wasCapped is true only when the balance has an Energy entry equal to
                    // MaxCount and this cost spends Energy. With MaxCount 10, a balance of 10
                    // resets the energy timestamp to the current server time, and a balance of 9
                    // keeps the old stamp.
                    wasCapped = currentEnergy == context.tuning.energy.MaxCount;
                }

                if (wasCapped)
                {
                    gs.Energy.TimeStamp = ServerTime.UtcNowTicks;
                }

                //remove cost
                currencyFunctions.SubtractFromBalance(context, cost);
            }
        }

        /// <summary>
        /// Finishes the battle recorded by StartEncounterBattle and, on a victory, grants its
        /// rewards.
        /// </summary>
        public class CompleteEncounterBattle : ResultCommand<GrantedRewards>
        {
            string encounterId;
            MatchResult result;
            EncounterStateData.Encounter.EncounterDifficulty difficulty;
            int battleIndex = -1;

            public CompleteEncounterBattle(string encounterId, EncounterStateData.Encounter.EncounterDifficulty difficulty, int battleIndex, MatchResult result)
            {
                this.encounterId = encounterId;
                this.battleIndex = battleIndex;
                this.result = result;
                this.difficulty = difficulty;
            }

            internal override GrantedRewards Execute(GameStateData gs, CommandContext context)
            {
                // Both the id and the index must match the recorded start. The message shows the
                // recorded pair, or an empty id and -1 when no battle was started.
                if (gs.EncounterInput == null ||
                    gs.EncounterInput.encounterId != encounterId ||
                    gs.EncounterInput.battleIndex != battleIndex)
                {
                    string startedEncounterId = gs.EncounterInput != null ? gs.EncounterInput.encounterId : string.Empty;
                    int startedEncounterIndex = gs.EncounterInput != null ? gs.EncounterInput.battleIndex : -1;
                    throw new InvalidCommandException($"Encounter Never Started: {encounterId}-{battleIndex} (Start: {startedEncounterId}-{startedEncounterIndex})!");
                }

                // The record is cleared before the result is checked. A defeat therefore also uses
                // up the start, and a repeated completion of the same battle is rejected.
                gs.EncounterInput = null;

                // For any result other than Victory, no rewards are granted and null is returned.
                GrantedRewards granted = null;
                //grant rewards
                if (result == MatchResult.Victory)
                {
                    EncounterFunctions encounterFunctions = EncounterFunctions.Create(gs, context.tuning);
                    int battleCount = encounterFunctions.GetBattleCount(encounterId);
                    int currentBattleIndex = encounterFunctions.GetCurrentBattleIndex(difficulty);

                    // Accepted indices run from 0 up to the current battle index and stay below
                    // the battle count. Example with 5 battles and current index 2: index 2 pays
                    // the edge rewards and advances, indices 0 and 1 pay only regular currency,
                    // and index 3 or more throws.
                    if ((battleIndex >= 0) && (battleIndex < battleCount) && (battleIndex <= currentBattleIndex))
                    {
                        //only give edge rewards if we are on our current battle
                        if (currentBattleIndex == battleIndex)
                        {
                            EncounterReward edgePayout = encounterFunctions.GetCopyOfBattleRewards(difficulty);
                            // The edge currency is copied once, and that same dictionary is added
                            // to the balance and reported in the result.
                            CurrencyDict edgeCurrencyGranted = new CurrencyDict(edgePayout.Currency);
                            gs.Currency.balance.AddCurrency(edgeCurrencyGranted);

                            granted = new GrantedRewards();
                            granted.SetCurrency(edgeCurrencyGranted);

                            // Cards in the edge payout that the player already owns are skipped,
                            // so no card is granted twice.
                            if (edgePayout.Cards != null)
                            {
                                foreach (string c in edgePayout.Cards)
                                {
                                    if (!gs.Cards.Owned.ContainsKey(c))
                                    {
                                        RewardFunctions.GrantCard(gs.Cards, context.tuning.heroes, c, ref granted);
                                    }
                                }
                            }

                            // Advancing by one makes the next battle the edge battle for this
                            // difficulty.
                            gs.Encounters.Active[difficulty].UpdateCurrentBattleIndex(1);
                        }
                        else //grant only the regular currency rewards for the skipped battle
                        {
                            CurrencyDict regularCurrencyGranted = encounterFunctions.GetCopyOfBattleCurrencyRewardsAtIndex(encounterId, battleIndex);
                            gs.Currency.balance.AddCurrency(regularCurrencyGranted);

                            granted = new GrantedRewards();
                            granted.SetCurrency(regularCurrencyGranted);
                        }
                    }
                    else
                    {
                        throw new InvalidCommandException($"Invalid Battle Index: {battleIndex} ({encounterId}-{currentBattleIndex})!");
                    }
                }

                return granted;
            }
        }

        public class ResetEncounter : Command
        {
            string locationId;
            EncounterStateData.Encounter.EncounterDifficulty difficulty;

            public ResetEncounter(EncounterStateData.Encounter.EncounterDifficulty difficulty, string locationId)
            {
                this.locationId = locationId;
                this.difficulty = difficulty;
            }

            /// <summary>
            /// The encounter for this difficulty is reset only when GetShouldResetState says so,
            /// but locationId is always recorded.
            /// </summary>
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                //Reset difficulty to original
                if (EncounterFunctions.Create(gs, context.tuning).GetShouldResetState(difficulty))
                {
                    gs.Encounters.Active[difficulty].Reset(context);
                }
                // The comparison uses the difficulty's enum value. With difficultyIndex 1,
                // difficulties with values 0 and 1 are set active, and value 2 is not.
                int difficultyIndex = (int)difficulty;
                //Set this as active if we didn't have high encounter, which sets story encounter
                if (gs.Encounters.difficultyIndex >= difficultyIndex)
                {
                    gs.Encounters.Active[difficulty].SetEncounterActive();
                }

                gs.Encounters.Active[difficulty].SetCurrentLocationId(locationId);
            }
        }

        public class GrantCompletionReward : ResultCommand<GrantedRewards>
        {
            string encounterId;

            public GrantCompletionReward(string encounterId)
            {
                this.encounterId = encounterId;
            }

            internal override GrantedRewards Execute(GameStateData gs, CommandContext context)
            {
                GrantedRewards granted = new GrantedRewards();

                EncounterFunctions encounterFunctions = EncounterFunctions.Create(gs, context.tuning);

                // Adds a copy of the encounter's completion currency to the balance and reports
                // it, then grants only the reward cards the player does not already own.
                EncounterReward reward = encounterFunctions.GetCopyOfEncounterCompletionRewards(encounterId);
                CurrencyDict currencyGranted = new CurrencyDict(reward.Currency);
                gs.Currency.balance.AddCurrency(currencyGranted);

                granted.SetCurrency(currencyGranted);

                List<string> cards = reward.Cards;
                if (cards != null)
                {
                    foreach (string c in cards)
                    {
                        if (!gs.Cards.Owned.ContainsKey(c))
                        {
                            RewardFunctions.GrantCard(gs.Cards, context.tuning.heroes, c, ref granted);
                        }
                    }
                }

                return granted;
            }
        }

        public class CompleteLatestDifficulty : Command
        {
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                // Hands the work to the encounter state's AddNewEncounter, together with the
                // command context.
                gs.Encounters.AddNewEncounter(context);
            }
        }

        // ~~~~~~~~~~~~~~~~~~~~~
        // ~~~ EXTERNAL ~~~~~~~~
        // ~~~~~~~~~~~~~~~~~~~~~
        // ~~~ EXTERNAL ~~~~~~~~
        public class SetEnergyCount : Command
        {
            int delta;

            public SetEnergyCount(int delta)
            {
                this.delta = delta;
            }

            internal override void Execute(GameStateData gs, CommandContext context)
            {
                //Determine if the energy awarded is valid...
                EnergyFunctions energyFunctions = EnergyFunctions.Create(gs, context.tuning);
                // This is the time from the next-energy time to this command, and it is negative
                // when the command comes first.
                TimeSpan nextEnergyTime = commandTime - energyFunctions.GetNextEnergyTime();
                // Whole elapsed intervals since the next-energy time, plus one for that point
                // itself. With TimeToNext 300 and 650 seconds elapsed, 650/300 = 2, so the
                // expected delta is 3. The quotient is floored, so a claim before the next-energy
                // time counts 0 or less.
                int calculatedDelta = (int)Math.Floor(nextEnergyTime.TotalSeconds / context.tuning.energy.TimeToNext) + 1;

                // The client's delta must equal the server's count exactly. Any other value
                // rejects the command before the balance or the timestamp is touched.
                if (delta != calculatedDelta)
                {
                    throw new InvalidCommandException($"Energy Delta Mismatch!: Provided {delta} vs. Calculcated {calculatedDelta}!");
                }

                // Reached when the claim comes less than one interval before the next-energy time.
                if (delta == 0)
                {
                    throw new InvalidCommandException($"Zero Energy Delta");
                }

                CurrencyFunctions currencyFunctions = CurrencyFunctions.Create(gs);
                int oldEnergy = currencyFunctions.GetBalance("Energy");
                // Clamps the new balance to the range 0 to MaxCount and turns it back into a
                // change. With MaxCount 10, a balance of 8 and delta 3 give min(11, 10) - 8 = 2; a
                // balance of 10 gives 0.
                int actualDelta = Math.Max(Math.Min(oldEnergy + delta, context.tuning.energy.MaxCount), 0) - oldEnergy;

                //this function takes into account the max cap energy
                currencyFunctions.AddToBalance(context, "Energy", actualDelta);

                // Energy.TimeStamp is set to the command time even when the cap made actualDelta
                // 0.
                gs.Energy.TimeStamp = commandTime.Ticks;
            }
        }

        public class SurveyClicked : Command
        {
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                // Sets the survey flag; running the command again changes nothing further.
                gs.User.hasClickedSurvey = true;
            }
        }

        public class UpdatePlayerName : ResultCommand<UpdatePlayerName.Result>
        {
            public class Result
            {
                public string name;
                public bool success;
            }

            string name;

            public UpdatePlayerName(string name)
            {
                this.name = name;
            }

            internal override Result Execute(GameStateData gs, CommandContext context)
            {
                // Names longer than 24 characters are cut to their first 24, so a 30-character
                // name keeps characters 0 to 23, and shorter names are kept whole. A null name
                // throws at name.Length.
                gs.User.Id = name.Substring(0, Math.Min(24, name.Length));
                gs.User.HasChangedName = true;
                // success is always true, and name is the stored name, possibly shortened.
                return new Result() { name = gs.User.Id, success = true };
            }
        }

        public class CreateNewGameState : Command
        {
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                if (gs == null)
                {
                    gs = GameStateData.CreateEmpty();
                }

                Create(gs, context);
            }

            /// <summary>
            /// Replaces every state section (user, currency, tutorial, encounters, crates, cards
            /// and energy) with a new object and lets each one initialize itself from the context.
            /// Whatever those sections held before is discarded.
            /// </summary>
            internal static void Create(GameStateData gs, CommandContext context)
            {
                gs.User = new UserData();
                gs.User.Create(context);

                gs.Currency = new CurrencyData();
                gs.Currency.Create(context);

                gs.Tutorial = new TutorialStateData();
                gs.Tutorial.Create(context);

                gs.Encounters = new EncounterStateData();
                gs.Encounters.Create(context);

                gs.Crates = new CrateStateData();
                gs.Crates.Create(context);

                gs.Cards = new CardsStateData();
                gs.Cards.Create(context);

                gs.Energy = new EnergyStateData();
                gs.Energy.Create(context);
            }
        }

        // ~~~~~~~~~~~~~~~~~~~~~
        // ~~~ TUTORIAL ~~~~~~~~
        // ~~~~~~~~~~~~~~~~~~~~~
        // ~~~ TUTORIAL ~~~~~~~~
        public class AdvanceTutorialStep : Command
        {
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                // The step is advanced first, so the completion reward is paid on the call that
                // moves Step onto Complete. Calls that start from any other step do not match.
                gs.Tutorial.Step++;

                //reward for completing tutorial
                if (gs.Tutorial.Step == TutorialStep.Complete)
                {
                    gs.Tutorial.isComplete = true;

                    EncounterReward reward = context.tuning.tutorial.CompletionReward;
                    // Currency and cards are each optional in the reward, and each is applied only
                    // when present.
                    if (reward.Currency != null)
                    {
                        CurrencyDict currencyGranted = new CurrencyDict(reward.Currency);
                        gs.Currency.balance.AddCurrency(currencyGranted);
                    }

                    if (reward.Cards != null)
                    {
                        GrantedRewards granted = new GrantedRewards();
                        foreach (string c in reward.Cards)
                        {
                            // Cards the player already owns are skipped.
                            if (!gs.Cards.Owned.ContainsKey(c))
                            {
                                RewardFunctions.GrantCard(gs.Cards, context.tuning.heroes, c, ref granted);
                            }
                        }
                    }
                }
            }
        }

        public class SetTutorialSequenceLastKeyStep : Command
        {
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                bool isFound = false;

                // Walks Step backward one step at a time until the step data found under the
                // step's name is marked KeyStep. A current step that is already a key step stays
                // as it is. Example: starting at step 5, with steps 5 and 4 not key and step 3
                // key, the walk ends at 3.
                while (!isFound)
                {
                    if (context.tuning.tutorial.Steps.StepData[gs.Tutorial.Step.ToString()].KeyStep)
                    {
                        isFound = true;
                        return;
                    }
                    else
                    {
                        gs.Tutorial.Step--;
                    }
                }
            }
        }

        public class CompleteTutorialBattle : ResultCommand<GrantedRewards>
        {
            int battleIndex = -1;
            bool initialLevel;

            public CompleteTutorialBattle(int battleIndex, bool initialLevel)
            {
                this.battleIndex = battleIndex;
                this.initialLevel = initialLevel;
            }

            internal override GrantedRewards Execute(GameStateData gs, CommandContext context)
            {
                GrantedRewards granted = new GrantedRewards();

                EncounterReward reward;
                // initialLevel chooses which tutorial list battleIndex indexes:
                // InitialTutorialLevels or TutorialEncounterBattleSets.
                if(initialLevel)
                {
                    reward = context.tuning.tutorial.InitialTutorialLevels[battleIndex].Rewards;
                }
                else
                {
                    reward = context.tuning.tutorial.TutorialEncounterBattleSets[battleIndex].Rewards;
                }

                // Currency is added to the balance and reported only when the reward has any.
                if (reward.Currency != null)
                {
                    CurrencyDict currencyGranted = new CurrencyDict(reward.Currency);
                    gs.Currency.balance.AddCurrency(currencyGranted);

                    granted.SetCurrency(currencyGranted);
                }

                if (reward.Cards != null)
                {
                    foreach (string c in reward.Cards)
                    {
                        // Cards the player already owns are skipped, so no card is granted twice.
                        if (!gs.Cards.Owned.ContainsKey(c))
                        {
                            RewardFunctions.GrantCard(gs.Cards, context.tuning.heroes, c, ref granted);
                        }
                    }
                }

                return granted;
            }
        }

        public class StartTutorialEncounterBattle : Command
        {
            int battleIndex = -1;

            public StartTutorialEncounterBattle(int battleIndex)
            {
                this.battleIndex = battleIndex;
            }
            /// <summary>
            /// Uses the same capped-energy timestamp rule as StartEncounterBattle. The cost is
            /// copied from the tutorial battle set at battleIndex, and no EncounterInput is
            /// recorded.
            /// </summary>
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                CurrencyFunctions currencyFunctions = CurrencyFunctions.Create(gs);

                //Grant if capped energy
                CurrencyDict cost = new CurrencyDict(context.tuning.tutorial.TutorialEncounterBattleSets[battleIndex].Cost);
                bool wasCapped = false;

                int currentEnergy;
                if (gs.Currency.balance.TryGetValue("Energy", out currentEnergy) && cost.ContainsKey("Energy"))
                {
                    wasCapped = currentEnergy == context.tuning.energy.MaxCount;
                }

                if (wasCapped)
                {
                    gs.Energy.TimeStamp = ServerTime.UtcNowTicks;
                }

                //remove cost
                currencyFunctions.SubtractFromBalance(context, cost);
            }
        }
    }
}
