/*
 * Drives a dialogue popup. Update types the current talk line out at a fixed rate and skips tag
 * spans, then shows the answer buttons, the quest panel or a blinking prompt and sets wait. Next
 * and OnClickAnswer then advance the talk. While the quest panel is shown, its rows open lists on
 * a second page that slides in from the right, and pageBack slides it back out. The chosen buddy,
 * dungeon and cook build up in the shared result struct, where -1 means nothing is chosen, and
 * reloadQuest redraws the quest rows from it. Until SetScript loads lines, Update does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Tavern.Common;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Tavern.Popup
{
    public class PopupImage : MonoBehaviour
    {
        /// <summary>
        /// Typing rate in characters per second; at 20, half a second after startAt shows ceil(10)
        /// = 10 characters.
        /// </summary>
        static int speed = 20;

        /// <summary>
        /// Returned by value from Next, so callers get a snapshot; Buddy, Dungeon and Cook hold
        /// list indices, or -1 when nothing is chosen, and Answer holds the last answer index
        /// passed to OnClickAnswer.
        /// </summary>
        public struct Result
        {
            public bool Done;
            public int Answer;
            public int Buddy;
            public int Dungeon;
            public int Cook;
        }

        /// <summary>
        /// Gives the arrow's local x for a line's hero and rival ids; by default the arrow sits at
        /// 0.
        /// </summary>
        public Func<int, string, float> ArrowX = (heroID, rivalID) => 0f;
        public Dictionary<string, string> RivalName = new Dictionary<string, string>();
        public Dictionary<string, string> RivalIcon = new Dictionary<string, string>();
        /// <summary>
        /// Called with the line and its talk index whenever a DefaultTalkLine starts, from
        /// SetScript or Next.
        /// </summary>
        public Action<DefaultTalkLine, int> LineStartCallback = (line, idx) => { };
        public Action LineDoneCallback = () => { };

        public RectTransform Page1, Page2;
        public Text MessageText;
        public Image PromptImage;
        public ScrollRect QuestScroll;
        public RectTransform QuestContent;
        public Button Answer1Button;
        public Text Answer1Text;
        public Button Answer2Button;
        public Text Answer2Text;
        public RectTransform ListContent;
        public Image ArrowImage;

        public GameObject video;
        public GameObject QuestButtonPrefab;
        public GameObject QuestBuddyButtonPrefab;
        public GameObject QuestDungeonButtonPrefab;
        public GameObject QuestCookButtonPrefab;
        public GameObject ListBuddyButtonPrefab;
        public GameObject ListItemButtonPrefab;
        public GameObject ListCookButtonPrefab;
        public GameObject ListBackButtonPrefab;
        public GameObject ListHelpPrefab;

        public StoreSO Store;
        public LevelSO LevelSO;
        public CommonAudioSource Audio;

        /// <summary>
        /// Time origin for typing; it moves back when tag spans are skipped, and Next sets it to 0
        /// to finish a line at once.
        /// </summary>
        float startAt;
        /// <summary>
        /// True once the current line is fully shown; it stops Update from typing and lets Next
        /// step to the following line.
        /// </summary>
        bool wait;
        Result result;
        Talk talk = new Talk();
        /// <summary>
        /// Quest panel rows in the order buddy, dungeon, cook; OnClickAnswer shakes indices 0 and
        /// 1.
        /// </summary>
        List<GameObject> questItems = new List<GameObject>();
        /// <summary>
        /// Rows of the sliding list page; pageBack destroys them after its slide ends.
        /// </summary>
        List<GameObject> listItems = new List<GameObject>();

        void Start()
        {
            video.SetActive(false);
            // All choices start at -1, the unchosen marker that reloadQuest and OnClickAnswer
            // test.
            result = new Result { Done = false, Answer = -1, Buddy = -1, Dungeon = -1, Cook = -1 };

            StartCoroutine(setPage());

            MessageText.text = String.Empty;
            // The fade loops forever as a yoyo; later code only toggles the image active to show
            // or hide the blinking prompt.
            PromptImage.DOFade(0f, 0.5f).SetEase(Ease.InSine).SetLoops(-1, LoopType.Yoyo);
            PromptImage.gameObject.SetActive(false);
            QuestScroll.gameObject.SetActive(false);
            Answer1Button.gameObject.SetActive(false);
            Answer2Button.gameObject.SetActive(false);
        }

        /// <summary>
        /// Waits one frame so Page2's rect has its laid-out width, then parks Page2 one width to
        /// the right; the list openers slide both pages left by their widths, and pageBack slides
        /// them right again.
        /// </summary>
        IEnumerator setPage()
        {
            yield return null;

            Page2.localPosition += new Vector3(Page2.rect.width, 0, 0);
        }

        void Update()
        {
            if (wait)
            {
                return;
            }

            if (talk.Lines == null)
            {
                return;
            }

            // Elapsed time times speed, rounded up: 0.26 s at 20 per second gives 5.2, so 6
            // characters show.
            var speedWork = (Time.time - startAt) * speed;
            var letter = Mathf.CeilToInt(speedWork);
            if (letter < talk.Line.Text.Length)
            {
                // Closing-tag slice, appended after the visible prefix while the cursor is past an
                // opening tag but not yet past its closing one.
                var gs = string.Empty;
                foreach (var tag in talk.Line.TagAt)
                {
                    // Cursor inside an opening tag: jump past it and move startAt back by the tag
                    // length over speed, so the jump holds on the next frame and tags take no
                    // typing time; a 7-character tag moves startAt 0.35 s earlier.
                    if (tag.OpenLT <= letter && letter <= tag.OpenGT)
                    {
                        letter = tag.OpenGT + 1;
                        gs = talk.Line.Text.Substring(tag.CloseLT, tag.CloseGT - tag.CloseLT);
                        startAt -= 1f * (tag.OpenGT - tag.OpenLT + 1) / speed;
                        continue;
                    }
                    if (tag.OpenGT < letter && letter < tag.CloseLT)
                    {
                        gs = talk.Line.Text.Substring(tag.CloseLT, tag.CloseGT - tag.CloseLT);
                        continue;
                    }
                    // Cursor inside a closing tag: skip it the same way; this branch leaves gs as
                    // it is, and the prefix now reaches past the closing tag.
                    if (tag.CloseLT <= letter && letter <= tag.CloseGT)
                    {
                        letter = tag.CloseGT + 1;
                        startAt -= 1f * (tag.CloseGT - tag.CloseLT + 1) / speed;
                        continue;
                    }
                }
                MessageText.text = talk.Line.Text.Substring(0, letter) + gs;
                return;
            }

            // Line finished: show the full text and notify talk; the wait set below keeps this
            // block from running again until the line changes.
            MessageText.text = talk.Line.Text;
            talk.OnLineDone();

            // Advice lines are read as ForkTalkLine, and their first two answers fill the two
            // buttons.
            if (talk.Line.Type == TalkLineType.Advice)
            {
                Answer1Button.gameObject.SetActive(true);
                Answer1Text.text = (talk.Line as ForkTalkLine).Answer[0];

                Answer2Button.gameObject.SetActive(true);
                Answer2Text.text = (talk.Line as ForkTalkLine).Answer[1];

                // The video object is shown only when the second answer text equals 看.
                if ((talk.Line as ForkTalkLine).Answer[1] == "看")
                {
                    video.SetActive(true);
                }
            }
            else if (talk.Line.Type == TalkLineType.Quest)
            {
                // Quest lines open the selection panel, rebuilt from result, with two fixed answer
                // labels.
                QuestScroll.gameObject.SetActive(true);
                reloadQuest();

                Answer1Button.gameObject.SetActive(true);
                Answer1Text.text = "稍等一会";

                Answer2Button.gameObject.SetActive(true);
                Answer2Text.text = "就这样走吧";
            }
            else
            {
                // Any other line type shows the blinking prompt that waits for Next.
                PromptImage.gameObject.SetActive(true);
            }

            wait = true;
            LineDoneCallback();
        }

        /// <summary>
        /// Loads the script with the hero names in Store.Hero order, steps until the talk index
        /// reaches idx so it can resume partway through, and starts typing that line from now.
        /// </summary>
        public void SetScript(string[] script, int idx = 0)
        {
            talk.Load(script, Store.Hero.Select(e => e.Name).ToArray(), RivalName);

            while (talk.Index < idx)
            {
                talk.Step();
            }

            applyTalker();

            startAt = Time.time;
            wait = false;

            if (talk.Line is DefaultTalkLine)
            {
                LineStartCallback(talk.Line as DefaultTalkLine, talk.Index);
            }
        }

        void applyTalker()
        {
            // TalkerGO on the same GameObject shows the speaker; a HeroID of -1 means no hero, so
            // the arrow is hidden.
            GetComponent<TalkerGO>().Apply(talk.Line, RivalName, RivalIcon);

            if (talk.Line.HeroID == -1)
            {
                ArrowImage.gameObject.SetActive(false);
            }
            else
            {
                ArrowImage.gameObject.SetActive(true);
                // Only x is replaced; the arrow keeps its y and z.
                var p = ArrowImage.rectTransform.localPosition;
                p.x = ArrowX(talk.Line.HeroID, talk.Line.RivalID);
                ArrowImage.rectTransform.localPosition = p;
            }
        }

        /// <summary>
        /// A line that cannot step is left alone, a line still typing is completed, and a finished
        /// line advances, or sets Done if the talk has ended.
        /// </summary>
        public Result Next()
        {
            if (!talk.Line.CanStep)
            {
                return result;
            }

            if (!wait)
            {
                // 加速
                startAt = 0f;
                // With startAt at 0, elapsed time equals Time.time, so the next Update shows the
                // whole line once Time.time * speed reaches its length.
                return result;
            }

            if (talk.End)
            {
                // Done is set only here, so the returned copy tells the caller the talk has ended.
                result.Done = true;
                return result;
            }

            talk.Step();
            applyTalker();

            // Restarts typing for the new line, the same way SetScript does.
            startAt = Time.time;
            wait = false;

            if (talk.Line is DefaultTalkLine)
            {
                LineStartCallback(talk.Line as DefaultTalkLine, talk.Index);
            }

            PromptImage.gameObject.SetActive(false);

            return result;
        }

        /// <summary>
        /// Records the answer. For answer 1 on a quest line, it completes the quest before
        /// stepping; without a buddy it instead shakes the buddy and dungeon rows, beeps and
        /// returns without committing, so the line stays open.
        /// </summary>
        public void OnClickAnswer(int answerIdx)
        {
            result.Answer = answerIdx;

            if (talk.Line.Type == TalkLineType.Quest && answerIdx == 1)
            {
                if (result.Buddy == -1)
                {
                    questItems[0].transform.DOShakePosition(0.5f, 10, 10);
                    Audio.PlayBeep();
                    questItems[1].transform.DOShakePosition(0.5f, 10, 10);
                    Audio.PlayBeep();
                    return;
                }

                if (result.Dungeon == -1)
                {
                    // An unchosen dungeon falls back to index 0.
                    result.Dungeon = 0;
                }

                var cook = result.Cook == -1 ? Cook.Empty : LevelSO.Cook[result.Cook];

                // memoryIdx is the couple index times 5 plus that couple's story stage, so couple
                // 2 at stage 3 gives 13; a memory not yet set in Store.Memory goes to the toast.
                var couple = new Couple(Store.HeroQuest, result.Buddy).IndexIn(6);
                var memoryIdx = couple * 5 + Store.Story[couple];
                if (!Store.Memory.ToArray()[memoryIdx])
                {
                    global::Tavern.Tavern.ToastGO.Memory = memoryIdx;
                }

                // The reward amount is appended as a new talk line with hero id -1.
                var money = Store.QuestComplete(Store.HeroQuest, result.Buddy, LevelSO.Dungeon[result.Dungeon], cook);
                talk.AddLine(String.Format("收到介绍费{0}G", money), -1);
                Audio.PlayMoney();
            }

            // CommitAnswer runs before Next so the step happens with the answer recorded; the
            // buttons only appear after wait is set, so Next advances here.
            talk.CommitAnswer(answerIdx);
            Next();
            QuestScroll.gameObject.SetActive(false);
            Answer1Button.gameObject.SetActive(false);
            Answer2Button.gameObject.SetActive(false);

            // By now talk.Line is the line after Next, so the OK sound is skipped when that new
            // line is a quest.
            if (answerIdx == 0)
            {
                Audio.PlayNG();
            }
            else if (answerIdx == 1 && talk.Line.Type != TalkLineType.Quest)
            {
                Audio.PlayOK();
            }
        }

        /// <summary>
        /// Lists heroes who attend, are not the quest, offense or defense hero, have a story stage
        /// below 4 with the quest hero and have loveMap -1, then slides the list page in.
        /// </summary>
        void onBuddyClick()
        {
            var loveMap = Store.LoveMap;
            for (var i = 0; i < Store.Hero.Length; i++)
            {
                var hero = Store.Hero[i];
                if (hero.State != StoreHeroState.Attend)
                {
                    continue;
                }
                if (i == Store.HeroQuest || i == Store.HeroOffense || i == Store.HeroDefense)
                {
                    continue;
                }
                Func<bool> invalidHero = () => Store.Story[new Couple(i, Store.HeroQuest).IndexIn(6)] >= 4;
                if (invalidHero())
                {
                    continue;
                }
                if (loveMap[i] != -1)
                {
                    continue;
                }

                // 有效英雄，加上行
                var newButton = Instantiate(ListBuddyButtonPrefab, ListContent);
                var plb = newButton.GetComponent<PopupListButton>();

                plb.Hero.HeroID = i;

                plb.BodyText.text = hero.Name;
                var couple = new Couple(i, Store.HeroQuest).IndexIn(6);
                var love = Store.Story[couple];
                // Keeps the first love hearts: with love 2 and five images, indices 2 to 4 are
                // destroyed.
                for (var j = love; j < plb.HeartImage.Length; j++)
                {
                    Destroy(plb.HeartImage[j].gameObject);
                }

                // Copy of i for the click closure; a lambda captures the for variable itself and
                // would read its final value when clicked.
                var listIdx = i;
                plb.GetComponent<Button>().onClick.AddListener(() => {
                    result.Buddy = listIdx;
                    pageBack();
                });

                listItems.Add(newButton);
            }

            // 加上返回
            var newButton2 = Instantiate(ListBackButtonPrefab, ListContent);

            newButton2.GetComponent<Button>().onClick.AddListener(pageBack);

            listItems.Add(newButton2);

            // Both pages move left by one width, bringing the list page into view; pageBack
            // reverses this.
            Page1.DOLocalMoveX(Page1.localPosition.x - Page1.rect.width, 0.2f);
            Page2.DOLocalMoveX(Page2.localPosition.x - Page2.rect.width, 0.2f);

            Audio.PlayOK();
        }

        void onDungeonClick()
        {
            // A help row comes first, then one row per owned dungeon, then a back row.
            var help = Instantiate(ListHelpPrefab, ListContent);
            help.GetComponent<PopupListHelpGO>().MessageText.text = "可以在商店购买目的地地下城";

            listItems.Add(help);


            for (var i = 0; i < Store.Dungeon.Length; i++)
            {
                if (!Store.Dungeon[i])
                {
                    continue;
                }

                var newButton = Instantiate(ListItemButtonPrefab, ListContent);
                var plb = newButton.GetComponent<ListItemButton>();

                plb.IconImage.sprite = Resources.Load<Sprite>(String.Format("Icon/dungeon_{0}", i));
                plb.BodyText.text = LevelSO.Dungeon[i].Name;
                // The difficulty shown is the index plus one, so dungeon 0 reads 1.
                plb.DescText.text = String.Format("难度:{0}", i + 1);

                var listIdx = i;
                plb.GetComponent<Button>().onClick.AddListener(() => {
                    result.Dungeon = listIdx;
                    pageBack();
                });

                listItems.Add(newButton);
            }

            // 加上返回
            var newButton2 = Instantiate(ListBackButtonPrefab, ListContent);

            newButton2.GetComponent<Button>().onClick.AddListener(pageBack);

            listItems.Add(newButton2);

            Page1.DOLocalMoveX(Page1.localPosition.x - Page1.rect.width, 0.2f);
            Page2.DOLocalMoveX(Page2.localPosition.x - Page2.rect.width, 0.2f);

            Audio.PlayOK();
        }

        /// <summary>
        /// Rows for owned recipes show each material as need/have; any shortfall turns red and
        /// blocks selection.
        /// </summary>
        void onCookClick()
        {
            var help = Instantiate(ListHelpPrefab, ListContent);
            help.GetComponent<PopupListHelpGO>().MessageText.text = "可以在商店购买料理食谱";

            listItems.Add(help);

            for (var i = 0; i < Store.Recipe.Length; i++)
            {
                if (!Store.Recipe[i])
                {
                    continue;
                }

                var cook = LevelSO.Cook[i];
                // materal holds pairs of material key and amount needed; image slots past its
                // count are destroyed.
                var materal = cook.MaterialNum();
                var newButton = Instantiate(ListCookButtonPrefab, ListContent);
                var plb = newButton.GetComponent<PopupCookListButton>();

                plb.CookImage.sprite = Resources.Load<Sprite>(String.Format("Cook/{0}", i));
                plb.NameText.text = cook.Name;

                var noMaterial = new List<int>(); // 这些材料不足
                for (var j = 0; j < plb.MaterialImage.Length; j++)
                {
                    if (j >= materal.Count)
                    {
                        Destroy(plb.MaterialImage[j]);
                        Destroy(plb.NumText[j]);
                    }
                    else
                    {
                        var et = materal[j];
                        plb.MaterialImage[j].sprite = Resources.Load<Sprite>(String.Format("Material/{0}", et.Key));
                        plb.NumText[j].text = String.Format("{0}/{1}", et.Value, Store.Material[et.Key]);

                        // Needing 3 with 1 in stock shows 3/1 in red and adds the slot to
                        // noMaterial.
                        if (et.Value > Store.Material[et.Key])
                        {
                            noMaterial.Add(j);
                            plb.NumText[j].color = Color.red;
                        }
                    }
                }

                var listIdx = i;
                plb.GetComponent<Button>().onClick.AddListener(() => {
                    // A recipe that is short only shakes its red counts and beeps; result is not
                    // changed.
                    if (noMaterial.Count > 0)
                    {
                        foreach (var e in noMaterial)
                        {
                            plb.NumText[e].transform.DOShakePosition(0.5f, 10, 10);
                        }
                        Audio.PlayBeep();
                    }
                    else
                    {
                        result.Cook = listIdx;
                        pageBack();
                    }
                });

                listItems.Add(newButton);
            }

            // 加上返无料理
            var newButton2 = Instantiate(ListBackButtonPrefab, ListContent);
            // The last row clears the cook choice instead of leaving it as it was.
            newButton2.GetComponent<PopupListHelpGO>().MessageText.text = "不卖料理";
            newButton2.GetComponent<Button>().onClick.AddListener(()=>
            {
                result.Cook = -1;
                pageBack();
            });

            listItems.Add(newButton2);

            Page1.DOLocalMoveX(Page1.localPosition.x - Page1.rect.width, 0.2f);
            Page2.DOLocalMoveX(Page2.localPosition.x - Page2.rect.width, 0.2f);

            Audio.PlayOK();
        }

        /// <summary>
        /// Redraws the quest rows first so they show the new choice, then slides back; list rows
        /// are destroyed only after the slide completes, so they stay visible while moving.
        /// </summary>
        void pageBack()
        {
            reloadQuest();
            Page1.DOLocalMoveX(Page1.localPosition.x + Page1.rect.width, 0.2f);
            Page2.DOLocalMoveX(Page2.localPosition.x + Page2.rect.width, 0.2f).OnComplete(() =>
            {
                for (var i = listItems.Count - 1; i >= 0; i--)
                {
                    Destroy(listItems[i]);
                }
                listItems.Clear();
            });

            Audio.PlayOK();
        }

        /// <summary>
        /// Destroys and rebuilds the three quest rows in the fixed order buddy, dungeon, cook; each
        /// row shows a placeholder when its result field is -1 and the choice otherwise, and
        /// clicking it reopens its list.
        /// </summary>
        void reloadQuest()
        {
            for (var i = questItems.Count - 1; i >= 0; i--)
            {
                Destroy(questItems[i]);
            }
            questItems.Clear();

            if (result.Buddy == -1)
            {
                var newQuestButton = Instantiate(QuestButtonPrefab, QuestContent);
                newQuestButton.GetComponent<PopupQuestButton>().BodyText.text = "介绍同行伙伴";

                newQuestButton.GetComponent<Button>().onClick.AddListener(onBuddyClick);

                questItems.Add(newQuestButton);
            }
            else
            {
                var newQuestButton = Instantiate(QuestBuddyButtonPrefab, QuestContent);
                var plb = newQuestButton.GetComponent<PopupQuestBuddyButton>();

                plb.Hero.HeroID = result.Buddy;
                plb.NameText.text = Store.Hero[result.Buddy].Name;
                // Hearts are trimmed to the couple's story stage, as in onBuddyClick.
                var couple = new Couple(Store.HeroQuest, result.Buddy).IndexIn(6);
                var love = Store.Story[couple];
                for (var j = love; j < plb.HeartImage.Length; j++)
                {
                    Destroy(plb.HeartImage[j]);
                }

                newQuestButton.GetComponent<Button>().onClick.AddListener(onBuddyClick);

                questItems.Add(newQuestButton);
            }

            if (result.Dungeon == -1)
            {
                var newQuestButton = Instantiate(QuestButtonPrefab, QuestContent);
                newQuestButton.GetComponent<PopupQuestButton>().BodyText.text = "推荐目的地地下城";

                newQuestButton.GetComponent<Button>().onClick.AddListener(onDungeonClick);

                questItems.Add(newQuestButton);
            }
            else
            {
                var newQuestButton = Instantiate(QuestDungeonButtonPrefab, QuestContent);
                var plb = newQuestButton.GetComponent<ListItemButton>();

                plb.IconImage.sprite = Resources.Load<Sprite>(String.Format("Icon/dungeon_{0}", result.Dungeon));
                plb.BodyText.text = LevelSO.Dungeon[result.Dungeon].Name;
                plb.DescText.text = String.Format("难度:{0}", result.Dungeon + 1);

                newQuestButton.GetComponent<Button>().onClick.AddListener(onDungeonClick);

                questItems.Add(newQuestButton);
            }

            if (result.Cook == -1)
            {
                var newQuestButton = Instantiate(QuestButtonPrefab, QuestContent);
                newQuestButton.GetComponent<PopupQuestButton>().BodyText.text = "卖料理";

                newQuestButton.GetComponent<Button>().onClick.AddListener(onCookClick);

                questItems.Add(newQuestButton);
            }
            else
            {
                var newQuestButton = Instantiate(QuestCookButtonPrefab, QuestContent);
                var plb = newQuestButton.GetComponent<PopupQuestCookButton>();

                plb.IconImage.sprite = Resources.Load<Sprite>(String.Format("Cook/{0}", result.Cook));

                var cook = LevelSO.Cook[result.Cook];
                plb.NameText.text = cook.Name;
                for (var j = 0; j < plb.MaterialImage.Length; j++)
                {
                    // Unlike the list rows, this reads cook.Material directly, one image per
                    // entry.
                    if (j >= cook.Material.Length)
                    {
                        Destroy(plb.MaterialImage[j]);
                    }
                    else
                    {
                        plb.MaterialImage[j].sprite = Resources.Load<Sprite>(String.Format("Material/{0}", cook.Material[j]));
                    }
                }

                newQuestButton.GetComponent<Button>().onClick.AddListener(onCookClick);

                questItems.Add(newQuestButton);
            }
        }
    }
}
