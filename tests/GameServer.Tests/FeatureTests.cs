using System;
using System.Collections.Generic;
using System.Linq;
using dortelor.tech;
using GameServer.Match3;
using Newtonsoft.Json;
using Xunit;
using Difficulty = GameServer.EncounterStateData.Encounter.EncounterDifficulty;

namespace GameServer.Tests
{
    /// <summary>
    /// One test for each feature the library offers, run as a caller runs it.
    /// </summary>
    public class FeatureTests
    {
        [Fact]
        public void NewPlayer_IsFilledFromTuning()
        {
            // Time is frozen so that creation and the energy and crate timers below are measured
            // from exactly T0.
            using (new ServerTime.FreezeGun(Player.T0))
            {
                var p = new Player();

                Assert.Matches(@"^u_\d+$", UserFunctions.Create(p.Gs).GetName());
                // These start balances (Gold 500, Gems 10, Energy 5) are the base that later tests
                // add to and subtract from.
                Assert.Equal(500, p.Gold);
                Assert.Equal(10, p.Currency.GetBalance("Gems"));
                Assert.Equal(5, p.Currency.GetBalance("Energy"));
                Assert.True(p.Tutorial.IsTutorialActive());
                Assert.Equal(TutorialStep.Intro, p.Tutorial.GetCurrentSequenceStep());
                Assert.Equal(1, p.Encounters.GetLatestDifficultyIndex());
                Assert.True(p.Encounters.IsDifficultyActive(Difficulty.VeryEasy));
                Assert.False(p.Encounters.IsDifficultyActive(Difficulty.Easy));
                Assert.Equal("Orchard", p.Encounters.GetEncounterIdAtDifficulty(Difficulty.Easy));
                Assert.True(p.Crates.CanAddCrate("Free", Player.T0.AddSeconds(1)));
                Assert.True(p.Crates.CanAddCrate("Goal", Player.T0.AddSeconds(1)));
                Assert.Equal(new[] { "Hero001", "Hero002", "Hero003" }, p.Cards.OwnedCards());
                // The first energy is due one 300 s interval after creation.
                Assert.Equal(Player.T0.AddSeconds(300), p.Energy.GetNextEnergyTime());
            }
        }

        [Fact]
        public void Cards_AreGrantedActivatedPerColourAndLevelledForTheirPrice()
        {
            var p = new Player();

            // Only the first grant of a card reports isNew; a repeat grant reports false.
            Assert.True(p.Run(new CommandApi.GrantCard("Hero006")).cards.Single().isNew);
            Assert.False(p.Run(new CommandApi.GrantCard("Hero006")).cards.Single().isNew);

            p.Run(new CommandApi.SetCardActive("Hero006"));
            // The newly active card takes Hero001's place at the front, and the other slots keep
            // their order.
            Assert.Equal(new[] { "Hero006", "Hero002", "Hero003" }, p.Cards.GetActiveCards());

            var levelUp = p.Run(new CommandApi.LevelUpCard("Hero001"));
            Assert.Equal(1, levelUp.NewCardLevel);
            Assert.Equal(100, levelUp.Price["Gold"]);
            Assert.Equal(1, p.Cards.GetCardLevel("Hero001"));
            // The first level costs 100 Gold, so 500 - 100 = 400.
            Assert.Equal(400, p.Gold);

            // Hero006 is owned now, so it may go in the deck; RuleTests shows the same call
            // refused before it is owned.
            p.Run(new CommandApi.SetDeckContents(new List<string> { "Hero001", "Hero006" }));
        }

