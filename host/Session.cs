// The start's player session: it plays the engine's part for one player, running frames and taking the
// player's commands (show, click, type, wait, back, focus), and prints the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Tavern.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public class Session
    {
        public const float FrameTime = 1f / 30;

        /// <summary>
        /// A new player: the engine reset, the preferences file and seed set, and the first scene loaded.
        /// </summary>
        public Session(string prefs, int seed)
        {
            Engine.Reset();
            SceneBuilder.Reset();
            PlayerPrefs.FilePath = prefs;
            UnityEngine.Random.InitState(seed);
            Engine.SceneBuilder = SceneBuilder.Load;
            Engine.StartScene("loading");
            Engine.Frame(FrameTime);
        }

        public StoreSO Store
        {
            get { return SceneBuilder.Asset<StoreSO>(); }
        }

        /// <summary>
        /// Runs one command line; false for quit.
        /// </summary>
        public bool Run(string line)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            switch (words[0])
            {
                case "show":
                    return true;
                case "click":
                    Click(string.Join(" ", words.Skip(1)));
                    break;
                case "type":
                    Type(words[1], words.Length > 2 ? words[2] : string.Empty);
                    break;
                case "wait":
                    Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                    return true;
                case "back":
                    Engine.Press(KeyCode.Escape);
                    break;
                case "focus":
                    Engine.Focus(words[1] == "on");
                    break;
                case "quit":
                    return false;
                default:
                    Engine.Out.WriteLine("unknown command: " + words[0]);
                    return true;
            }
            Engine.Frame(FrameTime);
            return true;
        }

        public void Wait(float seconds)
        {
            for (var t = 0f; t < seconds; t += FrameTime)
            {
                Engine.Frame(FrameTime);
            }
        }

        /// <summary>
        /// Clicks the first active button, in tree order, whose object is named so (or ends its path),
        /// whose label says so, or whose image shows the sprite so named.
        /// </summary>
        public void Click(string name)
        {
            var button = objects().Select(e => e.GetComponent<Button>())
                .FirstOrDefault(b => b != null && b.interactable
                    && (named(b.gameObject, name) || label(b.transform) == name || b.GetComponent<Image>()?.sprite?.name == name));
            if (button == null)
            {
                Engine.Out.WriteLine("no button " + name);
                return;
            }
            button.onClick.Invoke();
        }

        public void Type(string name, string text)
        {
            var input = objects().Select(e => e.GetComponent<InputField>()).FirstOrDefault(e => e != null && named(e.gameObject, name));
            if (input == null)
            {
                Engine.Out.WriteLine("no input " + name);
                return;
            }
            input.text = text;
        }

        static IEnumerable<GameObject> objects()
        {
            return Engine.Roots.Where(e => e.activeSelf).SelectMany(e => tree(e.transform)).Select(e => e.gameObject);
        }

        static IEnumerable<Transform> tree(Transform t)
        {
            yield return t;
            foreach (Transform child in t)
            {
                if (child.gameObject.activeSelf)
                {
                    foreach (var e in tree(child))
                    {
                        yield return e;
                    }
                }
            }
        }

        /// <summary>
        /// The object's name, or the end of its path such as "Chair0/EmoPrefab".
        /// </summary>
        static bool named(GameObject go, string name)
        {
            return shown(go) == name || path(go.transform).EndsWith("/" + name);
        }

        static string shown(GameObject go)
        {
            return go.name.Replace("(Clone)", "");
        }

        static string path(Transform t)
        {
            return t.parent == null ? shown(t.gameObject) : path(t.parent) + "/" + shown(t.gameObject);
        }

        static string plain(string text)
        {
            return Regex.Replace(text, "</?color[^>]*>", "").Replace("\n", "\\n");
        }

        /// <summary>
        /// The first text on the button or below it, not counting other buttons below it.
        /// </summary>
        static string label(Transform t)
        {
            var text = t.GetComponent<Text>();
            if (text != null && text.text.Length > 0)
            {
                return plain(text.text);
            }
            foreach (Transform child in t)
            {
                if (child.gameObject.activeSelf && child.GetComponent<Button>() == null && label(child) is string found)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// A colour other than plain white, by name; nothing for white or for fully transparent.
        /// </summary>
        static string color(Color c)
        {
            if (c.r == 1 && c.g == 1 && c.b == 1 || c.a == 0)
            {
                return string.Empty;
            }
            var names = new Dictionary<string, Color> { { "black", Color.black }, { "red", Color.red }, { "gray", Color.gray }, { "magenta", Color.magenta } };
            var name = names.FirstOrDefault(e => e.Value.r == c.r && e.Value.g == c.g && e.Value.b == c.b).Key
                ?? string.Format("#{0:X2}{1:X2}{2:X2}", (int)(c.r * 255), (int)(c.g * 255), (int)(c.b * 255));
            return " " + name + (c.a < 1 ? string.Format(CultureInfo.InvariantCulture, " {0:0.0}", c.a) : "");
        }

        /// <summary>
        /// The scene's name, then each active text, input, button and picture, by path.
        /// </summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            sb.AppendLine("== " + Engine.ActiveScene + " ==");
            foreach (var go in objects())
            {
                var p = path(go.transform);
                var text = go.GetComponent<Text>();
                if (text != null && text.text.Length > 0)
                {
                    sb.AppendLine(string.Format("{0} \"{1}\"{2}", p, plain(text.text), color(text.color)));
                }
                var input = go.GetComponent<InputField>();
                if (input != null)
                {
                    sb.AppendLine(string.Format("{0} [input \"{1}\"]", p, input.text));
                }
                if (go.GetComponent<Button>() != null)
                {
                    sb.AppendLine(p + " [button]");
                }
                var toggle = go.GetComponent<Toggle>();
                if (toggle != null)
                {
                    sb.AppendLine(string.Format("{0} [toggle {1}]", p, toggle.isOn ? "on" : "off"));
                }
                var image = go.GetComponent<Image>();
                if (image != null && (image.sprite != null || color(image.color).Length > 0))
                {
                    sb.AppendLine(p + (image.sprite == null ? "" : " <" + image.sprite.name + ">") + color(image.color));
                }
            }
            return sb.ToString();
        }
    }
}
