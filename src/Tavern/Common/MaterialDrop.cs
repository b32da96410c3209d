using System;

namespace Tavern.Common
{
    public static class MaterialDrop
    {
        /// <summary>
        /// Materials found in each dungeon; every one is used by some recipe in Level/cook.
        /// </summary>
        static int[][] drop = new int[][]
        {
            new int[] { 0, 1, 2, 3, 4, 5 },
            new int[] { 6, 7, 8, 9, 12 },
            new int[] { 10, 11, 13, 14, 15 },
            new int[] { 16, 17, 19, 20 },
            new int[] { 17, 18, 20, 21 },
        };

        public static int Lottery(int dungeonID, Func<int, int> rand)
        {
            var list = drop[dungeonID];
            return list[rand.Invoke(list.Length)];
        }
    }
}
