// Stand-in for the ad and analytics service (its Android plugin and servers are not here): each call is
// printed, and no ad plays, so the movie scene finishes at once.
using UnityEngine;

public class AdManager
{
    public enum AdType
    {
        banner,
        insert,
        video
    }

    public static AdManager InstanceUnityAds = new AdManager();

    /// <summary>
    /// The plugin's state: "1" while an ad plays.
    /// </summary>
    public static string andString = "0";

    public void ShowAd(AdType type, int rate)
    {
        Engine.Out.WriteLine(string.Format("ad {0} {1}", type, rate));
    }

    public void ShowBanner()
    {
        Engine.Out.WriteLine("ad banner shown");
    }

    public void HideBanner()
    {
        Engine.Out.WriteLine("ad banner hidden");
    }

    public void onSetEvent(string name)
    {
        Engine.Out.WriteLine("event " + name);
    }
}
