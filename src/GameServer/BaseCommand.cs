using System;

namespace GameServer {
    /// <summary>
    /// Base class for both Command and ResultCommand.
    /// </summary>
    public abstract class BaseCommand {

        public DateTime      commandTime;
        
        /// <summary>
        /// Instance initialiser.
        /// </summary>
        public BaseCommand() {
            // Stamped at construction, not at execution.
            commandTime = ServerTime.UtcNow;
        }

    }

}
