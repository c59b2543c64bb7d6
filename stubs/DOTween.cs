// A small working replacement for DOTween (DG.Tweening), written from what the scripts call. A tween moves its target
// from where it is to its end value over its duration in game time, shaped by its ease; PlayerLoop steps the tweens
// each frame. A sequence runs its joined tweens together; DOKill stops the tweens of that target.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, OutBack, OutCubic, InOutSine }

    public enum LoopType { Restart, Yoyo }

    public class Tween
    {
        internal readonly Component target;
        internal Action onComplete;
        private readonly float duration;
        private readonly Action<float> apply;
        private float elapsed;
        /// <summary>
        /// Without SetEase this stays Linear, the first value; DOTween itself defaults to
        /// Ease.OutQuad, which this stub's Ease lacks.
        /// </summary>
        private Ease ease;
        private int loops = 1;
        private LoopType loopType;

        internal Tween(Component target, float duration, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.apply = apply;
            DOTween.active.Add(this);
        }

        public Tween SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        /// <summary>loops -1 repeats for ever.</summary>
        public Tween SetLoops(int loops, LoopType loopType)
        {
            this.loops = loops;
            this.loopType = loopType;
            return this;
        }

        public Tween OnComplete(Action action)
        {
            onComplete = action;
            return this;
        }

        /// <summary>Moves the tween on by that much time; true once it has ended.</summary>
        internal virtual bool Advance(float deltaTime)
        {
            elapsed += deltaTime;
            float cycles = duration > 0f ? elapsed / duration : loops;
            bool done = loops > 0 && cycles >= loops;
            int cycle = done ? loops - 1 : (int)cycles;
            float t = done ? 1f : cycles - cycle;
            if (loopType == LoopType.Yoyo && cycle % 2 == 1) t = 1f - t;
            apply(Eased(t));
            return done;
        }

        private float Eased(float t) => ease switch
        {
            Ease.OutCubic => 1f - (1f - t) * (1f - t) * (1f - t),
            Ease.InOutSine => (1f - MathF.Cos(MathF.PI * t)) / 2f,
            Ease.OutBack => 1f + 2.70158f * (t - 1f) * (t - 1f) * (t - 1f) + 1.70158f * (t - 1f) * (t - 1f),
            _ => t,
        };
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> joined = new();

        internal Sequence() : base(null, 0f, null) { }

        public Sequence Join(Tween tween)
        {
            DOTween.active.Remove(tween);
            joined.Add(tween);
            return this;
        }

        internal override bool Advance(float deltaTime)
        {
            joined.RemoveAll(tween => tween.Advance(deltaTime));
            return joined.Count == 0;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new();

        public static Sequence Sequence() => new();

        internal static void Update(float deltaTime)
        {
            foreach (var tween in active.ToArray())
            {
                if (!active.Contains(tween) || !tween.Advance(deltaTime)) continue;
                active.Remove(tween);
                tween.onComplete?.Invoke();
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            var from = target.anchoredPosition;
            return new Tween(target, duration, t => target.anchoredPosition = from * (1f - t) + endValue * t);
        }

        public static Tween DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            float from = target.anchoredPosition.y;
            return new Tween(target, duration,
                t => target.anchoredPosition = new Vector2(target.anchoredPosition.x, from + (endValue - from) * t));
        }

        public static Tween DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var from = target.localScale;
            return new Tween(target, duration, t => target.localScale = from * (1f - t) + endValue * t);
        }

        public static Tween DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        /// <summary>
        /// Returns nothing and takes no complete flag here; DOTween's DOKill returns the number of
        /// tweens killed and can complete them first.
        /// </summary>
        public static void DOKill(this Component target) => DOTween.active.RemoveAll(tween => tween.target == target);
    }
}
