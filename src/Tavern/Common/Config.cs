namespace Tavern.Common
{
    public static class Config
    {
        /// <summary>
        /// The social network the game asks for accounts.
        /// </summary>
        public static SNS Sns = SNS.Weibo;
    }
}
