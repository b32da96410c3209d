/*
 * Internal Weibo interface for app-key initialization, login and API requests.
 */
namespace WeiboKit
{
    internal interface IWeibo
    {
        void Init(string appKey);
        void LogIn();
        void Request(string api, string param);
    }
}
