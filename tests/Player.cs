using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using Tavern.Common;
using Tavern.Tavern;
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
        /// A save past the tutorial, with the first heroes named, changed by setup.
        /// </summary>
        public static void Save(string prefs, Action<Store> setup)
        {
            var store = new Store();
            store.Init();
            store.Tutorial = 2;
            store.Review = 1;
            store.StepAt = Util.Now;
            store.Turn = 1;
            for (var i = 0; i < 6; i++)
            {
                store.Hero[i].Name = new[] { "阿剑", "小弓", "小法", "小治", "小盗", "小拳" }[i];
            }
            setup(store);
            PlayerPrefs.FilePath = prefs;
            PlayerPrefs.SetString("tavern_store", JsonUtility.ToJson(store));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Taps a hero (or the rival copy) on the tavern's map.
        /// </summary>
        public string ClickHero(int heroID, bool rival = false)
        {
            var hero = FindAll<HeroImage>().First(e => e.HeroID == heroID && e.Rival == rival);
            var chair = hero.transform.parent;
            return Do(string.Format("click {0}/{1}/HeroPrefab", chair.parent.name, chair.name));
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
        /// Clicks the button on a component's object, for rows that share one name.
        /// </summary>
        public string Tap(Component c)
        {
            c.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            return Do("wait 0.1");
        }

        /// <summary>
        /// Taps the scene until the text appears, at most times taps.
        /// </summary>
        public string NextUntil(string text, string scene, int times = 15)
        {
            var screen = Session.Screen();
            for (var i = 0; i < times && !screen.Contains(text); i++)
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
            return FindAll<T>().FirstOrDefault();
        }

        public T[] FindAll<T>() where T : Component
        {
            return Engine.Roots.SelectMany(e => all<T>(e.transform)).ToArray();
        }

        static IEnumerable<T> all<T>(Transform t) where T : Component
        {
            var c = t.GetComponent<T>();
            if (c != null && t.gameObject.activeInHierarchy)
            {
                yield return c;
            }
            foreach (Transform child in t)
            {
                foreach (var e in all<T>(child))
                {
                    yield return e;
                }
            }
        }
    }
}
