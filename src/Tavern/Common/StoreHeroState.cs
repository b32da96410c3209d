/*
 * Enumerates four hero states: Lock, Attend, Absent and Dead.
 */
namespace Tavern.Common
{
    public enum StoreHeroState
    {
        Lock,
        Attend,
        Absent,
        Dead
    }
}
