// Stand-in for DOTween (DG.Tweening), the animation library: sequences and the tweens the scripts use,
// advanced each frame by a kept component, as the library does in the engine. A tween whose target has
// been destroyed is dropped (with the sequence that holds it).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Runs tweens on engine frames. The first Play creates a kept object whose Update calls Tick,
    /// which moves each running tween on by the frame time times its timeScale and then drops the
    /// killed and completed ones. Seek shows a tween loop by loop: it closes a finished loop at its
    /// end value and rewinds before the next. A Sequence takes its children off the running list
    /// and seeks them on its own time line, firing each callback once per loop as the time passes
    /// it.
    /// </summary>
    public delegate void TweenCallback();

    /// <summary>
    /// Only these four of DOTween's eases exist here. A Tweener renders every ease other than
    /// Linear and InSine as OutQuad, and a Sequence ignores its own ease, where DOTween applies it
    /// to the whole time line.
    /// </summary>
    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutQuad
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public static class DOTween
    {
        static readonly List<Tween> running = new List<Tween>();
        static GameObject driver;

        public static Sequence Sequence()
        {
            return Play(new Sequence());
        }

        internal static T Play<T>(T tween) where T : Tween
        {
            if (driver == null)
            {
                driver = new GameObject("[DOTween]");
                driver.AddComponent<DOTweenComponent>();
                UnityEngine.Object.DontDestroyOnLoad(driver);
                running.Clear();
            }
            running.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween)
        {
            running.Remove(tween);
        }

        internal static void Tick(float deltaTime)
        {
            foreach (var t in running.ToList())
            {
                if (!t.killed && !t.Advance(deltaTime * t.timeScale))
                {
                    t.Kill(false);
                }
            }
            running.RemoveAll(t => t.killed || t.completed);
        }
    }

    public class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            DOTween.Tick(Time.deltaTime);
        }
    }

    public abstract class Tween
    {
        public float timeScale = 1;
        internal bool killed;
        internal bool paused;
        internal bool completed;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        internal LoopType loopType;
        internal TweenCallback onComplete;
        internal float elapsed;
        int loopsDone;

        internal abstract float Duration { get; }

        internal float FullDuration
        {
            get { return loops == -1 ? float.PositiveInfinity : Duration * loops; }
        }

        /// <summary>
        /// Moves a playing tween on by the time; false when its target is gone.
        /// </summary>
        internal bool Advance(float deltaTime)
        {
            if (completed || paused)
            {
                return true;
            }
            elapsed += deltaTime;
            return Seek(elapsed);
        }

        /// <summary>
        /// Shows the tween at a time from its start, loops included; completes it once past its end.
        /// </summary>
        internal bool Seek(float time)
        {
            if (completed)
            {
                return true;
            }
            var d = Duration;
            if (d <= 0 || time >= FullDuration)
            {
                var last = loops == -1 ? 0 : loops - 1;
                if (!toLoop(last) || !Render(d, isBackwards(last)))
                {
                    return false;
                }
                completed = true;
                Call(onComplete);
                return true;
            }
            var loop = (int)(time / d);
            return toLoop(loop) && Render(time - loop * d, isBackwards(loop));
        }

        bool toLoop(int loop)
        {
            if (loop == loopsDone)
            {
                return true;
            }
            if (!Render(Duration, isBackwards(loopsDone)))
            {
                return false;
            }
            loopsDone = loop;
            Rewind();
            return true;
        }

        bool isBackwards(int loop)
        {
            return loopType == LoopType.Yoyo && loop % 2 == 1;
        }

        internal static void Call(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Engine.LogException(e);
            }
        }

        /// <summary>
        /// Shows one loop at a time from its start (backwards for the odd loops of a yoyo).
        /// </summary>
        internal abstract bool Render(float time, bool backwards);

        /// <summary>
        /// Back to the start, for a new loop.
        /// </summary>
        internal virtual void Rewind()
        {
        }

        internal void Restart()
        {
            completed = false;
            loopsDone = 0;
            elapsed = 0;
            Rewind();
        }

        public bool IsPlaying()
        {
            return !killed && !paused && !completed;
        }

        public void Kill(bool complete = false)
        {
            // Kill(true) here only fires onComplete and leaves the target where it is, unlike
            // DOTween, which first moves the tween to its end values.
            if (complete && !completed)
            {
                Call(onComplete);
            }
            killed = true;
        }

        public void Goto(float to, bool andPlay = false)
        {
            Restart();
            if (to > 0)
            {
                elapsed = to;
                Seek(to);
            }
            paused = !andPlay;
        }
    }

    /// <summary>
    /// Animates one value from where it is when the tween starts to the end value.
    /// </summary>
    public sealed class Tweener : Tween
    {
        readonly UnityEngine.Object target;
        readonly Func<Vector3> getter;
        readonly Action<Vector3> setter;
        readonly Func<Vector3, float, Vector3> value;
        readonly float duration;
        bool captured;
        Vector3 from;

        internal Tweener(UnityEngine.Object target, Func<Vector3> getter, Action<Vector3> setter, Func<Vector3, float, Vector3> value, float duration)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.value = value;
            this.duration = duration;
        }

        internal override float Duration
        {
            get { return duration; }
        }

        internal override bool Render(float time, bool backwards)
        {
            if (target == null)
            {
                return false;
            }
            if (!captured)
            {
                captured = true;
                from = getter();
            }
            var t = duration <= 0 ? 1 : Math.Min(time / duration, 1);
            setter(value(from, eased(backwards ? 1 - t : t)));
            return true;
        }

        internal override void Rewind()
        {
            if (captured && target != null)
            {
                setter(from);
            }
        }

        float eased(float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1 - (float)Math.Cos(t * Math.PI / 2);
                default:
                    return 1 - (1 - t) * (1 - t);
            }
        }
    }

    /// <summary>
    /// Tweens, intervals and callbacks on one time line.
    /// </summary>
    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
        readonly List<(float at, TweenCallback callback)> callbacks = new List<(float, TweenCallback)>();
        readonly HashSet<int> fired = new HashSet<int>();
        float duration;
        float lastAt;

        internal override float Duration
        {
            get { return duration; }
        }

        public Sequence Append(Tween t)
        {
            return Insert(duration, t);
        }

        /// <summary>
        /// At the time of the last tween, interval or callback added.
        /// </summary>
        public Sequence Join(Tween t)
        {
            var at = lastAt;
            return Insert(at, t);
        }

        public Sequence Insert(float at, Tween t)
        {
            DOTween.Remove(t);
            items.Add((at, t));
            lastAt = at;
            duration = Math.Max(duration, at + t.FullDuration);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            lastAt = duration;
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            lastAt = duration;
            callbacks.Add((duration, callback));
            return this;
        }

        internal override bool Render(float time, bool backwards)
        {
            foreach (var (at, tween) in items.ToList())
            {
                if (time >= at && !tween.Seek(time - at))
                {
                    return false;
                }
            }
            for (var i = 0; i < callbacks.Count && !killed; i++)
            {
                if (time >= callbacks[i].at && fired.Add(i))
                {
                    Call(callbacks[i].callback);
                }
            }
            return true;
        }

        internal override void Rewind()
        {
            fired.Clear();
            foreach (var (_, tween) in items.AsEnumerable().Reverse())
            {
                tween.Restart();
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            return t.SetLoops(loops, LoopType.Restart);
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener to(UnityEngine.Object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration)
        {
            return DOTween.Play(new Tweener(target, getter, setter, (from, t) => from + (end - from) * t, duration));
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return to(target, () => new Vector3(target.color.a, 0), v =>
            {
                var c = target.color;
                c.a = v.x;
                target.color = c;
            }, new Vector3(endValue, 0), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return to(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(Vector3.one * endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return to(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return to(target, () => new Vector3(target.localPosition.x, 0), v => target.localPosition = new Vector3(v.x, target.localPosition.y, target.localPosition.z), new Vector3(endValue, 0), duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return to(target, () => new Vector3(target.localPosition.y, 0), v => target.localPosition = new Vector3(target.localPosition.x, v.x, target.localPosition.z), new Vector3(endValue, 0), duration);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return to(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return to(target, () => new Vector3(target.anchoredPosition.x, 0), v => target.anchoredPosition = new Vector2(v.x, target.anchoredPosition.y), new Vector3(endValue, 0), duration);
        }

        /// <summary>
        /// Moves to the end position in numJumps arcs of the given height.
        /// </summary>
        public static Tweener DOJumpAnchorPos(this RectTransform target, Vector2 endValue, float jumpPower, int numJumps, float duration)
        {
            return DOTween.Play(new Tweener(target, () => target.anchoredPosition, v => target.anchoredPosition = v, (from, t) =>
            {
                var arc = (float)Math.Abs(Math.Sin(t * numJumps * Math.PI)) * jumpPower;
                return from + ((Vector3)endValue - from) * t + new Vector3(0, arc);
            }, duration).SetEase(Ease.Linear));
        }

        static readonly System.Random shake = new System.Random(0);

        /// <summary>
        /// Shakes around the start position, ending back on it.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90)
        {
            // vibrato and randomness are ignored here, unlike DOTween, which uses them to set the
            // number of shakes and how far their direction varies. Each frame draws a new offset
            // in x and y from a fixed-seed generator, shrinking linearly to zero.
            return DOTween.Play(new Tweener(target, () => target.localPosition, v => target.localPosition = v, (from, t) =>
            {
                if (t >= 1)
                {
                    return from;
                }
                var s = strength * (1 - t);
                return from + new Vector3((float)(shake.NextDouble() * 2 - 1) * s, (float)(shake.NextDouble() * 2 - 1) * s);
            }, duration).SetEase(Ease.Linear));
        }
    }
}
