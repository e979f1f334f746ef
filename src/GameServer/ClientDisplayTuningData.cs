/*
 * Maps each block type and each encounter difficulty to a list of integers for client display.
 */
using System.Collections.Generic;
using dortelor.tech;
using GameServer.Match3;
using Match3;
using Newtonsoft.Json;

namespace GameServer
{
	public class ClientDisplayTuningData
    {
        public hhDictionary<BlockType, List<int>> BlockColors;
		public hhDictionary<EncounterStateData.Encounter.EncounterDifficulty, List<int>> DifficultyColors;

    }
}
