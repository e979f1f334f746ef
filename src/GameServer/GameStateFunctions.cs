/*
 * Helper structs bind to one shared GameStateData, plus TuningData where limits or rewards come
 * from tuning, and are made on demand through Create; because GameStateData is a class, every
 * change they make lands in that shared state. Crate flow: GetCratesToAddCount turns elapsed ticks
 * into a capped crate count, AddCrates queues that many and keeps the leftover ticks, and
 * OpenCrateHelper pays out the head crate through RewardFunctions before removing it.
 * RewardFunctions applies currency and card rewards and records each one in a GrantedRewards. The
 * encounter, tutorial, energy and user helpers mostly join stored state with tuning lookups.
 */
using System;
using System.Collections.Generic;
using dortelor.tech;
using Newtonsoft.Json;

namespace GameServer
{
	/// <summary>
	/// Queue logic for the "Free" and "Goal" crate types: queues and timers live in gs.Crates,
	/// while sizes, wait times and weights live in tuning.crates. Copies of this struct share the
	/// same state object.
	/// </summary>
	public struct CrateFunctions
	{
		GameStateData gs;
		TuningData tuning;
		/// <summary>
		/// Own generator for GetCrateKey's weighted pick; reward rolls elsewhere use context.r
		/// instead.
		/// </summary>
		hhRandom random;
		
		public CrateFunctions( GameStateData gs, TuningData tuning )
		{
			this.gs = gs;
			this.tuning = tuning;
			this.random = new hhRandom();
		}
		
		public static CrateFunctions Create( GameStateData gs, TuningData tuning )
		{
			return new CrateFunctions( gs, tuning );
		}
		
		/// <summary>
		/// Queues the crates earned since prevTime, all with the same crateKey, and moves the timer
		/// forward. Call it only when CanAddCrate is true, since a zero count trips the assert.
		/// Example: with a 10 min wait, 25 min elapsed and 0 of 3 queued, it adds 2 crates with a 5
		/// min remainder, so prevTime becomes now minus 5 min and the next crate is 5 min away.
		/// </summary>
		internal int AddCrates( CommandContext context, DateTime time, string crateType, string crateKey )
		{
			var stateCrates = gs.Crates;
			int cratesToAdd;
			long remainder;
			GetCratesToAddCount( crateType, time, out cratesToAdd, out remainder );

			Util.Debug.Assert( cratesToAdd > 0, "No crates to add!" );
			
			for ( var i=0; i<cratesToAdd; i++ )
			{
				stateCrates.CrateQueues[ crateType ].crates.Add( crateKey );
			}
			
			// Subtract the remainder from the crate add time so that the remainder
			// is not lost.
			stateCrates.CrateQueues[ crateType ].prevTime = time.Ticks - remainder;

			// Check if the player has a mission crate, or if the current one is 
			// complete, then create a new one.
			if ( crateType == "Goal" )
			{
				// A mission crate still in progress is kept, so its progress survives more Goal
				// crates being queued; only a missing or completed one is replaced with a fresh
				// MissionCrateState built from tuning.
				bool createNewMissionCrate = gs.Crates.MissionCrate == null || gs.Crates.MissionCrate.isComplete;

				if ( createNewMissionCrate )
				{
					// Create the new goal
					var tuningCrate = context.tuning.crates.Crates[ crateKey ];
					
					// Don't make a goal if there's no goal type listed since this will make the client unhappy.
					if ( tuningCrate.GoalType != CrateStateData.GoalTypes.None )
					{
						gs.Crates.MissionCrate = new CrateStateData.MissionCrateState( tuningCrate.GoalType, tuningCrate.GoalTarget );
					}
					else
					{
						// A tuning entry with GoalType None leaves MissionCrate as it was,
						// possibly null, and only asserts.
						Util.Debug.Assert( false, "Invalid crate " + crateKey );
					}
				}
			}
			
			return cratesToAdd;
		}
		
		/// <summary>
		/// Weighted pick among the type's eligible crates: the draw is compared against running
		/// weight sums. With weights 3 and 1 (total 4), draws 0 to 2 stop on the first entry and a
		/// draw of 3 reaches the second.
		/// </summary>
		public string GetCrateKey( string crateType )
		{
			int totalCrateWeight = 0;
			foreach ( var weightedItem in tuning.crates.CrateTypes[ crateType ].EligibleCrates )
			{
				totalCrateWeight += weightedItem.weight;
			}
			
			int index = random.Next( totalCrateWeight );
			int weightSum = 0;
			int weightedIndex = 0;
			foreach ( var weightedItem in tuning.crates.CrateTypes[ crateType ].EligibleCrates )
			{
				weightSum += weightedItem.weight;
				if ( weightSum > index ) break;
				weightedIndex++;
			}

			return tuning.crates.CrateTypes[ crateType ].EligibleCrates[ weightedIndex ].id;
		}
		
