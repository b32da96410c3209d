/*
 * Builds a hero relationship graph and a sliding detail page. Start draws a dotted line with a
 * heart label between each living pair that has story progress, then sets up the hero icons.
 * Clicking an unlocked icon calls showDetail, which fills Page2 through resolveHero and slides
 * both pages left while pushing OnBackClick onto the back stack. From the detail page, the name
 * editor and social picker panels slide in over Page2, and hidePick removes them. shownHeroID is
 * the hero those panels act on, and twIdDirty records whether an account pick changed, so that
 * OnDestroy calls Picker.CacheRank once.
 */
using UnityEngine;
using UnityEngine.UI;
using Tavern.Common;
using Tavern.Ralvaro;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

namespace Tavern.Graph
{
    public class GraphGO : MonoBehaviour
    {
        public RectTransform Page1;
        public RectTransform Page2;
        public GameObject DotsGO;
        public HeroIcon[] Hero;
        public Text[] HeroName;
        public MonoBehaviour Parent;
        public GameObject DotPrefab;
        public GameObject HeartPrefab;
        public GameObject EditNamePrefab;
        public GameObject PickPrefab;
        public StoreSO Store;
        public LevelSO LevelSO;
        public BackKeySO BackStack;
        public CommonAudioSource Audio;

        /// <summary>
        /// Spacing between dots along a pair's line, in local UI units.
        /// </summary>
        private const float dotDist = 100f;

        /// <summary>
        /// Indexed by story level minus one, so levels run from 1 to 5.
        /// </summary>
        private static string[] heartLabel =
            { "熟人", "朋友", "在意", "大概喜欢", "在交往" };

        /// <summary>
        /// The hero that the detail page and its edit and pick panels currently refer to.
        /// </summary>
        private int shownHeroID;

        /// <summary>
        /// Set when an account pick changes a hero's account id; clearing an account does not set
        /// it.
        /// </summary>
        private bool twIdDirty;

        void Start()
        {
            // The code treats a LoveMap entry of -1 as unpaired and any other value as the id of
            // the paired hero.
            var map = Store.LoveMap;
            foreach (var couple in Couple.All(6))
            {
                var love = Store.Story[couple.IndexIn(6)];
                // Level 0 means no line is drawn for the pair.
                if (love == 0) continue;
                if (Store.Hero[couple.Chief].Dead || Store.Hero[couple.Buddy].Dead) continue;
                // Skips the pair if either hero is paired with someone else, so a paired hero
                // shows only the line to its partner.
                if ((map[couple.Chief] != -1 && map[couple.Chief] != couple.Buddy) ||
                    (map[couple.Buddy] != -1 && map[couple.Buddy] != couple.Chief))
                {
                    continue;
                }

                var chiefCenter = center(Hero[couple.Chief]);
                var buddyCenter = center(Hero[couple.Buddy]);
                var dot = (buddyCenter - chiefCenter).normalized;
                var dist = (buddyCenter - chiefCenter).magnitude;
                // Dots sit at whole multiples of dotDist from the chief, excluding both ends: a
                // distance of 350 gives dots at 100, 200 and 300.
                for (int i = 1; i < (dist / dotDist); i += 1)
                {
                    var go = Instantiate(DotPrefab, DotsGO.transform);
                    go.GetComponent<RectTransform>().localPosition = chiefCenter + dot * i * dotDist;
                    // Red marks the pair recorded in LoveMap.
                    if (map[couple.Chief] == couple.Buddy)
                    {
                        go.GetComponent<Image>().color = Color.red;
                    }
                }
                var spot = Instantiate(HeartPrefab, DotsGO.transform);
                spot.GetComponent<GraphHeartGO>().MessageText.text = heartLabel[love - 1];
                // The heart goes at the midpoint between the two centres.
                spot.GetComponent<RectTransform>().localPosition = chiefCenter + (buddyCenter - chiefCenter) / 2f;
            }

            for (int i = 0; i < Hero.Length; i += 1)
            {
                var icon = Hero[i];
                icon.HeroID = i;
                if (Store.Hero[i].Lock == false)
                {
                    HeroName[i].text = Store.Hero[i].Name;
                    // The closure reads icon.HeroID, a per-iteration value, rather than the loop
                    // counter, which is shared across iterations and would equal Hero.Length by
                    // the time a click runs.
                    icon.GetComponent<Button>().onClick.AddListener(() => { showDetail(icon.HeroID); });
                    if (Store.Hero[i].Dead)
                    {
                        icon.BackImage.color = Color.gray;
                        icon.FrontImage.color = Color.gray;
                        icon.IconImage.color = Color.gray;
                    }
                }
                else
                {
                    // Locked heroes get no click listener, so their detail page cannot open.
                    icon.BackImage.color = Color.black;
                    HeroName[i].text = "?????";
                }
            }

            // Moves Page2 one width to the right so it starts off screen beside Page1.
            Page2.localPosition += new Vector3(Page2.rect.width, 0, 0);
        }

