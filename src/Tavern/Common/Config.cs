namespace Tavern.Common
{
    public static class Config
    {
        /// <summary>
        /// The social network the game asks for accounts.
        /// </summary>
        public static SNS Sns = SNS.Weibo;

        /// <summary>
        /// The app key the game is registered with on Weibo.
        /// </summary>
        public static string WeiboAppKey = "1234567890";
    }
}
