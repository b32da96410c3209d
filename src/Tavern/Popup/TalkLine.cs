using System;
using UnityEngine;

namespace Tavern.Popup
{
    /// <summary>
    /// A dialogue line that may advance in steps; Step takes the current index and returns the
    /// next.
    /// </summary>
    public interface ITalkLine
    {
        /// <summary>
        /// セリフの種類
        /// </summary>
        TalkLineType Type { get; }

        /// <summary>
        /// セリフのテキスト
        /// </summary>
        string Text { get; }

        /// <summary>
        /// セリフを喋るキャラクターのID
        /// </summary>
        int HeroID { get; }

        /// <summary>
        /// 相手キャラクターのIDとなるSNSユーザー
        /// </summary>
        string RivalID { get; }

        /// <summary>
        /// 進捗が存在するか
        /// </summary>
        bool CanStep { get; }

        /// <summary>
        /// 進捗する
        /// </summary>
        /// <returns>進捗後のインデックス</returns>
        int Step(int now);

        /// <summary>
        /// 変更箇所のタグ
        /// </summary>
        TagAt[] TagAt { get; }
    }

    /// <summary>
    /// Holds character positions of the opening and closing tag brackets for one changed span in
    /// the text.
    /// </summary>
    public struct TagAt
    {
        public int OpenLT;
        public int OpenGT;
        public int CloseLT;
        public int CloseGT;
    }

    /// <summary>
    /// セリフの種類
    /// </summary>
    public enum TalkLineType
    {
        /// <summary>
        /// Default is the zero value, so an unset line type is Default.
        /// </summary>
        Default,
        Advice,
        Quest,
        Finish,
    }
}
