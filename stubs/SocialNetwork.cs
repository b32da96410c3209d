// Stand-in data for the social networks (the Twitter and Weibo servers are not here): a small network of
// accounts, who follows whom, posts and the player's likes, read from stubs/data/social.json. The Twitter
// client and the Weibo plugin stand-ins answer their requests from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Stubs
{
    public class SocialNetwork
    {
        public class Account
        {
            public long id { get; set; }
            public string name { get; set; }
            public string screen_name { get; set; }

            public string Icon(string size)
            {
                return string.Format("https://img.example.com/{0}_{1}.png", screen_name, size);
            }
        }

        public class Post
        {
            public long id { get; set; }
            public long by { get; set; }
            public string text { get; set; }
            public long retweet_of { get; set; }
        }

        public long me { get; set; }
        public List<Account> users { get; set; }
        public Dictionary<long, long[]> follows { get; set; }
        public List<Post> posts { get; set; }
        public List<long> likes { get; set; }

        public static string FilePath = Path.Combine(AppContext.BaseDirectory, "data", "social.json");

        static SocialNetwork loaded;

        public static SocialNetwork Data
        {
            get
            {
                if (loaded == null)
                {
                    loaded = JsonSerializer.Deserialize<SocialNetwork>(File.ReadAllText(FilePath));
                }
                return loaded;
            }
        }

        public Account User(long id)
        {
            return users.FirstOrDefault(e => e.id == id);
        }

        public long[] Friends(long id)
        {
            return follows.TryGetValue(id, out var list) ? list : new long[0];
        }

        public IEnumerable<Post> Search(string query)
        {
            return posts.Where(e => e.text.Contains(query));
        }
    }
}