        void OnDestroy()
        {
            if (twIdDirty)
            {
                // Runs once, at teardown, however many account changes were made.
                Picker.CacheRank(Parent, Store, null);
            }
        }

        public void OnBackClick()
        {
            // Reverses the slide from showDetail: both pages move right by their widths over 0.2
            // seconds.
            Page1.DOLocalMoveX(Page1.localPosition.x + Page1.rect.width, 0.2f);
            Page2.DOLocalMoveX(Page2.localPosition.x + Page2.rect.width, 0.2f);
            Audio?.PlayNG();
            BackStack.Pop();
        }

        public void OnEditClick()
        {
            var go = Instantiate(EditNamePrefab, transform);
            var gs = go.GetComponent<EditNameGO>();
            gs.HeroID = shownHeroID;
            gs.DefaultName = Store.HeroName(shownHeroID);
            gs.Audio = Audio;
            // Once a name is confirmed, the store is updated and saved, the detail page and graph
            // label are refreshed, and the panel slides away.
            gs.Callback = (name) =>
            {
                Store.SetHeroName(shownHeroID, name);
                resolveHero();
                hidePick(go);
            };

            var rt = go.GetComponent<RectTransform>();
            // The panel starts one width to the right, then slides into place while Page2 slides
            // out to the left; hidePick reverses this.
            rt.localPosition += new Vector3(rt.rect.width, 0, 0);
            rt.DOLocalMoveX(rt.localPosition.x - rt.rect.width, 0.2f);
            Page2.DOLocalMoveX(Page2.localPosition.x - Page2.rect.width, 0.2f);
            Audio?.PlayOK();
        }

        public void OnSocialClick()
        {
            var go = Instantiate(PickPrefab, transform);
            var gs = go.GetComponent<PickGO>();
            var fs = new List<long>();
            var loaded = Resources.Load<TextAsset>(string.Format("Famous/{0}", shownHeroID));
            // Each line of the Famous text for this hero that parses as a long becomes a suggested
            // account id; blank or malformed lines are skipped.
            foreach (var line in loaded.text.Split('\n'))
            {
                long id;
                if (long.TryParse(line, out id)) fs.Add(id);
            }
            gs.Famous = fs.ToArray();

            // Captured before the picker opens so the callback can tell whether the pick changed
            // the account.
            var lastTwID = Store.Hero[shownHeroID].TwID;
            gs.PickCallback = (user) =>
            {
                Store.SetHeroTw(shownHeroID, user);
                if (user.ID != lastTwID)
                {
                    twIdDirty = true;
                }
                resolveHero();
                hidePick(go);
                Audio?.PlayOK();
            };
            gs.ClearCallback = () =>
            {
                Store.SetHeroTw(shownHeroID, null);
                resolveHero();
                hidePick(go);
                Audio?.PlayOK();
            };
            gs.BackCallback = () =>
            {
                hidePick(go);
                Audio?.PlayNG();
            };

            var rt = go.GetComponent<RectTransform>();
            rt.localPosition += new Vector3(rt.rect.width, 0, 0);
            rt.DOLocalMoveX(rt.localPosition.x - rt.rect.width, 0.2f);
            Page2.DOLocalMoveX(Page2.localPosition.x - Page2.rect.width, 0.2f);
            Audio?.PlayOK();
        }

