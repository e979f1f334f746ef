/*
 * Crate tuning: crate types with wait time, queue size, a default and weighted eligible crates;
 * crate templates with skip cost, goal and rewards; and a schedule of string lists keyed by
 * string. Rewards mix fixed cards and currency with random cards and random currency.
 */
using System;
using System.Collections.Generic;
using dortelor.tech;
using JsonFx.Json;
using GameServer.Match3;

namespace GameServer
{
	public class CrateTuningData
	{
		public Dictionary<string, CrateType> CrateTypes;
        public Dictionary<string, CrateTemplate> Crates;
		public Dictionary<string, List<string>> CrateSchedule;

		public class RandomCurrency
		{
            public float Probability;
            public List<int> Range;
		}

		public class CardPool
		{
            /// <summary>
            /// A pool is guaranteed exactly when it has no probability list; any list, even an
            /// empty one, makes it optional.
            /// </summary>
            public bool IsGuaranteed { get { return (Probabilities == null); } }

		    public List<Tuple<int,int>> Probabilities;
			public List<List<int>> RarityCount;
		}

		public class RandomCards
		{
			public string Division;
			/// <summary>
			/// True when Division is null or empty, for example when the data leaves it out.
			/// </summary>
			public bool UsePlayerDivision { get { return string.IsNullOrEmpty(Division); } }

			public CardPool Optional;
			public CardPool Guaranteed;
		}


		public class CrateRewards
        {
            public RandomCards CardsRandom;
            public List<string> Cards;
            public Dictionary<string, RandomCurrency> CurrencyRandom;
            public CurrencyDict Currency;
        }

		public class CrateTemplate
		{
			public string Type;
			public string Name;
			public string Asset;
			public string IconAsset;
			public string UnlockTime;
			public CurrencyDict SkipCost;
			public CrateRewards Rewards;
			public CrateStateData.GoalTypes GoalType;
			public int GoalTarget;
		}

		public class CrateType
		{
            public TimeSpan WaitTime;
            public int QueueSize;
            public string Default;
			public List<WeightedItem> EligibleCrates;
		}
		public class WeightedItem
		{
            public string id;
			public int weight;
		}
	}
}
