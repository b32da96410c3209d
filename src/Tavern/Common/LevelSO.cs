/*
 * Loads the game's static tables from text assets under Resources/Level each time the asset is
 * enabled. Each line of a file is one record, and its ID is its line position. Cook, dungeon and
 * material lines are tab-separated; memory lines are space-separated, and blank memory lines are
 * skipped. The record structs read fixed column positions. Cook can also group the repeated
 * materials in its recipe.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Tavern.Common
{
    [CreateAssetMenu]
    public class LevelSO : ScriptableObject
    {
        /// <summary>
        /// All four lists are rebuilt from text in OnEnable, so any serialized contents are
        /// replaced.
        /// </summary>
        public List<Cook> Cook;
        public List<Dungeon> Dungeon;
        public List<Material> Material;
        public List<Memory> Memory;
        void OnEnable()
        {
            // cook
            this.Cook = new List<Cook>();
            var r = new StringReader(Resources.Load<TextAsset>("Level/cook").text);
            while (r.Peek() > -1)
            {
                // The global:: prefix is needed because the field names Cook, Dungeon, Material
                // and Memory hide the type names inside this class. The ID passed is Count before
                // Add, so the first line gets 0.
                this.Cook.Add(global::Tavern.Common.Cook.Parse(this.Cook.Count, r.ReadLine().Split('\t')));
            }
            // dungeon
            this.Dungeon = new List<Dungeon>();
            var r2 = new StringReader(Resources.Load<TextAsset>("Level/dungeon").text);
            while (r2.Peek() > -1)
            {
                this.Dungeon.Add(global::Tavern.Common.Dungeon.Parse(this.Dungeon.Count, r2.ReadLine().Split('\t')));
            }
            // material
            this.Material = new List<Material>();
            var r3 = new StringReader(Resources.Load<TextAsset>("Level/material").text);
            while (r3.Peek() > -1)
            {
                this.Material.Add(global::Tavern.Common.Material.Parse(this.Material.Count, r3.ReadLine().Split('\t')));
            }
            // memory
            this.Memory = new List<Memory>();
            var r4 = new StringReader(Resources.Load<TextAsset>("Level/memory").text);
            while (r4.Peek() > -1)
            {
                var line = r4.ReadLine();
                if (line.Length <= 0) // 最終行に改行が入る対応
                {
                    continue;
                }
                // Splitting on every space keeps only the first two words, so "A B C" gives Name
                // "A" and Desc "B".
                this.Memory.Add(global::Tavern.Common.Memory.Parse(this.Memory.Count, line.Split(' ')));
            }
        }
    }

    public struct Cook
    {
        /// <summary>
        /// A sentinel with ID -1 whose arrays are empty rather than null, so loops over them run
        /// zero times.
        /// </summary>
        public static Cook Empty = new Cook
        {
            ID = -1,
            Name = string.Empty,
            Desc = string.Empty,
            Material = new int[0],
            Like = new int[0],
            Dislike = new int[0],
        };
        public int ID;
        public string Name;
        public string Desc;
        public int Unlock;
        public int Power;
        public int Bonus;
        public int Fee;
        public int[] Material;
        public int[] Like;
        public int[] Dislike;
        /// <summary>
        /// Columns in order: name, description, unlock cost, power, bonus, fee, then
        /// comma-separated material IDs, liked hero IDs and disliked hero IDs. The material column
        /// is parsed unconditionally, while the like and dislike columns may be empty.
        /// </summary>
        public static Cook Parse(int id, string[] line)
        {
            return new Cook
            {
                ID = id,
                Name = line[0],
                Desc = line[1],
                Unlock = int.Parse(line[2]),
                Power = int.Parse(line[3]),
                Bonus = int.Parse(line[4]),
                Fee = int.Parse(line[5]),
                Material = line[6].Split(',').Select(int.Parse).ToArray(),
                Like = line[7].Length > 0 ? line[7].Split(',').Select(int.Parse).ToArray() : new int[0],
                Dislike = line[8].Length > 0 ? line[8].Split(',').Select(int.Parse).ToArray() : new int[0]
            };
        }

        /// <summary>
        /// Counts each material ID in the recipe and returns the pairs in order of first
        /// appearance. Example: {2,5,2} gives [(2,2),(5,1)]. Removing an ID after emitting it stops
        /// later duplicates from being emitted again.
        /// </summary>
        public List<KeyValuePair<int, int>> MaterialNum()
        {
            var r = new List<KeyValuePair<int, int>>();
            var d = new Dictionary<int, int>();
            for (var i = 0; i < this.Material.Length; i++)
            {
                if (d.ContainsKey(this.Material[i]))
                {
                    d[this.Material[i]]++;
                }
                else
                {
                    d[this.Material[i]] = 1;
                }
            }
            foreach (var k in this.Material)
            {
                if (!d.ContainsKey(k))
                {
                    continue;
                }
                r.Add(new KeyValuePair<int, int>(k, d[k]));
                d.Remove(k);
            }
            return r;
        }
    }
    public struct Dungeon
    {
        public int ID;
        public string Name;
        public int Unlock;
        public int Rate;
        public int Power;
        /// <summary>
        /// Columns: name, unlock cost, success rate and power.
        /// </summary>
        public static Dungeon Parse(int id, string[] line)
        {
            return new Dungeon
            {
                ID = id,
                Name = line[0],
                Unlock = int.Parse(line[1]),
                Rate = int.Parse(line[2]),
                Power = int.Parse(line[3]),
            };
        }
    }

    public struct Material
    {
        public int ID;
        public string Name;
        public int Price;
        /// <summary>
        /// Columns: name and price.
        /// </summary>
        public static Material Parse(int id, string[] line)
        {
            return new Material
            {
                ID = id,
                Name = line[0],
                Price = int.Parse(line[1])
            };
        }
    }

    public struct Memory
    {
        public int ID;
        public string Name;
        public string Desc;
        /// <summary>
        /// Columns: name and description.
        /// </summary>
        public static Memory Parse(int id, string[] line)
        {
            return new Memory
            {
                ID = id,
                Name = line[0],
                Desc = line[1],
            };
        }
    }
}