		/// <summary>
		/// Returns the first position of crateKey in the type's queue, or -1 when it is absent.
		/// Because AddCrates can queue one key several times, the earliest copy wins.
		/// </summary>
		public int GetQueueIndex( string crateType, string crateKey )
		{
			var stateCrates = gs.Crates;
			
			int queueIndex = -1;
			for ( int i=0; i<stateCrates.CrateQueues[ crateType ].crates.Count; i++ )
			{
				if ( stateCrates.CrateQueues[ crateType ].crates[ i ] == crateKey )
				{
					queueIndex = i;
					break;
				}
			}
			
			return queueIndex;
		}

		/// <summary>
		/// Opens the crate at the head of the queue, so the queue must be non-empty. Rewards are
		/// granted first, using the key read from the queue, and the crate is removed last.
		/// </summary>
		internal void OpenCrateHelper( CommandContext context, DateTime commandTime, string crateType, ref GrantedRewards grantedRewards )
		{
			var typeQueue = gs.Crates.CrateQueues[ crateType ];
			var crateKey = typeQueue.crates[ 0 ];

			RewardFunctions.GrantOpenCrate( gs, context, crateKey, ref grantedRewards );

			// Reset the crate timer if the queue was full before this crate is removed.
			var crateQueue = tuning.crates.CrateTypes[ crateType ];
			// This is compared before RemoveAt, so it sees the count including this crate. While
			// the queue is full, GetCratesToAddCount returns 0 however much time passes.
			// Restarting prevTime at the open time makes the next crate take a full wait instead
			// of appearing at once from the stale timestamp.
			if ( crateQueue.QueueSize == gs.Crates.CrateQueues[ crateType ].crates.Count )
			{
				typeQueue.prevTime = commandTime.Ticks;
			}
			
			// Keep track of how many crates opened this rotation
			typeQueue.openedCrateCount++;
			
			// Remove the crate.
			typeQueue.crates.RemoveAt( 0 );
		}
		
		/// <summary>
		/// Gets the number of crates to add to the queue since the last time the player checked the crate rotation
		/// </summary>
		/// <param name="crateType">Crate type.</param>
		/// <param name="currentTime">Current time.</param>
		/// <param name="count">The number of crates to add.</param>
		/// <param name="remainder">Ticks passed beyond the last whole wait time.</param>
		public void GetCratesToAddCount( string crateType, DateTime currentTime, out int count, out long remainder )
		{
			var stateCrates = gs.Crates;
			var tuningCrates = tuning.crates;
			
			var prevTime = stateCrates.CrateQueues[ crateType ].prevTime;
			var ticksPassed = currentTime.Ticks - prevTime;
			var waitTime = tuningCrates.CrateTypes[ crateType ].WaitTime;
			// Integer division floors, so only whole waits count: 25 minutes against a 10 minute
			// wait gives 2.
			count = (int)(ticksPassed / waitTime.Ticks);
			// Leftover ticks past the last whole wait, 5 minutes in that example; it is taken from
			// the uncapped count, before the queue limit below applies.
			remainder = ticksPassed - ( count * waitTime.Ticks );

			var cratesMax = tuningCrates.CrateTypes[ crateType ].QueueSize;
			var cratesNum = stateCrates.CrateQueues[ crateType ].crates.Count;
			// Caps at free slots: with QueueSize 3 and 2 queued, at most 1 is returned however
			// many waits passed, and a full queue returns 0.
			count = Math.Min( count, cratesMax - cratesNum );
		}
		
		public int GetCrateMaxQueueSize( string crateType )
		{
			return tuning.crates.CrateTypes[ crateType ].QueueSize;
		}
		
		public int GetCrateCurrentQueueSize( string crateType )
		{
			return gs.Crates.CrateQueues[crateType].crates.Count;
		}
		
		public int GetAvailableCrateSlots( string crateType )
		{
			return ( GetCrateMaxQueueSize( crateType ) - GetCrateCurrentQueueSize( crateType ) );
		}
		
		/// <summary>
		/// True while fewer crates are queued than tuning's QueueSize; the result depends only on
		/// the counts.
		/// </summary>
		public bool IsCrateSlotAvailable( string crateType, DateTime currentTime )
		{
			var stateCrates = gs.Crates;
			
			int cratesMax = tuning.crates.CrateTypes[ crateType ].QueueSize;
			return stateCrates.CrateQueues[ crateType ].crates.Count < cratesMax;
		}
		
		/// <summary>
		/// long.MinValue is the sentinel that the overload below reads as "use the stored
		/// prevTime".
		/// </summary>
		public long GetTimeUntilNextCrate( string crateType, DateTime currentTime )
		{
			return GetTimeUntilNextCrate( crateType, currentTime, long.MinValue );
		}
		
		/// <summary>
		/// Ticks left in the current wait, negative by however many ticks the wait has been
		/// exceeded; it ignores whether the queue is full. Example: a 10 min wait with 12 min
		/// elapsed gives minus 2 min.
		/// </summary>
		public long GetTimeUntilNextCrate( string crateType, DateTime currentTime, long prevTime )
		{
			var stateCrates = gs.Crates;
			var tuningCrates = tuning.crates;
			
			if ( prevTime == long.MinValue )
			{
				prevTime = stateCrates.CrateQueues[ crateType ].prevTime;
			}
			
			var ticksPassed = currentTime.Ticks - prevTime;
			var waitTime = tuningCrates.CrateTypes[ crateType ].WaitTime;
			
			return waitTime.Ticks - ticksPassed;
		}

