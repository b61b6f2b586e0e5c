// Replacement of the FlexiFramework tween library: a small working version that animates a RectTransform's
// alignment to its parent's edges and a CanvasGroup's alpha over the frames. Not part of the app.
using System.Collections;

using UnityEngine;

namespace FlexiFramework.Tween.EasingCurve
{
    public enum EaseType
    {
        Linear,
        QuadIn,
        QuadOut,
    }

    public static class Easing
    {
        /// <summary>The eased progress for a linear progress t in [0, 1].</summary>
        public static float Evaluate(EaseType ease, float t)
        {
            switch (ease)
            {
                case EaseType.QuadIn:
                    return t * t;
                case EaseType.QuadOut:
                    return t * (2 - t);
                default:
                    return t;
            }
        }
    }
}

namespace FlexiFramework.Tween
{
    using FlexiFramework.Tween.EasingCurve;

    public static class FlexiTween
    {
        public enum VerticalAlignment
        {
            TopOnTop,
            TopOnBottom,
            BottomOnTop,
            BottomOnBottom,
        }

        public enum HorizontalAlignment
        {
            LeftOnRight,
            RightOnRight,
        }

        /// <summary>Moves the rect so the named edge of it lies on the named edge of its parent.</summary>
        public static Tweenable TweenAlignmentTo(RectTransform target, VerticalAlignment alignment)
        {
            var parent = Size(target.parent);
            var own = target.sizeDelta.y / 2;
            var edge = alignment == VerticalAlignment.TopOnTop || alignment == VerticalAlignment.BottomOnTop ? parent.y / 2 : -parent.y / 2;
            var offset = alignment == VerticalAlignment.TopOnTop || alignment == VerticalAlignment.TopOnBottom ? -own : own;
            return new Move(target, new Vector2(target.anchoredPosition.x, edge + offset), false);
        }

        public static Tweenable TweenAlignmentTo(RectTransform target, HorizontalAlignment alignment)
        {
            var parent = Size(target.parent);
            var own = target.sizeDelta.x / 2;
            var offset = alignment == HorizontalAlignment.LeftOnRight ? own : -own;
            return new Move(target, new Vector2(parent.x / 2 + offset, target.anchoredPosition.y), true);
        }

        public static Tweenable TweenAlphaTo(CanvasGroup target, float alpha)
        {
            return new Fade(target, alpha);
        }

        private static Vector2 Size(Transform parent)
        {
            var rect = parent as RectTransform;
            return rect != null ? rect.sizeDelta : new Vector2(0, 0);
        }

        public abstract class Tweenable
        {
            protected float duration;
            protected EaseType ease;

            public Tweenable SetDuration(float value)
            {
                duration = value;
                return this;
            }

            public Tweenable SetEase(EaseType value)
            {
                ease = value;
                return this;
            }

            /// <summary>Runs as a coroutine of the behaviour; the first value is applied at once.</summary>
            public Coroutine StartWith(MonoBehaviour behaviour)
            {
                return behaviour.StartCoroutine(Run());
            }

            /// <summary>Runs both together.</summary>
            public static Tweenable operator *(Tweenable a, Tweenable b)
            {
                return new Group(a, b);
            }

            internal virtual float Length
            {
                get { return duration; }
            }

            internal abstract void Begin();

            internal virtual void Sample(float elapsed)
            {
                Apply(duration <= 0 ? 1 : Easing.Evaluate(ease, Mathf.Clamp01(elapsed / duration)));
            }

            protected abstract void Apply(float t);

            private IEnumerator Run()
            {
                Begin();
                for (var elapsed = 0f; elapsed < Length; elapsed += Time.deltaTime)
                {
                    Sample(elapsed);
                    yield return null;
                }
                Sample(Length);
            }
        }

        private sealed class Group : Tweenable
        {
            private readonly Tweenable _a;
            private readonly Tweenable _b;

            public Group(Tweenable a, Tweenable b)
            {
                _a = a;
                _b = b;
            }

            internal override float Length
            {
                get { return Mathf.Max(_a.Length, _b.Length); }
            }

            internal override void Begin()
            {
                _a.Begin();
                _b.Begin();
            }

            internal override void Sample(float elapsed)
            {
                _a.Sample(elapsed);
                _b.Sample(elapsed);
            }

            protected override void Apply(float t)
            { }
        }

        private sealed class Move : Tweenable
        {
            private readonly RectTransform _target;
            private readonly Vector2 _to;
            private readonly bool _horizontal;
            private Vector2 _from;

            public Move(RectTransform target, Vector2 to, bool horizontal)
            {
                _target = target;
                _to = to;
                _horizontal = horizontal;
            }

            internal override void Begin()
            {
                _from = _target.anchoredPosition;
            }

            protected override void Apply(float t)
            {
                var position = Vector2.Lerp(_from, _to, t);
                // Only the moving axis changes, so a vertical and a horizontal tween can run together.
                if (_horizontal)
                {
                    _target.anchoredPosition.x = position.x;
                }
                else
                {
                    _target.anchoredPosition.y = position.y;
                }
            }
        }

        private sealed class Fade : Tweenable
        {
            private readonly CanvasGroup _target;
            private readonly float _to;
            private float _from;

            public Fade(CanvasGroup target, float to)
            {
                _target = target;
                _to = to;
            }

            internal override void Begin()
            {
                _from = _target.alpha;
            }

            protected override void Apply(float t)
            {
                _target.alpha = _from + (_to - _from) * t;
            }
        }
    }
}
