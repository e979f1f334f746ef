using System;

namespace GameServer
{
    /// <summary>
    /// Thrown when a command cannot run against the game state it was given.
    /// </summary>
    public class InvalidCommandException : Exception
    {
        public InvalidCommandException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when a client time is further from server time than the tolerance allows.
    /// </summary>
    public class ServerTimeValidationException : Exception
    {
        public ServerTimeValidationException(string message) : base(message)
        {
        }
    }
}
