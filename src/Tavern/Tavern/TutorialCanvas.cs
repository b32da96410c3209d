/*
 * Runs the tavern tutorial as a queue of steps read from the Level/tutorial text asset. Start
 * parses the file into scripts, fades the smoke panel in from black, then startScript acts on the
 * head entry; step drops that entry and starts the next one. Some entries move on by themselves
 * when a walk tween or a new-hero image finishes. Others wait for a tap on a hero's emote, a
 * popup, or the shop's unlock callback. OnClick pages through the open popup and, once it closes,
 * either steps on, loads the quest scene for a chosen dungeon, or loads the tavern scene after the
 * last entry.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.IO;
using Tavern.Common;
using Tavern.Popup;
using Tavern.Quest;
using Tavern.Ralvaro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Tavern.Tavern
{
    public class TutorialCanvas : MonoBehaviour
    {
        public MapScroll MapScroll;
        public GameObject MoneyGO;
        public HeroIcon Chief, Buddy;
        public Image SmokePanel;
        public RectTransform EntryRT, ChairRT, QuestRT;
        public GameObject MenuGO;
        public Image FrameImage;
        public GameObject PopupPrefab;
        public GameObject NewHeroPrefab;
        public GameObject ShopPrefab;
        public GameObject EmoPrefab;
        public StoreSO Store;
        public CommonAudioSource Audio;
        public GameObject obj1, obj2, obj3;

        GameObject popupGameObject;
        /// <summary>
        /// Alternates text blocks and keyword entries: each keyword line becomes its own list of
        /// space-split words, followed by a new list that collects the plain lines after it. The
        /// head, scripts[0], is the entry being played and stays in place until step removes it.
        /// </summary>
        List<List<string>> scripts;
        TavernHero chief, buddy;
        GameObject emoGO;
        GameObject arrgo;
        GameObject shopGO;
        /// <summary>
        /// Set when a hero's emote appears and cleared on the first tap, so repeated taps open only
        /// one popup.
        /// </summary>
        bool canChiefTap;
        bool canBuddyTap;

        /// <summary>
        /// Walk speed in local units per second; each tween's duration is distance divided by this,
        /// so a 600-unit leg takes 2 seconds.
        /// </summary>
        const float speed = 300;

        // Start is called before the first frame update
        void Start()
        {
            AdManager.InstanceUnityAds.onSetEvent("firstPlayerCount");

            Chief.HeroID = 0;
            Buddy.HeroID = 1;
            chief = new TavernHero(0, Store);
            buddy = new TavernHero(1, Store);

            StringReader sr = new StringReader(Resources.Load<TextAsset>("Level/tutorial").text);
            var current = new List<string>();
            // The first block starts empty and collects any plain lines before the first keyword.
            // Example: the lines Hello, enter chief, Hi give [[Hello], [enter, chief], [Hi]].
            scripts = new List<List<string>> { current };

            if (Store.TutorialQuest)
            {
                // On the quest leg, everything up to and including the first line equal to quest
                // is consumed, so that marker line never becomes an entry; the file needs to
                // contain such a line.
                while (!sr.ReadLine().Equals(Keyword.quest)) { }
                MoneyGO.SetActive(true);
            }
            else
                MoneyGO.SetActive(false);

            while (sr.Peek() > -1)
            {
                var line = sr.ReadLine();
                var split = line.Split(' ');
                var keyword = split[0];
                // Only the first word is matched, but the whole split line is kept so startScript
                // can read an argument at index 1, as in enter chief.
                if (keyword.Equals(Keyword.enter) ||
                    keyword.Equals(Keyword.name) ||
                    keyword.Equals(Keyword.advice) ||
                    keyword.Equals(Keyword.quest) ||
                    keyword.Equals(Keyword.grade))
                {
                    scripts.Add(new List<string>(split));
                    current = new List<string>();
                    scripts.Add(current);
                }
                else
                    current.Add(line);
            }

            // On the quest leg both heroes start already in place, because the enter entries
            // before the marker were skipped; otherwise they stay hidden until their enter entry
            // runs.
            if (Store.TutorialQuest)
            {
                Chief.GetComponent<RectTransform>().localPosition = ChairRT.localPosition;
                Buddy.GetComponent<RectTransform>().localPosition = QuestRT.localPosition;
            }
            else
            {
                Chief.gameObject.SetActive(false);
                Buddy.gameObject.SetActive(false);
            }

            SmokePanel.color = Color.black;
            // The 3-second linear fade from black reveals the scene before the first entry runs.
            SmokePanel.DOFade(0, 3).SetEase(Ease.Linear).OnComplete(startScript);

            MenuGO.SetActive(false);
            obj2.SetActive(false);
        }

        public void OnClick()
        {
            // Taps are ignored while no popup exists, including during a hero's focus tween,
            // because the popup is only created when that tween completes.
            if (popupGameObject == null) return;

            var script = popupGameObject.GetComponent<PopupImage>();
            var result = script.Next();
            // Until Done, Next only pages the popup; the branches below run once, when it closes.
            if (result.Done)
            {
                Destroy(popupGameObject);
                popupGameObject = null;

                // Answer 1 with a chosen dungeon leaves the tutorial for the quest scene; the
                // static SwallowImage fields carry the hero pair, dungeon, story index and success
                // flag across the scene load.
                if (result.Answer == 1 && result.Dungeon != -1)
                {
                    SwallowImage.ChiefID = Store.HeroQuest;
                    SwallowImage.BuddyID = result.Buddy;
                    SwallowImage.DungeonID = result.Dungeon;
                    var keyInt = new Couple(Store.HeroQuest, result.Buddy).IndexIn(6);
                    var story = Store.Story[keyInt];
                    SwallowImage.Story = story - 1;
                    SwallowImage.Success = Store.Quest == StoreQuestState.Success;

                    // The tutorial step advances before the 1-second fade and 1-second pause that
                    // precede the scene load.
                    Store.StepTutorial();
                    DOTween
                        .Sequence()
                        .Append(SmokePanel.DOFade(1, 1).SetEase(Ease.Linear))
                        .AppendInterval(1)
                        .AppendCallback(() =>
                        {
                            SceneManager.LoadScene(Keyword.quest);
                            AdManager.InstanceUnityAds.ShowAd(AdManager.AdType.banner, 100);
                            AdManager.InstanceUnityAds.onSetEvent("enterAdventure");
                            AdManager.InstanceUnityAds.ShowBanner();
                        });
                    return;
                }

                // Answer 0 on the quest popup keeps the quest entry at the head and re-enables the
                // Buddy tap, so the player can open it again instead of moving on.
                if (result.Answer == 0 && scripts[0][0].Equals(Keyword.quest))
                {
                    SmokePanel.gameObject.SetActive(false);
                    canBuddyTap = true;
                    MapScroll.Unfocus();
                    return;
                }

                if (scripts.Count > 1)
                {
                    // Advice and quest entries focused the map on a hero, so that focus is
                    // released before moving on.
                    if (scripts[0][0].Equals(Keyword.advice) || scripts[0][0].Equals(Keyword.quest))
                        MapScroll.Unfocus();

                    step();
                    return;
                }

                // Reached when the closed popup came from the last entry: the tutorial step
                // advances and the tavern scene loads after the same fade.
                Store.StepTutorial();
                DOTween
                    .Sequence()
                    .Append(SmokePanel.DOFade(1, 1).SetEase(Ease.Linear))
                    .AppendInterval(1)
                    .AppendCallback(() =>
                    {
                        SceneManager.LoadScene(Keyword.tavern);
                    });
            }
        }

        public void OnChiefClick()
        {
            if (!canChiefTap) return;
            canChiefTap = false;

            SmokePanel.gameObject.SetActive(true);
            // Removes the emote and arrow placed by showEmo before the map focuses on the Chief.
            Destroy(emoGO);
            Destroy(arrgo);
            focus(Chief.gameObject).OnComplete(() =>
            {
                popupGameObject = Instantiate(PopupPrefab, transform);
                popupGameObject.GetComponent<PopupImage>().Audio = Audio;
                popupGameObject.GetComponent<PopupImage>().SetScript(chief.Advice(), 0);
            });
            Audio.PlayOK();
        }

        public void OnBuddyClick()
        {
            // Same flow as OnChiefClick but opens buddy.Script(); this is the path of the quest
            // entry and of the tap re-enabled after answer 0.
            if (!canBuddyTap) return;
            canBuddyTap = false;

            SmokePanel.gameObject.SetActive(true);
            Destroy(emoGO);
            Destroy(arrgo);
            focus(Buddy.gameObject).OnComplete(() =>
            {
                popupGameObject = Instantiate(PopupPrefab, transform);
                popupGameObject.GetComponent<PopupImage>().Audio = Audio;
                popupGameObject.GetComponent<PopupImage>().SetScript(buddy.Script(), 0);
            });
            Audio.PlayOK();
        }

        Sequence focus(GameObject target)
        {
            // Passes the hero's RectTransform to MapScroll.Focus and returns its Sequence so
            // callers can chain OnComplete.
            var targetRT = target.GetComponent<RectTransform>();
            return MapScroll.Focus(targetRT, false);
        }

        /// <summary>
        /// A second tap while the frame is visible hides it and destroys its shop.
        /// </summary>
        public void OnShopClick()
        {
            AdManager.InstanceUnityAds.ShowAd(AdManager.AdType.insert, 20);
            obj2.SetActive(false);
            if (FrameImage.IsActive())
            {
                FrameImage.gameObject.SetActive(false);
                Destroy(shopGO);
                return;
            }

            // The shop opens inside the frame with its TabGO hidden.
            FrameImage.gameObject.SetActive(true);
            shopGO = Instantiate(ShopPrefab, FrameImage.transform);
            var script = shopGO.GetComponent<ShopGO>();
            script.TabGO.SetActive(false);
            script.Audio = Audio;
            // Unlocking a hero closes the frame and menu, plays the grade unlock on the map, then
            // shows the new hero; closing that image is what moves past the grade entry.
            script.UnlockCallback = (newHeroID) =>
            {
                FrameImage.gameObject.SetActive(false);
                MenuGO.SetActive(false);
                obj2.SetActive(false);
                MapScroll.UnlockGrade(() =>
                {
                    var newHeroGO = Instantiate(NewHeroPrefab, transform);
                    var newHeroScript = newHeroGO.GetComponent<NewHeroImage>();
                    newHeroScript.HeroID = newHeroID;
                    newHeroScript.Audio = Audio;
                    newHeroScript.CancelCallback = () =>
                    {
                        Picker.CacheRank(this, Store, null);
                        step();
                    };
                });
            };

            Audio.PlayOK();
        }

        void step()
        {
            // Removes the finished head entry and plays the new head.
            scripts.RemoveAt(0);
            startScript();
        }

        void startScript()
        {
            // Keyword entries are dispatched by their first word; any other head is a block of
            // plain lines shown as a popup.
            var keyword = scripts[0][0];
            if (keyword.Equals(Keyword.enter))
            {
                // Any argument other than chief walks in the Buddy.
                if (scripts[0][1].Equals(Keyword.chief))
                    enterChief();
                else
                    enterBuddy();
            }
            else
            if (keyword.Equals(Keyword.name))
            {
                var newHeroGO = Instantiate(NewHeroPrefab, transform);
                var newHeroScript = newHeroGO.GetComponent<NewHeroImage>();
                // The argument is the hero id; when the image is closed, id 0 updates the Chief
                // and any other id updates the Buddy.
                var heroID = int.Parse(scripts[0][1]);
                newHeroScript.HeroID = heroID;
                newHeroScript.Audio = Audio;
                newHeroScript.CancelCallback = () =>
                {
                    if (heroID == 0)
                    {
                        Chief.HeroID = heroID;
                        Chief.Down();
                        Chief.Stop();
                    }
                    else
                    {
                        Buddy.HeroID = heroID;
                        Buddy.Down();
                        Buddy.Stop();
                    }
                    Picker.CacheRank(this, Store, null);
                    step();
                };
            }
            else
            if (keyword.Equals(Keyword.advice))
            {
                // Hides the smoke so the map shows and marks the Chief with an emote; tapping
                // either the emote or the hero calls OnChiefClick.
                SmokePanel.gameObject.SetActive(false);
                showEmo(Chief.gameObject);
                emoGO.GetComponent<EmoImage>().Callback = OnChiefClick;
                canChiefTap = true;
            }
            else
            if (keyword.Equals(Keyword.quest))
            {
                SmokePanel.gameObject.SetActive(false);
                showEmo(Buddy.gameObject);
                emoGO.GetComponent<EmoImage>().Callback = OnBuddyClick;
                canBuddyTap = true;
            }
            else
            if (keyword.Equals(Keyword.grade))
            {
                // Shows the menu and obj2 without stepping; the tutorial waits here until a hero
                // is unlocked through OnShopClick.
                MenuGO.SetActive(true);
                obj2.SetActive(true);
            }
            else
            {
                popupGameObject = Instantiate(PopupPrefab, transform);
                popupGameObject.GetComponent<PopupImage>().Audio = Audio;
                // The plain lines become the popup's pages, starting at index 0.
                popupGameObject.GetComponent<PopupImage>().SetScript(scripts[0].ToArray(), 0);
            }
        }

        void enterChief()
        {
            Chief.gameObject.SetActive(true);
            Chief.Up();

            // Three legs: up to the entry's y, across to the chair's x, then to the chair's y.
            // Each leg's duration uses its own distance, so a 300-unit leg takes one second.
            var distEntryToChief = Mathf.Abs(EntryRT.localPosition.y - Chief.GetComponent<RectTransform>().localPosition.y);
            var distChairToEntry = Mathf.Abs(ChairRT.localPosition.x - EntryRT.localPosition.x);
            var distEntryToChair = Mathf.Abs(EntryRT.localPosition.y - ChairRT.localPosition.y);

            DOTween.Sequence()
                .Append(Chief.transform.DOLocalMoveY(EntryRT.localPosition.y, distEntryToChief / speed).SetEase(Ease.Linear))
                .AppendCallback(() => Chief.Left())
                .Append(Chief.transform.DOLocalMoveX(ChairRT.localPosition.x, distChairToEntry / speed).SetEase(Ease.Linear))
                .AppendCallback(() => Chief.Up())
                .Append(Chief.transform.DOLocalMoveY(ChairRT.localPosition.y, distEntryToChair / speed).SetEase(Ease.Linear))
                .AppendCallback(() =>
                {
                    // Once seated facing right, the next entry starts.
                    Chief.Right();
                    Chief.Stop();
                    step();
                });

        }

        void enterBuddy()
        {
            Buddy.gameObject.SetActive(true);
            Buddy.Up();

            // A single vertical walk to the quest spot; the Buddy's x is left unchanged.
            var distQuestToBuddy = Mathf.Abs(QuestRT.localPosition.y - Buddy.GetComponent<RectTransform>().localPosition.y);
            Buddy.transform
                .DOLocalMoveY(QuestRT.localPosition.y, distQuestToBuddy / speed)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    Buddy.Stop();
                    step();
                });

        }

        void showEmo(GameObject target)
        {
            // The arrow and emote are parented to the scroll content so they move with the map and
            // share the hero's local coordinates.
            arrgo = Instantiate(obj1, MapScroll.GetComponent<ScrollRect>().content);
            var targetRT = target.GetComponent<RectTransform>();
            var arrPos = targetRT.localPosition;
            // The emote sits half the hero's height above its position and the arrow 200 units
            // below that; a 300-high hero puts the emote at +150 and the arrow at -50.
            arrPos.y = arrPos.y + (targetRT.rect.height / 2 - 200);
            arrgo.GetComponent<RectTransform>().localPosition = arrPos;

            emoGO = Instantiate(EmoPrefab, MapScroll.GetComponent<ScrollRect>().content);
            emoGO.GetComponent<EmoImage>().Dot();
            var emoPos = targetRT.localPosition;
            emoPos.y = emoPos.y + (targetRT.rect.height / 2);
            emoGO.GetComponent<RectTransform>().localPosition = emoPos;
        }


        /// <summary>
        /// First words recognised in the tutorial file; quest and tavern also serve as scene names
        /// for SceneManager.LoadScene.
        /// </summary>
        class Keyword
        {
            public const string enter = "enter";
            public const string chief = "chief";
            public const string buddy = "buddy";
            public const string name = "name";
            public const string advice = "advice";
            public const string quest = "quest";
            public const string grade = "grade";
            public const string tavern = "tavern";
        }
    }
}
