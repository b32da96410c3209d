// Stand-in for the Weibo SDK's Android Java plugin and the Weibo server behind it (neither is here). The game
// calls it through AndroidJavaClass; it answers on a later frame by the engine's messages to "WeiboGameObject",
// as the SDK does. A login needs init with an app key and hands out a token, kept in a file beside the
// preferences file; a request carrying a token it did not issue fails with the expired-token code. Requests
// are answered from the small social network in stubs/data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Stubs;
using UnityEngine;
using WeiboKit;

namespace weibokit.android
{
    public static class WeiboPlugin
    {
        static string appKey;

        static string tokenFile
        {
            get { return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(PlayerPrefs.FilePath)), "weibo-tokens.txt"); }
        }

        public static void init(string key)
        {
            appKey = key;
        }

        public static void login()
        {
            if (string.IsNullOrEmpty(appKey))
            {
                send("LoginFail", string.Empty);
                return;
            }
            var token = Guid.NewGuid().ToString("N");
            File.AppendAllLines(tokenFile, new[] { token });
            send("LoginSuccess", token);
        }

        public static void request(string api, string param)
        {
            Dictionary<string, string> prm;
            try
            {
                prm = JsonSerializer.Deserialize<Dictionary<string, string>>(param);
            }
            catch (JsonException)
            {
                fail(10008, "param error");
                return;
            }
            if (!prm.TryGetValue("access_token", out var token) || !File.Exists(tokenFile) || !File.ReadAllLines(tokenFile).Contains(token))
            {
                fail(21327, "expired_token");
                return;
            }
            var response = answer(api, prm);
            if (response == null)
            {
                fail(20003, "user does not exists");
                return;
            }
            send("RequestSuccess", response.ToJsonString(new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }

        static JsonNode answer(string api, Dictionary<string, string> prm)
        {
            var data = SocialNetwork.Data;
            switch (api)
            {
                case "account/get_uid":
                    return new JsonObject { ["uid"] = data.me };
                case "friendships/friends":
                {
                    var uid = long.Parse(prm["uid"]);
                    if (data.User(uid) == null)
                    {
                        return null;
                    }
                    return new JsonObject { ["users"] = new JsonArray(data.Friends(uid).Select(data.User).Where(e => e != null).Select(user).ToArray()) };
                }
                case "search/topics":
                {
                    var statuses = data.Search(Uri.UnescapeDataString(prm["q"])).Select(e => (JsonNode)new JsonObject
                    {
                        ["user"] = user(data.User(e.by)),
                        ["text"] = e.text,
                    });
                    return new JsonObject { ["statuses"] = new JsonArray(statuses.ToArray()) };
                }
                default:
                    return null;
            }
        }

        static JsonNode user(SocialNetwork.Account a)
        {
            return new JsonObject
            {
                ["id"] = a.id,
                ["name"] = a.name,
                ["screen_name"] = a.screen_name,
                ["profile_image_url"] = a.Icon("small"),
                ["avatar_large"] = a.Icon("large"),
            };
        }

        static void fail(int code, string error)
        {
            send("RequestFail", new JsonObject { ["error"] = error, ["error_code"] = code }.ToJsonString());
        }

        static void send(string message, string value)
        {
            var go = GameObject.Find("WeiboGameObject");
            go.GetComponent<WeiboComponent>().StartCoroutine(deliver(go, message, value));
        }

        static IEnumerator deliver(GameObject go, string message, string value)
        {
            // The answer arrives on a later frame, as from the SDK.
            yield return null;
            go.SendMessage(message, value);
        }
    }
}
