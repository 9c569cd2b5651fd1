// Stand-in for the block IDE's command event (the block IDE is not here): a pooled event that asks
// the IDE's UI to run a named command; disposing it gives it back to the pool.
using System;
using System.Collections.Generic;

namespace IDEGUI
{
    /// <summary>A pooled event that asks the IDE's UI to run the command <see cref="commandName"/>.</summary>
    public class ExecuteCommandEvent : IDisposable
    {
        private static readonly Stack<ExecuteCommandEvent> Pool = new Stack<ExecuteCommandEvent>();

        /// <summary>The command to run, e.g. "stopuisound".</summary>
        public string commandName { get; private set; }

        /// <summary>The element the event is sent to.</summary>
        public UIRootElement target { get; set; }

        /// <summary>An event for <paramref name="commandName"/>, from the pool when one is free.</summary>
        public static ExecuteCommandEvent GetPooled(string commandName)
        {
            var evt = Pool.Count > 0 ? Pool.Pop() : new ExecuteCommandEvent();
            evt.commandName = commandName;
            return evt;
        }

        /// <summary>Gives the event back to the pool.</summary>
        public void Dispose()
        {
            commandName = null;
            target = null;
            Pool.Push(this);
        }
    }
}
