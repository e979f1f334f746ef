using dortelor.tech;

namespace GameServer
{
	public class CrateStateData
	{
		/// <summary>
		/// Each crate type has an associated queue stored in the client.  The client can use this data to show how much
		/// time is left until the next crate is added to the queue.
		/// </summary>
		public hhDictionary< string, Crates > CrateQueues;
			
       public void Create( CommandContext context )
		{
			CrateQueues = new dortelor.tech.hhDictionary<string, CrateStateData.Crates>();

			foreach( var typePair in context.tuning.crates.CrateTypes )
			{
				var crateState = new Crates();
				// The timer is set one full WaitTime in the past so the first crate of each type
				// is ready right away.
				crateState.prevTime = ServerTime.UtcNowTicks - typePair.Value.WaitTime.Ticks;
				CrateQueues.Add( typePair.Key, crateState );
			}
		}
		
		public class Crates
		{
			/// <summary>
			/// The time that the last crate was added to the queue.  The client can then calculate what time they should show
			/// until the next crate is added to the queue.  This value is subtracted from game time.
			/// </summary>
			/// <value>The previous time.</value>
			public long prevTime { get; set; } // time crate was added
			public System.Collections.Generic.List<string> crates = new System.Collections.Generic.List<string>(); // ordered, first crate is at element 0
			public int openedCrateCount;
		}
		
		// Goal crate is where we track the progress of the Goal Crate.  
		public MissionCrateState MissionCrate;
		
		public enum GoalTypes
		{
			None = 0,
			
			DefeatEnemies,
			DefeatBlock1,
			DefeatBlock2,
			DefeatBlock3,
			DefeatBlock4,
			DefeatBlock5,
			DealDamage,
			ActivateSkills,
			ActivateBlock1,
			ActivateBlock2,
			ActivateBlock3,
			ActivateBlock4,
			ActivateBlock5,
			DestroyBoosters
		}
		
		public class MissionCrateState
		{
			public int Progress;
			public GoalTypes Goal;
			/// <summary>
			/// 100 is overwritten by the constructor; it applies only if the object is created some
			/// other way, such as loading from JSON.
			/// </summary>
			public int Target = 100;
			
			public MissionCrateState( GoalTypes goal, int target )
			{
				Goal = goal;
				Target = target;
			}
			
			/// <summary>
			/// A target of zero or less makes the goal complete at once.
			/// </summary>
			public bool isComplete { get { return Progress >= Target; } }
		}
	}
}
