namespace Tavern.Common
{
    /// <summary>
    /// クエスト検索時のSNS指定
    /// </summary>
    public enum SNS
    {
        /// <summary>
        /// Twitter is the default value, so an unset SNS choice means Twitter.
        /// </summary>
        Twitter,
        Weibo,
        Stage
    }
}
