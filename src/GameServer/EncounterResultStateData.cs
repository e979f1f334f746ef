/*
 * Carries no data; it has only an empty parameterless constructor.
 */
using dortelor.tech;
using Match3;
using GameServer.Util;
using Newtonsoft.Json;

namespace GameServer
{
	public class EncounterResultStateData
	{
		public EncounterResultStateData()
		{

		}
	}
}
