/*
 * Gives the game a single entry point for SNS account lookups. The static Picker forwards ranking,
 * search and post-search requests to a Weibo or Twitter implementation chosen from Config.Sns. It
 * also keeps the last ranking and each hero's two rivals in static caches. PickGO is the picker
 * screen: on start it asks Picker for the heroine ranking and lists the result as PickItem
 * entries, and it lists search results the same way. Each PickItem shows one user's name, screen
 * name and icon, and passes that user to the callback PickGO gives it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using DG.Tweening;
using Tavern.Common;
using Tavern.Popup;

namespace Tavern.Ralvaro {
    //-------------------------------------------------------
    // Picker service for "HEROINE RANKING"
    //-------------------------------------------------------
    //-------------------------------------------------------
    public static class Picker {
        /// <summary>
        /// Chosen once, when the class is first used.
        /// </summary>
        private static IPicker pickerImpl = getPickerImpl();
        /// <summary>
        /// Result of the last CacheRank; empty until one completes.
        /// </summary>
        private static SNSUser[] rankCache = new SNSUser[] { };
        /// <summary>
        /// Rivals for each hero account ID, stored under the keys "a" and "b".
        /// </summary>
        private static Dictionary<long, Dictionary<string, SNSUser>> rivalCache = new Dictionary<long, Dictionary<string, SNSUser>>();

        private static IPicker getPickerImpl() {
        if (Config.Sns == SNS.Weibo) {
        return new WeiboPickerImpl();
        } else {
        return new TwitterPickerImpl();
        }
        }

        public static SNSUser CachedUser {
            get {
                return (rankCache.Length > 0) ? rankCache[0] : null;
            }
        }
        /// <summary>
        /// Returns null when the hero has no cached rivals; for a cached hero, any rivalID other
        /// than "a" or "b" throws KeyNotFoundException.
        /// </summary>
        public static SNSUser CachedRival(long heroTwID, string rivalID) {
            if (!rivalCache.ContainsKey(heroTwID)) {
                return null;
            }
            return rivalCache[heroTwID][rivalID];
        }
        /// <summary>
        /// Ranks with the given famous IDs first and no seed accounts.
        /// </summary>
        public static void PickHeroineRank(MonoBehaviour owner, long[] famous, Action<SNSUser[]> callback) {
            pickerImpl.Calc(owner, famous, new long[] { }, callback);
        }
        /// <summary>
        /// Uses the IDs of heroes with a linked account (TwID above 0) as seeds, stores the result
        /// for CachedUser, then passes it to the optional callback.
        /// </summary>
        public static void CacheRank(MonoBehaviour owner, StoreSO store, Action<SNSUser[]> callback = null) {
            var seed = store.Hero.Where(e => e.TwID > 0).Select(e => e.TwID).ToArray();
            pickerImpl.Calc(owner, new long[] { }, seed, users => {
                rankCache = users;
                if (callback != null) {
                    callback(users);
                }
            });
        }
        /// <summary>
        /// Takes the first two of each linked hero's ranking as its rivals "a" and "b" (both or
        /// none), asking one hero after another, then runs the callback once; a null callback is
        /// ignored.
        /// </summary>
        public static void CacheRival(MonoBehaviour owner, StoreSO store, Action callback) {
            cacheRival(owner, store.Hero.Where(e => e.TwID > 0).Select(e => e.TwID).ToList(), callback);
        }
        /// <summary>
        /// Handles the first ID and recurses on the rest from inside its callback, so the requests
        /// run one at a time. A hero with fewer than two results keeps whatever rivals were cached
        /// for it before.
        /// </summary>
        private static void cacheRival(MonoBehaviour owner, List<long> heroTwIDs, Action callback) {
            if (heroTwIDs.Count == 0) {
                if (callback != null) {
                    callback();
                }
                return;
            }
            var heroTwID = heroTwIDs[0];
            pickerImpl.Calc(owner, new long[] { }, new long[] { heroTwID }, users => {
                if (users.Length >= 2) {
                    rivalCache[heroTwID] = new Dictionary<string, SNSUser> { { "a", users[0] }, { "b", users[1] } };
                }
                cacheRival(owner, heroTwIDs.Skip(1).ToList(), callback);
            });
        }

        public static void Search(MonoBehaviour owner, string query, Action<SNSUser[]> callback) {
            pickerImpl.Search(owner, query, callback);
        }
        public static void SearchPost(MonoBehaviour owner, string query, Action<SNSPost[]> callback) {
            pickerImpl.SearchPost(owner, query, callback);
        }
    }

    //-------------------------------------------------------
    // Picker GameObject for "HEROINE RANKING"
    //-------------------------------------------------------
    //-------------------------------------------------------
    public class PickGO : MonoBehaviour {
        public InputField SearchInput;
        public ScrollRect ResultScroll;
        public Text LoadingText;
        public GameObject ItemPrefab;
        [SerializeField] public BackKeySO BackStack;
        /// <summary>
        /// Set by the creator before Start runs; Famous feeds the ranking request, and the
        /// callbacks run on pick, clear and back.
        /// </summary>
        [NonSerialized] public long[] Famous = new long[] { };
        [NonSerialized] public Action<SNSUser> PickCallback = user => { };
        [NonSerialized] public Action ClearCallback = () => { };
        [NonSerialized] public Action BackCallback = () => { };

        private List<GameObject> items = new List<GameObject>();
        /// <summary>
        /// True once Start's half-second wait has pushed OnBackClick; a picker destroyed before
        /// then pops nothing.
        /// </summary>
        private bool pushed;

        private IEnumerator Start() {
            StartCoroutine(stepLoading(0));
            // The ranking and any search both go through listUsers, so whichever answers last
            // decides the list shown.
            Picker.PickHeroineRank(this, Famous, users => {
                listUsers(users);
            });
            // The back handler is pushed only after half a second.
            yield return new WaitForSeconds(0.5f);
            BackStack.Push(OnBackClick);
            pushed = true;
        }
        private void OnDestroy() {
            // Pops whatever is on top of the stack once this picker's handler has been pushed,
            // assuming it is still the most recent push.
            if (pushed) {
                BackStack.Pop();
            }
        }

        public void OnSearchClick() {
            // An empty query is ignored.
            if (SearchInput.text.Length <= 0) {
                return;
            }
            LoadingText.gameObject.SetActive(true);
            Picker.Search(this, SearchInput.text, users => {
                listUsers(users);
            });
        }
        public void OnClearClick() {
            ClearCallback();
        }
        public void OnBackClick() {
            BackCallback();
        }
        /// <summary>
        /// Hides the loading text and replaces all listed items with one PickItem per user, each
        /// wired to PickCallback.
        /// </summary>
        private void listUsers(SNSUser[] users) {
            LoadingText.gameObject.SetActive(false);
            items.ForEach(it => Destroy(it));
            items.Clear();
            users.ToList().ForEach(it => {
                var item = Instantiate(ItemPrefab, ResultScroll.content);
                item.GetComponent<PickItem>().User = it;
                item.GetComponent<PickItem>().Callback = PickCallback;
                items.Add(item);
            });
        }
        /// <summary>
        /// Every half second, shows Loading followed by 0 to 3 dots, cycling 0, 1, 2, 3, 0. Each
        /// step starts the next as a new coroutine, so the cycle runs until the object is
        /// destroyed.
        /// </summary>
        private IEnumerator stepLoading(int counter) {
            yield return new WaitForSeconds(0.5f);
            var sb = new StringBuilder("Loading");
            for (var i = 0; i < counter; ++i) {
                sb.Append(".");
            }
            LoadingText.text = sb.ToString();
            StartCoroutine(stepLoading((counter + 1) % 4));
        }
    }

    //-------------------------------------------------------
    // Picker GameObject for item in the search result.
    //-------------------------------------------------------
    //-------------------------------------------------------
    public class PickItem : MonoBehaviour {
        public SNSUser User;
        public RawImage IconImage;
        public Text NameText;
        public Text ScreenNameText;
        public Action<SNSUser> Callback = user => { };

        /// <summary>
        /// PickGO sets User and Callback right after Instantiate, before Start runs, so both are in
        /// place here.
        /// </summary>
        private void Start() {
            NameText.text = User.Name;
            ScreenNameText.text = $"@{User.ScreenName}";
            StartCoroutine(loadIcon(User.Icon));
            GetComponent<Button>().onClick.AddListener(() => Callback(User));
        }
        /// <summary>
        /// On a download error, the icon is left unchanged.
        /// </summary>
        private IEnumerator loadIcon(string url) {
            using (var www = new WWW(url)) {
                yield return www;
                if (www.error != null && www.error.Length > 0) {
                    yield break;
                }
                IconImage.texture = www.texture;
            }
        }
    }
}
