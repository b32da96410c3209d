using System;
using System.Collections.Generic;
using System.Linq;

namespace Tavern.Common
{
    public static class Util
    {
        /// <summary>
        /// Current time in Unix seconds.
        /// </summary>
        public static long Now
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }

        /// <summary>
        /// Shuffles the list in place and returns it; rand(n) must return 0..n-1.
        /// </summary>
        public static List<T> Shuffle<T>(List<T> list, Func<int, int> rand)
        {
            for (var i = list.Count - 1; i > 0; i--)
            {
                var j = rand.Invoke(i + 1);
                var work = list[i];
                list[i] = list[j];
                list[j] = work;
            }
            return list;
        }

        /// <summary>
        /// 0..length-1 in random order.
        /// </summary>
        public static List<int> RandList(int length, Func<int, int> rand)
        {
            return Shuffle(Enumerable.Range(0, length).ToList(), rand);
        }
    }
}
