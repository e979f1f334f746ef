using System;
using System.IO;
using System.Linq;
using GameServer;
using Newtonsoft.Json;
using Difficulty = GameServer.EncounterStateData.Encounter.EncounterDifficulty;

// A caller's part: load the tuning, create a player and play a short session through CommandSystem.
string tuningPath = args.Length > 0 ? args[0] : "data/tuning.json";
// Reading or parsing the tuning file throws if the path is missing or unreadable, so the session
// never starts without tuning.
TuningData tuning = JsonConvert.DeserializeObject<TuningData>(File.ReadAllText(tuningPath));

GameStateData gs = GameStateData.CreateEmpty();
// Every command runs through this one system, so its changes land in gs, which the helpers below
// read back.
CommandSystem system = new CommandSystem(gs, CommandContext.Create(2024, tuning));
// A null currency prints as "-" rather than throwing.
string Text(CurrencyDict currency) => currency == null ? "-" : string.Join(", ", currency.Select(p => $"{p.Key} {p.Value}"));
void PrintBalance() => Console.WriteLine($"  balance: {Text(CurrencyFunctions.Create(gs).GetCopyOfBalance())}");

system.Execute(new CommandApi.CreateNewGameState());
Console.WriteLine($"CreateNewGameState: player {UserFunctions.Create(gs).GetName()}, heroes {string.Join(", ", CardFunctions.Create(gs, tuning).OwnedCards())}");
PrintBalance();

system.Execute(new CommandApi.Debug_GrantCurrency(new CurrencyDict("Gold", 1000)));
Console.WriteLine("Debug_GrantCurrency: Gold 1000");
PrintBalance();

CommandApi.LevelUpCard.Result levelUp = system.Execute(new CommandApi.LevelUpCard("Hero001"));
Console.WriteLine($"LevelUpCard Hero001: level {levelUp.NewCardLevel} for {Text(levelUp.Price)}");
PrintBalance();

system.Execute(new CommandApi.AddFreeCrate());
GrantedRewards crate = system.Execute(new CommandApi.OpenFreeCrate());
Console.WriteLine($"AddFreeCrate, OpenFreeCrate: {crate.rewardId} gave {Text(crate.currency)}; cards {string.Join(", ", crate.cards.Select(c => c.id))}");
PrintBalance();

EncounterFunctions encounters = EncounterFunctions.Create(gs, tuning);
// The id and index are read before the start and reused for the completion, which is refused for a
// battle other than the one started.
string encounterId = encounters.GetEncounterIdAtDifficulty(Difficulty.VeryEasy);
int battleIndex = encounters.GetCurrentBattleIndex(Difficulty.VeryEasy);
system.Execute(new CommandApi.StartEncounterBattle(encounterId, battleIndex));
Console.WriteLine($"StartEncounterBattle {encounterId} #{battleIndex}: cost {Text(encounters.GetCostAtIndex(encounterId, battleIndex))}");
GrantedRewards battle = system.Execute(new CommandApi.CompleteEncounterBattle(encounterId, Difficulty.VeryEasy, battleIndex, MatchResult.Victory));
// The index is re-read after the win to show that it advanced.
Console.WriteLine($"CompleteEncounterBattle Victory: {Text(battle.currency)}; cards {string.Join(", ", battle.cards.Select(c => c.id))}; next battle #{encounters.GetCurrentBattleIndex(Difficulty.VeryEasy)}");
PrintBalance();

system.Execute(new CommandApi.AdvanceTutorialStep());
Console.WriteLine($"AdvanceTutorialStep: step {gs.Tutorial.Step}, complete {TutorialFunctions.Create(gs, tuning).IsTutorialComplete()}");
PrintBalance();

// The whole state is dumped so the session's effects can be checked in one place.
Console.WriteLine(JsonConvert.SerializeObject(gs, Formatting.Indented));
