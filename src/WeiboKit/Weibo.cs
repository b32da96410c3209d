/*
 * Static front for Weibo login and API calls, backed by the Android plugin through IWeibo. Awake
 * needs to run before any static call: it creates the WeiboGameObject whose WeiboComponent
 * receives the plugin's replies, and it keeps the first Weibo alive across scenes. LogIn and each
 * request put their callbacks on that component before calling the plugin. The access token is
 * kept in PlayerPrefs between runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace WeiboKit
{
    public class Weibo : MonoBehaviour
    {
        static Weibo instance;
        static IWeibo weibo;
        static GameObject weiboGameObject;
        const string storeKey = "tavern_weibo_access_token";

        void Awake()
        {
            // The first Weibo becomes the singleton; later ones destroy their own GameObject, so
            // only one set of static objects is created.
            if (instance == null)
            {
                weiboGameObject = new GameObject("WeiboGameObject");
                weiboGameObject.AddComponent<WeiboComponent>();
                weibo = new AndroidWeiboImpl();

                instance = this;
                DontDestroyOnLoad(this);
            }
            else
            if (instance != this)
                Destroy(gameObject);
        }

        public static void Init(string appKey)
        {
            weibo.Init(appKey);
        }

        public static void LogIn(Action success, Action fail)
        {
            // The handlers are installed before the plugin is called, so they are in place when
            // the reply arrives; a successful login stores the token before success runs.
            weiboGameObject.GetComponent<WeiboComponent>().LoginSuccessAction = accessToken =>
            {
                PlayerPrefs.SetString(storeKey, accessToken);
                PlayerPrefs.Save();
                success();
            };
            weiboGameObject.GetComponent<WeiboComponent>().LoginFailAction = fail;
            weibo.LogIn();
        }

        public static void LogOut()
        {
            PlayerPrefs.DeleteKey(storeKey);
            PlayerPrefs.Save();
        }

        public static bool HasSession
        {
            get
            {
                // Only checks that a token is stored, not whether it is still accepted.
                return PlayerPrefs.HasKey(storeKey);
            }
        }

        /// <summary>
        /// Each call replaces the component's request handlers, so requests need to be made one at
        /// a time for replies to reach the right callbacks.
        /// </summary>
        static void request<T>(string api, Dictionary<string, string> param, Action<T> success, Action fail)
        {
            // Builds a flat JSON object of string pairs with access_token always last, which also
            // follows the trailing comma: an empty dictionary yields {"access_token":"..."}, and
            // count=5 yields {"count":"5","access_token":"..."}.
            var sb = new StringBuilder("{");
            foreach (var item in param)
            {
                sb.Append("\"");
                sb.Append(item.Key);
                sb.Append("\":\"");
                sb.Append(item.Value);
                sb.Append("\",");
            }
            sb.Append("\"access_token\":\"");
            sb.Append(PlayerPrefs.GetString(storeKey));
            sb.Append("\"}");
            weiboGameObject.GetComponent<WeiboComponent>().RequestSuccessAction = response =>
            {
                success(JsonUtility.FromJson<T>(response));
            };
            weiboGameObject.GetComponent<WeiboComponent>().RequestFailAction = response =>
            {
                // The failure text may be a bare number or JSON with error_code; if neither
                // parses, errorCode stays 0, and the ArgumentException from malformed JSON is
                // caught.
                int errorCode = 0;
                if (!int.TryParse(response, out errorCode))
                {
                    try
                    {
                        var failResponse = JsonUtility.FromJson<FailResponse>(response);
                        if (failResponse != null)
                            errorCode = failResponse.error_code;
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                // These codes drop the stored token so HasSession turns false; fail runs for every
                // failure.
                if ((21314 <= errorCode && errorCode <= 21317) || errorCode == 21327 || errorCode == 21332)
                    LogOut();
                fail();
            };
            weibo.Request(api, sb.ToString());
        }

        public static void RequestAccount(Action<AccountResponse> success, Action fail)
        {
            request<AccountResponse>("account/get_uid", new Dictionary<string, string> { }, success, fail);
        }

        public static void RequestFriendshipFriends(Dictionary<string, string> param, Action<FriendshipFriendsResponse> success, Action fail)
        {
            request<FriendshipFriendsResponse>("friendships/friends", param, success, fail);
        }

        public static void RequestSearchTopics(Dictionary<string, string> param, Action<StatusesResponse> success, Action fail)
        {
            request<StatusesResponse>("search/topics", param, success, fail);
        }
    }

    /// <summary>
    /// Field names match the JSON keys, which JsonUtility needs to fill them.
    /// </summary>
    [Serializable]
    public class AccountResponse
    {
        public long uid;
    }

    [Serializable]
    public class FriendshipFriendsResponse
    {
        public UserResponse[] users;
    }

    [Serializable]
    public class UserResponse
    {
        public long id;
        public string name;
        public string screen_name;
        public string profile_image_url;
        public string avatar_large;
    }

    [Serializable]
    public class StatusResponse
    {
        public UserResponse user;
        public string text;
    }

    [Serializable]
    public class StatusesResponse
    {
        public StatusResponse[] statuses;
    }

    [Serializable]
    public class FailResponse
    {
        public int error_code;
    }
}
