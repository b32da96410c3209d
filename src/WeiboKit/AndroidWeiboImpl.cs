using UnityEngine;

namespace WeiboKit
{
    /// <summary>
    /// Weibo.Awake installs this as the IWeibo behind every static Weibo call. The SDK's Java
    /// plugin answers each call through the WeiboGameObject messages.
    /// </summary>
    public class AndroidWeiboImpl : IWeibo
    {
        const string pluginClass = "weibokit.android.WeiboPlugin";

        public void Init(string appKey)
        {
            new AndroidJavaClass(pluginClass).CallStatic("init", appKey);
        }

        public void LogIn()
        {
            new AndroidJavaClass(pluginClass).CallStatic("login");
        }

        public void Request(string api, string param)
        {
            new AndroidJavaClass(pluginClass).CallStatic("request", api, param);
        }
    }
}
