/*
 * Plays a looping walk cycle on the Image of this object. A direction method loads the hero's
 * sprite sheet and picks four of its sprites. Update then advances one frame every Delta seconds
 * and bobs IconImage up by 4 units on odd frames. Stop freezes the animation on a single frame.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Common
{
    public class HeroAnimator : MonoBehaviour
    {
        public RawImage IconImage;
        public Sprite[] Frames = new Sprite[0];
        public float Delta = 0.2f;
        int frameIdx;
        float stepAt;
        Image _image;
        Image image
        {
            get
            {
                if (_image == null)
                {
                    _image = GetComponent<Image>();
                }
                return _image;
            }
        }

        void Update()
        {
            // Frame timer: waits until Delta seconds have passed since the last step.
            if (Time.time < stepAt + Delta)
            {
                return;
            }
            // Wraps the frame index around the pattern; with four frames, index 3 goes back to 0.
            frameIdx = (frameIdx + 1) % Frames.Length;
            image.sprite = Frames[frameIdx];
            if (IconImage != null)
            {
                IconImage.rectTransform.localPosition = new Vector3(0, 4 * (frameIdx % 2), 0);
            }
            stepAt = Time.time;
        }

        public void Down(int heroID, bool mask = false)
        {
            // Each direction uses three consecutive sheet sprites played as 0,1,2,1, so the middle
            // pose shows twice per cycle.
            setFrames(heroID, new int[] { 0, 1, 2, 1 }, mask);
        }

        public void Left(int heroID)
        {
            setFrames(heroID, new int[] { 3, 4, 5, 4 }, false);
        }

        public void Right(int heroID)
        {
            setFrames(heroID, new int[] { 6, 7, 8, 7 }, false);
        }

        public void Up(int heroID)
        {
            setFrames(heroID, new int[] { 9, 10, 11, 10 }, false);
        }

        void setFrames(int heroID, int[] idx, bool mask = false)
        {
            // A mask adds "_" to the path, so hero 3 loads "Hero/3_" instead of "Hero/3".
            var sp = Resources.LoadAll<Sprite>(string.Format("Hero/{0}", heroID) + (mask ? "_" : string.Empty));
            Frames = idx.Select(e => sp[e]).ToArray();
            image.sprite = Frames[0];
        }

        public void Stop()
        {
            // Keeps only the second frame, the middle pose; Update then keeps reassigning that one
            // frame.
            Frames = new Sprite[] { Frames[1] };
        }
    }
}