        [Fact]
        public void RewardCards_AreDrawnFromTheDivisionPoolByRarity()
        {
            // The disabled Hero004 and the blacklisted Hero002 are left out of every division's
            // pool.
            var p = new Player(tweak: t => t.cards.Cards["Hero004"].Enabled = false);
            var blacklist = new List<string> { "Hero002" };

            var pool = RewardFunctions.BuildCardListForDivision(p.Tuning.cards, blacklist, 1);
            Assert.Equal(new[] { "Hero001", "Hero003", "Hero005", "Hero006" }, pool);
            // Division 0 yields a smaller list than division 1.
            Assert.Equal(new[] { "Hero001", "Hero003" }, RewardFunctions.BuildCardListForDivision(p.Tuning.cards, blacklist, 0));

            // A fixed seed keeps the draws repeatable.
            var r = new hhRandom(7);
            var exclude = new[] { "Hero001" };
            // Forty rarity-0 draws with Hero001 excluded only ever give Hero003 or Hero005.
            var drawn = Enumerable.Range(0, 40).Select(i => RewardFunctions.GetRandomCard(p.Tuning.cards, 0, pool, exclude, r)).Distinct().OrderBy(c => c);
            Assert.Equal(new[] { "Hero003", "Hero005" }, drawn);
            Assert.Equal("Hero006", RewardFunctions.GetWeightedRandomCard(p.Gs.Cards, p.Tuning.cards, p.Tuning.crates, 1, pool, exclude, r));
            // With no rarity-2 card in the pool, the draw throws rather than returning nothing.
            Assert.Throws<InvalidCommandException>(() => RewardFunctions.GetRandomCard(p.Tuning.cards, 2, pool, exclude, r));
        }

        [Fact]
        public void Wallet_GrantsReportsDeltasAndAnswersCanAfford()
        {
            var p = new Player();
            var changes = new List<CurrencyDict[]>();
            // The handler also checks that the change is reported under the player's user id.
            Action<string, CurrencyDict, CurrencyDict, CurrencyDict> record = (team, before, after, delta) =>
            {
                Assert.Equal(p.Gs.User.Id, team);
                changes.Add(new[] { before, after, delta });
            };
            var grant = new CurrencyDict("Gold", 250);
            // The zero Gems entry must not appear in the reported delta.
            grant["Gems"] = 0;

            // The event is static, so the handler is removed in finally to keep it from recording
            // other tests.
            CurrencyData.onCurrencyBalanceChanged += record;
            try
            {
                p.Run(new CommandApi.Debug_GrantCurrency(grant));
            }
            finally
            {
                CurrencyData.onCurrencyBalanceChanged -= record;
            }

            Assert.Equal(750, p.Gold);
            // One grant raises exactly one change, 500 -> 750 with a delta of Gold 250 only.
            var change = Assert.Single(changes);
            Assert.Equal(500, change[0]["Gold"]);
            Assert.Equal(750, change[1]["Gold"]);
            Assert.Equal(new[] { "Gold" }, change[2].Keys);
            Assert.Equal(250, change[2]["Gold"]);

            Assert.True(p.Currency.CanAfford(new CurrencyDict("Gold", 750)));
            Assert.False(p.Currency.CanAfford(new CurrencyDict("Gold", 751)));
            // An unknown currency reads as 0 and can never be afforded.
            Assert.False(p.Currency.CanAfford(new CurrencyDict("Rubies", 1)));
            Assert.Equal(0, p.Currency.GetBalance("Rubies"));

            // The copy is detached, so changing it leaves the wallet at 750.
            var copy = p.Currency.GetCopyOfBalance();
            copy["Gold"] = 0;
            Assert.Equal(750, p.Gold);
        }

