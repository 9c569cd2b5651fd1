using System;

namespace Host
{
    /// <summary>
    /// Plays the engine's part: starts the stand-in engine, calls Entry.Initialize() and
    /// Entry.Startup(), then runs frames on the console.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("host: the start is not joined up yet");
            return 0;
        }
    }
}
