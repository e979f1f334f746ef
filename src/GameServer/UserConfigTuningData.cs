/*
 * New-user settings: start currency, user id prefix and tutorial switch.
 */
using dortelor.tech;

namespace GameServer
{
	public class UserConfigTuningData
	{
		public CurrencyDict StartCurrency;
		public string IdPrefix;
        public bool TutorialEnabled;
    }
}