        private Vector3 center(HeroIcon hero)
        {
            var bound = hero.GetComponent<RectTransform>();
            // Shifts x from the pivot to the horizontal middle: with pivot 0 and width 80 the
            // centre is 40 to the right; y is used as is.
            var x = bound.localPosition.x + ((0.5f - bound.pivot.x) * bound.sizeDelta.x);
            var y = bound.localPosition.y;
            
            return new Vector3(x, y, 0);
        }

        private void showDetail(int heroID)
        {
            // Set first so that resolveHero and later panel callbacks act on this hero.
            shownHeroID = heroID;
            resolveHero();
            var page2 = Page2.GetComponent<HeroDetailGO>();
            var loaded = Resources.Load<TextAsset>(string.Format("Profile/{0}", heroID));
            page2.DescText.text = loaded.text;

            var likeCook = new List<int>();
            var disCook = new List<int>();
            // A dish appears in both lists if both its Like and its Dislike contain the hero.
            foreach (var recipe in LevelSO.Cook)
            {
                if (recipe.Like.Contains(heroID))
                {
                    likeCook.Add(recipe.ID);
                }
                if (recipe.Dislike.Contains(heroID))
                {
                    disCook.Add(recipe.ID);
                }
            }
            setCooks(likeCook, page2.LikeImage);
            setCooks(disCook,  page2.DislikeImage);

            // Other SNS settings keep the prefab's icon.
            if (Config.Sns == SNS.Weibo)
            {
                page2.SocialIcon.sprite = Resources.Load<Sprite>("Icon/weibo");
            }

            Page1.DOLocalMoveX(Page1.localPosition.x - Page1.rect.width, 0.2f);
            Page2.DOLocalMoveX(Page2.localPosition.x - Page2.rect.width, 0.2f);
            Audio?.PlayOK();
            // Registers OnBackClick so the back key returns to the graph.
            BackStack.Push(OnBackClick);
        }

        private void setCooks(List<int> cooks, Image[] to)
        {
            // Slots are filled in order and extra slots are hidden; dishes beyond the slot count
            // are not shown.
            for (int i = 0; i < to.Length; i += 1)
            {
                if (i < cooks.Count)
                {
                    to[i].gameObject.SetActive(true);
                    to[i].sprite = Resources.Load<Sprite>(string.Format("Cook/{0}", cooks[i]));
                }
                else
                {
                    to[i].gameObject.SetActive(false);
                }
            }
        }

        private void resolveHero()
        {
            var page2 = Page2.GetComponent<HeroDetailGO>();
            page2.HeroIcon.HeroID = shownHeroID;
            page2.NameText.text = Store.HeroName(shownHeroID);

            // A positive account id switches both button labels to their change wording.
            if (Store.Hero[shownHeroID].TwID > 0)
            {
                page2.EditText.text = "更改名字";
                page2.SocialText.text = "更改角色";
            }
            else
            {
                page2.EditText.text = "决定名字";
                page2.SocialText.text = "从SNS决定";
            }


            // Also refreshes the graph's own icon and label, so a rename shows without rebuilding
            // the graph.
            Hero[shownHeroID].HeroID = shownHeroID;
            HeroName[shownHeroID].text = Store.HeroName(shownHeroID);
        }

        private void hidePick(GameObject pick)
        {
            var rt = pick.GetComponent<RectTransform>();
            Page2.DOLocalMoveX(Page2.localPosition.x + Page2.rect.width, 0.2f);
            // The panel is destroyed only after its slide-out tween completes.
            rt.DOLocalMoveX(rt.localPosition.x + rt.rect.width, 0.2f).OnComplete(() => { Destroy(pick); });
        }
    }
}
