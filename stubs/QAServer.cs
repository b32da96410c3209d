// Stand-in for the game's Q&A server (not here): a tree of values (Dictionary<string,object>, string, long,
// bool) reached by paths such as "posts/KEY/answers". Each call runs as a coroutine and answers on a later
// frame, as over the network. The tree is kept in qa-server.json in the folder of the preferences file, so
// players sharing that folder share the server; a new one starts from stubs/data/qa.json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

namespace Stubs
{
    public static class QAServer
    {
        static readonly string seedPath = Path.Combine(AppContext.BaseDirectory, "data", "qa.json");

        static string filePath
        {
            get { return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(PlayerPrefs.FilePath)), "qa-server.json"); }
        }

        /// <summary>
        /// The value at the path, or null where there is none.
        /// </summary>
        public static IEnumerator Get(string path, Action<object> callback)
        {
            yield return null;
            object at = load();
            foreach (var key in path.Split('/'))
            {
                at = at is Dictionary<string, object> d && d.TryGetValue(key, out var child) ? child : null;
            }
            callback(at);
        }

        /// <summary>
        /// Sets the values in the dictionary at the path, made where missing.
        /// </summary>
        public static IEnumerator Update(string path, Dictionary<string, object> values, Action callback)
        {
            yield return null;
            var root = load();
            var at = make(root, path);
            foreach (var e in values)
            {
                at[e.Key] = e.Value;
            }
            save(root);
            callback();
        }

        /// <summary>
        /// Adds the value below the path under a fresh key, and gives the key.
        /// </summary>
        public static IEnumerator Push(string path, object value, Action<string> callback)
        {
            yield return null;
            var root = load();
            var key = Guid.NewGuid().ToString("N");
            make(root, path)[key] = value;
            save(root);
            callback(key);
        }

        static Dictionary<string, object> make(Dictionary<string, object> root, string path)
        {
            var at = root;
            foreach (var key in path.Split('/'))
            {
                if (!(at.TryGetValue(key, out var child) && child is Dictionary<string, object> d))
                {
                    at[key] = d = new Dictionary<string, object>();
                }
                at = d;
            }
            return at;
        }

        static Dictionary<string, object> load()
        {
            var file = File.Exists(filePath) ? filePath : seedPath;
            using (var doc = JsonDocument.Parse(File.ReadAllText(file)))
            {
                return (Dictionary<string, object>)value(doc.RootElement);
            }
        }

        static object value(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    return e.EnumerateObject().ToDictionary(p => p.Name, p => value(p.Value));
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.GetInt64();
                default:
                    return e.GetBoolean();
            }
        }

        static void save(Dictionary<string, object> root)
        {
            var options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true };
            File.WriteAllText(filePath, JsonSerializer.Serialize(root, options));
        }
    }
}
