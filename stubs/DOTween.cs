// Stand-in for DOTween (DG.Tweening), which no registry serves: tweens on a Transform's scale,
// position and rotation, and sequences of them, advanced by the stand-in's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only four eases exist here; DOTween's Ease has many more, such as Linear and OutQuad.
    /// </summary>
    public enum Ease { InSine, OutSine, InCubic, InOutBack }

    public enum RotateMode { FastBeyond360 }

    public delegate void TweenCallback();

    public class Tween
    {
        internal Transform target;
        internal float duration;
        internal Ease? ease;
        float elapsed;
        int loops = 1;
        int loopsDone;

        internal Tween()
        {
            DOTween.active.Add(this);
        }

        public Tween SetEase(Ease value)
        {
            ease = value;
            return this;
        }

        /// <summary>-1 loops for ever.</summary>
        public Tween SetLoops(int value)
        {
            loops = value;
            return this;
        }

        public void Kill()
        {
            DOTween.active.Remove(this);
        }

        /// <summary>Moves to a time within one loop.</summary>
        internal virtual void Goto(float time)
        {
        }

        internal virtual void Rewind()
        {
        }

        /// <summary>Plays on by dt seconds; true once the last loop has ended.</summary>
        internal bool Advance(float dt)
        {
            elapsed += dt;
            if (elapsed < duration)
            {
                Goto(elapsed);
                return false;
            }
            Goto(duration);
            loopsDone++;
            if (loops != -1 && loopsDone >= loops) return true;
            elapsed = 0;
            Rewind();
            return false;
        }

        internal float Eased(float time)
        {
            float p = duration > 0 ? Math.Clamp(time / duration, 0f, 1f) : 1;
            const float s = 1.70158f * 1.525f;
            switch (ease)
            {
                case Ease.InSine: return 1 - MathF.Cos(p * MathF.PI / 2);
                case Ease.OutSine: return MathF.Sin(p * MathF.PI / 2);
                case Ease.InCubic: return p * p * p;
                case Ease.InOutBack:
                    return p < 0.5f
                        ? 2 * p * 2 * p * ((s + 1) * 2 * p - s) / 2
                        : ((2 * p - 2) * (2 * p - 2) * ((s + 1) * (2 * p - 2) + s) + 2) / 2;
                // With no SetEase, progress here is linear, unlike DOTween, whose default ease for
                // tweens is OutQuad.
                default: return p;
            }
        }
    }

    /// <summary>Changes one value of its target from the value it has when the tween starts.</summary>
    public class Tweener : Tween
    {
        readonly Func<Vector3> get;
        readonly Action<Vector3> set;
        readonly Func<Vector3, float, Vector3> at;
        bool started;
        Vector3 from;

        internal Tweener(Transform target, float duration, Func<Vector3> get, Action<Vector3> set, Func<Vector3, float, Vector3> at)
        {
            this.target = target;
            this.duration = duration;
            this.get = get;
            this.set = set;
            this.at = at;
        }

        internal override void Goto(float time)
        {
            if (!started)
            {
                started = true;
                from = get();
            }
            set(at(from, Eased(time)));
        }
    }

    /// <summary>Plays its tweens and callbacks on one timeline.</summary>
    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween, TweenCallback callback)> parts = new List<(float, Tween, TweenCallback)>();
        readonly HashSet<int> finished = new HashSet<int>();
        float lastStart;

        /// <summary>After all that is in the sequence.</summary>
        public Sequence Append(Tween tween)
        {
            lastStart = duration;
            return Join(tween);
        }

        /// <summary>Alongside the last appended tween.</summary>
        public Sequence Join(Tween tween)
        {
            tween.Kill();
            parts.Add((lastStart, tween, null));
            duration = Math.Max(duration, lastStart + tween.duration);
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            parts.Add((duration, null, callback));
            return this;
        }

        internal override void Goto(float time)
        {
            float now = Eased(time) * duration;
            for (int i = 0; i < parts.Count; i++)
            {
                var part = parts[i];
                if (finished.Contains(i) || now < part.at) continue;
                if (part.tween == null || now >= part.at + part.tween.duration) finished.Add(i);
                if (part.tween != null) part.tween.Goto(Math.Min(now - part.at, part.tween.duration));
                else part.callback();
            }
        }

        internal override void Rewind()
        {
            finished.Clear();
        }
    }

    public static class DOTween
    {
        internal static List<Tween> active = new List<Tween>();

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        internal static void Update(float dt)
        {
            foreach (Tween tween in active.ToArray())
            {
                if (active.Contains(tween) && tween.Advance(dt)) active.Remove(tween);
            }
        }
    }

    public static class TransformTweens
    {
        public static Tweener DOScale(this Transform target, Vector3 to, float duration)
        {
            return new Tweener(target, duration, () => target.localScale, v => target.localScale = v, (from, p) => from + (to - from) * p);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 to, float duration)
        {
            return new Tweener(target, duration, () => target.localPosition, v => target.localPosition = v, (from, p) => from + (to - from) * p);
        }

        /// <summary>FastBeyond360: turns all the way to the given angles, past 360 if they are.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 to, float duration, RotateMode mode)
        {
            return new Tweener(target, duration, () => target.localEulerAngles, v => target.localEulerAngles = v, (from, p) => from + (to - from) * p);
        }

        /// <summary>Random offsets of up to strength around the starting scale, back at it at the end.</summary>
        public static Tweener DOShakeScale(this Transform target, float duration, float strength, int vibrato, float randomness, bool fadeOut)
        {
            // vibrato and randomness are ignored here, and each frame draws a fresh offset on
            // every axis; in DOTween, vibrato sets how many shakes happen and randomness limits
            // how much each shake's direction varies.
            return new Tweener(target, duration, () => target.localScale, v => target.localScale = v, (from, p) =>
            {
                if (p >= 1) return from;
                float size = strength * (fadeOut ? 1 - p : 1);
                return from + new Vector3(UnityEngine.Random.Range(-size, size), UnityEngine.Random.Range(-size, size), UnityEngine.Random.Range(-size, size));
            });
        }

        /// <summary>Ends the tweens that play on this target.</summary>
        public static void DOKill(this Transform target)
        {
            DOTween.active.RemoveAll(tween => tween.target == target);
        }
    }
}
