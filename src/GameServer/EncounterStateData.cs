/*
 * Tracks the encounters a player can see, one per difficulty, in Active. Create builds and rolls a
 * VeryEasy encounter, then calls AddNewEncounter, which activates it and rolls an inactive Easy
 * one as a preview. Each later call activates the preview and rolls the next difficulty, until
 * VeryHard. An Encounter rolls itself in Reset: a random location for its difficulty from tuning,
 * then one enemy and level per battle set.
 */
using System;
using System.Collections.Generic;
using dortelor.tech;
using Match3;
using GameServer.Util;
using Newtonsoft.Json;
using RandomExtensions;

namespace GameServer
{
	public class EncounterStateData
	{
		[JsonProperty]
		internal hhDictionary<Encounter.EncounterDifficulty, Encounter> Active;
		[JsonProperty]
		internal int difficultyIndex;
		[JsonProperty]
		internal int shownIndex;

		internal void Create(CommandContext context)
		{
			
			Active = new hhDictionary<Encounter.EncounterDifficulty, Encounter>();
			
			difficultyIndex = 0;
			shownIndex = 1;
			// shownIndex 1 casts to VeryEasy, since None takes 0.
			Encounter.EncounterDifficulty initialDifficulty = (Encounter.EncounterDifficulty)(shownIndex);
			Encounter encounter = new Encounter(initialDifficulty);
			encounter.Reset(context);
			Active[initialDifficulty] = encounter;
			
			AddNewEncounter(context);
		}
		/// <summary>
		/// Activates the encounter at difficultyIndex + 1, which must already be in Active. It then
		/// previews the following difficulty unless that would be Count. Once the last difficulty
		/// is active, nothing changes.
		/// </summary>
		public void AddNewEncounter(CommandContext context)
		{
			int upperLimit = (int)Encounter.EncounterDifficulty.Count;
			// Count is 6. After Create difficultyIndex is 1 and shownIndex 2; the call that
			// activates VeryHard (5) leaves shownIndex at 6 and adds no preview, and every call
			// after that returns here.
			if (difficultyIndex + 1 == upperLimit)
			{
				return;
			}
			difficultyIndex = difficultyIndex + 1;
			shownIndex = shownIndex + 1;
			
			Encounter.EncounterDifficulty difficulty = (Encounter.EncounterDifficulty)(difficultyIndex);
			// The entry comes from Create or the previous call, which added it as the preview.
			Active[difficulty].SetEncounterActive();

			if(shownIndex == upperLimit)
			{
				return;
			}
			Encounter.EncounterDifficulty nextDifficulty = (Encounter.EncounterDifficulty)(shownIndex);
			Encounter encounter = new Encounter(nextDifficulty);
			encounter.Reset(context);
			Active[nextDifficulty] = encounter;
		}
		public class Encounter
		{
			[JsonProperty]
			private string EncounterId;
			[JsonProperty]
			private long StartTime;
			[JsonProperty]
			private int CurrentBattleIndex;
			[JsonProperty]
			private string CurrentLocationID;
			[JsonProperty]
			private List<Enemy> Enemies;
			[JsonProperty]
			private EncounterDifficulty Difficulty;
			[JsonProperty]
			private bool Active;

			public Encounter(EncounterDifficulty difficulty)
			{
				EncounterId = null;
				Difficulty = difficulty;
				// Until Reset or SetEncounterActive sets a real time, the start is the largest
				// tick value.
				StartTime = Int64.MaxValue;
				CurrentBattleIndex = -1;
				Enemies = new List<Enemy>();
				CurrentLocationID = null;
				
			}
			internal void Reset(CommandContext context)
			{
				StartTime = ServerTime.UtcNowTicks;
				CurrentBattleIndex = 0;
				Enemies.Clear();
				CurrentLocationID = null;
				Active = false;


				// A copy, so removing fixed enemies never changes the tuning list itself.
				var eligibleEnemies = new List<string>(context.tuning.enemies.EncounterEligibleEnemies);
				var encounters = context.tuning.encounters.LocationsByDifficulty[Difficulty];
				var randomEncounterIndex = context.r.Next(0, encounters.Count);
				this.EncounterId = encounters[randomEncounterIndex];

				var encounter = context.tuning.encounters.EncounterLocations[this.EncounterId];
				for (int i = 0; i < encounter.EncounterBattleSet.Count; i++)
				{
					string enemyId;
					// A battle with a fixed EnemyID uses it and removes it from the random pool;
					// one without draws from that pool through TakeItem.
					if (!string.IsNullOrEmpty(encounter.EncounterBattleSet[i].EnemyID))
					{
						enemyId = encounter.EncounterBattleSet[i].EnemyID;
						eligibleEnemies.Remove(enemyId);
					}
					else
					{
						enemyId = RandomExtensions.RandomExtensions.TakeItem(context.r, eligibleEnemies);
					}

					int enemyLevel;
					// With a range, its first two entries are passed as bounds to context.r.Next;
					// otherwise the fixed EnemyLevel is used.
					if (encounter.EncounterBattleSet[i].EnemyLevelRange != null)
					{
						enemyLevel = context.r.Next(encounter.EncounterBattleSet[i].EnemyLevelRange[0], encounter.EncounterBattleSet[i].EnemyLevelRange[1]);
					}
					else
					{
						enemyLevel = encounter.EncounterBattleSet[i].EnemyLevel;
					}

					Enemies.Add(new Enemy(enemyId, enemyLevel));
				}
			}
			public string GetEncounterId()
			{
				return EncounterId;
			}
			public string GetCurrentLocationId()
			{
				return CurrentLocationID;
			}
			public bool IsActive()
			{
				return Active;
			}
			internal void SetCurrentLocationId(string locationId)
			{
				CurrentLocationID = locationId;
			}
			public IReadOnlyList<Enemy> GetEnemies()
			{
				return Enemies;
			}
			public int GetCurrentBattleIndex()
			{
				return CurrentBattleIndex;
			}
			public EncounterDifficulty GetDifficulty()
			{
				return Difficulty;
			}
			/// <summary>
			/// Called with no argument, it moves to the next battle; a negative delta moves back.
			/// </summary>
			internal void UpdateCurrentBattleIndex(int delta = 1)
			{
				CurrentBattleIndex += delta;
			}
			public void SetEncounterActive()
			{
				Active = true;
				// Activation restarts StartTime, replacing the time Reset set when the encounter
				// was rolled as a preview.
				StartTime = ServerTime.UtcNowTicks;
			}
			public class Enemy
			{
				[JsonProperty]
				private string Id;
				[JsonProperty]
				private int Level;
				public Enemy(string id, int level)
				{
					Id = id;
					Level = level;
				}
				public string GetId()
				{
					return Id;
				}
				public int GetLevel()
				{
					return Level;
				}
			}
			public long GetStartTime()
			{
				return StartTime;
			}
			public enum EncounterDifficulty
			{
				/// <summary>
				/// Count, at 6, serves as the upper limit in AddNewEncounter.
				/// </summary>
				None, VeryEasy, Easy, Medium, Hard, VeryHard, Count
			}
		}
	}
}
