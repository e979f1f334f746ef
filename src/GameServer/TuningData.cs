/*
 * Groups the tuning sections in one object; the Create methods reach it as context.tuning to read
 * start currency, energy, encounters, enemies, id prefix and tutorial settings.
 */
namespace GameServer
{
    public class TuningData
    {
        public CrateTuningData crates { get; set; }
        public CardsTuningData cards { get; set; }
        public MatchTuningData match { get; set; }
        public HeroesTuningData heroes { get; set; }
        public EnemiesTuningData enemies { get; set; }
        public EncountersTuningData encounters { get; set; }
        public HeroUpgradesTuningData heroUpgrades { get; set; }
        public ClientDisplayTuningData clientDisplay { get; set; }
        public EnergyTuningData energy { get; set; }
        public UserConfigTuningData userConfig { get; set; }
        public TutorialTuningData tutorial { get; set; }
    }
}
