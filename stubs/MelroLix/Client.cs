// Stand-in for the Twitter client library (MelroLix.Client) and the Twitter server behind it: Get runs as a
// coroutine and answers the REST calls the game makes from the small social network in stubs/data, computed
// from the request's parameters. Top-level arrays come wrapped as {"items":[...]}, as the game's Tweets and
// Users wrappers read them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Stubs;

namespace MelroLix
{
    public static class Client
    {
        public static IEnumerator Get(string APIPath, Dictionary<string, string> APIParams, TwitterCallback callback)
        {
            // The answer arrives on a later frame, as over the network.
            yield return null;
            JsonNode response;
            try
            {
                response = answer(APIPath, APIParams);
            }
            catch (Exception e) when (e is KeyNotFoundException || e is FormatException)
            {
                response = null;
            }
            if (response == null)
            {
                callback(false, "{\"errors\":[{\"code\":34,\"message\":\"Sorry, that page does not exist.\"}]}");
                yield break;
            }
            callback(true, response.ToJsonString(new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }

        static JsonNode answer(string path, Dictionary<string, string> prm)
        {
            var data = SocialNetwork.Data;
            switch (path)
            {
                case "friends/ids":
                {
                    // Pages of count ids; a cursor is the offset of its page, "-1" the first, "0" none.
                    var all = data.Friends(long.Parse(prm["user_id"]));
                    var count = prm.ContainsKey("count") ? int.Parse(prm["count"]) : 5000;
                    var offset = !prm.ContainsKey("cursor") || prm["cursor"] == "-1" ? 0 : int.Parse(prm["cursor"]);
                    var next = offset + count < all.Length ? (offset + count).ToString() : "0";
                    return new JsonObject
                    {
                        ["ids"] = new JsonArray(all.Skip(offset).Take(count).Select(e => (JsonNode)e).ToArray()),
                        ["next_cursor_str"] = next,
                    };
                }
                case "statuses/user_timeline":
                {
                    var id = long.Parse(prm["user_id"]);
                    var trim = prm.ContainsKey("trim_user") && prm["trim_user"] == "true";
                    return items(data.posts.Where(e => e.by == id).Select(e => tweet(e, trim)));
                }
                case "favorites/list":
                    return items(data.likes.Select(id => tweet(data.posts.First(e => e.id == id), false)));
                case "users/lookup":
                {
                    var users = prm["user_id"].Split(',').Select(long.Parse).Select(data.User).Where(e => e != null).ToList();
                    // As the server does, a lookup that matches nobody is an error.
                    return users.Count == 0 ? null : items(users.Select(user));
                }
                case "users/search":
                {
                    var q = prm["q"].ToLowerInvariant();
                    return items(data.users.Where(e => e.id != data.me && (e.name.ToLowerInvariant().Contains(q) || e.screen_name.Contains(q))).Select(user));
                }
                case "search/tweets":
                {
                    var count = prm.ContainsKey("count") ? int.Parse(prm["count"]) : 15;
                    return new JsonObject
                    {
                        ["statuses"] = new JsonArray(data.Search(prm["q"]).Take(count).Select(e => tweet(e, false)).ToArray()),
                    };
                }
                default:
                    return null;
            }
        }

        static JsonObject items(IEnumerable<JsonNode> list)
        {
            return new JsonObject { ["items"] = new JsonArray(list.ToArray()) };
        }

        static JsonNode user(SocialNetwork.Account a)
        {
            return new JsonObject
            {
                ["id"] = a.id,
                ["name"] = a.name,
                ["screen_name"] = a.screen_name,
                ["profile_image_url_https"] = a.Icon("normal"),
            };
        }

        static JsonNode tweet(SocialNetwork.Post p, bool trimUser)
        {
            var t = new JsonObject
            {
                ["id"] = p.id,
                ["text"] = p.text,
                ["user"] = trimUser ? new JsonObject { ["id"] = p.by } : user(SocialNetwork.Data.User(p.by)),
            };
            if (p.retweet_of != 0)
            {
                t["retweeted_status"] = tweet(SocialNetwork.Data.posts.First(e => e.id == p.retweet_of), trimUser);
            }
            return t;
        }
    }
}