		// How far are we towards opening the Goal Crate?
		public float GetGoalCrateProgress( out int progress, out int target )
		{
			// With no mission crate, both outs are 0 and the ratio is 0. Otherwise the ratio is
			// not clamped, so progress past the target gives a value above 1.
			var stateCrates = gs.Crates;
			var missionCrate = stateCrates.MissionCrate;
            if ( missionCrate != null )
            {
				progress = missionCrate.Progress;
				target = missionCrate.Target;
                return (float)missionCrate.Progress / missionCrate.Target;
            }
            
			progress = 0;
			target = 0;
            return 0.0f;
		}

		/// <summary>
		/// Active means at least one Goal crate is queued; MissionCrate itself is not checked here.
		/// </summary>
		public bool IsGoalCrateActive()
		{
			return ( GetCrateCurrentQueueSize( "Goal" ) > 0 );
		}
		
		/// <summary>
		/// Goal reports one ready crate when it can be opened, else none; unknown types assert
		/// and return 0.
		/// </summary>
		public int GetReadyCrateCount( string crateType )
		{
			// count stays 0 and is reached only for unknown types; Free reports every queued crate
			// as ready.
			int count = 0;
			
			switch ( crateType )
			{
				case "Free":
					return GetCrateCurrentQueueSize( crateType );
				
				case "Goal":
					return CanOpenGoalCrate() ? 1 : 0;
				
				default:
					Util.Debug.Assert( false, string.Format( "Unknown crate type '{0}'", crateType ) );
					break;
			}
			
			return count;
		}
			
		/// <summary>
		/// Dispatches on the two known type strings; any other string asserts and yields false.
		/// </summary>
		public bool CanOpenCrateType( string crateType )
		{
			switch ( crateType )
			{
				case "Free":
					return CanOpenFreeCrate();
				
				case "Goal":
					return CanOpenGoalCrate();
				
				default:
					Util.Debug.Assert( false, string.Format( "Unknown crate type '{0}'", crateType ) );
					break;
			}

			// Gotta have some return value.  Let's return false.
			return false;
		}
		
		// A crate is ready to be opened if it's active and the progress is complete.
		public bool CanOpenGoalCrate()
		{
			// Needs both a queued Goal crate and a non-null MissionCrate whose progress has
			// reached its target, for example 5 of 5 or more.
			if ( IsGoalCrateActive() )
			{
				var stateCrates = gs.Crates;
				var goalCrate = stateCrates.MissionCrate;
				
				if ( goalCrate != null )
				{
					return goalCrate.Progress >= goalCrate.Target;
				}
			}

			return false;
		}
		
		// A crate is ready to open if there is at least one of them in the queue.
		public bool CanOpenFreeCrate()
		{
			return GetCrateCurrentQueueSize( "Free" ) > 0;
		}
		
