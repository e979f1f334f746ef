/*
 * Exercises the game server's rules through a Player test harness. Each test builds a Player,
 * sometimes tweaking its configuration first, sends CommandApi commands through Run, and then
 * checks the read-side accessors or expects an InvalidCommandException. Checks that depend on time
 * pin the server clock with ServerTime.FreezeGun around the steps that need a fixed instant. The
 * helper WinCurrentBattle encodes the start-then-complete order a battle needs. The helper
 * Encounters turns a player's active encounters into comparable strings for the seed tests.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer.Match3;
using Newtonsoft.Json;
using Xunit;
using Difficulty = GameServer.EncounterStateData.Encounter.EncounterDifficulty;
using dortelor.tech;

namespace GameServer.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the features rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Plays one winning battle at the difficulty's current index, reading the encounter id and
        /// index afresh on each call. The start must come before the completion, because completing
        /// a battle that was not started is refused.
        /// </summary>
        static void WinCurrentBattle(Player p, Difficulty difficulty)
        {
            string id = p.Encounters.GetEncounterIdAtDifficulty(difficulty);
            int index = p.Encounters.GetCurrentBattleIndex(difficulty);
            p.Run(new CommandApi.StartEncounterBattle(id, index));
            p.Run(new CommandApi.CompleteEncounterBattle(id, difficulty, index, MatchResult.Victory));
        }

        [Fact]
        public void NewPlayer_WithoutTutorialGetsTheFiveHeroesAndRejectsEnergyInStartCurrency()
        {
            var p = new Player(tweak: t => t.userConfig.TutorialEnabled = false);
            Assert.True(p.Tutorial.IsTutorialComplete());
            Assert.Null(p.Tutorial.GetCurrentSequenceName());
            Assert.Equal(new[] { "Hero001", "Hero002", "Hero003", "Hero004", "Hero005" }, p.Cards.GetActiveCards());

            // Energy is not accepted as a starting currency, and the check fires while the Player
            // is being built, so the constructor itself throws.
            Assert.Throws<InvalidCommandException>(() => new Player(tweak: t => t.userConfig.StartCurrency["Energy"] = 3));
        }

        [Fact]
        public void Cards_CommandsOnCardsNotOwnedOrNotAffordableAreRefused()
        {
            var p = new Player();
            // The deck is rejected as a whole because Hero006 is not owned, even though Hero001
            // is.
            Assert.Throws<InvalidCommandException>(() => p.Run(new CommandApi.SetDeckContents(new List<string> { "Hero001", "Hero006" })));
            Assert.Throws<InvalidCommandException>(() => p.Run(new CommandApi.SetCardActive("Hero006")));
            Assert.Throws<InvalidCommandException>(() => p.Run(new CommandApi.LevelUpCard("Hero006")));
            // Hero999 is not a known card, so the grant fails and, as the next assert shows,
            // leaves nothing owned.
            Assert.Throws<InvalidCommandException>(() => p.Run(new CommandApi.GrantCard("Hero999")));
            Assert.False(p.Cards.IsCardOwned("Hero999"));

            // A debug grant with a negative amount removes gold. The final balance of 50 means the
            // player starts with 500 (500 - 450 = 50), which is not enough for Hero001's first
            // upgrade.
            p.Run(new CommandApi.Debug_GrantCurrency(new CurrencyDict("Gold", -450)));
            Assert.False(p.Cards.CanAffordUpgrade("Hero001"));
            Assert.Throws<InvalidCommandException>(() => p.Run(new CommandApi.LevelUpCard("Hero001")));
            // The refused level-up changes neither the card level nor the gold.
            Assert.Equal(0, p.Cards.GetCardLevel("Hero001"));
            Assert.Equal(50, p.Gold);
        }

        [Fact]
        public void Cards_LevelUpStopsAtTheLastPriceAndEligibleCountFollowsTheWallet()
        {
            var p = new Player();
            Assert.Equal(3, p.Cards.GetNumberOfHeroesEligibleToUpgrade());

            // Two upgrades spend 300 of the 500 starting gold, leaving 200, and bring Hero001 to
            // its max level.
            p.Run(new CommandApi.LevelUpCard("Hero001"));
            p.Run(new CommandApi.LevelUpCard("Hero001"));
            Assert.Equal(200, p.Gold);
            Assert.True(p.Cards.IsCardAtMaxLevel("Hero001"));
            Assert.Equal(3, p.Cards.GetMaxLevel("Hero001"));
            // A level-up at max level is refused and costs nothing. The eligible count falls from
            // 3 to 2 once Hero001 is maxed and gold is down to 200.
            Assert.Throws<InvalidCommandException>(() => p.Run(new CommandApi.LevelUpCard("Hero001")));
            Assert.Equal(200, p.Gold);
            Assert.Equal(2, p.Cards.GetNumberOfHeroesEligibleToUpgrade());

            // A level set by the debug command also counts as max level, so Hero002 drops out of
            // the eligible count.
            p.Run(new CommandApi.Debug_ChangeHeroLevel("Hero002", 2));
            Assert.True(p.Cards.IsCardAtMaxLevel("Hero002"));
            Assert.Equal(1, p.Cards.GetNumberOfHeroesEligibleToUpgrade());
        }

        [Fact]
        public void DebugCommands_GrantMissingCardsAndAbortTheTutorial()
        {
            var p = new Player();
            // isNew is false for Hero001, which a new player already owns, and true for Hero004,
            // which it does not.
            var granted = p.Run(new CommandApi.Debug_GrantCards(new List<string> { "Hero001", "Hero004" }));
            Assert.Equal(new[] { false, true }, granted.cards.Select(c => c.isNew));

            // The full grant reports all six cards but flags only those not yet owned. Hero004 was
            // granted just above, so only Hero005 and Hero006 are new.
            var all = p.Run(new CommandApi.Debug_GrantAllCards());
            Assert.Equal(6, all.totalCardCount);
            Assert.Equal(new[] { "Hero005", "Hero006" }, all.cards.Where(c => c.isNew).Select(c => c.id));

            var q = new Player();
            // A fresh player is used for the abort. It ends with the same five active heroes as a
            // player built with the tutorial disabled.
            q.Run(new CommandApi.Debug_AbortTutorial());
            Assert.True(q.Tutorial.IsTutorialComplete());
            Assert.Equal(new[] { "Hero001", "Hero002", "Hero003", "Hero004", "Hero005" }, q.Cards.GetActiveCards());
        }

        [Fact]
        public void Encounters_BattlesNotStartedOrNotAffordableAreRefused()
        {
            var p = new Player();
            string id = p.Encounters.GetEncounterIdAtDifficulty(Difficulty.VeryEasy);
            // Completing battle 0 before it was started is refused.
            Assert.Throws<InvalidCommandException>(() => p.Run(new CommandApi.CompleteEncounterBattle(id, Difficulty.VeryEasy, 0, MatchResult.Victory)));

            // Taking away 5 energy leaves 0, so the player starts with 5. The failed start leaves
            // no EncounterInput behind.
            p.Run(new CommandApi.Debug_GrantCurrency(new CurrencyDict("Energy", -5)));
            Assert.Throws<InvalidCommandException>(() => p.Run(new CommandApi.StartEncounterBattle(id, 0)));
            Assert.Null(p.Gs.EncounterInput);
            Assert.Equal(0, p.Energy.GetCurrentEnergyCount());

            // After refilling energy, battle 0 is started, yet completing index 1 is refused
            // because that is not the battle that was started.
            p.Run(new CommandApi.Debug_GrantCurrency(new CurrencyDict("Energy", 5)));
            p.Run(new CommandApi.StartEncounterBattle(id, 0));
            Assert.Throws<InvalidCommandException>(() => p.Run(new CommandApi.CompleteEncounterBattle(id, Difficulty.VeryEasy, 1, MatchResult.Victory)));

            // Starting the last battle is accepted, but that accepted start does not make its
            // index completable here.
            int last = p.Encounters.GetBattleCount(id) - 1;
            p.Run(new CommandApi.StartEncounterBattle(id, last));
            Assert.Throws<InvalidCommandException>(() => p.Run(new CommandApi.CompleteEncounterBattle(id, Difficulty.VeryEasy, last, MatchResult.Victory)));

            // Battle 0 can be restarted and won once. A second completion of the same index
            // without a new start is refused.
            p.Run(new CommandApi.StartEncounterBattle(id, 0));
            p.Run(new CommandApi.CompleteEncounterBattle(id, Difficulty.VeryEasy, 0, MatchResult.Victory));
            Assert.Throws<InvalidCommandException>(() => p.Run(new CommandApi.CompleteEncounterBattle(id, Difficulty.VeryEasy, 0, MatchResult.Victory)));
        }

        [Fact]
        public void ResetEncounter_RestartsOnlyAFinishedOrExpiredEncounter()
        {
            Player p;
            // The player is created at the frozen T0, so its encounter timers start from the
            // instant that the two-day jump below is measured from.
            using (new ServerTime.FreezeGun(Player.T0))
            {
                p = new Player();
            }
            WinCurrentBattle(p, Difficulty.VeryEasy);
            // Resetting an encounter that is neither finished nor expired keeps its progress (the
            // index stays at 1) but still takes the new location id.
            p.Run(new CommandApi.ResetEncounter(Difficulty.VeryEasy, "map-1"));
            Assert.Equal(1, p.Encounters.GetCurrentBattleIndex(Difficulty.VeryEasy));
            Assert.Equal("map-1", p.Encounters.GetLocationIdAtDifficulty(Difficulty.VeryEasy));

            // Wins every remaining battle so the encounter is finished. The next reset then starts
            // it over at index 0 and leaves the difficulty active.
            while (!p.Encounters.GetBattlesComplete(Difficulty.VeryEasy))
            {
                WinCurrentBattle(p, Difficulty.VeryEasy);
            }
            p.Run(new CommandApi.ResetEncounter(Difficulty.VeryEasy, "map-2"));
            Assert.Equal(0, p.Encounters.GetCurrentBattleIndex(Difficulty.VeryEasy));
            Assert.True(p.Encounters.IsDifficultyActive(Difficulty.VeryEasy));

            // Easy (Orchard) lasts a day; once expired it restarts, and stays shown, not active.
            WinCurrentBattle(p, Difficulty.VeryEasy);
            // At T0 plus two days, GetShouldResetState reports the Easy encounter as due. Right
            // after the reset, with time still frozen, its full one-day span remains.
            using (new ServerTime.FreezeGun(Player.T0.AddDays(2)))
            {
                Assert.True(p.Encounters.GetShouldResetState(Difficulty.Easy));
                p.Run(new CommandApi.ResetEncounter(Difficulty.Easy, "map-3"));
                Assert.Equal(System.TimeSpan.FromDays(1), p.Encounters.GetTimeRemaining(Difficulty.Easy));
            }
            Assert.False(p.Encounters.IsDifficultyActive(Difficulty.Easy));
        }

        [Fact]
        public void Crates_AddingTooEarlyAndUnknownTypesAreRefused()
        {
            // Both adds run at the same frozen instant, so the second one comes too early, is
            // refused, and leaves a single crate in the Free queue.
            using (new ServerTime.FreezeGun(Player.T0))
            {
                var p = new Player();
                p.Run(new CommandApi.AddFreeCrate());
                Assert.Throws<InvalidCommandException>(() => p.Run(new CommandApi.AddFreeCrate()));
                Assert.Equal(1, p.Crates.GetCrateCurrentQueueSize("Free"));
                // Gold is not a known crate type here, so even the read accessors throw instead of
                // returning zero or false.
                Assert.Throws<InvalidCommandException>(() => p.Crates.GetReadyCrateCount("Gold"));
                Assert.Throws<InvalidCommandException>(() => p.Crates.CanOpenCrateType("Gold"));
            }
        }

        [Theory]
        [InlineData(0, 1, "FreeLarge")]
        [InlineData(1, 0, "FreeSmall")]
        public void CratePick_FollowsTheWeights(int smallWeight, int largeWeight, string expected)
        {
            // As the expected keys show, eligible[0] is the small free crate and eligible[1] the
            // large one.
            var p = new Player(tweak: t =>
            {
                var eligible = t.crates.CrateTypes["Free"].EligibleCrates;
                eligible[0].weight = smallWeight;
                eligible[1].weight = largeWeight;
            });
            // Repeating the draw twenty times checks that the crate with weight 0 never comes up.
            for (int i = 0; i < 20; i++)
            {
                Assert.Equal(expected, p.Crates.GetCrateKey("Free"));
            }
        }

        [Theory]
        [InlineData(CrateStateData.GoalTypes.DefeatEnemies, 1)]
        [InlineData(CrateStateData.GoalTypes.DefeatBlock3, 1)]
        [InlineData(CrateStateData.GoalTypes.DefeatBlock1, 0)]
        [InlineData(CrateStateData.GoalTypes.DealDamage, 7)]
        [InlineData(CrateStateData.GoalTypes.ActivateSkills, 6)]
        [InlineData(CrateStateData.GoalTypes.ActivateBlock3, 4)]
        [InlineData(CrateStateData.GoalTypes.DestroyBoosters, 3)]
        public void GoalCrateLogs_CountOnlyTowardTheirGoal(CrateStateData.GoalTypes goal, int expected)
        {
            // The goal type is swapped in each case, and a target of 100 keeps every logged amount
            // below completion.
            var p = new Player(tweak: t =>
            {
                t.crates.Crates["GoalDefeat"].GoalType = goal;
                t.crates.Crates["GoalDefeat"].GoalTarget = 100;
            });
            p.Run(new CommandApi.AddGoalCrate());
            // Two Block1 and four Block3 activations: ActivateSkills counts all six, and
            // ActivateBlock3 counts only the four.
            var skills = new hhDictionary<BlockType, int>();
            skills[BlockType.Block1] = 2;
            skills[BlockType.Block3] = 4;

            // Every case logs the same four events and each goal counts only its own. The single
            // Block3 defeat gives 1 to DefeatEnemies and DefeatBlock3 and 0 to DefeatBlock1, while
            // damage gives 7 and boosters give 3.
            p.Run(new CommandApi.GoalCrateLogEnemyDefeated(BlockType.Block3));
            p.Run(new CommandApi.GoalCrateLogDamageApplied(7));
            p.Run(new CommandApi.GoalCrateLogSkillsActivated(skills));
            p.Run(new CommandApi.GoalCrateLogBoostersUsed(3));

            int progress, target;
            p.Crates.GetGoalCrateProgress(out progress, out target);
            Assert.Equal(expected, progress);
        }

        [Fact]
        public void Energy_ADeltaOfZeroIsRefused()
        {
            using (new ServerTime.FreezeGun(Player.T0))
            {
                var p = new Player();
                Assert.Throws<InvalidCommandException>(() => p.Run(new CommandApi.SetEnergyCount(0)));
            }
        }

        [Fact]
        public void ServerTime_ValidateClientTimeRefusesTimesPastTheTolerance()
        {
            using (new ServerTime.FreezeGun(Player.T0))
            {
                // The tolerance is 5 seconds. With the flag true, 4 s ahead passes and 6 s behind
                // fails. With it false, 60 s behind passes and 6 s ahead fails, so in these cases
                // the flag decides which side of server time is held to the tolerance.
                ServerTime.ValidateClientTime(Player.T0.AddSeconds(4), 5, true);
                ServerTime.ValidateClientTime(Player.T0.AddSeconds(-60), 5, false);
                Assert.Throws<ServerTimeValidationException>(() => ServerTime.ValidateClientTime(Player.T0.AddSeconds(6), 5, false));
                Assert.Throws<ServerTimeValidationException>(() => ServerTime.ValidateClientTime(Player.T0.AddSeconds(-6), 5, true));
            }
        }

        [Fact]
        public void KeyErrors_NameTheKeyThroughTheGame()
        {
            var p = new Player();
            // A new player has no encounter at Medium, and the thrown exception carries that
            // difficulty as its Key.
            var missing = Assert.Throws<hhKeyNotFoundException<Difficulty>>(() => p.Encounters.GetEncounterIdAtDifficulty(Difficulty.Medium));
            Assert.Equal(Difficulty.Medium, missing.Key);

            // Adding Hero001 a second time to the starting heroes makes construction fail, and the
            // exception names the duplicated id.
            var duplicate = Assert.Throws<hhArgumentException<string>>(() => new Player(tweak: t => t.heroes.StartingHeroes.Add("Hero001")));
            Assert.Equal("Hero001", duplicate.Key);
        }

        /// <summary>
        /// Reduces each active encounter to a string such as "E:a@3,b@5" (encounter id, then each
        /// enemy id at its level), so whole players can be compared with Assert.Equal.
        /// </summary>
        static string[] Encounters(Player p)
        {
            return p.Encounters.GetActiveEncounters()
                .Select(e => e.GetEncounterId() + ":" + string.Join(",", e.GetEnemies().Select(x => x.GetId() + "@" + x.GetLevel())))
                .ToArray();
        }

        [Fact]
        public void Random_TheSameSeedGivesTheSamePlayer()
        {
            // The same seed must give the same user id and encounter rolls, and a different seed
            // must at least change the user id.
            var a = new Player(seed: 7);
            var b = new Player(seed: 7);
            var c = new Player(seed: 8);
            Assert.Equal(a.Gs.User.Id, b.Gs.User.Id);
            Assert.Equal(Encounters(a), Encounters(b));
            Assert.NotEqual(a.Gs.User.Id, c.Gs.User.Id);
        }

        [Fact]
        public void Random_EncounterEnemiesKeepTheirLevelRangeAndNeverRepeat()
        {
            var levelsSeen = new Dictionary<string, HashSet<int>>();
            // Collects results across forty seeded players so that each ranged battle slot has
            // many rolls to show its levels.
            for (int seed = 1; seed <= 40; seed++)
            {
                var p = new Player(seed);
                foreach (var encounter in p.Encounters.GetActiveEncounters())
                {
                    var battles = p.Tuning.encounters.EncounterLocations[encounter.GetEncounterId()].EncounterBattleSet;
                    var enemies = encounter.GetEnemies();
                    // No enemy id may repeat within one encounter.
                    Assert.Equal(enemies.Count, enemies.Select(e => e.GetId()).Distinct().Count());
                    // The battle set is walked by index, so enemies[i] is the enemy rolled for
                    // battles[i].
                    for (int i = 0; i < battles.Count; i++)
                    {
                        // A battle with a fixed EnemyID must get that enemy, and an empty EnemyID
                        // is left unchecked.
                        if (!string.IsNullOrEmpty(battles[i].EnemyID))
                        {
                            Assert.Equal(battles[i].EnemyID, enemies[i].GetId());
                        }
                        // Without a range, the fixed EnemyLevel is used. With one, the upper bound
                        // is excluded, so a range of [2, 5] allows 2, 3 and 4.
                        var range = battles[i].EnemyLevelRange;
                        if (range == null)
                        {
                            Assert.Equal(battles[i].EnemyLevel, enemies[i].GetLevel());
                            continue;
                        }
                        Assert.InRange(enemies[i].GetLevel(), range[0], range[1] - 1);
                        // The slot key is the encounter id followed by the battle index, and the
                        // levels seen in each slot are gathered across all seeds.
                        string slot = encounter.GetEncounterId() + i;
                        if (!levelsSeen.ContainsKey(slot))
                        {
                            levelsSeen[slot] = new HashSet<int>();
                        }
                        levelsSeen[slot].Add(enemies[i].GetLevel());
                    }
                }
            }
            // Exactly three slots have level ranges, and each one has shown exactly three distinct
            // levels over the forty seeds.
            Assert.Equal(3, levelsSeen.Count);
            Assert.All(levelsSeen.Values, levels => Assert.Equal(3, levels.Count));
        }

        [Fact]
        public void CompleteLatestDifficulty_LeavesTheStateOnceVeryHardIsActive()
        {
            var p = new Player();
            // After four calls VeryHard is active, and the fifth call must leave everything as it
            // was.
            for (int i = 0; i < 4; i++)
            {
                p.Run(new CommandApi.CompleteLatestDifficulty());
            }
            Assert.True(p.Encounters.IsDifficultyActive(Difficulty.VeryHard));
            // The encounter state is compared as Newtonsoft JSON text, so any changed serialized
            // field would fail the test, and the latest difficulty index stays at 5.
            string before = JsonConvert.SerializeObject(p.Gs.Encounters);

            p.Run(new CommandApi.CompleteLatestDifficulty());
            Assert.Equal(before, JsonConvert.SerializeObject(p.Gs.Encounters));
            Assert.Equal(5, p.Encounters.GetLatestDifficultyIndex());
        }
    }
}
