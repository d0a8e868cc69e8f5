// Stand-in for DOTween: the tween list run by the stand-in player loop, DOTween.To/Sequence/Kill and DOVirtual.
namespace DG.Tweening
{
    using System.Collections.Generic;
    using DG.Tweening.Core;
    using UnityEngine;

    /// <summary>
    /// Keeps the running tweens. Normal tweens advance in Engine.Updating, Late ones in
    /// Engine.LateUpdating, by Time.deltaTime or (independent update) Time.unscaledDeltaTime. A tween
    /// first advances in the frame after the one it was made in.
    /// </summary>
    public static class DOTween
    {
        private static readonly List<Tween> s_tweens = new List<Tween>();
        private static int s_frame;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HookEngine()
        {
            Engine.Resetting += Clear;
            Engine.Updating += () => Update(UpdateType.Normal);
            Engine.LateUpdating += () =>
            {
                Update(UpdateType.Late);
                ++s_frame;
            };
        }

        public static Tweener To(DOGetter<float> _getter, DOSetter<float> _setter, float _endValue, float _duration)
        {
            return new ValueTweener<float>(null, () => _getter(), _x => _setter(_x), _endValue, _duration, Lerp.Float);
        }

        /// <summary>Tweens from _startValue to _endValue, giving each value to _setter.</summary>
        public static Tweener To(DOSetter<float> _setter, float _startValue, float _endValue, float _duration)
        {
            return new ValueTweener<float>(null, () => _startValue, _x => _setter(_x), _endValue, _duration, Lerp.Float);
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        /// <summary>Kills the running tweens whose id equals _targetOrId or whose target is it; returns how many.</summary>
        public static int Kill(object _targetOrId, bool _complete = false)
        {
            int count = 0;
            foreach (Tween tween in s_tweens.ToArray())
            {
                if (tween.m_active && (Equals(tween.m_id, _targetOrId) || ReferenceEquals(tween.m_target, _targetOrId)))
                {
                    tween.Kill(_complete);
                    ++count;
                }
            }
            return count;
        }

        internal static void Add(Tween _tween)
        {
            _tween.m_bornFrame = s_frame;
            s_tweens.Add(_tween);
        }

        internal static void Remove(Tween _tween)
        {
            s_tweens.Remove(_tween);
        }

        private static void Clear()
        {
            foreach (Tween tween in s_tweens)
            {
                tween.m_active = false;
            }
            s_tweens.Clear();
        }

        private static void Update(UpdateType _type)
        {
            foreach (Tween tween in s_tweens.ToArray())
            {
                if (!tween.m_active || tween.m_parent != null || tween.m_updateType != _type || tween.m_bornFrame == s_frame)
                {
                    continue;
                }
                if (tween.m_target is object && tween.m_target == null)
                {
                    tween.Kill();
                    continue;
                }
                if (!tween.m_playing)
                {
                    continue;
                }
                tween.Goto(tween.m_time + (tween.m_independent ? Time.unscaledDeltaTime : Time.deltaTime), true);
                if (tween.m_active && tween.m_complete)
                {
                    tween.Kill();
                }
            }
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls _callback after _delay seconds, of unscaled time unless _ignoreTimeScale is false.</summary>
        public static Tween DelayedCall(float _delay, TweenCallback _callback, bool _ignoreTimeScale = true)
        {
            Sequence sequence = DOTween.Sequence().AppendInterval(_delay);
            sequence.m_onComplete = _callback;
            sequence.m_independent = _ignoreTimeScale;
            return sequence;
        }
    }
}
