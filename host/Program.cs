/*
 * Reads command-line options and runs a Host. --start and --save each take the next argument. Any
 * other argument is a script path, and the last one given wins. With no script, the Host reads
 * from standard input.
 */
using System;
using System.IO;

namespace MergeKingdom.Host
{
    public static class Program
    {
        public const string DefaultStart = "MergeKingdomMain";

        public static int Main(string[] args)
        {
            string start = DefaultStart, save = "save", script = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--start") start = args[++i];
                else if (args[i] == "--save") save = args[++i];
                else script = args[i];
            }
            var host = new Host(start, save);
            using (TextReader reader = script == null ? Console.In : File.OpenText(script))
                host.Run(reader);
            return 0;
        }
    }
}
