/*
 * Stores the server tick time at which the energy state was created.
 */
using dortelor.tech;
using Match3;
using GameServer.Util;
using Newtonsoft.Json;

namespace GameServer
{
	public class EnergyStateData
	{
		[JsonProperty]
		internal long TimeStamp;
		internal void Create(CommandContext context)
		{
			TimeStamp = ServerTime.UtcNowTicks;	
		}
	}
}
