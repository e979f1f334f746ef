/*
 * Enemy tuning: templates keyed by id with combat ratings, hit points, color, attack turn range,
 * asset keys, skills and a per-level schedule of stat and skill changes, plus the ids that
 * encounters may draw at random.
 */
using System.Collections.Generic;
using dortelor.tech;
using Match3;
using GameServer.Match3;

namespace GameServer
{
    public class EnemiesTuningData
	{
        public hhDictionary<string, EnemyTemplate> Enemies;
		/// <summary>
		/// Encounter.Reset copies this list as its random pool and removes fixed enemies from the
		/// copy.
		/// </summary>
		public List<string> EncounterEligibleEnemies;
	}

    public class EnemyTemplate
    {
        public string Name;
        public float AttackRating;
        public float DefenseRating;
        public float BaseAttackDamageMultiplier;
        public float PerBlockDamageMultiplier;
        public float HitPoints;
        public BlockType Color;
        public List<int> AttackTurnsRange;
        public string SpriteKey;
        public string ResourceKey;
        public string AudioKey;
        public List<PersonalizedSkill> Skills;
        public List<EnemyLevelSchedule> LevelSchedule;
    }

    public class EnemyLevelSchedule
    {
        public float AttackRating;
        public float DefenseRating;
        public float HitPoints;
        public int SpeedModifier;
        public List<PersonalizedSkill> SkillUpdate;
    }
}
