// The start: a console program playing the engine's part (the Unity player is not on these machines).
// It loads the game's first scene and takes one command a line from standard input, printing the screen
// after each. Options: --prefs FILE, --seed N, --sns weibo|twitter, --device ID.
using System;
using System.IO;
using Tavern.Common;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var prefs = "tavern-prefs.json";
            var seed = Environment.TickCount;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--prefs":
                        prefs = args[i + 1];
                        break;
                    case "--seed":
                        seed = int.Parse(args[i + 1]);
                        break;
                    case "--sns":
                        Config.Sns = args[i + 1] == "twitter" ? SNS.Twitter : SNS.Weibo;
                        break;
                    case "--device":
                        SystemInfo.deviceUniqueIdentifier = args[i + 1];
                        break;
                    default:
                        Console.Error.WriteLine("unknown option " + args[i]);
                        return 2;
                }
            }
            var session = new Session(Path.GetFullPath(prefs), seed);
            Console.Write(session.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                if (!session.Run(line))
                {
                    break;
                }
                Console.Write(session.Screen());
            }
            if (Engine.Exceptions > 0)
            {
                Console.WriteLine(Engine.Exceptions + " exception(s) in scripts");
            }
            return 0;
        }
    }
}
