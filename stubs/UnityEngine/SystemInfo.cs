// Stand-in for the Unity engine's device information (UnityEngine.SystemInfo): the device's id, a setting
// of the host (--device ID).
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier = "device";
    }
}
