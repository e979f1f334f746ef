/*
 * Holds an encounter id and battle index, set once by the constructor; the parameterless form
 * keeps null and -1.
 */
using System;
namespace GameServer
{
	public class EncounterInputStateData
	{
		public readonly string encounterId;
		public readonly Int32 battleIndex = -1;

		public EncounterInputStateData()
		{

		}

		public EncounterInputStateData(string encounterId, Int32 battleIndex)
		{
			this.encounterId = encounterId;
			this.battleIndex = battleIndex;
		}
	}
}
