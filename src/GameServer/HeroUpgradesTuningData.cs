/*
 * Hero upgrade prices, stored as nested lists of requirements each holding a CurrencyDict price.
 */
using System.Collections.Generic;
using dortelor.tech;
using GameServer.Match3;

namespace GameServer
{
    public class HeroUpgradesTuningData
    {
        public List<List<Requirement>> Requirements;

        public class Requirement
        {
            public CurrencyDict Price;
        }
    }
}
