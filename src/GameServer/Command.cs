namespace GameServer {
    /// <summary>
    /// A Command returns no result, it simply changes the gamestate.
    /// </summary>
    public abstract class Command : BaseCommand {

        /// <summary>
        /// Changes gs in place and returns nothing.
        /// </summary>
        internal abstract void Execute( GameStateData gs, CommandContext context );
        
    }

}
