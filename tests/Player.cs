using System.IO;
using System.Linq;
using Host;
using UnityEngine;

namespace Tavern.Tests
{
    /// <summary>
    /// A player at the start's console: commands in, the printed output kept.
    /// </summary>
    public class Player
    {
        public readonly Session Session;
        readonly StringWriter output = new StringWriter();

        public Player(string prefs, int seed = 1)
        {
            Engine.Out = output;
            Session = new Session(prefs, seed);
        }

        /// <summary>
        /// Runs the commands and gives the screen after the last.
        /// </summary>
        public string Do(params string[] commands)
        {
            foreach (var c in commands)
            {
                Session.Run(c);
            }
            return Session.Screen();
        }

        /// <summary>
        /// Lets the text show, then taps the scene to go on, as many times.
        /// </summary>
        public string Next(int times, string scene)
        {
            var screen = string.Empty;
            for (var i = 0; i < times; i++)
            {
                screen = Do("wait 2", "click " + scene);
            }
            return screen;
        }

        /// <summary>
        /// What was printed since the last call (sounds, ads, logs).
        /// </summary>
        public string Printed()
        {
            var s = output.ToString();
            output.GetStringBuilder().Clear();
            return s;
        }

        public T Find<T>() where T : Component
        {
            return Engine.Roots.Select(e => find<T>(e.transform)).FirstOrDefault(e => e != null);
        }

        static T find<T>(Transform t) where T : Component
        {
            var c = t.GetComponent<T>();
            if (c != null && t.gameObject.activeInHierarchy)
            {
                return c;
            }
            foreach (Transform child in t)
            {
                var found = find<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