        [Fact]
        public void FreeCrates_FillOnePerWaitTimeUpToTheQueueSizeAndOpenWithRewards()
        {
            Player p;
            using (new ServerTime.FreezeGun(Player.T0))
            {
                // A weight of 0 on the second eligible crate makes every pick FreeSmall.
                p = new Player(tweak: t => t.crates.CrateTypes["Free"].EligibleCrates[1].weight = 0);
                p.Run(new CommandApi.AddFreeCrate());
                Assert.Equal(1, p.Crates.GetReadyCrateCount("Free"));
                Assert.False(p.Crates.CanAddCrate("Free", Player.T0));
                // One crate fills the timer, so the next is 4 h away.
                Assert.Equal(TimeSpan.FromHours(4).Ticks, p.Crates.GetTimeUntilNextCrate("Free", Player.T0));
            }

            // Nine hours later a second crate can be added, which fills the queue of 2.
            DateTime later = Player.T0.AddHours(9);
            using (new ServerTime.FreezeGun(later))
            {
                Assert.True(p.Crates.CanAddCrate("Free", later));
                p.Run(new CommandApi.AddFreeCrate());
                Assert.Equal(2, p.Crates.GetCrateCurrentQueueSize("Free"));
                Assert.Equal(0, p.Crates.GetAvailableCrateSlots("Free"));

                var rewards = p.Run(new CommandApi.OpenFreeCrate());
                Assert.Equal("FreeSmall", rewards.rewardId);
                Assert.Equal(50, rewards.currency["Gold"]);
                Assert.Contains(rewards.currency["Gems"], new[] { 5, 10 });
                // 500 + 50 Gold from the crate = 550; Gems rise by either 5 or 10.
                Assert.Equal(550, p.Gold);
                Assert.Equal(10 + rewards.currency["Gems"], p.Currency.GetBalance("Gems"));
                Assert.True(p.Crates.CanOpenCrateType("Free"));
                // The queue was full, so its timer restarts at the opening.
                Assert.Equal(TimeSpan.FromHours(4).Ticks, p.Crates.GetTimeUntilNextCrate("Free", later));
            }
        }

        [Fact]
        public void GoalCrate_OpensOnlyOnceItsGoalIsMet()
        {
            var p = new Player();
            Assert.Equal(0, p.Crates.GetReadyCrateCount("Goal"));
            p.Run(new CommandApi.AddGoalCrate());
            Assert.Equal(CrateStateData.GoalTypes.DefeatEnemies, p.Crates.GetMissionCrateGoalType());
            // Adding the goal crate does not make it ready until its goal is met.
            Assert.Equal(0, p.Crates.GetReadyCrateCount("Goal"));

            // Opening it early gives no currency and leaves the crate queued.
            Assert.Empty(p.Run(new CommandApi.OpenGoalCrate()).currency);
            Assert.Equal(1, p.Crates.GetCrateCurrentQueueSize("Goal"));

            // Four defeats are logged, but progress stops at the target of 3, so the ratio is
            // exactly 1.
            for (int i = 0; i < 4; i++)
            {
                p.Run(new CommandApi.GoalCrateLogEnemyDefeated(BlockType.Block2));
            }
            int progress, target;
            Assert.Equal(1f, p.Crates.GetGoalCrateProgress(out progress, out target));
            Assert.Equal(3, progress);
            Assert.Equal(3, target);
            Assert.True(p.Crates.CanOpenCrateType("Goal"));
            Assert.Equal(1, p.Crates.GetReadyCrateCount("Goal"));

            var rewards = p.Run(new CommandApi.OpenGoalCrate());
            Assert.Equal(200, rewards.currency["Gold"]);
            Assert.Equal("Hero004", rewards.cards.Single().id);
            Assert.True(p.Cards.IsCardOwned("Hero004"));
            // 500 + 200 from the crate = 700; the card it grants becomes owned.
            Assert.Equal(700, p.Gold);
            Assert.False(p.Crates.IsGoalCrateActive());
        }

