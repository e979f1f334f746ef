/*
 * Match-3 tuning: zoom, color bomb combos, booster match requirements, a point map, affinity
 * modifiers, a block-versus-block affinity table and lists of buff and debuff names.
 */
using System.Collections.Generic;
using dortelor.tech;
using GameServer.Match3;

namespace GameServer
{
	public class MatchTuningData
    {
        public GameConfigurations GameConfiguration;
        public hhDictionary<string, int> PointMap;
        public float AffinityPosMod;
        public float AffinityNegMod;
        /// <summary>
        /// Indexed first by one block type, then by another, giving an int.
        /// </summary>
        public hhDictionary<BlockType, hhDictionary<BlockType, int>> AffinityComparisons;
        public StatusEffectsTuning StatusEffects;
    }
	public class GameConfigurations
	{
        public float DefaultZoomLevel;
		public bool EnableColorBombCombos;
		public Dictionary<string, List<int>> BoosterMatchRequirements;
	}
	public class StatusEffectsTuning
    {
        public List<string> Buffs;
        public List<string> Debuffs;
    }
}
