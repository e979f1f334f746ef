/*
 * Encounter tuning: locations keyed by id, lists of location ids per difficulty, and for each
 * location its battle sets and rewards.
 */
using System.Collections.Generic;
using dortelor.tech;
namespace GameServer
{
	public class EncountersTuningData
	{
        public hhDictionary<string, EncounterLocation> EncounterLocations;
        /// <summary>
        /// Encounter.Reset picks a random id from the list for its difficulty and looks it up in
        /// EncounterLocations.
        /// </summary>
        public hhDictionary<EncounterStateData.Encounter.EncounterDifficulty, List<string>> LocationsByDifficulty;
	}

    public class EncounterLocation
    {
		public EncounterStateData.Encounter.EncounterDifficulty Difficulty;
		public int ActiveDuration;
        public EncounterReward CompletionReward;
        public List<EncounterBattleSet> EncounterBattleSet;
    }

	public class EncounterReward
	{
		public CurrencyDict Currency;
		public List<string> Cards;
	}

    public class EncounterBattleSet
    {
        public CurrencyDict Cost;
        public int EnemyLevel;
        /// <summary>
        /// When not null, Reset rolls the level within it and ignores EnemyLevel.
        /// </summary>
        public List<int> EnemyLevelRange;
        public string EnemyID;
        public EncounterReward BattleRewards;
    }
}
