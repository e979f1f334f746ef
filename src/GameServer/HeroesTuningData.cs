/*
 * Hero tuning: templates keyed by id with stats, color, skill, asset keys, rarity and a per-level
 * schedule, plus a block sort order for gameplay and starting hero ids. Skills carry name, text,
 * effect strings, charge count, animation and block type.
 */
using System.Collections.Generic;
using dortelor.tech;
using JsonFx.Json;
using GameServer.Match3;
using Match3;

namespace GameServer
{
    public class HeroesTuningData
    {
		public hhDictionary<string, HeroTemplate> Heroes;
		public List<BlockType> GameplaySortOrder;
		public List<string> StartingHeroes;

		public List<string> GetAllHeroes () {
			// Copies the keys into a new list, so callers can change it without touching Heroes.
			return new List<string>(this.Heroes.Keys);
		}
    }

    public class HeroTemplate
    {
        public string Name;
        public float HitPoints;
        public float AttackRating; // Attack Effectiveness
        public float DefenseRating; // Defense Effectiveness
        public float BaseAttackDamageMultiplier; // How much base damage a hero deals per attack
        public float PerBlockDamageMultiplier; // How much additional damage he deals per matched block
        public BlockType Color;
        public int BlocksToChargeSkill;
        public PersonalizedSkill Skill;
        public List<LevelSchedule> LevelSchedule;
        public string ResourceKey;
        public string SpriteKey;
        public int Rarity;
        public string SpeciesKey;
        public string AudioKey;
    }

    public class PersonalizedSkill
    {
        public string SkillName;
        public string SkillDesc;
        public List<string> SkillEffects;
        public int BlocksToChargeSkill;
        public SkillAnimation Animation;
        public BlockType SkillType;
    }

    public class LevelSchedule
    {
        public float AttackRating; // Attack Effectiveness
        public float DefenseRating; // Defense Effectiveness
        public float HitPoints;
        public int SpeedModifier;
        /// <summary>
        /// A level entry holds at most one skill update, while EnemyLevelSchedule keeps a list.
        /// </summary>
        public PersonalizedSkill SkillUpdate;
    }
}
