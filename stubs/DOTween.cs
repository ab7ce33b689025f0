// Stand-in for DOTween (DG.Tweening): tweeners, sequences, eases, loops, callbacks and the shortcuts the game calls, driven by TweenRunner.Step.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease
    {
        Linear,
        InQuart,
        OutQuad,
        InOutSine
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    // Drives every tween that is not nested in a sequence; EngineLoop calls Step once a frame.
    public static class TweenRunner
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        internal static void Add(Tween tween)
        {
            tweens.Add(tween);
        }

        // Works on a snapshot: a tween killed by a callback stops at once, one created by a callback
        // starts on the next step.
        public static void Step(float deltaTime)
        {
            foreach (Tween tween in tweens.ToArray())
            {
                if (tween.active && !tween.nested)
                {
                    tween.Advance(deltaTime);
                }
            }
            tweens.RemoveAll(tween => !tween.active || tween.nested);
        }

        // Kills every tween without callbacks.
        public static void Clear()
        {
            foreach (Tween tween in tweens)
            {
                tween.Deactivate();
            }
            tweens.Clear();
        }
    }

    // A timeline of one or more loops. It starts on the first step after its creation (a Tweener
    // after its delay): start values are read then, and OnStart fires.
    public abstract class Tween
    {
        // Frame times summed in float drift: times this close count as reached, so a 1 s tween
        // stepped by 60 frames of 1/60 s ends on the 60th.
        internal const float Epsilon = 1e-4f;

        internal bool active = true;
        internal bool nested;
        internal Ease ease;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal TweenCallback onStart;
        internal TweenCallback onUpdate;
        internal TweenCallback onComplete;

        private float waited;
        private bool started;
        private bool done;
        private float position;
        private int loop;
        private float local = -1f;

        internal Tween(Ease ease)
        {
            this.ease = ease;
            TweenRunner.Add(this);
        }

        // The length of one loop.
        internal abstract float Cycle { get; }

        // All loops; nested tweens never loop forever.
        internal float FullDuration
        {
            get { return Cycle * Math.Max(loops, 1); }
        }

        internal virtual void Startup()
        {
        }

        // Applies one loop's timeline, moving from 'from' (-1 when the loop is entered) to 'to'.
        internal abstract void Render(float from, float to);

        internal virtual void ApplyDelay(float seconds)
        {
            delay = seconds;
        }

        public bool IsActive()
        {
            return active;
        }

        // complete = true jumps to the end first, which fires OnComplete.
        public void Kill(bool complete = false)
        {
            if (!active)
            {
                return;
            }
            if (complete && loops >= 0)
            {
                MoveTo(FullDuration);
            }
            Deactivate();
        }

        internal virtual void Deactivate()
        {
            active = false;
        }

        internal void Advance(float deltaTime)
        {
            if (waited < delay)
            {
                waited += deltaTime;
                if (waited < delay - Epsilon)
                {
                    return;
                }
                deltaTime = Math.Max(0f, waited - delay);
            }
            MoveTo(position + deltaTime);
            if (done)
            {
                Deactivate();
            }
        }

        // Back to the start of the first loop, keeping the start values (a parent sequence looped).
        internal void ResetTimeline()
        {
            position = 0f;
            loop = 0;
            local = -1f;
            done = false;
        }

        // Moves to 'to' seconds after the start, over all loops, firing what lies on the way.
        internal void MoveTo(float to)
        {
            if (!started)
            {
                started = true;
                Startup();
                if (onStart != null)
                {
                    onStart();
                }
            }
            if (to < position)
            {
                ResetTimeline();
            }
            float cycle = Cycle;
            if (loops >= 0 && to > cycle * loops - Epsilon)
            {
                to = cycle * loops;
            }
            int lastLoop = loops >= 0 ? loops - 1 : int.MaxValue;
            int toLoop = cycle > 0f ? Math.Min((int)((to + Epsilon) / cycle), lastLoop) : 0;
            for (; loop < toLoop && active; loop++)
            {
                RenderLoop(cycle, cycle);
                local = -1f;
            }
            if (active)
            {
                RenderLoop(Math.Max(0f, to - loop * cycle), cycle);
            }
            position = to;
            if (onUpdate != null && active)
            {
                onUpdate();
            }
            if (!done && active && loops >= 0 && to >= cycle * loops)
            {
                done = true;
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }

        // Yoyo plays the odd loops backwards.
        private void RenderLoop(float t, float cycle)
        {
            bool back = loopType == LoopType.Yoyo && loop % 2 == 1;
            Render(back ? cycle - local : local, back ? cycle - t : t);
            local = t;
        }

        internal static float Evaluate(Ease ease, float p)
        {
            switch (ease)
            {
                case Ease.InQuart:
                    return p * p * p * p;
                case Ease.OutQuad:
                    return 1f - (1f - p) * (1f - p);
                case Ease.InOutSine:
                    return (float)(1.0 - Math.Cos(Math.PI * p)) / 2f;
                default:
                    return p;
            }
        }
    }

    // Tweens one value from the start read at start-up to the end value. Default ease: OutQuad.
    public class Tweener : Tween
    {
        private readonly float duration;
        private readonly Action capture;
        private readonly Action<float> apply;

        internal Tweener(float duration, Action capture, Action<float> apply) : base(Ease.OutQuad)
        {
            this.duration = duration;
            this.capture = capture;
            this.apply = apply;
        }

        internal override float Cycle
        {
            get { return duration; }
        }

        internal override void Startup()
        {
            capture();
        }

        internal override void Render(float from, float to)
        {
            float p = duration > 0f ? Math.Max(0f, Math.Min(1f, to / duration)) : 1f;
            apply(Evaluate(ease, p));
        }
    }

    // A timeline of nested tweens and callbacks, which it drives itself. Default ease: Linear.
    public class Sequence : Tween
    {
        private class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
        }

        private readonly List<Item> items = new List<Item>();
        private float duration;
        private float prepend;
        private float lastStart;

        internal Sequence() : base(Ease.Linear)
        {
        }

        internal override float Cycle
        {
            get { return prepend + duration; }
        }

        // SetDelay on a sequence prepends an interval that is part of every loop.
        internal override void ApplyDelay(float seconds)
        {
            prepend = seconds;
        }

        public Sequence Append(Tween t)
        {
            return Add(t, duration, true);
        }

        // Starts with the last Append or Insert.
        public Sequence Join(Tween t)
        {
            return Add(t, lastStart, false);
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            return Add(t, atPosition, true);
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            return InsertCallback(duration, callback);
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            Place(new Item { at = atPosition, callback = callback });
            duration = Math.Max(duration, atPosition);
            return this;
        }

        // The tween's own delay shifts it on the timeline; from now on this sequence drives it.
        private Sequence Add(Tween t, float atPosition, bool movesJoinPoint)
        {
            t.nested = true;
            atPosition += t.delay;
            t.delay = 0f;
            if (t.loops < 0)
            {
                t.loops = 1;
            }
            if (movesJoinPoint)
            {
                lastStart = atPosition;
            }
            Place(new Item { at = atPosition, tween = t });
            duration = Math.Max(duration, atPosition + t.FullDuration);
            return this;
        }

        // Keeps the items ordered by start time, in insertion order among equal times.
        private void Place(Item item)
        {
            items.Insert(items.FindLastIndex(other => other.at <= item.at) + 1, item);
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            foreach (Item item in items)
            {
                if (item.tween != null)
                {
                    item.tween.Deactivate();
                }
            }
        }

        internal override void Render(float from, float to)
        {
            if (from < 0f)
            {
                foreach (Item item in items)
                {
                    if (item.tween != null)
                    {
                        item.tween.ResetTimeline();
                    }
                }
            }
            from = Eased(from) - prepend;
            to = Eased(to) - prepend;
            float low = Math.Min(from, to);
            float high = Math.Max(from, to);
            for (int i = 0; i < items.Count && active; i++)
            {
                Item item = items[i];
                if (item.callback != null)
                {
                    if (from + Epsilon < item.at && item.at <= to + Epsilon)
                    {
                        item.callback();
                    }
                }
                else if (high + Epsilon >= item.at && low + Epsilon < item.at + item.tween.FullDuration)
                {
                    item.tween.MoveTo(Math.Max(0f, to - item.at));
                }
            }
        }

        private float Eased(float t)
        {
            float cycle = Cycle;
            return t < 0f || cycle <= 0f ? t : cycle * Evaluate(ease, Math.Min(1f, t / cycle));
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, (a, b, p) => a + (b - a) * p);
        }

        // Rounds half to even.
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, (a, b, p) => (int)Math.Round(a + (b - a) * (double)p));
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, (a, b, p) => a + (b - a) * p);
        }

        // A virtual tween: the start value is given, nothing is read.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return new Tweener(duration, () => { }, p => setter(startValue + (endValue - startValue) * p));
        }

        // There is no pool to size.
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
        {
        }

        internal static Tweener Make<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            T start = default(T);
            return new Tweener(duration, () => start = getter(), p => setter(lerp(start, endValue, p)));
        }
    }

    public static class DOVirtual
    {
        // A sequence holding only the callback at 'delay', so nested in a looping sequence it fires
        // on every loop. The game never changes the time scale, so ignoreTimeScale changes nothing.
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            return new Sequence().InsertCallback(delay, callback);
        }
    }

    // Generic so that a chain keeps its Tweener or Sequence type.
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.ApplyDelay(delay);
            return t;
        }

        // -1 loops forever.
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    // Tweens keep running whether or not their target is active.
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Make(() => target.position, v => target.position = v, endValue, duration, LerpVector3);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Make(() => target.localScale, v => target.localScale = v, endValue, duration, LerpVector3);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localScale.y, y =>
            {
                Vector3 scale = target.localScale;
                scale.y = y;
                target.localScale = scale;
            }, endValue, duration);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.To(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return DOTween.To(() => target.anchoredPosition.x, x =>
            {
                Vector2 anchoredPosition = target.anchoredPosition;
                anchoredPosition.x = x;
                target.anchoredPosition = anchoredPosition;
            }, endValue, duration);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return DOTween.To(() => target.anchoredPosition.y, y =>
            {
                Vector2 anchoredPosition = target.anchoredPosition;
                anchoredPosition.y = y;
                target.anchoredPosition = anchoredPosition;
            }, endValue, duration);
        }

        // Images and TMP texts: only the alpha changes.
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.To(() => target.color.a, alpha =>
            {
                Color color = target.color;
                color.a = alpha;
                target.color = color;
            }, endValue, duration);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return DOTween.To(() => target.fillAmount, v => target.fillAmount = v, endValue, duration);
        }

        private static Vector3 LerpVector3(Vector3 a, Vector3 b, float p)
        {
            return a + (b - a) * p;
        }
    }
}