        [Fact]
        public void Encounters_ChargeRewardVictoriesAndAdvance()
        {
            Player p;
            using (new ServerTime.FreezeGun(Player.T0))
            {
                // The player is created at T0 so that the start an hour later falls after
                // creation.
                p = new Player();
            }
            string id = p.Encounters.GetEncounterIdAtDifficulty(Difficulty.VeryEasy);
            // The reward and cost are read through the functions rather than fixed here, so the
            // test follows the tuning.
            int reward0 = p.Encounters.GetCopyOfBattleCurrencyRewardsAtIndex(id, 0)["Gold"];
            int energyCost = p.Encounters.GetCostAtIndex(id, 0)["Energy"];

            using (new ServerTime.FreezeGun(Player.T0.AddHours(1)))
            {
                p.Run(new CommandApi.StartEncounterBattle(id, 0));
                // Energy was at its cap, so its clock starts with this battle.
                Assert.Equal(Player.T0.AddHours(1).AddSeconds(300), p.Energy.GetNextEnergyTime());
            }
            // Energy starts at 5, so one start leaves 5 minus the cost.
            Assert.Equal(5 - energyCost, p.Energy.GetCurrentEnergyCount());

            var won = p.Run(new CommandApi.CompleteEncounterBattle(id, Difficulty.VeryEasy, 0, MatchResult.Victory));
            Assert.Equal(reward0, won.currency["Gold"]);
            Assert.Equal(500 + reward0, p.Gold);
            Assert.Equal(1, p.Encounters.GetCurrentBattleIndex(Difficulty.VeryEasy));

            // Replaying battle 0 pays its reward again but does not move the index.
            p.Run(new CommandApi.StartEncounterBattle(id, 0));
            var replay = p.Run(new CommandApi.CompleteEncounterBattle(id, Difficulty.VeryEasy, 0, MatchResult.Victory));
            Assert.Equal(reward0, replay.currency["Gold"]);
            Assert.Equal(1, p.Encounters.GetCurrentBattleIndex(Difficulty.VeryEasy));

            p.Run(new CommandApi.StartEncounterBattle(id, 1));
            // A defeat returns null, grants nothing and leaves the index at 1.
            Assert.Null(p.Run(new CommandApi.CompleteEncounterBattle(id, Difficulty.VeryEasy, 1, MatchResult.Defeat)));
            Assert.Equal(1, p.Encounters.GetCurrentBattleIndex(Difficulty.VeryEasy));
            Assert.Equal(500 + 2 * reward0, p.Gold);

            int completionGold = p.Encounters.GetCompletionCurrencyRewards(id)["Gold"];
            Assert.Equal(completionGold, p.Run(new CommandApi.GrantCompletionReward(id)).currency["Gold"]);
            Assert.Equal(500 + 2 * reward0 + completionGold, p.Gold);

            // Completing the latest difficulty moves its index from 1 to 2 and activates Easy.
            p.Run(new CommandApi.CompleteLatestDifficulty());
            Assert.Equal(2, p.Encounters.GetLatestDifficultyIndex());
            Assert.True(p.Encounters.IsDifficultyActive(Difficulty.Easy));
            Assert.Equal("Caves", p.Encounters.GetEncounterIdAtDifficulty(Difficulty.Medium));
        }

        [Fact]
        public void Energy_AcceptsOnlyTheServersDeltaAndClampsToMax()
        {
            Player p;
            using (new ServerTime.FreezeGun(Player.T0))
            {
                p = new Player();
                // Granting -4 leaves 1 energy, so the clock is running from T0.
                p.Run(new CommandApi.Debug_GrantCurrency(new CurrencyDict("Energy", -4)));
            }
            // A claim before the next energy is due is refused.
            using (new ServerTime.FreezeGun(Player.T0.AddSeconds(100)))
            {
                // At 100 s no energy is due yet, so any claim is refused.
                Assert.Throws<InvalidCommandException>(() => p.Run(new CommandApi.SetEnergyCount(1)));
            }

            // The next energy is due at T0 + 300 s; 650 s later two more intervals have passed.
            using (new ServerTime.FreezeGun(Player.T0.AddSeconds(950)))
            {
                // Only 3 intervals are due at 950 s, so claiming 4 is refused.
                Assert.Throws<InvalidCommandException>(() => p.Run(new CommandApi.SetEnergyCount(4)));
                p.Run(new CommandApi.SetEnergyCount(3));
            }
            // 1 + 3 = 4, and the clock restarts at the claim: 950 + 300 = 1250.
            Assert.Equal(4, p.Energy.GetCurrentEnergyCount());
            Assert.Equal(Player.T0.AddSeconds(1250), p.Energy.GetNextEnergyTime());

            // Intervals end at 1250, 1550 and 1850, so 3 is due; 4 + 3 clamps to the cap of 5.
            using (new ServerTime.FreezeGun(Player.T0.AddSeconds(1250 + 600)))
            {
                p.Run(new CommandApi.SetEnergyCount(3));
            }
            Assert.Equal(5, p.Energy.GetCurrentEnergyCount());
        }

