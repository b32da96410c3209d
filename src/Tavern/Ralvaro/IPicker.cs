using System;
using UnityEngine;

namespace Tavern.Ralvaro
{
    /// <summary>
    /// 各SNSのリクエストを処理するクラス
    /// </summary>
    public interface IPicker
    {
        /// <summary>
        /// クリックされた際のクエスト選出処理
        /// </summary>
        void Calc(MonoBehaviour owner, long[] famous, long[] seed, Action<SNSUser[]> callback);

        /// <summary>
        /// 指定したクエリによるユーザー取得処理
        /// </summary>
        void Search(MonoBehaviour owner, string query, Action<SNSUser[]> callback);

        /// <summary>
        /// 指定したクエリによる投稿取得処理
        /// </summary>
        void SearchPost(MonoBehaviour owner, string query, Action<SNSPost[]> callback);
    }
}
