/*
 * Fills a speaker panel from a talk line. Narration (HeroID -1) hides the name and icon; otherwise
 * it shows the rival or hero name and picks an avatar: a remote icon for a rival with an icon URL
 * or a hero with TwID above 0, else a colored background with the name's first character. Icons
 * load in a coroutine through the shared HeroIcon.IconCache. A coroutine can't start on an
 * inactive object, so the URL is parked in iconURL and loaded in OnEnable.
 */
using Tavern.Common;
using Tavern.Popup;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Popup {
    public class TalkerGO : MonoBehaviour {
        public RawImage IconImage;
        public GameObject IconLayoutGO;
        public Text InitialText;
        public Text NameText;
        public StoreSO Store;

        /// <summary>
        /// Indexed by HeroID modulo 6, e.g. hero 7 uses the second color.
        /// </summary>
        static string[] heroColor = new string[] {
            "8899A6",
            "BE1931",
            "E95F28",
            "3B94D9",
            "4A913C",
            "744EAA"
        };
        static Dictionary<string, string> rivalColor = new Dictionary<string, string>() {
            { "a", "FFAC33" },
            { "b", "4A913C" },
        };
        /// <summary>
        /// URL parked by Apply while inactive; OnEnable loads it and clears it.
        /// </summary>
        string iconURL;

        void OnEnable() {
            if (iconURL == null) {
                return;
            }
            StartCoroutine(loadIcon(iconURL));
            iconURL = null;
        }
        public void Apply(ITalkLine line, Dictionary<string, string> rivalName, Dictionary<string, string> rivalIcon) {
            // An earlier speaker's parked or loading avatar must not land on this one.
            iconURL = null;
            StopAllCoroutines();
            if (line.HeroID == -1) {
                NameText.gameObject.SetActive(false);
                IconLayoutGO.SetActive(false);
                return;
            }
            NameText.gameObject.SetActive(true);
            string name = Store.HeroName(line.HeroID);
            if (line.RivalID.Length > 0) {
                // A rival key overrides the hero name and must exist in rivalName.
                name = rivalName[line.RivalID];
            }
            NameText.text = name;
            IconLayoutGO.SetActive(true);
            // A rival icon takes precedence over both the hero's icon and the colored fallback.
            if (rivalIcon.ContainsKey(line.RivalID)) {
                if (gameObject.activeInHierarchy) {
                    StartCoroutine(loadIcon(rivalIcon[line.RivalID]));
                } else {
                    iconURL = rivalIcon[line.RivalID];
                }
                InitialText.text = string.Empty;
                return;
            }
            // Uses the hero's remote icon only when TwID is above 0 and the line has no rival.
            if (Store.Hero[line.HeroID].TwID > 0 && line.RivalID.Length == 0) {
                if (gameObject.activeInHierarchy) {
                    StartCoroutine(loadIcon(Store.Hero[line.HeroID].IconURL));
                } else {
                    iconURL = Store.Hero[line.HeroID].IconURL;
                }
                InitialText.text = string.Empty;
                return;
            }
            // The fallback clears the texture so only the tint color shows.
            IconImage.texture = null;
            Color color = Color.black;
            // The rival's color is tried first; a missing key or failed parse falls back to the
            // hero color, then black.
            if (rivalColor.ContainsKey(line.RivalID) && ColorUtility.TryParseHtmlString("#"+rivalColor[line.RivalID], out color)) {
                IconImage.color = color;
            } else if (ColorUtility.TryParseHtmlString("#"+heroColor[line.HeroID % heroColor.Length], out color)) {
                IconImage.color = color;
            } else {
                IconImage.color = Color.black;
            }
            // Shows the name's first character, or "-" for an empty name.
            InitialText.text = name.Length > 0 ? name[0].ToString() : "-";
        }
        IEnumerator loadIcon(string url) {
            // Downloads only URLs missing from the cache; on a download error the coroutine exits
            // and leaves the image unchanged.
            if (!HeroIcon.IconCache.ContainsKey(url)) {
                using (WWW www = new WWW(url)) {
                    yield return www;
                    if (www.error != null && www.error.Length > 0) {
                        yield break;
                    }
                    HeroIcon.IconCache[url] = www.texture;
                }
            }
            // The RawImage color tints its texture, so white shows the icon in its own colors.
            IconImage.color = Color.white;
            IconImage.texture = HeroIcon.IconCache[url];
        }
    }
}
