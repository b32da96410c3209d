// The start's scene builder, standing in for the scenes and prefabs made in the engine's editor (not here).
// A scene is its scripts on objects; each script's serialized fields are filled from their declarations:
// a child object for a UI field, a prefab for a ...Prefab field, the shared assets, a link to the scene's
// script of that type, and a button for each public On...Click handler. Scenes.cs holds the few facts the
// fields can't tell (where an object sits, what a prefab holds, how many in an array).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tavern.Common;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public class SceneBuilder
    {
        static readonly Dictionary<Type, ScriptableObject> assets = new Dictionary<Type, ScriptableObject>();
        static readonly Dictionary<string, List<GameObject>> templates = new Dictionary<string, List<GameObject>>();

        readonly List<GameObject> roots = new List<GameObject>();
        readonly Dictionary<Type, Component> scripts = new Dictionary<Type, Component>();
        readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>
        /// The shared assets (StoreSO, LevelSO, BackKeySO) and built scenes are forgotten, as at a new start.
        /// </summary>
        public static void Reset()
        {
            assets.Clear();
            templates.Clear();
        }

        public static T Asset<T>() where T : ScriptableObject
        {
            return (T)asset(typeof(T));
        }

        static ScriptableObject asset(Type type)
        {
            if (!assets.TryGetValue(type, out var so))
            {
                so = assets[type] = ScriptableObject.CreateInstance(type);
            }
            return so;
        }

        /// <summary>
        /// Loads a scene by name: its objects are copied from the scene built once.
        /// </summary>
        public static void Load(string scene)
        {
            if (!templates.TryGetValue(scene, out var list) || list.Any(e => e == null))
            {
                var b = new SceneBuilder();
                Scenes.Build(b, scene);
                list = templates[scene] = b.roots;
            }
            foreach (var root in list)
            {
                Object.Instantiate(root).name = root.name;
            }
        }

        static GameObject newAsset(string name)
        {
            var go = new GameObject(name);
            Engine.MakeAsset(go);
            return go;
        }

        /// <summary>
        /// A root object of the scene, holding the scripts whose fields are filled.
        /// </summary>
        public GameObject Root(string name, params Type[] types)
        {
            var go = newAsset(name);
            go.AddComponent<Canvas>();
            roots.Add(go);
            return Add(go, "", types);
        }

        /// <summary>
        /// Scripts on the object at a path below another; scripts of the game become the scene's own,
        /// which fields of their type link to.
        /// </summary>
        public GameObject Add(GameObject parent, string path, params Type[] types)
        {
            var go = At(parent, path);
            foreach (var t in types)
            {
                if (isGame(t))
                {
                    scripts[t] = go.AddComponent(t);
                }
                else
                {
                    part(go, t, false);
                }
            }
            return go;
        }

        public void Finish()
        {
            foreach (var c in scripts.Values.ToList())
            {
                fill(c, false);
            }
        }

        /// <summary>
        /// The object at a path such as "Map/content", made where it is missing.
        /// </summary>
        public static GameObject At(GameObject parent, string path)
        {
            var t = parent.transform;
            foreach (var part in path.Split('/').Where(e => e.Length > 0))
            {
                var next = t.Find(part);
                if (next == null)
                {
                    next = new GameObject(part).transform;
                    next.SetParent(t);
                }
                t = next;
            }
            return t.gameObject;
        }

        static bool isGame(Type t)
        {
            return t.Namespace == null || !(t.Namespace.StartsWith("UnityEngine") || t.Namespace.StartsWith("DG"));
        }

        static IEnumerable<FieldInfo> fields(Type type)
        {
            for (var t = type; t != null && isGame(t) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly)
                    {
                        yield return f;
                    }
                }
            }
        }

        void fill(Component c, bool inPrefab)
        {
            var type = c.GetType();
            var all = fields(type).ToList();
            foreach (var f in all)
            {
                var current = f.GetValue(c);
                if (current is Object o && o != null || current is Array a && a.Length > 0)
                {
                    continue;
                }
                var v = resolve(c, type.Name + "." + f.Name, f.Name, f.FieldType, inPrefab);
                if (v != null)
                {
                    f.SetValue(c, v);
                }
            }
            // A label "XText" sits on its button "XButton".
            foreach (var f in all.Where(e => e.Name.EndsWith("Text") && e.GetValue(c) is Text))
            {
                var button = all.FirstOrDefault(e => e.Name == f.Name.Substring(0, f.Name.Length - 4) + "Button");
                if (button != null && button.GetValue(c) is Button b)
                {
                    ((Text)f.GetValue(c)).transform.SetParent(b.transform);
                }
            }
            handlers(c, all);
        }

        object resolve(Component owner, string key, string name, Type type, bool inPrefab)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return asset(type);
            }
            if (type == typeof(AudioClip))
            {
                return new AudioClip { name = name.Replace("Clip", "").ToLowerInvariant() };
            }
            if (type.IsArray)
            {
                var element = type.GetElementType();
                if (!typeof(Object).IsAssignableFrom(element) || element == typeof(Sprite))
                {
                    return null;
                }
                var count = Scenes.Counts.TryGetValue(key, out var n) ? n : 1;
                var array = Array.CreateInstance(element, count);
                for (var i = 0; i < count; i++)
                {
                    array.SetValue(resolve(owner, key, childName(key, name + i, i), element, inPrefab), i);
                }
                return array;
            }
            if (type == typeof(GameObject))
            {
                if (name.EndsWith("Prefab"))
                {
                    return prefab(key, name);
                }
                var go = child(owner, key, name);
                parts(go, key, inPrefab);
                return go;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (!inPrefab && scripts.TryGetValue(type, out var script))
                {
                    return script;
                }
                if (type.IsAbstract || type == typeof(MonoBehaviour) || Scenes.SceneScripts.Contains(type))
                {
                    return null;
                }
                var go = child(owner, key, name);
                var c = part(go, type, inPrefab);
                parts(go, key, inPrefab);
                if (c is Graphic g && Scenes.Colors.TryGetValue(key, out var color))
                {
                    g.color = color;
                }
                return c;
            }
            return null;
        }

        static string childName(string key, string name, int index)
        {
            return Scenes.Names.TryGetValue(key, out var names) ? names[index] : name;
        }

        static GameObject child(Component owner, string key, string name)
        {
            var path = Scenes.Names.TryGetValue(key, out var names) && names.Length == 1 ? names[0] : name;
            var go = At(owner.gameObject, (Scenes.Parents.TryGetValue(key, out var parent) ? parent + "/" : "") + path);
            if (Scenes.Positions.TryGetValue(key, out var position))
            {
                go.transform.localPosition = position;
            }
            if (Scenes.Inactive.Contains(key))
            {
                go.SetActive(false);
            }
            return go;
        }

        /// <summary>
        /// The component on the object, with what it needs: an Image under a button, a content under a
        /// scroll view, and the game's scripts filled in turn.
        /// </summary>
        Component part(GameObject go, Type type, bool inPrefab)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                return go.transform;
            }
            var c = go.GetComponent(type);
            if (c != null)
            {
                return c;
            }
            if (type == typeof(Button) && go.GetComponent<Image>() == null)
            {
                go.AddComponent<Image>();
            }
            c = go.AddComponent(type);
            if (c is ScrollRect scroll)
            {
                var content = At(go, "content");
                content.AddComponent<VerticalLayoutGroup>();
                scroll.content = (RectTransform)content.transform;
            }
            if (isGame(type))
            {
                fill(c, inPrefab);
            }
            return c;
        }

        void parts(GameObject go, string key, bool inPrefab)
        {
            if (!Scenes.Parts.TryGetValue(key, out var list))
            {
                return;
            }
            var at = go;
            foreach (var item in list)
            {
                if (item is string path)
                {
                    at = At(go, path);
                }
                else
                {
                    part(at, (Type)item, inPrefab);
                }
            }
        }

        GameObject prefab(string key, string name)
        {
            var id = Scenes.Parts.ContainsKey(key) ? key : name;
            if (!prefabs.TryGetValue(id, out var go))
            {
                go = prefabs[id] = newAsset(name);
                parts(go, id, true);
            }
            return go;
        }

        /// <summary>
        /// A button for each public On...Click handler: on the field "XButton", "XText" or "X" when the
        /// script has one, else on a new child "X"; OnClick is the script's own object.
        /// </summary>
        void handlers(Component c, List<FieldInfo> all)
        {
            var type = c.GetType();
            foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(e => isGame(e.DeclaringType)))
            {
                var key = type.Name + "." + m.Name;
                if (!Scenes.Handlers.TryGetValue(key, out var places))
                {
                    if (!m.Name.StartsWith("On") || !m.Name.EndsWith("Click"))
                    {
                        continue;
                    }
                    var x = m.Name.Substring(2, m.Name.Length - 7);
                    if (m.GetParameters().Length == 1)
                    {
                        places = new (string, object)[] { (x + "0", 0), (x + "1", 1) };
                    }
                    else
                    {
                        places = new (string, object)[] { (x, null) };
                    }
                }
                foreach (var (path, argument) in places)
                {
                    var go = path.Length == 0 ? c.gameObject : placed(c, all, path);
                    var button = (Button)part(go, typeof(Button), false);
                    button.onClick.AddPersistentListener(c, m.Name, argument);
                }
            }
        }

        static GameObject placed(Component c, List<FieldInfo> all, string x)
        {
            foreach (var name in new[] { x + "Button", x + "Text", x })
            {
                var f = all.FirstOrDefault(e => e.Name == name);
                if (f != null && f.GetValue(c) is Component fc)
                {
                    return fc.gameObject;
                }
                if (f != null && f.GetValue(c) is GameObject fgo)
                {
                    return fgo;
                }
            }
            var parent = Scenes.HandlerParents.TryGetValue(c.GetType().Name, out var p) ? p + "/" : "";
            return At(c.gameObject, x.Contains('/') ? x : parent + x);
        }
    }
}
