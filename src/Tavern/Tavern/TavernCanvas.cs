/*
 * Drives the tavern screen. On Awake it fades a black overlay out, first showing the current day
 * when Store.CheckStep() is true, and then either opens the review prompt or initializes local
 * notifications. Update counts down to Store.StepAt plus one hour and loads the loading scene once
 * that time passes. Focus changes reschedule a reminder for that same moment.
 */
using DG.Tweening;
using Tavern.Common;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Tavern.Quest;


namespace Tavern.Tavern {
public class TavernCanvas : MonoBehaviour {
  public Text TimeText;
  public GameObject ReviewGO;
  public Image SmokeImage;
  public Text TurnText;
  public Image SNSButtonImage;
  public VerticalLayoutGroup UILayoutGroup;
  public StoreSO Store;
  public BackKeySO BackStack;
  private void Awake(){
    SmokeImage.gameObject.SetActive (true);
    SmokeImage.color = Color.black;
    var seq = DOTween.Sequence ();
    if (Store.CheckStep()) {
      TurnText.gameObject.SetActive (true);
      TurnText.text = string.Format ("第{0}天", Store.Turn);
      if(Store.Turn != 1) AdManager.InstanceUnityAds.onSetEvent("finshHelp");
      AdManager.InstanceUnityAds.onSetEvent(Store.Turn.ToString() + "day");
      // The day label stays for one second before the fade starts; the null check covers the label
      // being destroyed before the callback runs.
      seq.AppendInterval (1).AppendCallback (() => {
        if(TurnText != null) TurnText.gameObject.SetActive (false);
      });
    }

    seq.Append (SmokeImage.DOFade (0, 1).SetEase (Ease.Linear))
       .AppendCallback (() => {
      SmokeImage.gameObject.SetActive (false);
      TurnText.gameObject.SetActive (false);
      // The prompt appears on a pass where Review is false, after ReviewDone is called; on that
      // pass notifications are not initialized, so OnApplicationFocus returns early.
      if(!Store.Review) {
              Store.ReviewDone();
              ReviewGO.SetActive(true);
              ReviewGO.transform.Find("frame/emo").GetComponent<EmoImage>().Star();
      } else {
        UniLocalNotification.Initialize();
      }
    });
  }

  private void Start(){
    if (Config.Sns == SNS.Weibo) {
      SNSButtonImage.sprite = Resources.Load<Sprite>("Icon/weibo");
    }
  }

    private void Update(){
      // to next scene
      var left = Store.StepAt + 3600 - Util.Now;
      if (left < 0) {
              BackStack.Clear ();
              SceneManager.LoadScene ("loading");
              return;
      }

      // Times are in seconds: with 3725 left, 3725 / 3600 gives 1 hour, the remainder 125 gives 2
      // minutes and 5 seconds, and the label reads 01:02:05.
      var h = left / 3600;
      left = left % 3600;
      var m = left / 60;
      var s = left % 60;
      this.TimeText.text = string.Format ("{0:00}:{1:00}:{2:00}", 
        h, 
        m, 
        s
      );
    }

    private void OnApplicationFocus(bool hasFocus) {
    if (!UniLocalNotification.IsInitialized || !UniLocalNotification.IsLocalNotificationPermitted()) {
      return;
    }

    // Pending notifications are cancelled on every focus change, so this method leaves at most one
    // of its reminders registered at a time.
    UniLocalNotification.CancelAll ();

    if (!hasFocus) {
      string message = "酒吧內来了新勇者";
      long at = Store.StepAt + 3600 - Util.Now;
      UniLocalNotification.Register ((int)at, message, "勇者27");
    } else if (Store.CanStep) {
      SceneManager.LoadScene ("loading");
    }
  }

  private void setPadding(float bannerHeight) {
    // The safe area's origin is the bottom left, so its y is the bottom inset. Bottom padding is
    // that inset plus the banner height, floored at zero, with both converted from screen pixels to
    // canvas units.
    var safeBottom = Screen.safeArea.y;
    var totalBottomPadding = safeBottom + Mathf.Max (bannerHeight, 0);
    UILayoutGroup.padding = new RectOffset (
      UILayoutGroup.padding.left,
      UILayoutGroup.padding.right,
      Mathf.FloorToInt ((Screen.height - Screen.safeArea.yMax) / TavernCanvasScaler.ScaleFactor),
      Mathf.FloorToInt (totalBottomPadding / TavernCanvasScaler.ScaleFactor)
    );

    SwallowImage.BottomPadding = UILayoutGroup.padding.bottom;
  }

  public void Review () {
    Application.OpenURL ("market://details?id=" + Application.identifier);
    ReviewGO.SetActive (false);
  }
}
}
