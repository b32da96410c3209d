/*
 * Defines quest states and an attack result with success, offense and defense values.
 */
namespace Tavern.Common
{
    /// <summary>
    /// クエスト状態
    /// </summary>
    public enum StoreQuestState
    {
        Yet,
        Success,
        Fail
    }

    public struct AttackResult
    {
        public bool Success;
        public int Offense;
        public int Defense;
    }
}
