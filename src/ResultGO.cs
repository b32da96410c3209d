/*
 * Shows the result popup after an adventure stage or a confession: it picks a message from Success
 * and Story, puts the two heroes' names into it, colors the heart row, then scales the popup in
 * and blinks the heart for the current stage. ChiefID, BuddyID, Success, Story and Store must be
 * set before Start runs, since Start reads them once. OnClick runs Callback and then asks
 * AdManager to show an ad and hide the banner.
 */
using Tavern.Popup;
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Tavern.Common;

public class ResultGO : MonoBehaviour {
    // set this
    public int ChiefID;
    public int BuddyID;
    public bool Success;
    public int Story;

    // UI
    public Text   TitleText;
    public Text   BodyText;
    public HeroIcon Chief;
    public HeroIcon      Buddy;
    public Image[] HeartImage;
    public Image MemoryImage;
    public Text   MemoryText;
    public StoreSO Store;
    /// <summary>
    /// Defaults to an empty action so OnClick can invoke it without a null check.
    /// </summary>
    public Action Callback = new Action(()=>{});

    void Start() {
        Chief.HeroID = ChiefID;
        Buddy.HeroID = BuddyID;
        string message = string.Empty;
        // Stages 1 to 4 use a fixed message at index Story-1, e.g. Story 3 with Success false
        // gives the third fail message; stage 5 and above picks at random from the two-entry love
        // or dead list.
        if (Story < 5) {
            message = (Success ? successMessage : failMessage)[Story-1];
            TitleText.text = Success ? "冒险成功" : "冒险失败";
        } else {
            var list = Success ? loveMessage : deadMessage;
            message = list[UnityEngine.Random.Range(0, list.Length)];
            TitleText.text = Success ? "表白成功" : "表白失败";
            if (!Success) {
                // A failed confession sets Story to 0, so the loop below grays every heart and no
                // blink is queued.
                Story = 0;
            }
        }
        // The "chief" and "buddy" placeholders become hero names wrapped in Talk's color tags.
        message = message.Replace("chief", Talk.NameOpenTag + Store.HeroName(ChiefID) + Talk.NameCloseTag);
        message = message.Replace("buddy", Talk.NameOpenTag + Store.HeroName(BuddyID) + Talk.NameCloseTag);
        BodyText.text = message;
        for(int i=0; i<HeartImage.Length; i++) {
            // Hearts with index up to Story-1 turn white and the rest gray; e.g. Story 2 lights
            // hearts 0 and 1.
            if (i <= Story-1) {
                HeartImage[i].color = Color.white;
            } else {
                HeartImage[i].color = Color.gray;
            }
        }
        // Starting at zero scale lets the popup grow to full size over 0.2 s; Append runs the
        // heart blink only after that growth ends.
        transform.localScale = Vector3.zero;
        Sequence seq = DOTween.Sequence()
            .Append( transform.DOScale(Vector3.one, 0.2f) );
        if (Story > 0) {
            seq.Append( blink(Story-1) );
        }
    }

    static string[] successMessage = new string[] {
        "chief和buddy的冒险自此开始！",
        "chief和buddy似乎很合拍",
        "chief似乎很在意buddy",
        "chief和buddy意识到对方的重要",
    };

    static string[] failMessage = new string[] {
        "chief和buddy之间气氛有些微妙",
        "chief和buddy之间气氛有些险恶",
        "chief和buddy似乎不太合拍",
        "chief和buddy的关系冷淡",
    };
    static string[] loveMessage = new string[] {
        "chief和buddy共赴幸福，可喜可贺",
        "谢谢带给我们感动的chief，还有buddy"
    };

    static string[] deadMessage = new string[] {
        "就这样，chief和buddy的关系宣告终结",
        "chief再也没有见过buddy",
    };

    public void OnClick() {
        Callback();
        AdManager.InstanceUnityAds.ShowAd(AdManager.AdType.insert, 45);
        AdManager.InstanceUnityAds.HideBanner();
    }

    /// <summary>
    /// Toggles the heart at idx gray then white with 0.2 s pauses, looped three times, so it ends
    /// white after about 1.2 s.
    /// </summary>
    Sequence blink(int idx) {
        return DOTween.Sequence()
            .AppendInterval(0.2f)
            .AppendCallback(()=>HeartImage[idx].color = Color.gray)
            .AppendInterval(0.2f)
            .AppendCallback(()=>HeartImage[idx].color = Color.white)
            .SetLoops(3);
    }
}
