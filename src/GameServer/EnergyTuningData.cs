/*
 * Energy limits; InitialCount becomes the starting Energy in CurrencyData.Create.
 */
using dortelor.tech;
using GameServer.Match3;

namespace GameServer
{
	public class EnergyTuningData
	{
        public int MaxCount;
		public int InitialCount;
		public int TimeToNext;
	}
}
