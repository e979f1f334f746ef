/*
 * Tracks the current tutorial step and whether the tutorial is complete.
 */
using dortelor.tech;
using Match3;
using GameServer.Util;
using Newtonsoft.Json;

namespace GameServer
{
    public class TutorialStateData
    {
        [JsonProperty]
        public TutorialStep Step;
        [JsonProperty]
        public bool isComplete;
        [JsonProperty]
        public bool isActive
        {
            // True only while the step's numeric value is non-negative and the tutorial is not
            // complete.
            get { return (int)Step >= 0 && !isComplete; }
        }

        internal void Create(CommandContext context)
        {
            Step = TutorialStep.Intro;
            // With the tutorial disabled in tuning, it starts complete and so never active.
            isComplete = !context.tuning.userConfig.TutorialEnabled;
        }
    }
}
