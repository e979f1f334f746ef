/*
 * Tutorial tuning: hint fade duration, initial tutorial levels and tutorial encounter battle sets
 * (cost, file id, enemy, level, rewards), a completion reward, and steps given as an ordered
 * sequence of ids with per-step data keyed by id.
 */
using System.Collections.Generic;
using dortelor.tech;
using Match3;
using GameServer.Match3;

namespace GameServer
{
	public class TutorialTuningData
	{
        public int TutorialHintFadeDuration;
        public List<TutorialBattleSets> InitialTutorialLevels;
		public TutorialTuningSteps Steps;
        public List<TutorialBattleSets> TutorialEncounterBattleSets;
        public EncounterReward CompletionReward;
    }

    public class TutorialBattleSets
    {
        public CurrencyDict Cost;
        public string FileID;
        public string EnemyID;
        public int EnemyLevel;
        public EncounterReward Rewards;
    }

    public class TutorialTuningSteps
	{
		public List<string> Sequence;
		public hhDictionary<string, TutorialStepData> StepData;
	}

	public class TutorialStepData
	{
        public bool KeyStep;
		public List<List<string>> DialogDescriptions;
		public string Screen;
		public bool DialogShowContinueButton;
        public string TutorialTooltipString;
		/// <summary>
		/// A set, so a repeated block index counts once.
		/// </summary>
		public HashSet<int> MatchBlockIndexesToFocus;
        public string GameStartDescription;
	}
}
