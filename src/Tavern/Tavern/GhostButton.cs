/*
 * Picks the ghost's role once in Start from the turn, quest state and hero states, then either
 * hides the ghost or shows a tap bubble. A tap on the ghost or its bubble focuses the map on it
 * and plays the matching dialog through PopupPanel. Answer 1 then loads the movie scene or opens
 * the absent-hero list, whose items load the movie for one hero via MovieCanvas.ForceHeroID.
 * Declining or closing the list restores the bubble and unfocuses the map.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Tavern.Common;
using Tavern.Popup;

#pragma warning disable 649

namespace Tavern.Tavern
{
    /// <summary>
    /// Ghost helper. The red ghost (ghostID 0) offers a video on odd turns while a quest is active.
    /// The yellow ghost (ghostID 1) offers to bring back an absent hero while the quest is not yet done.
    /// Otherwise the ghost is hidden.
    /// </summary>
    public class GhostButton : MonoBehaviour
    {
        public MapScroll MapScroll;
        public PopupPanel PopupPanel;
        public GameObject AbsentGO;
        public Transform AbsentListTransform;
        public StoreSO Store;
        public GameObject EmoPrefab;
        public GameObject ListItemPrefab;
        public CommonAudioSource Audio;

        private GameObject emoGO;
        /// <summary>
        /// Set to 0 or 1 in Start and read by OnClick to pick the dialog and the follow-up.
        /// </summary>
        private int ghostID;

        /// <summary>
        /// Both arrays share one layout and differ only in text, so a single DoneCallback handles
        /// either ghost by answer number.
        /// </summary>
        private string[] scriptRed = {
            "嗨，我是格斯特！　可以加速时间流逝哦！",
            "好想赶快去冒险啊……你也这样想过吧？",
            "这种时候就轮到我出场啦！",
            "看过CM动画之后，就可以出发去下一次冒险啦",
            "fork", "不看", "看", "branch0",
            "这样啊，那下次再见吧",
            "branch1", "OK！　交给我吧！"
        };
        private string[] scriptYellow = {
            "嗨，我是格斯特！　可以带人过来哦！",
            "今天那个人没来呢……你也这样想过吧？",
            "这种时候就轮到我出场啦！",
            "看过CM动画之后，我就帮你把不在的人带过来哦",
            "fork", "不看", "看", "branch0",
            "这样啊，那下次再见吧",
            "branch1", "带谁来呢？"
        };

        private void Start()
        {
            // The cases exclude each other by quest state. Red needs an odd turn (Turn 3, say) and
            // Quest other than Yet. Yellow needs Yet and at least one absent hero. Any other
            // combination hides the ghost.
            if (Store.Turn % 2 == 1 && Store.Quest != StoreQuestState.Yet)
            {
                ghostID = 0;
                GetComponent<Image>().sprite = Resources.Load<Sprite>("Icon/ghost_red");
                showEmo();
            }
            else
            {
                if (Store.Quest == StoreQuestState.Yet && Store.Hero.Any(e => e.State == StoreHeroState.Absent))
                {
                    ghostID = 1;
                    GetComponent<Image>().sprite = Resources.Load<Sprite>("Icon/ghost_yellow");
                    // リスト表示
                    for (var i = 0; i < Store.Hero.Length; i++)
                    {
                        var hero = Store.Hero[i];
                        if (hero.State != StoreHeroState.Absent)continue;
                        var obj = Instantiate(ListItemPrefab, AbsentListTransform);
                        var li = obj.GetComponent<ListItemButton>();
                        // The sprite sheet is loaded by hero index, and its second sprite becomes
                        // the list icon.
                        li.IconImage.sprite = Resources.LoadAll<Sprite>(string.Format("Hero/{0}", i))[1];
                        li.BodyText.text = hero.Name;
                        li.DescText.text = string.Empty;
                        // The per-iteration copy gives each listener its own index. Capturing i
                        // directly would leave every button with the loop's final value.
                        var heroID = i;
                        obj.GetComponent<Button>().onClick.AddListener(() =>
                        {
                            MovieCanvas.ForceHeroID = heroID;
                            SceneManager.LoadScene("movie");
                        });
                    }
                    showEmo();
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
        }

        public void OnClick()
        {
            MapScroll.Focus(GetComponent<Image>().rectTransform);
            // The callback is replaced on every tap so the popup result reaches this ghost's
            // handling.
            PopupPanel.DoneCallback = result =>
            {
                if (result.Answer == 1)
                {
                    if (ghostID == 0)
                    {
                        // The red ghost sets ForceHeroID to -1, where the list items set a hero
                        // index.
                        MovieCanvas.ForceHeroID = -1;
                        SceneManager.LoadScene("movie");
                    }
                    else
                    {
                        AbsentGO.SetActive(true);
                    }
                }
                else
                {
                    showEmo();
                    MapScroll.Unfocus();
                }
            };
            PopupPanel.ShowPopup(ghostID == 0 ? scriptRed : scriptYellow);
            // The bubble is removed while the dialog runs. Every exit path calls showEmo to create
            // a new one.
            Destroy(emoGO);
            Audio.PlayOK();
        }

        public void OnAbsentCloseClick()
        {
            AbsentGO.SetActive(false);
            showEmo();
            MapScroll.Unfocus();
        }

        private void showEmo()
        {
            // The bubble is a sibling under the same parent, raised by half the ghost's height.
            // Tapping it calls OnClick.
            emoGO = Instantiate(EmoPrefab, transform.parent);
            emoGO.GetComponent<EmoImage>().Dot();
            emoGO.GetComponent<EmoImage>().Callback = OnClick;
            var rt = GetComponent<RectTransform>();
            var pos = rt.localPosition;
            pos.y += rt.rect.height / 2f;
            emoGO.GetComponent<RectTransform>().localPosition = pos;
        }
    }
}