		/// <summary>
		/// Requires a free slot, a wait that is strictly overdue, and a positive capped count. At
		/// exactly the wait time the time check is 0, not below it, so the answer stays false until
		/// one more tick passes.
		/// </summary>
		public bool CanAddCrate( string crateType, DateTime serverTime )
		{
			if ( IsCrateSlotAvailable( crateType, serverTime ) &&
				 GetTimeUntilNextCrate( crateType, serverTime ) < 0 )
			{
				long remainder;
				int cratesToAdd;
				GetCratesToAddCount( crateType, serverTime, out cratesToAdd, out remainder );
				
				if ( cratesToAdd > 0 )
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// An unknown crate key gives an empty string instead of a lookup failure.
		/// </summary>
		public string GetCrateIconAssetId( string crateKey )
		{
			if ( tuning.crates.Crates.ContainsKey( crateKey ) )
			{
				return tuning.crates.Crates[ crateKey ].IconAsset;
			}
			else
			{
				return "";
			}
		}

		// Returns the goal of the crate that we should show in the goal UI.
		public CrateStateData.GoalTypes GetMissionCrateGoalType()
		{
            // MissionCrate is read only while a Goal crate is queued; AddCrates is what creates it
            // when Goal crates arrive.
            if (IsGoalCrateActive())
            {
                return gs.Crates.MissionCrate.Goal;
            }

			// We might be returning this because we need to close the window because the crate has been opened.
			return CrateStateData.GoalTypes.None;
		}
	}

	/// <summary>
	/// Thin wrapper that routes balance changes through gs.Currency, tagging each one with
	/// gs.User.Id.
	/// </summary>
	public struct CurrencyFunctions
	{
		private readonly GameStateData gs;
		
		public CurrencyFunctions( GameStateData gs )
		{
			this.gs = gs;
		}
		
		public static CurrencyFunctions Create( GameStateData gs )
		{
			return new CurrencyFunctions( gs );
		}
		
		public bool CanAfford( CurrencyDict cost )
		{
			return gs.Currency.balance.SufficientFunds( cost );
		}

		internal void SubtractFromBalance( CommandContext context, CurrencyDict amount )
		{
			gs.Currency.SubtractFromBalance( gs.User.Id, amount, true );
		}
		
		internal void SubtractFromBalance( CommandContext context, string currency, int amount )
		{
			gs.Currency.SubtractFromBalance( gs.User.Id, new CurrencyDict( currency, amount ), true );
		}

		internal void AddToBalance( CommandContext context, string currency, int amount )
		{
			gs.Currency.AddToBalance( gs.User.Id, new CurrencyDict( currency, amount ), true );
		}

		internal void AddToBalance( CommandContext context, CurrencyDict amount )
		{
			gs.Currency.AddToBalance( gs.User.Id, amount, true );
		}
		
		public CurrencyDict GetCopyOfBalance()
		{
			return new CurrencyDict( gs.Currency.balance );
		}

        /// <summary>
        /// Passes 0 as the fallback for any currency key the balance lacks.
        /// </summary>
        public int GetBalance( string currencyKey )
        {
            return gs.Currency.balance.get(currencyKey, 0);
        }
	}

	/// <summary>
	/// Most methods index Active[difficulty] directly, so callers check IsDifficultyActive first.
	/// Battle data, costs and rewards come from tuning, looked up by the stored encounter id and
	/// current battle index.
	/// </summary>
	public struct EncounterFunctions
	{
		GameStateData gs;
		TuningData tuning;
		
		public EncounterFunctions( GameStateData gs, TuningData tuning )
		{
			this.gs = gs;
			this.tuning = tuning;
		}
		
		public static EncounterFunctions Create( GameStateData gs, TuningData tuning )
		{
			return new EncounterFunctions( gs, tuning );
		}
		
        public int GetLatestDifficultyIndex()
		{
			return gs.Encounters.difficultyIndex;
		}

		/// <summary>
		/// Requires both an entry for the difficulty and that entry reporting itself active.
		/// </summary>
		public bool IsDifficultyActive( EncounterStateData.Encounter.EncounterDifficulty difficulty )
		{
			return  gs.Encounters.Active.ContainsKey( difficulty ) &&
					gs.Encounters.Active[difficulty].IsActive();
		}

		public string GetEncounterIdAtDifficulty( EncounterStateData.Encounter.EncounterDifficulty difficulty )
		{
			return gs.Encounters.Active[difficulty].GetEncounterId();
		}
		
		public string GetLocationIdAtDifficulty( EncounterStateData.Encounter.EncounterDifficulty difficulty )
		{
			return gs.Encounters.Active[difficulty].GetCurrentLocationId();
		}
		
		public int GetCurrentBattleIndex( EncounterStateData.Encounter.EncounterDifficulty difficulty )
		{
			return gs.Encounters.Active[difficulty].GetCurrentBattleIndex();
		}

		public bool HasEndTime( EncounterStateData.Encounter.EncounterDifficulty difficulty )
		{
			var encounterId = gs.Encounters.Active[difficulty].GetEncounterId();
			return ( tuning.encounters.EncounterLocations[encounterId].ActiveDuration > 0 );
		}

		/// <summary>
		/// ActiveDuration is taken as seconds and the stored start as UTC ticks. Example: a
		/// duration of 3600 started 20 minutes ago leaves 40 minutes; the result turns negative
		/// after expiry.
		/// </summary>
		public TimeSpan GetTimeRemaining( EncounterStateData.Encounter.EncounterDifficulty difficulty )
		{
			var encounter = gs.Encounters.Active[difficulty];
			var encounterId = encounter.GetEncounterId();
			var timespan = new TimeSpan( 0, 0, tuning.encounters.EncounterLocations[encounterId].ActiveDuration );
			var endTime = new DateTime( encounter.GetStartTime(), DateTimeKind.Utc ) + timespan;
			return endTime - ServerTime.UtcNow;
		}

		/// <summary>
		/// Complete once the battle index reaches the tuning battle count, for example index 3 with
		/// 3 battles.
		/// </summary>
		public bool GetBattlesComplete( EncounterStateData.Encounter.EncounterDifficulty difficulty )
		{
			var encounterId = gs.Encounters.Active[difficulty].GetEncounterId();
			return GetCurrentBattleIndex( difficulty ) >= GetBattleCount( encounterId );
		}

        /// <summary>
        /// Timed encounters reset on expiry or completion; untimed ones (ActiveDuration 0 or less)
        /// reset only on completion. Short-circuiting keeps GetTimeRemaining from running for
        /// untimed ones.
        /// </summary>
        public bool GetShouldResetState( EncounterStateData.Encounter.EncounterDifficulty difficulty )
		{
			return ( HasEndTime( difficulty ) && GetTimeRemaining( difficulty ) < TimeSpan.Zero ) || 
                   GetBattlesComplete( difficulty );
		}

		public int GetBattleCount( string encounterId )
		{
			return tuning.encounters.EncounterLocations[encounterId].EncounterBattleSet.Count;
		}
		
		/// <summary>
		/// Share of battles done: index 2 of 4 battles gives 0.5.
		/// </summary>
		public float GetCompletionPct( EncounterStateData.Encounter.EncounterDifficulty difficulty )
		{
            var encounterId = gs.Encounters.Active[difficulty].GetEncounterId();
            var battleIndex = GetCurrentBattleIndex( difficulty );
            var battleCount = GetBattleCount( encounterId );
            float completionPct = (float)battleIndex / battleCount;
			return completionPct;
		}

		/// <summary>
		/// Uses the current battle index, which equals the battle count after the last battle, so
		/// callers check GetBattlesComplete before asking for rewards or cost.
		/// </summary>
		public EncounterReward GetCopyOfBattleRewards( EncounterStateData.Encounter.EncounterDifficulty difficulty )
		{
			var encounterId = gs.Encounters.Active[difficulty].GetEncounterId();
			var battleIndex = gs.Encounters.Active[difficulty].GetCurrentBattleIndex();
			
			return tuning.encounters.EncounterLocations[encounterId].EncounterBattleSet[battleIndex].BattleRewards;
		}

		/// <summary>
		/// Same lookup as above, returning the currency part wrapped in a new CurrencyDict.
		/// </summary>
		public CurrencyDict GetCopyOfBattleCurrencyRewards( EncounterStateData.Encounter.EncounterDifficulty difficulty )
		{
			var encounterId = gs.Encounters.Active[difficulty].GetEncounterId();
			var battleIndex = gs.Encounters.Active[difficulty].GetCurrentBattleIndex();
			
			return new CurrencyDict( tuning.encounters.EncounterLocations[encounterId].EncounterBattleSet[battleIndex].BattleRewards.Currency );
		}

		public EncounterReward GetCopyOfBattleRewardsAtIndex( string encounterId, int index )
		{
			return tuning.encounters.EncounterLocations[encounterId].EncounterBattleSet[index].BattleRewards;
		}

		public CurrencyDict GetCopyOfBattleCurrencyRewardsAtIndex( string encounterId, int index )
		{
			return new CurrencyDict( tuning.encounters.EncounterLocations[encounterId].EncounterBattleSet[index].BattleRewards.Currency );
		}

		/// <summary>
		/// Same lookup as GetCopyOfBattleCurrencyRewards, without wrapping the result in a new
		/// CurrencyDict.
		/// </summary>
		internal CurrencyDict GetBattleCurrencyRewards( EncounterStateData.Encounter.EncounterDifficulty difficulty )
		{
			var encounterId = gs.Encounters.Active[difficulty].GetEncounterId();
			var battleIndex = gs.Encounters.Active[difficulty].GetCurrentBattleIndex();
			
			return tuning.encounters.EncounterLocations[encounterId].EncounterBattleSet[battleIndex].BattleRewards.Currency;
		}
		
		public EncounterReward GetCopyOfEncounterCompletionRewards( string encounterId )
		{
			return tuning.encounters.EncounterLocations[encounterId].CompletionReward;
		}
		
		public CurrencyDict GetCompletionCurrencyRewards( string encounterId )
		{
			return tuning.encounters.EncounterLocations[encounterId].CompletionReward.Currency;
		}

        /// <summary>
        /// One id per active difficulty, in dictionary order; an encounter active at two
        /// difficulties appears twice.
        /// </summary>
        public IReadOnlyList<string> GetActiveEncounterIDs()
        {
            var encounterIds = new List<string>();

			foreach ( var encounterPair in gs.Encounters.Active )
            {
                encounterIds.Add( encounterPair.Value.GetEncounterId() );
            }
            return encounterIds;
        }

        public IReadOnlyList<EncounterStateData.Encounter> GetActiveEncounters()
        {
            return new List<EncounterStateData.Encounter>( gs.Encounters.Active.Values );
        }

        public IReadOnlyList<EncounterStateData.Encounter.Enemy> GetEncounterDefeatedEnemies( EncounterStateData.Encounter.EncounterDifficulty difficulty )
        {
            return gs.Encounters.Active[difficulty].GetEnemies();
        }

        public EncounterStateData.Encounter.Enemy GetEncounterEnemy( EncounterStateData.Encounter.EncounterDifficulty difficulty, int index )
        {
            return GetEncounterDefeatedEnemies( difficulty )[index];
        }

		/// <summary>
		/// Cost taken from tuning at the stored current battle index.
		/// </summary>
		internal CurrencyDict GetCost( EncounterStateData.Encounter.EncounterDifficulty difficulty )
		{
			var battleIndex = gs.Encounters.Active[difficulty].GetCurrentBattleIndex();
			var encounterId = gs.Encounters.Active[difficulty].GetEncounterId();
			
			return tuning.encounters.EncounterLocations[encounterId].EncounterBattleSet[battleIndex].Cost;
		}
		
		public CurrencyDict GetCostAtIndex( string encounterId, int index )
		{
			return tuning.encounters.EncounterLocations[encounterId].EncounterBattleSet[index].Cost;
		}

		/// <summary>
		/// Builds a short-lived CurrencyFunctions over the same state to compare the current
		/// battle's cost with the balance.
		/// </summary>
		public bool GetCanAfford( EncounterStateData.Encounter.EncounterDifficulty difficulty )
		{
			var currencyApi = CurrencyFunctions.Create( gs );
			var cost = GetCost( difficulty );
			return currencyApi.CanAfford( cost );
		}

		public bool GetCanAffordAtIndex( string encounterId, int index )
		{
			var currencyApi = CurrencyFunctions.Create( gs );
			var cost = GetCostAtIndex( encounterId, index );
			return currencyApi.CanAfford( cost );
		}
	}
	
	/// <summary>
	/// Collects what one grant produced for the caller: rewardId, each card with whether it was
	/// new, and a currency dict. currency is set only through SetCurrency, and GrantCurrency adds
	/// each granted amount into it.
	/// </summary>
	public class GrantedRewards
	{
		public string rewardId = "unknown";
		public List<Card> cards = new List<Card>();
		public CurrencyDict currency { get; private set; }

		/// <summary>
		/// Counts every AddCard call, so repeats of one card each count.
		/// </summary>
		public int totalCardCount = 0;
		
		public class Card
		{
			public string id;
			public bool isNew; // was the card new?
		}
		
		public void AddCard( string cardId,  bool isNew )
		{
			cards.Add( new Card { id = cardId, isNew = isNew } );
			++totalCardCount;
		}
		
		public void SetCurrency( CurrencyDict cd )
		{
			currency = cd;
		}
	}

	/// <summary>
	/// The sequence name is the TutorialStep enum's name and keys tuning.tutorial.Steps.StepData.
	/// While the tutorial is inactive, the current-sequence getters return null or Complete.
	/// </summary>
	public struct TutorialFunctions
	{
		private readonly GameStateData gs;
		private TuningData tuning;
		
		public TutorialFunctions( GameStateData gs, TuningData tuning )
		{
			this.gs = gs;
			this.tuning = tuning;
		}
		
		public static TutorialFunctions Create( GameStateData gs, TuningData tuning )
		{
			return new TutorialFunctions( gs, tuning );
		}

		public bool IsTutorialComplete()
		{
			// Either the flag or reaching the Complete step counts as complete.
			return (gs.Tutorial.isComplete || (gs.Tutorial.Step == TutorialStep.Complete));
		}

		public bool IsTutorialActive()
		{
			return gs.Tutorial.isActive;
		}

		public string GetCurrentSequenceName()
		{
			if ( !IsTutorialActive() )
			{
				return null;
			}
			
			return gs.Tutorial.Step.ToString();
		}

		public TutorialStep GetCurrentSequenceStep()
		{
			// An inactive tutorial reports Complete even when isComplete is false.
			if ( !IsTutorialActive() )
			{
				return TutorialStep.Complete;
			}
			
			return gs.Tutorial.Step;
		}

		public string GetCurrentSequenceScreen()
		{
			if ( !IsTutorialActive() )
			{
				return null;
			}
			
			var sequence = GetCurrentSequenceName();
			
			return tuning.tutorial.Steps.StepData[ sequence ].Screen;
		}

		public List<List<string>> GetCurrentSequenceDialogs()
		{
			if ( !IsTutorialActive() )
			{
				return null;
			}

			var sequence = GetCurrentSequenceName();
			
            var copy = new List<List<string>> ( tuning.tutorial.Steps.StepData[ sequence ].DialogDescriptions );
			return copy;
		}

		public List<List<string>> GetSequenceDialogs( string sequenceName )
		{
			var copy = new List<List<string>> ( tuning.tutorial.Steps.StepData[ sequenceName ].DialogDescriptions );
			return copy;
		}
		
		public HashSet<int> GetTilePositionsToFocus( string sequenceName )
		{
            var copy = new HashSet<int>( tuning.tutorial.Steps.StepData[ sequenceName ].MatchBlockIndexesToFocus );
			return copy;
		}
		
		public string GetTutorialTooltipString( string sequenceName )
		{
			return tuning.tutorial.Steps.StepData[ sequenceName ].TutorialTooltipString;
		}
		
		public string GetTutorialGameStartDescription( string sequenceName )
		{
			return tuning.tutorial.Steps.StepData[ sequenceName ].GameStartDescription;
		}

		public bool GetTutorialDialogShowContinue( string sequenceName )
		{
			return tuning.tutorial.Steps.StepData[ sequenceName ].DialogShowContinueButton;
		}
		
		/// <summary>
		/// Does not check IsTutorialActive, so with an inactive tutorial the lookup key is null;
		/// callers need an active tutorial.
		/// </summary>
		public bool IsCurrentStepKey()
		{
			var sequenceName = GetCurrentSequenceName();
			
			return tuning.tutorial.Steps.StepData[ sequenceName ].KeyStep;
		}
		
		/// <summary>
		/// Builds a GrantedRewards from tuning without changing player state. Every card is flagged
		/// new whatever the player already owns, and currency is left unset when tuning has none.
		/// </summary>
		public GrantedRewards GetCompletionRewards()
		{
			var gr = new GrantedRewards();
			
			var rewards = tuning.tutorial.CompletionReward;
			if ( rewards.Currency != null )
			{
				gr.SetCurrency( rewards.Currency );
			}

			if ( rewards.Cards != null )
			{
				foreach( var cardId in rewards.Cards )
				{
					gr.AddCard( cardId, true );
				}
			}

			return gr;
		}
	}

	/// <summary>
	/// GetName returns User.Id, the same value that currency changes are tagged with.
	/// </summary>
	public struct UserFunctions
	{
		private readonly GameStateData gs;
		
		public UserFunctions( GameStateData gs )
		{
			this.gs = gs;
		}
		
		public static UserFunctions Create( GameStateData gs )
		{
			return new UserFunctions( gs );
		}

		public string GetName()
		{
			return gs.User.Id;
		}

		public bool HasChangedName()
		{
			return gs.User.HasChangedName;
		}

		public bool HasClickedSurvey()
        {
            return gs.User.hasClickedSurvey;
		}
	}

	/// <summary>
	/// The energy count is the "Energy" currency balance; refill timing comes from
	/// gs.Energy.TimeStamp and tuning.
	/// </summary>
	public struct EnergyFunctions
	{
		GameStateData gs;
		TuningData tuning;
		
		public EnergyFunctions( GameStateData gs, TuningData tuning )
		{
			this.gs = gs;
			this.tuning = tuning;
		}
		
		public static EnergyFunctions Create( GameStateData gs, TuningData tuning )
		{
			return new EnergyFunctions( gs, tuning );
		}
		
		public int GetCurrentEnergyCount()
		{
			return CurrencyFunctions.Create( gs ).GetBalance( "Energy" );
		}

		private long GetTimeStamp()
		{
			return gs.Energy.TimeStamp;
		}

		/// <summary>
		/// TimeStamp is read as UTC ticks and TimeToNext as seconds, so a stamp at 12:00 with
		/// TimeToNext 300 gives 12:05.
		/// </summary>
		public DateTime GetNextEnergyTime()
		{
			var timeStamp = GetTimeStamp();
			var startDate = new DateTime( timeStamp, DateTimeKind.Utc );
			var nextEnergy = startDate.AddSeconds( tuning.energy.TimeToNext );
			return nextEnergy;
		}
	}

	public static class RewardFunctions
	{
		/// <summary>
		/// Keeps tuning's CardsInOrder order and takes enabled cards at or below divisionIndex that
		/// are not on the blacklist; every listed id must exist in Cards.
		/// </summary>
		public static List<string> BuildCardListForDivision( CardsTuningData cardsTuning, List<string> blacklist, int divisionIndex )
		{
			var cardList = new List<string>();
			
			for ( int j=0; j<cardsTuning.CardsInOrder.Count; j++ )
			{
				var cardId = cardsTuning.CardsInOrder[j];
				if ( cardsTuning.Cards[ cardId ].Division <= divisionIndex &&
					cardsTuning.Cards[ cardId ].Enabled &&
					!blacklist.Contains( cardId ) )
				{
					cardList.Add( cardId );
				}
			}
			
			return cardList;
		}

		/// <summary>
		/// Uniform pick among cards of the exact rarity, skipping excluded ids and ids missing from
		/// tuning. An empty pool throws InvalidCommandException rather than returning a blank.
		/// </summary>
		public static string GetRandomCard( CardsTuningData cardsTuning, int rarity, List<string> cards, ICollection<string> excludeCards, hhRandom r )
		{
			var cardsPool = new List<string>();
			for ( var i=0; i<cards.Count; i++ )
			{
				var cardId = cards[i];
				if ( !excludeCards.Contains( cardId ) &&
					 cardsTuning.Cards.ContainsKey( cardId ) &&
					 cardsTuning.Cards[ cardId ].Rarity == rarity )
				{
					cardsPool.Add( cardId );
				}
			}
			
			var card = "";
			if ( cardsPool.Count > 0 )
			{
				var randomIndex = r.Next( cardsPool.Count );
				card = cardsPool[randomIndex];
			}
			else
			{
				throw new InvalidCommandException( string.Format( "Could not find card of rarity {0}", rarity ) );
			}

			return card;
		}
		
		/// <summary>
		/// Forwards to GetRandomCard with the same rarity, candidates, exclusions and generator.
		/// </summary>
		public static string GetWeightedRandomCard( CardsStateData cardsState, CardsTuningData cardsTuning, CrateTuningData cratesTuning, int rarity, List<string> cards, ICollection<string> excludeCards, hhRandom r )
		{
			return GetRandomCard( cardsTuning, rarity, cards, excludeCards, r );
		}
		
		/// <summary>
		/// Applies fixed currency, then random currency, then cards, each only when present. Card
		/// ids are checked against context.tuning.heroes, not against card tuning.
		/// </summary>
		internal static void GrantReward( GameStateData gs, CommandContext context, CrateTuningData.CrateRewards reward, ref GrantedRewards grantedRewards )
		{
			// Currency
			if ( reward.Currency != null )
			{
				GrantCurrencies( context, CurrencyFunctions.Create( gs ), reward.Currency, ref grantedRewards );
			}
			
			// Currency Rand
			if ( reward.CurrencyRandom != null )
			{
				GrantCurrencyRandom( context, CurrencyFunctions.Create( gs ), reward.CurrencyRandom, ref grantedRewards );
			}
			
			// Cards
			if ( reward.Cards != null )
			{
				GrantCards( gs.Cards, context.tuning.heroes, reward.Cards, ref grantedRewards );
			}
		}
		
		internal static void GrantOpenCrate( GameStateData gs, CommandContext context, string crateKey, ref GrantedRewards grantedRewards )
		{
			// The record is labelled with the crate key before the crate's Rewards are applied.
			grantedRewards.rewardId = crateKey;
			var reward = context.tuning.crates.Crates[ crateKey ].Rewards;
			GrantReward( gs, context, reward, ref grantedRewards );
		}

		/// <summary>
		/// Each entry rolls independently against its Probability; a hit draws an amount between
		/// Range[0] and Range[1] and grants it. Always returns true.
		/// </summary>
		internal static bool GrantCurrencyRandom( CommandContext context, CurrencyFunctions currencyFn, Dictionary<string, CrateTuningData.RandomCurrency> currencies, ref GrantedRewards grantedRewards )
		{
			foreach( var pair in currencies )
			{
				var randomCurrency = pair.Value;
				var prob = context.r.NextFloat();
				if ( prob <= randomCurrency.Probability )
				{
					var n = context.r.Next( randomCurrency.Range[0], randomCurrency.Range[1] );
					
					// Don't do this if it's energy, which is the only currency that can be any amount.
					// This has to be a 5x amount so it syncs with the price per energy.
					if ( pair.Key != "Energy" )
					{
						// Rounds up to the next multiple of 5: 12 has remainder 2 and becomes 15,
						// while 10 stays 10.
						var mod = n % 5;
						if ( mod > 0 )
						{
							n += ( 5 - mod );
						}
					}
					
					Util.Debug.Assert( GrantCurrency( context, currencyFn, pair.Key, n, ref grantedRewards ), "Could not add currency" );
				}
			}
			
			return true;
		}

		/// <summary>
		/// Grants each currency in the dict at its listed amount and returns true.
		/// </summary>
		internal static bool GrantCurrencies( CommandContext context, CurrencyFunctions currencyApi, CurrencyDict currencies, ref GrantedRewards grantedRewards )
		{
			foreach( var pair in currencies )
			{
				Util.Debug.Assert( GrantCurrency( context, currencyApi, pair.Key, pair.Value, ref grantedRewards ), "Could not add currency" );
			}
			
			return true;
		}

		/// <summary>
		/// Adds the amount to the player's balance, then records the same amount in
		/// grantedRewards.currency through ChangeCurrency.
		/// </summary>
		internal static bool GrantCurrency( CommandContext context, CurrencyFunctions currencyFn, string currencyName, int count, ref GrantedRewards grantedRewards )
		{
			currencyFn.AddToBalance( context, currencyName, count );
            grantedRewards.currency.ChangeCurrency(currencyName, count);

			return true;
		}

		internal static void GrantCards( CardsStateData cardsState, HeroesTuningData cardsTuning, List<string> cards, ref GrantedRewards grantedRewards )
		{
			foreach( var cardId in cards )
			{
				GrantCard( cardsState, cardsTuning, cardId, ref grantedRewards );
			}
		}

		/// <summary>
		/// Validates the id against heroes tuning and throws InvalidCommandException for unknown
		/// ids. It creates Owned on first use and adds a Card only when none is owned. Granting one
		/// id twice gives isNew true, then false; ownership is not counted up.
		/// </summary>
		public static void GrantCard( CardsStateData cardsState, HeroesTuningData cardsTuning, string cardId, ref GrantedRewards grantedRewards )
		{
			if ( !cardsTuning.Heroes.ContainsKey( cardId ) )
			{
				throw new InvalidCommandException( string.Format( "Card '{0}' doesn't exist in tuning.", cardId ) );
			}
			
			if ( cardsState.Owned == null )
			{
				cardsState.Owned = new hhDictionary<string, CardsStateData.Card>();
			}
			var ownedCards = cardsState.Owned;
			var isNew = false;
			// A null entry is treated the same as a missing one and is replaced.
			if ( ownedCards.get( cardId, null ) == null )
			{
				var card = new CardsStateData.Card( cardId );
				ownedCards[ cardId ] = card;
				isNew = true;
			}
			
			grantedRewards.AddCard( cardId, isNew );
		}
	}
}
