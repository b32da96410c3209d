/*
 * Plays a two-character talk scene over a scrolling dungeon background, then shows a result panel
 * before loading the next scene. Callers set the static fields before the scene loads. Start fades
 * in, parses a page-based script with loadScript, and hands off to startScript or fadein. Each
 * page is either a fadein or fadeout marker or a block of lines shown by a PopupImage, and cursor
 * moves one page per startScript call. OnClick moves the lines forward, Update repeats it for skip
 * and auto mode, and the log panel lets the player jump back to an earlier line.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Tavern.Common;
using Tavern.Popup;

namespace Tavern.Quest {
    public class SwallowImage : MonoBehaviour {
        /// <summary>
        /// Start and loadScript read these when the scene starts, so they must be set before it
        /// loads; DungeonID picks the background sprite under Dungeon/.
        /// </summary>
        public static int ChiefID, DungeonID;
        /// <summary>
        /// BuddyID is 1 if never set. Story selects the talk file and is passed to the result panel
        /// plus one.
        /// </summary>
        public static int BuddyID = 1, Story;
        /// <summary>
        /// Chooses which branch of a success/fail script is read, and is passed to the result
        /// panel.
        /// </summary>
        public static bool Success;
        /// <summary>
        /// Extra bottom padding added to the log list in Start.
        /// </summary>
        public static int BottomPadding;
        public RectTransform ZoomTransform;
        public Image[] BgImage;
        public GameObject ChiefGO, BuddyGO, MenuGO;
        public ScrollRect LogScroll;
        public Image AutoImage, SkipImage;
        public GameObject ResultGO;
        public GameObject PopupPrefab, LogPrefab;
        [SerializeField] public StoreSO Store;
        [SerializeField] public BackKeySO BackStack;
        [SerializeField] public CommonAudioSource Audio;
        /// <summary>
        /// Script lines equal to these words act as markers rather than text.
        /// </summary>
        private class Keyword {
            public const string success = "success";
            public const string fail = "fail";
            public const string fadein = "fadein";
            public const string fadeout = "fadeout";
        }

        // Constants
        private const int zoomRate = 2;
        /// <summary>
        /// Seconds that auto mode waits after a line finishes before advancing.
        /// </summary>
        private const float slowTime = 2;

        // Values
        private bool scroll;
        /// <summary>
        /// The current line popup; it is null between pages and during the fade animations, so
        /// OnClick does nothing then.
        /// </summary>
        private GameObject popupGameObject;
        /// <summary>
        /// Script pages in order; each fadein or fadeout marker is a one-item page of its own,
        /// followed by the page of lines that comes after it.
        /// </summary>
        private List<List<string>> script;
        /// <summary>
        /// Index into BgImage of the image that will next scroll out at the top.
        /// </summary>
        private int headBgIdx;
        private bool skip, auto;
        /// <summary>
        /// The last fade sequence; while it plays, a click speeds it up instead of advancing the
        /// text.
        /// </summary>
        private Sequence currentSeq;
        /// <summary>
        /// Time the current line finished; float.MaxValue while no finished line is waiting, which
        /// keeps auto mode from advancing.
        /// </summary>
        private float lineDoneAt;
        /// <summary>
        /// Index of the next page that startScript will show.
        /// </summary>
        private int cursor;
        /// <summary>
        /// Log entries in display order, matched by index to the logAt value each log button holds.
        /// </summary>
        private List<GameObject> logs = new List<GameObject>();

        private IEnumerator Start() {
            var img = GetComponent<Image>();
            img.color = Color.black;
            yield return null;  // ぼかし待ち

            // Place up character icon.
            foreach (var it in BgImage) {
                it.sprite = Resources.Load<Sprite>($"Dungeon/{DungeonID}");
            }
            var frameHeight = GetComponent<RectTransform>().rect.height;
            var heroHeight = ChiefGO.GetComponent<RectTransform>().rect.height;
            var heroicon = ChiefGO.GetComponent<HeroIcon>();
            heroicon.HeroID = ChiefID;
            heroicon.Down();
            var buddyicon = BuddyGO.GetComponent<HeroIcon>();
            buddyicon.HeroID = BuddyID;
            buddyicon.Down();
            var chiefRT = ChiefGO.GetComponent<RectTransform>();
            // Both icons are lifted by half the frame height plus half their own height, so they
            // begin outside the frame; fadein later moves them to their talking position.
            chiefRT.localPosition += new Vector3(0, (frameHeight + heroHeight) / 2, 0);
            var buddyRT = BuddyGO.GetComponent<RectTransform>();
            buddyRT.localPosition += new Vector3(0, (frameHeight + heroHeight) / 2, 0);

            // Hide Menu.
            MenuGO.SetActive(false);
            LogScroll.content.GetComponent<VerticalLayoutGroup>().padding.bottom += BottomPadding;  // スマホ用

            // Load script.
            var sq = DOTween.Sequence()
                .Append(img.DOFade(0, 1).SetEase(Ease.Linear))
                .AppendInterval(1);
            sq.AppendCallback(() => {
                // A script that contains a fadein marker starts with its first page as it is; a
                // script without one gets the fadein animation before its first lines.
                var wasFadeIn = loadScript();
                if (wasFadeIn) {
                    startScript();
                } else {
                    fadein();
                }
                MenuGO.SetActive(true);
            });
        }

        private void Update() {
            // Scroll background.
            if (scroll) {
                // Once the top image has moved past its own height, it is placed one height below
                // the image before it in the array (wrapping to the last image for index 0), and
                // the next image becomes the top. With three images and headBgIdx 0, image 0 goes
                // below image 2 and headBgIdx becomes 1.
                var bgRT = BgImage[headBgIdx].rectTransform;
                if (bgRT.anchoredPosition.y > bgRT.sizeDelta.y) {
                    var prevRT = BgImage[(headBgIdx - 1 + BgImage.Length) % BgImage.Length].rectTransform;
                    bgRT.anchoredPosition = prevRT.anchoredPosition + new Vector2(0, -prevRT.sizeDelta.y);
                    headBgIdx = (headBgIdx + 1) % BgImage.Length;
                }
                // Backgrounds move upward at 200 units per second, whatever the frame rate.
                var scrollSpeed = new Vector2(0, 200 * Time.deltaTime);
                foreach (var it in BgImage) {
                    it.rectTransform.anchoredPosition += scrollSpeed;
                }
            }

            // Click -> Next.
            if (skip) {
                // Skip mode calls OnClick every frame, which either speeds up a running animation
                // or moves the popup on.
                OnClick();
            }
            if (auto) {
                // Auto mode advances once slowTime seconds have passed since the line finished;
                // with lineDoneAt at 10.0, it fires on the first frame after 12.0.
                if (Time.time - slowTime > lineDoneAt) {
                    OnClick();
                }
            }
        }

        public void OnClick() {
           // スキップが遅い
            if (currentSeq != null && currentSeq.IsPlaying()) {
                // A click during a fade or zoom plays the rest at ten times speed rather than
                // cutting it short.
                currentSeq.timeScale = 10;
                return;
            }
            // Next line.
            if (popupGameObject == null) {
                return;
            }
            var popup = popupGameObject.GetComponent<PopupImage>();
            // When Next reports Done, the popup's page has no lines left, so the popup is
            // destroyed and either the next page or the result panel follows.
            if (popup.Next().Done) {
                Destroy(popupGameObject);
                popupGameObject = null;
                if (cursor < script.Count) {
                    startScript();
                } else {
                    // After the last page, the image is dimmed to half opacity behind the result
                    // panel; the result's callback fades it back to opaque and then loads the
                    // tutorial or tavern scene.
                    var img = GetComponent<Image>();  // ぼかし対象
                    img.DOFade(0.5f, 0.2f);
                    ResultGO.SetActive(true);
                    var result = ResultGO.GetComponent<ResultGO>();
                    result.ChiefID = ChiefID;
                    result.BuddyID = BuddyID;
                    result.Success = Success;
                    result.Story = Story + 1;
                    result.Callback = () => {
                        ResultGO.SetActive(false);
                        var sq = DOTween.Sequence()
                            .Append(img.DOFade(1, 1).SetEase(Ease.Linear))
                            .AppendInterval(1);
                        sq.AppendCallback(() => SceneManager.LoadScene(Store.TutorialQuest ? "tutorial" : "tavern"));
                    };
                }
            }
            // Any click that reaches a popup resets the line-done time, so auto mode waits for the
            // popup's LineDoneCallback before advancing again.
            lineDoneAt = float.MaxValue;
        }

        /// <summary>
        /// Ignored while the log is open. Turning auto on clears skip; if a line has already
        /// finished, the wait restarts from now, so the next line comes slowTime seconds later
        /// rather than at once.
        /// </summary>
        public void OnAutoClick() {
            if(LogScroll.IsActive()){
            return;
            }
            auto = !auto;
            skip = false;
            setAutoSkipColor();
            if (auto && lineDoneAt < float.MaxValue /* skipでない */) {
                lineDoneAt = Time.time;
            }
            if(auto){
            Audio.PlayOK();
            }else{
            Audio.PlayNG();
            }
        }
        /// <summary>
        /// Toggles skip and clears auto, and is ignored while the log is open; the button colors
        /// and sound follow the new state.
        /// </summary>
        public void OnSkipClick() {
            if(LogScroll.IsActive()){
            return;
            }
            skip = ! skip;
            auto = false;
            setAutoSkipColor();
            if(skip){
            Audio.PlayOK();
            }else{
            Audio.PlayNG();
            }
        }
        /// <summary>
        /// Opening or closing the log stops both auto and skip, so no lines advance behind it.
        /// </summary>
        public void OnLogClick() {
            auto = false;
            skip = false;
            LogScroll.gameObject.SetActive(! LogScroll.gameObject.activeSelf);
            setAutoSkipColor();
            if(LogScroll.IsActive()){
            Audio.PlayOK();
            // Each push here is matched by a pop when the log closes, through this same toggle
            // or a click on one of its lines.
            BackStack.Push(OnLogClick);
            }else{
            Audio.PlayNG();
            BackStack.Pop();
            }
        }
        private void setAutoSkipColor() {
            AutoImage.color = auto ? Color.magenta : Color.white;
            SkipImage.color = skip ? Color.magenta : Color.white;
        }

        /// <summary>
        /// Reads Talk/{Chief}{Buddy}_{Story} using the Chief and Buddy of a Couple built from the
        /// two IDs, and returns whether any fadein marker was seen. When Success is false, a
        /// success line skips ahead to the first line starting with fail; when Success is true, a
        /// fail line ends reading. For lines a, success, b, fail, c, the page holds a and c when
        /// Success is false, and a and b when it is true.
        /// </summary>
        private bool loadScript() {
            var couple = new Couple(ChiefID, BuddyID);
            var textAsset = Resources.Load<TextAsset>($"Talk/{couple.Chief}{couple.Buddy}_{Story}");
            var sr = new StringReader(textAsset.text);
            script = new List<List<string>>();
            var lines = new List<string>();
            script.Add(lines);
            var wasFadeIn = false;
            while (sr.Peek() > -1) {
                var line = sr.ReadLine();
                if (line.Equals(Keyword.success)) {
                    if (! Success) {
                        while (! line.StartsWith(Keyword.fail)) {
                            line = sr.ReadLine();
                        }
                    }
                } else if (line.Equals(Keyword.fail)) {
                    if (Success) {
                        break;
                    }
                } else if (line.Equals(Keyword.fadeout) || line.Equals(Keyword.fadein)) {
                    // 改ページ
                    script.Add(new List<string>() { line });
                    // A fresh page starts after each marker, so a marker on the last line leaves
                    // an empty final page.
                    lines = new List<string>();
                    script.Add(lines);
                    if (line.Equals(Keyword.fadein)) {
                        wasFadeIn = true;
                    }
                } else {
                    lines.Add(line);
                }
            }
            return wasFadeIn;
        }

        /// <summary>
        /// Shows the page at cursor and then advances cursor by one, marker pages included, so the
        /// fade sequences' completion callbacks call startScript for the page after the marker.
        /// </summary>
        private void startScript() {
            var chiefRT = ChiefGO.GetComponent<RectTransform>();
            if (script[cursor][0].Equals(Keyword.fadein)) {
                fadein();
            } else if (script[cursor][0].Equals(Keyword.fadeout)) {
                // A fadeout zooms back to normal size, stops the background scroll, and moves both
                // icons down by half the frame height plus half their own height before starting
                // the next page.
                var frameHeight = GetComponent<RectTransform>().rect.height;
                var heroHeight = chiefRT.rect.height;
                currentSeq = DOTween.Sequence()
                    .Append(ZoomTransform.DOScale(1, 2).SetEase(Ease.Linear))
                    .AppendCallback(() => scroll = false)
                    .Join(chiefRT.DOLocalMoveY(-(frameHeight + heroHeight) / 2, 2).SetEase(Ease.Linear))
                    .Join(BuddyGO.GetComponent<RectTransform>().DOLocalMoveY(-(frameHeight + heroHeight) / 2, 2).SetEase(Ease.Linear))
                    .OnComplete(startScript);
            } else {
                popupGameObject = Instantiate(PopupPrefab, transform);
                var popup = popupGameObject.GetComponent<PopupImage>();
                // Points the popup's arrow at the speaker's icon; positions are multiplied by
                // zoomRate because the scene is zoomed in while lines show. Any other talker gets
                // 0.
                popup.ArrowX = (talker, _) => {
                    if (talker == ChiefID) {
                        return chiefRT.localPosition.x * zoomRate;
                    } else if (talker == BuddyID) {
                        return BuddyGO.GetComponent<RectTransform>().localPosition.x * zoomRate;
                    }
                    return 0;
                };
                // cursor is copied because it is incremented below before any line is logged, and
                // each log button must keep the page it came from.
                var cursorAt = cursor;
                // Each line shown adds a log entry whose button jumps back to that page and line
                // index.
                popup.LineStartCallback = (line, idx) => {
                    var log = Instantiate(LogPrefab, LogScroll.content);
                    var dummy = new Dictionary<string, string>();  // rubyなし
                    log.GetComponent<TalkerGO>().Apply(line, dummy, dummy);
                    log.transform.Find("text/body").GetComponent<Text>().text = line.Text;
                    var logAt = logs.Count;
                    log.GetComponent<Button>().onClick.AddListener(() => onLogClick(cursorAt, idx, logAt));
                    logs.Add(log);
                };
                // Records when a line finished so auto mode can count slowTime from it.
                popup.LineDoneCallback = () => {
                    lineDoneAt = Time.time;
                };
                // Starts the page at its first line.
                popup.SetScript(script[cursor].ToArray(), 0);
            }
            cursor += 1;
        }
        private void fadein() {
            // Raises both icons to half their height plus 24, then starts the background scroll,
            // zooms to zoomRate, and shows the page at cursor.
            var heroHeight = ChiefGO.GetComponent<RectTransform>().rect.height;
            currentSeq = DOTween.Sequence()
                .Append(DOTween.Sequence()
                    .Join(ChiefGO.GetComponent<RectTransform>().DOLocalMoveY(heroHeight / 2 + 24, 2).SetEase(Ease.Linear))
                    .Join(BuddyGO.GetComponent<RectTransform>().DOLocalMoveY(heroHeight / 2 + 24, 2).SetEase(Ease.Linear)))
                .AppendCallback(() => scroll = true)
                .Append(ZoomTransform.DOScale(new Vector3(zoomRate, zoomRate, 1), 2).SetEase(Ease.Linear))
                .AppendCallback(startScript);
        }

        /// <summary>
        /// Jumps back to a logged line: closes the log and pops its back handler, deletes that
        /// line's log entry and every later one, and restarts the page at cursorAt from lineAt in
        /// the current popup. With five logs and logAt 3, entries 4 and 3 are removed, leaving
        /// three.
        /// </summary>
        private void onLogClick(int cursorAt, int lineAt, int logAt) {
            LogScroll.gameObject.SetActive(false);
            BackStack.Pop();
            if (popupGameObject == null) {
                return;
            }
            // 表示済みのログを削除する。
            while (logs.Count > logAt) {
                Destroy(logs[logs.Count - 1]);
                logs.RemoveAt(logs.Count - 1);
            }
            // LINEを切替える。
            var popup = popupGameObject.GetComponent<PopupImage>();
            popup.SetScript(script[cursorAt].ToArray(), lineAt);
            // cursor is set past the restored page, so the page shown next is the one after it.
            cursor = cursorAt + 1;
        }
    }
}
