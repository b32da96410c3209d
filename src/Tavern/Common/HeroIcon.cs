/*
 * Shows a hero as two stacked, animated sprite layers plus a downloaded portrait in IconImage. The
 * front sheet's path is the back sheet's path with "_" added. Setting HeroID loads the still
 * sprites and picks the portrait source from the Store: a cached rival's large icon when RivalID
 * is set, otherwise the hero's own IconURL, or it hides the front and portrait layers. Direction
 * methods fill parallel frame arrays that Update steps through every Delta seconds while bobbing
 * MaskImage. Downloaded textures go into a static cache keyed by URL and shared by every instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Common
{
    public class HeroIcon : MonoBehaviour
    {
        public Image BackImage;
        public Image FrontImage;
        public Image MaskImage;
        public RawImage IconImage;
        public StoreSO Store;
        public float Delta = 0.2f;
        /// <summary>
        /// Must be set before HeroID, because the setter and both sprite paths read it.
        /// </summary>
        public string RivalID = string.Empty;
        int _heroID;
        public int HeroID
        {
            get
            {
                return _heroID;
            }
            set
            {
                _heroID = value;
                // Index 1 of each sheet is the still, downward-facing middle pose.
                this.BackImage.sprite = Resources.LoadAll<Sprite>(backPath)[1];
                this.FrontImage.sprite = Resources.LoadAll<Sprite>(frontPath)[1];
                var heroTwID = this.Store.Hero[this._heroID].TwID;
                // A TwID of zero or less has no portrait to show.
                if (heroTwID > 0 && this.RivalID.Length > 0 && Ralvaro.Picker.CachedRival(heroTwID, this.RivalID) != null)
                {
                    StartCoroutine(loadIcon(Ralvaro.Picker.CachedRival(heroTwID, this.RivalID).LargeIcon));
                }
                else if (heroTwID > 0 && this.RivalID.Length == 0)
                {
                    StartCoroutine(loadIcon(this.Store.Hero[this._heroID].IconURL));
                }
                else
                {
                    // loadIcon turns these layers back on after a successful download.
                    FrontImage.gameObject.SetActive(false);
                    IconImage.gameObject.SetActive(false);
                }
            }
        }
        Sprite[] backFrames;
        Sprite[] frontFrames;
        int frameIdx;
        float stepAt;
        /// <summary>
        /// Captured at start, so the bob is an offset from the mask's placed position.
        /// </summary>
        float defaultMaskY;

        void Start()
        {
            defaultMaskY = MaskImage.rectTransform.localPosition.y;
        }

        void Update()
        {
            // Stop leaves empty arrays, which ends the animation here; a single frame would have
            // nothing to cycle.
            if (backFrames == null || backFrames.Length <= 1)
            {
                return;
            }
            if (Time.time < stepAt + Delta)
            {
                return;
            }
            // frontFrames has the same length as backFrames, since both are built from the same
            // index array.
            frameIdx = (frameIdx + 1) % backFrames.Length;
            BackImage.sprite = backFrames[frameIdx];
            FrontImage.sprite = frontFrames[frameIdx];
            MaskImage.rectTransform.localPosition = new Vector3(0, defaultMaskY + 4 * (frameIdx % 2), 0);
            stepAt = Time.time;
        }

        public void Down()
        {
            setFrames(new int[] { 0, 1, 2, 1 });
        }

        public void Left()
        {
            setFrames(new int[] { 3, 4, 5, 4 });
        }

        public void Right()
        {
            setFrames(new int[] { 6, 7, 8, 7 });
        }

        public void Up()
        {
            setFrames(new int[] { 9, 10, 11, 10 });
        }

        public void Stop()
        {
            // Reads index 1 of the current frames, so a direction method must have run first.
            BackImage.sprite = backFrames[1];
            FrontImage.sprite = frontFrames[1];
            this.backFrames = new Sprite[0];
            this.frontFrames = new Sprite[0];
            MaskImage.rectTransform.localPosition = new Vector3(0, defaultMaskY, 0);
        }

        void setFrames(int[] idx)
        {
            Sprite[] back = Resources.LoadAll<Sprite>(backPath);
            backFrames = idx.Select(e => back[e]).ToArray();
            BackImage.sprite = backFrames[0];
            Sprite[] front = Resources.LoadAll<Sprite>(frontPath);
            // The front sheet may have fewer sprites, so indices wrap; with 3 front sprites, index
            // 10 maps to 1.
            frontFrames = idx.Select(e => front[e % front.Length]).ToArray();
            FrontImage.sprite = frontFrames[0];
        }

        /// <summary>
        /// Static, so every HeroIcon reuses a texture once any of them has downloaded it.
        /// </summary>
        public static Dictionary<string, Texture2D> IconCache = new Dictionary<string, Texture2D>();

        IEnumerator loadIcon(string url)
        {
            // Only uncached URLs are fetched; two icons started together on the same URL both
            // download it.
            if (!IconCache.ContainsKey(url))
            {
                using (var www = new WWW(url))
                {
                    yield return www;
                    // On a download error the coroutine ends and the layers stay as they were.
                    if (www.error != null && www.error.Length > 0)
                    {
                        yield break;
                    }
                    IconCache[url] = www.texture;
                }
            }
            IconImage.gameObject.SetActive(true);
            IconImage.texture = IconCache[url];
            FrontImage.gameObject.SetActive(true);
        }

        string backPath
        {
            get
            {
                // With a rival the path joins the hero ID and the rival ID, e.g. hero 2 and rival
                // "b" give "Rival/2b".
                return this.RivalID.Length > 0
                ? string.Format("Rival/{0}{1}", this._heroID, this.RivalID)
                : string.Format("Hero/{0}", this._heroID);
            }
        }

        string frontPath
        {
            get
            {
                return this.backPath + "_";
            }
        }
    }
}
