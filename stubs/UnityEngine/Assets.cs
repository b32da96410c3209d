// Stand-in for the Unity engine (UnityEngine): assets and storage: Resources (text assets from the output's
// Resources folder; sprites and textures are blank placeholders, the art is missing), WWW (file:// only),
// PlayerPrefs kept in a file, and the Canvas component.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Sprite : Object
    {
    }

    public sealed class Canvas : Behaviour
    {
    }

    public static class Resources
    {
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path)
        {
            // Without a type, this stub loads only text assets, where Unity's untyped Load returns
            // an asset of any type found at the path.
            return Load(path, typeof(TextAsset));
        }

        static Object Load(string path, Type type)
        {
            // Sprites and textures come back for any path, even one with no asset behind it, where
            // Unity gives null.
            if (type == typeof(Sprite))
            {
                return new Sprite { name = path };
            }
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                return new Texture2D { name = path };
            }
            var file = Path.Combine(Root, path + ".txt");
            if (!File.Exists(file))
            {
                return null;
            }
            return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
        }

        /// <summary>
        /// A sprite sheet: 12 blank slices.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            return Enumerable.Range(0, 12).Select(i => (T)(Object)new Sprite { name = string.Format("{0}_{1}", path, i) }).ToArray();
        }
    }

    /// <summary>
    /// Reads file:// addresses; there is no network here, so any other address reports an error.
    /// </summary>
    public class WWW : IDisposable
    {
        public WWW(string url)
        {
            this.url = url;
            if (url != null && url.StartsWith("file://") && File.Exists(new Uri(url).LocalPath))
            {
                bytes = File.ReadAllBytes(new Uri(url).LocalPath);
                texture = new Texture2D { name = url };
            }
            else
            {
                error = "Cannot connect to destination host";
            }
        }

        public string url { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The file is read whole in the constructor, so isDone is true at once, where Unity's WWW
        /// loads in the background and is done only later.
        /// </summary>
        public bool isDone { get { return true; } }

        public void Dispose()
        {
            bytes = null;
        }

        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s);
        }
    }

    public static class PlayerPrefs
    {
        static string filePath = "playerprefs.json";
        static Dictionary<string, string> values;

        /// <summary>
        /// The file the preferences are kept in (a setting of the host).
        /// </summary>
        public static string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                values = null;
            }
        }

        static Dictionary<string, string> all
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(filePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(filePath))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            return all.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            // Changes stay in memory until Save is called; unlike Unity, which writes preferences
            // to disk on quit, nothing here saves them without Save.
            all[key] = value;
        }

        public static bool HasKey(string key)
        {
            return all.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            all.Remove(key);
        }

        public static void Save()
        {
            var options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true };
            File.WriteAllText(filePath, JsonSerializer.Serialize(all, options));
        }
    }
}

namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    /// <summary>
    /// No sound device here: each clip played is printed.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip)
        {
            Engine.Out.WriteLine("sound " + (clip == null ? "-" : clip.name));
        }
    }
}
