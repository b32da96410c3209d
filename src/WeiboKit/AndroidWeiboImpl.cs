namespace WeiboKit
{
    /// <summary>
    /// Weibo.Awake installs this as the IWeibo behind every static Weibo call.
    /// </summary>
    public class AndroidWeiboImpl : IWeibo
    {
        public void Init(string appKey)
        {
        }

        public void LogIn()
        {
        }

        public void Request(string api, string param)
        {
        }
    }
}
