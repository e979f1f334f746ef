/*
 * CommandContext bundles the tuning data with a random generator seeded from the given seed.
 * CommandSystem binds one game state to one context and hands both to every command it runs. Its
 * three Execute overloads cover commands with no result, a returned result, or a result filled
 * through a ref parameter.
 */
using UnityEngine;
using dortelor.tech;

namespace GameServer
{
    // Contains information that needs to be passed into commands for them to run
    public class CommandContext
    {
        public TuningData tuning;
        public hhRandom r;

        public static CommandContext Create(int seed, TuningData tuning)
        {
            return new CommandContext()
            {
                r = new hhRandom(seed),
                tuning = tuning,
            };
        }
    }

    public class CommandSystem
    {
        CommandContext context;
        GameStateData gs;

        public CommandSystem(GameStateData gs, CommandContext context)
        {
            this.context = context;
            this.gs = gs;
        }

        public void Execute(Command command)
        {
            command.Execute(gs, context);
        }

        public void Execute<TRESULT>(ResultRefCommand<TRESULT> command, ref TRESULT result) where TRESULT: new()
        {
            command.Execute(gs, context, ref result);
        }

        public TRESULT Execute<TRESULT>(ResultCommand<TRESULT> command)
        {
            return command.Execute(gs, context);
        }
    }
}
