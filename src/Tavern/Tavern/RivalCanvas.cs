/*
 * Plays a scripted rival scene for the hero chosen through the static HeroID before the scene
 * loads. Start reads Resources/Rival/<HeroID> into a queue of entries: each line starting with a
 * command word becomes one entry split on spaces, and runs of other lines form one dialogue entry.
 * step runs the head entry; commands remove themselves and call step again, at once or when their
 * tween ends, while a dialogue entry spawns a PopupImage and waits for OnClick. After the last
 * entry's popup, the smoke fades in and the tavern scene loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tavern.Common;
using Tavern.Popup;
using Tavern.Ralvaro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using System.IO;

namespace Tavern.Tavern {
	public class RivalCanvas : MonoBehaviour {
		public static int HeroID;  // どのキャラが話をするか。スクリプトの外で指示。
		public HeroIcon Hero;  // 主人公のアイコン
		public HeroIcon RivalA;  // ライバルAのアイコン
		public HeroIcon RivalB;  // ライバルBのアイコン
		public Image Smoke; // フェード用の幕
		public RectTransform TopRT; // 上の位置
		public RectTransform RightRT; // 主人公が立つ場所
		public RectTransform CenterRT; // 真ん中あたりにいる
		public RectTransform QuestRT; // それ以外の名前のときの位置
		public RectTransform EnterRT; // 最初に登場する位置
		public StoreSO Store;
		public GameObject PopupPrefab;  // ポップアップのPrefab
		private List<List<string>> scripts;  // 複数行の会話スクリプト
		private GameObject popupGameObject;  // ポップアップオブジェクト
        /// <summary>
        /// Starts from this hero's RivalName entry; Start overwrites a key with a cached SNS user's
        /// name.
        /// </summary>
        private Dictionary<string, string> names = new Dictionary<string, string>();  // ライバルキャラクターの名前は文章中の表現で実際の名前を逆引きする
        /// <summary>
        /// Holds a key only for rivals with a cached SNS user.
        /// </summary>
        private Dictionary<string, string> icons = new Dictionary<string, string>();  // ライバルのアイコンURL
        /// <summary>
        /// Indexed by HeroID, so it covers heroes 0 to 5; only heroes 3 and 4 have a second rival
        /// "b".
        /// </summary>
        public static Dictionary<string, string>[] RivalName = new Dictionary<string, string>[] {  // キャラごとのライバルの名前
			new Dictionary<string, string> { { "a", "集英" } },
			new Dictionary<string, string> { { "a", "里美" } },
			new Dictionary<string, string> { { "a", "遥" } },
			new Dictionary<string, string> { { "a", "美咲" }, { "b", "茂" } },
			new Dictionary<string, string> { { "a", "秋子" }, { "b", "美男" } },
			new Dictionary<string, string> { { "a", "次郎" } },
		};

        // 会話スクリプトを読み込んで始める
        private void Start() {
            Hero.HeroID = HeroID;
            RivalA.gameObject.SetActive(false);
            RivalB.gameObject.SetActive(false);
            // Opaque smoke covers the scene until a fadein command clears it.
            Smoke.color = Color.black;
            StringReader reader = new StringReader (Resources.Load<TextAsset> ($"Rival/{HeroID}").text);
            List<string> currentList = null;
            scripts = new List<List<string>> ();
            while (reader.Peek() > -1) {
                string line = reader.ReadLine ();
                string[] split = line.Split (' ');
                string keyword = split [0];
                // The lines "fadein", "hello", "bye", "set ra center", "ok" become four entries:
                // [fadein], [hello, bye], [set, ra, center], [ok].
                if (keyword.Equals (Keyword.fadein) || keyword.Equals (Keyword.set) || keyword.Equals (Keyword.move) || keyword.Equals (Keyword.exit)) {
                    // Resetting currentList keeps dialogue before and after a command in separate
                    // entries.
                    currentList = null;
                    scripts.Add (new List<string> (split));
                } else {
                    if (currentList == null) {
                        currentList = new List<string> ();
                        scripts.Add (currentList);
                    }
                    currentList.Add (line);
                }
            }
			// A copy, so the substitutions below leave the static RivalName table untouched.
			names = new Dictionary<string, string> (RivalName [HeroID]);
			// ライバルを取得していたら名前とアイコンを差し替える
			SNSUser user = Picker.CachedRival(Store.Hero[HeroID].TwID, "a");
			if (user != null) {
				names ["a"] = user.Name;
                icons["a"] = user.LargeIcon;
            }
			SNSUser user2 = Picker.CachedRival (Store.Hero [HeroID].TwID, "b");
			if (user2 != null) {
				names ["b"] = user2.Name;
                icons ["b"] = user2.LargeIcon;
            }
			step ();
		}

		/// <summary>
		/// Words that mark a command line; any other first word marks dialogue.
		/// </summary>
		private class Keyword {
			public const string fadein = "fadein";
			public const string set = "set";
			public const string move = "move";
			public const string exit = "exit";
		}

        // タップしたら次
        public void OnClick() {
            // Taps do nothing while commands run and no popup is shown.
            if (popupGameObject == null) {
                return;
            }
            PopupImage image = popupGameObject.GetComponent<PopupImage> ();
            var result = image.Next ();
            if (result.Done) {
                Destroy (popupGameObject);
                popupGameObject = null;
                // On the last entry, the scene fades to the smoke and returns to the tavern.
                if (scripts.Count > 1) {  // scriptを切るようにした
                    scripts.RemoveAt (0);
                    step ();
                } else {
                    Smoke.DOFade (1f, 1f).SetEase (Ease.Linear).OnComplete (() => {
                        SceneManager.LoadScene ("tavern");
                    });
                }
            }
        }

        private void step () {
            // Command entries read [keyword, target, position]; target "ra" means rival A,
            // anything else rival B.
            if (scripts [0] [0].Equals (Keyword.fadein)) {
                Smoke.DOFade (0f, 1f).SetEase (Ease.Linear).OnComplete (() => {
                    scripts.RemoveAt (0);
                    step ();
                });
            } else if (scripts [0] [0].Equals (Keyword.set)) {
                // set places the icon at once, without animation, and continues in the same call.
                bool isRivalA = scripts [0] [1].Equals ("ra");
                HeroIcon icon = isRivalA ? RivalA : RivalB;
                icon.gameObject.SetActive (true);
                icon.RivalID = isRivalA ? "a" : "b";
                icon.HeroID = HeroID;
                icon.GetComponent<RectTransform>().localPosition = name2position (scripts [0] [2]);
                scripts.RemoveAt (0);
                step ();
            } else if (scripts [0] [0].Equals (Keyword.move)) {
                HeroIcon icon = scripts [0] [1].Equals ("ra") ? RivalA : RivalB;
                var rt = icon.GetComponent<RectTransform> ();
                var from = rt.localPosition;
                var to = name2position (scripts [0] [2]);
                // Duration is the Manhattan distance over 300: from (0,0) to (300,-150) takes
                // 450/300 = 1.5 s. Facing follows the larger axis; here |dx| 300 beats |dy| 150,
                // so Right is called, and ties also go horizontal.
                var diffx = Mathf.Abs (from.x - to.x);
                var diffy = Mathf.Abs (from.y - to.y);
                var distance = diffx + diffy;
                if (Mathf.Abs (to.y - from.y) > Mathf.Abs (to.x - from.x)) {
                    if (to.y > from.y) {
                        icon.Up ();
                    } else {
                        icon.Down ();
                    }
                } else {
                    if (to.x > from.x) {
                        icon.Right ();
                    } else {
                        icon.Left ();
                    }
                }
                rt.DOLocalMove (to, distance / 300f).SetEase (Ease.Linear).OnComplete (() => {
                    // After arriving, the icon faces down and stops before the next entry runs.
                    icon.Down ();
                    icon.Stop ();
                    scripts.RemoveAt (0);
                    step ();
                });
            } else if (scripts [0] [0].Equals (Keyword.exit)) {
                // exit only hides the icon; a later move starts from where it was left.
                HeroIcon icon = scripts [0] [1].Equals ("ra") ? RivalA : RivalB;
                icon.gameObject.SetActive (false);
                scripts.RemoveAt (0);
                step ();
            } else {
                // A dialogue entry stays queued until OnClick sees its popup done; ArrowX returns
                // the x of rival A for "a", rival B for "b", and otherwise the hero's.
                popupGameObject = Instantiate (PopupPrefab, transform);
                PopupImage popup = popupGameObject.GetComponent<PopupImage> ();
                popup.RivalName = names;
                popup.RivalIcon = icons;
                popup.ArrowX = (heroID, rivalID) => {
                    HeroIcon icon = Hero;
                    if (rivalID.Equals ("a")) {
                        icon = RivalA;
                    }
                    if (rivalID.Equals ("b")) {
                        icon = RivalB;
                    }
                    return icon.GetComponent<RectTransform> ().localPosition.x;
                };
                popup.SetScript(scripts[0].ToArray(), 0);
            }
        }

        // 名前表現からロケーションに変換
        private Vector3 name2position (string name) {
			// Combined words take x from the first marker and y from the second; an unknown word
			// falls back to QuestRT.
			if (name.Equals ("top")) {
				return TopRT.localPosition;
			} else if (name.Equals ("right")) {
				return RightRT.localPosition;
			} else if (name.Equals ("center")) {
				return CenterRT.localPosition;
			} else if (name.Equals ("enter")) {
				return EnterRT.localPosition;
			} else if (name.Equals ("center_right")) {
				return new Vector3 (CenterRT.localPosition.x, RightRT.localPosition.y);
			} else if (name.Equals ("top_center")) {
				return new Vector3 (TopRT.localPosition.x, CenterRT.localPosition.y);
			} else if (name.Equals ("center_top")) {
                return new Vector3(CenterRT.localPosition.x, TopRT.localPosition.y);
            } else {
				return QuestRT.localPosition;
			}
		}
	}
}