        [Fact]
        public void Profile_NameIsCutTo24CharactersAndSurveyIsRemembered()
        {
            var p = new Player();
            var user = UserFunctions.Create(p.Gs);
            Assert.False(user.HasChangedName());

            // The 26 letters are cut to the first 24.
            var result = p.Run(new CommandApi.UpdatePlayerName("ABCDEFGHIJKLMNOPQRSTUVWXYZ"));
            Assert.True(result.success);
            Assert.Equal("ABCDEFGHIJKLMNOPQRSTUVWX", result.name);
            Assert.Equal(result.name, user.GetName());
            Assert.True(user.HasChangedName());
            // A second rename is also accepted.
            Assert.Equal("Ann", p.Run(new CommandApi.UpdatePlayerName("Ann")).name);

            Assert.False(user.HasClickedSurvey());
            p.Run(new CommandApi.SurveyClicked());
            Assert.True(user.HasClickedSurvey());
        }

        [Fact]
        public void Tutorial_BattlesAndStepsGrantTheirRewards()
        {
            var p = new Player();
            Assert.Equal("Intro", p.Tutorial.GetCurrentSequenceName());
            Assert.Equal("Battle", p.Tutorial.GetCurrentSequenceScreen());
            Assert.True(p.Tutorial.IsCurrentStepKey());
            Assert.Single(p.Tutorial.GetCurrentSequenceDialogs());

            p.Run(new CommandApi.StartTutorialEncounterBattle(0));
            // The tutorial battle costs 1 energy, taking it from 5 to 4.
            Assert.Equal(4, p.Energy.GetCurrentEnergyCount());
            // The first completion grants Hero004 and 40 Gold (500 -> 540); the second grants 25
            // (-> 565).
            Assert.Equal("Hero004", p.Run(new CommandApi.CompleteTutorialBattle(0, false)).cards.Single().id);
            Assert.Equal(540, p.Gold);
            Assert.Equal(25, p.Run(new CommandApi.CompleteTutorialBattle(0, true)).currency["Gold"]);
            Assert.Equal(565, p.Gold);

            p.Run(new CommandApi.AdvanceTutorialStep());
            Assert.True(p.Tutorial.IsTutorialComplete());
            Assert.False(p.Tutorial.IsTutorialActive());
            // Finishing the tutorial grants 20 Gems (10 -> 30) and Hero005.
            Assert.Equal(30, p.Currency.GetBalance("Gems"));
            Assert.True(p.Cards.IsCardOwned("Hero005"));

            // Complete is no key step, so the sequence returns to Intro.
            p.Run(new CommandApi.SetTutorialSequenceLastKeyStep());
            Assert.Equal(TutorialStep.Intro, p.Gs.Tutorial.Step);
        }

        [Fact]
        public void ServerTime_FollowsServerOffsetsAndFreezes()
        {
            // ServerTime state is static, so the offset is reset in finally to keep other tests at
            // zero offset.
            try
            {
                DateTime local = DateTime.UtcNow;
                ServerTime.UpdateServerTime(ServerTime.ToUnixTime(local) + 3600);
                ServerTime.OffsetLocalTime(60);
                // The server is 3600 s ahead plus a 60 s local offset; the range allows a little
                // elapsed time.
                Assert.InRange((ServerTime.UtcNow - local).TotalSeconds, 3659, 3662);

                // Nested freezes restore the outer frozen time when the inner one is disposed.
                using (new ServerTime.FreezeGun(Player.T0))
                {
                    using (new ServerTime.FreezeGun(Player.T0.AddDays(1)))
                    {
                        Assert.Equal(Player.T0.AddDays(1), ServerTime.UtcNow);
                    }
                    Assert.Equal(Player.T0, ServerTime.UtcNow);
                }
            }
            finally
            {
                ServerTime.clientTimeOffsetTicks = 0;
            }
            // 16 min 40 s past the epoch is 1000 s.
            Assert.Equal(1000.0, ServerTime.ToUnixTime(new DateTime(1970, 1, 1, 0, 16, 40, DateTimeKind.Utc)));
        }

