/*
 * Holds one player's whole game state as public sections for user, currency, crates, cards,
 * encounter input and result, encounters, energy and tutorial. CreateEmpty returns an instance
 * with every section left at its default.
 */
using GameServer.Match3;

namespace GameServer
{
	public class GameStateData
	{
        public UserData User;
        public CurrencyData Currency;
        public CrateStateData Crates;
        public CardsStateData Cards;
        public EncounterInputStateData EncounterInput;
        public EncounterResultStateData EncounterResult;
        public EncounterStateData Encounters;
        public EnergyStateData Energy;
        public TutorialStateData Tutorial;

        public GameStateData()
		{

		}

		public static GameStateData CreateEmpty()
		{
			return new GameStateData();
		}
	}
}
