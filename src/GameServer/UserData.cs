/*
 * Holds a user's id and two flags, all set by Create.
 */
using Newtonsoft.Json;
using RandomExtensions;

namespace GameServer
{
    public class UserData
    {
        public string Id { get; set; }
        public bool HasChangedName;
        [JsonProperty]
        public bool hasClickedSurvey;

        internal void Create(CommandContext context)
        {
            // The id is the tuning prefix, an underscore and a random int, for example "P_42" for
            // prefix "P".
            Id = string.Format("{0}_{1}", context.tuning.userConfig.IdPrefix, context.r.Next());
            HasChangedName = false;
            hasClickedSurvey = false;
        }
    }
}