        [Fact]
        public void HashAndDebug_HashHexAndLogThroughTheOutputEvent()
        {
            // Both are the lowercase hex digests of the well-known "abc" test vector.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Hash.md5("abc"));
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Hash.sha1("abc"));

            var lines = new List<string>();
            Action<string> record = lines.Add;
            Util.Debug.output += record;
            try
            {
                Util.Debug.Log("{0} + {1}", 1, 2);
                // A format string given no arguments is logged unchanged.
                Util.Debug.Log("plain {0}");
                Util.Debug.Log(42);
            }
            finally
            {
                Util.Debug.output -= record;
            }
            Assert.Equal(new[] { "1 + 2", "plain {0}", "42" }, lines);

            Util.Debug.Assert(true, "fine");
            // A failed assert surfaces as InvalidCommandException carrying the given message.
            Assert.Equal("broken", Assert.Throws<InvalidCommandException>(() => Util.Debug.Assert(false, "broken")).Message);
        }

        [Fact]
        public void DortelorTech_DictionariesNameTheKeyAndStringHelpersWork()
        {
            var dictionary = new hhDictionary<string, int>();
            dictionary.Add("a", 1);
            // The duplicate-key exception exposes the offending key.
            Assert.Equal("a", Assert.Throws<hhArgumentException<string>>(() => dictionary.Add("a", 2)).Key);
            var missing = Assert.Throws<hhKeyNotFoundException<string>>(() => dictionary["b"]);
            Assert.Equal("b", missing.Key);
            Assert.Contains("Key='b'", missing.Message);

            var sorted = new hhSortedDictionary<int, string>();
            sorted.Add(3, "c");
            Assert.Contains("Key='3'", Assert.Throws<hhArgumentException<int>>(() => sorted.Add(3, "d")).Message);
            Assert.Equal(4, Assert.Throws<hhKeyNotFoundException<int>>(() => sorted[4]).Key);

            // Init hands back the same shared builder each time, emptied.
            var builder = StaticStringBuilder.Init().Append("old");
            Assert.Same(builder, StaticStringBuilder.Init());
            Assert.Equal(0, builder.Length);

            // A separator goes after every 2 characters but never at the end.
            Assert.Equal("ab-cd-ef", StringManipulation.SkipInsertion("abcdef", 2, "-"));
            Assert.Equal("ab-cd-e", StringManipulation.SkipInsertion("abcde", 2, "-"));
        }

        [Fact]
        public void GameState_SerialisesAndReadsBack()
        {
            var p = new Player();
            p.Run(new CommandApi.LevelUpCard("Hero001"));
            p.Run(new CommandApi.AddGoalCrate());
            p.Run(new CommandApi.GoalCrateLogEnemyDefeated(BlockType.Block1));
            p.Run(new CommandApi.AdvanceTutorialStep());

            // A round trip must produce identical JSON.
            string json = JsonConvert.SerializeObject(p.Gs);
            var stored = JsonConvert.DeserializeObject<GameStateData>(json);
            Assert.Equal(json, JsonConvert.SerializeObject(stored));

            var system = new CommandSystem(stored, CommandContext.Create(1, p.Tuning));
            // The restored card is at level 1, so the next level-up gives 2; goal progress also
            // survives the round trip.
            Assert.Equal(2, system.Execute(new CommandApi.LevelUpCard("Hero001")).NewCardLevel);
            int progress, target;
            CrateFunctions.Create(stored, p.Tuning).GetGoalCrateProgress(out progress, out target);
            Assert.Equal(1, progress);
        }
    }
}
