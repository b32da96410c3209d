/*
 * Runs the settings screen: a Weibo session toggle, three sub-pages (messages, coupon entry,
 * credits) that slide over a main button page, and debug actions that change the saved StoreSO and
 * reload a scene. Each sub-page opener pushes its matching close method onto BackStack, and that
 * close method pops it. The debug actions that reload a scene clear BackStack first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using WeiboKit;
using Tavern.Common;

#pragma warning disable 649

namespace Tavern.Tavern
{
    public class ConfigGO : MonoBehaviour
    {
        // SNS
        public Text SNSText;
        public Button[] DebugButtons;
        public InputField CouponInput;
        public Button SendButton;
        public Text CouponText;

        public RectTransform ButtonsPage;
        public RectTransform MessagePage;
        public RectTransform CouponPage;
        public RectTransform CreditPage;

        public StoreSO Store;
        public BackKeySO BackStack;
        public CommonAudioSource Audio;

        /// <summary>
        /// Starts as an empty action so OnDebugCouponClick can call it even when no other code has
        /// assigned one.
        /// </summary>
        public Action CouponCallback = () => { };

        private void Start()
        {
            // When Config.Sns is Stage, the Weibo code is skipped and SNSText keeps the text it
            // already has.
            if (Config.Sns == SNS.Stage)
            {
                return;
            }
            if (Weibo.HasSession)
            {
                SNSText.text = "weibo登出"; 
            }
            else
            {
                SNSText.text = "登陆weibo";
            }
        }

        public void OnSNSClick()
        {
            if (Config.Sns == SNS.Stage)
            {
                return;
            }
            if (Weibo.HasSession)
            {
                Weibo.LogOut();
                SNSText.text = "登陆weibo";
            }
            else
            {
                // Login is asynchronous, so the label changes only in the success callback. The
                // empty failure callback leaves the login text. The OK sound plays at once either
                // way.
                Weibo.LogIn(() =>
                {
                    SNSText.text = "weibo登出";
                }, () => { });
            }
            Audio.PlayOK();
        }

        public void OnMessageClick()
        {
            // Each slide is 0.2 s and linear. For example, with ButtonsPage 720 wide, it moves
            // from 0 to -720 while the sub-page is placed at 720 and moved to 0.
            ButtonsPage.DOAnchorPosX(-ButtonsPage.rect.width, .2f).SetEase(Ease.Linear);
            MessagePage.gameObject.SetActive(true);
            MessagePage.anchoredPosition = new Vector2(MessagePage.rect.width, 0f);
            MessagePage.DOAnchorPosX(0f, .2f).SetEase(Ease.Linear);
            Audio.PlayOK();
            BackStack.Push(OnMessageBackClick);
        }

        public void OnMessageBackClick()
        {
            ButtonsPage.DOAnchorPosX(0f, .2f).SetEase(Ease.Linear);
            MessagePage.DOAnchorPosX(MessagePage.rect.width, .2f).SetEase(Ease.Linear);
            Audio.PlayNG();
            BackStack.Pop();
        }

        public void OnCouponClick()
        {
            ButtonsPage.DOAnchorPosX(-ButtonsPage.rect.width, .2f).SetEase(Ease.Linear);
            CouponPage.gameObject.SetActive(true);
            CouponPage.anchoredPosition = new Vector2(CouponPage.rect.width, 0f);
            CouponPage.DOAnchorPosX(0f, .2f).SetEase(Ease.Linear);
            CouponText.text = string.Empty;
            Audio.PlayOK();
            BackStack.Push(OnCouponBackClick);
        }

        public void OnCouponSendClick()
        {
            // An empty field only gets a prompt and a beep.
            if (CouponInput.text.Length == 0)
            {
                CouponText.text = "请输入序列码";
                Audio.PlayBeep();
                return;
            }
            // Only the exact, case-sensitive text freebeer is known. Store.BeerCoupon records its
            // use, so a second entry shows the already-used message instead of granting it again.
            // This path does not clear the field.
            if (CouponInput.text.Equals("freebeer"))
            {
                if (Store.BeerCoupon)
                {
                    CouponText.text = "这张序列码已使用过";
                    Audio.PlayBeep();
                }
                else
                {
                    Store.SetBeerCoupon();
                    CouponText.text = "1杯免费啤酒！";
                    Audio.PlayUnlock();
                }
                return;
            }
            // Any other text shows the error message, hides and disables SendButton, and empties
            // the field.
            CouponText.text = "错误的序列码";
            SendButton.interactable = false;
            SendButton.gameObject.SetActive(false);
            CouponInput.text = string.Empty;
            Audio.PlayOK();
        }

        public void OnCouponBackClick()
        {
            ButtonsPage.DOAnchorPosX(0f, .2f).SetEase(Ease.Linear);
            CouponPage.DOAnchorPosX(CouponPage.rect.width, .2f).SetEase(Ease.Linear);
            Audio.PlayNG();
            BackStack.Pop();
        }

        public void OnCreditClick()
        {
            ButtonsPage.DOAnchorPosX(-ButtonsPage.rect.width, .2f).SetEase(Ease.Linear);
            CreditPage.gameObject.SetActive(true);
            CreditPage.anchoredPosition = new Vector2(CreditPage.rect.width, 0f);
            CreditPage.DOAnchorPosX(0f, .2f).SetEase(Ease.Linear);
            Audio.PlayOK();
            BackStack.Push(OnCreditBackClick);
        }

        public void OnCreditItemClick(string url)
        {
            Application.OpenURL(url);
        }

        public void OnCreditBackClick()
        {
            ButtonsPage.DOAnchorPosX(0f, .2f).SetEase(Ease.Linear);
            CreditPage.DOAnchorPosX(CreditPage.rect.width, .2f).SetEase(Ease.Linear);
            Audio.PlayNG();
            BackStack.Pop();
        }

        public void OnStepClick()
        {
            Store.ForceStep();
            // BackStack is cleared before the reload so no close action from this screen stays on
            // it.
            BackStack.Clear();
            SceneManager.LoadScene("tavern");
        }

        public void OnMoneyClick()
        {
            Store.AddMoney(10000);
            Store.Save();
            Audio.PlayOK();
        }

        public void OnResetClick(int skipTutorial)
        {
            Store.Reset();
            // Any value above 0 calls StepTutorial until TutorialDone, so the fresh save skips the
            // tutorial. A value of 0 or less keeps the tutorial.
            if (skipTutorial > 0)
            {
                while (!Store.TutorialDone)
                {
                    Store.StepTutorial();
                }
            }
            Store.Save();
            BackStack.Clear();
            // The loading scene's LoadingCanvas then sends the player to the tutorial or the
            // tavern depending on TutorialDone.
            SceneManager.LoadScene("loading");
        }

        public void OnDebugCouponClick(int reset)
        {
            // A reset of 0 sets the ad coupon time to 0, and any other value stamps it with
            // Util.Now. CouponCallback then lets its assigner react.
            Store.SetAdCoupon(reset == 0 ? 0 : Util.Now);
            CouponCallback();
            Audio.PlayOK();
        }
    }
}
