namespace GameServer {
    /// <summary>
    /// A ResultCommand is used to simply fetch a result.
    /// Because this does not change the GameState, it's also allowed to be run client.
    ///
    /// WARNING: command may cause Exceptions when runned against a non-server gamestate
    ///          as the gamestate is just a subset. For example, it's normal client-side
    ///          hp are not synced.
    /// </summary>
    public abstract class ResultCommand<TRESULT> : BaseCommand {

        /// <summary>
        /// Intended not to change gs, yet client-side gs holds only a subset, so lookups there can
        /// throw.
        /// </summary>
        internal abstract TRESULT Execute( GameStateData gs, CommandContext context );
        
    }

    /// <summary>
    /// A ResultRefCommand is used to simply fetch a result.
    /// Because this does not change the GameState, it's also allowed to be run client.
    ///
    /// WARNING: command may cause Exceptions when runned against a non-server gamestate
    ///          as the gamestate is just a subset. For example, it's normal client-side
    ///          hp are not synced.
    /// </summary>
    public abstract class ResultRefCommand<TRESULT> : BaseCommand {

        /// <summary>
        /// Writes into a caller-supplied result, so the caller can reuse a value instead of having
        /// a new one returned.
        /// </summary>
        internal abstract void Execute( GameStateData gs, CommandContext context, ref TRESULT result );
        
    }

}
