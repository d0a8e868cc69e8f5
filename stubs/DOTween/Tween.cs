// Stand-in for DOTween: tweens, tweeners and sequences, advanced by the stand-in player loop.
namespace DG.Tweening
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A tween's timeline: an optional delay, then its duration once per loop. Position is set with
    /// Goto; the loop in DOTween moves top-level tweens by the frame's delta time.
    /// </summary>
    public abstract class Tween
    {
        internal UnityEngine.Object m_target;
        internal object m_id;
        internal float m_delay;
        internal float m_duration;
        internal int m_loops = 1;
        internal LoopType m_loopType = LoopType.Restart;
        internal Ease m_ease;
        internal UpdateType m_updateType = UpdateType.Normal;
        internal bool m_independent;
        internal TweenCallback m_onComplete;
        internal TweenCallback m_onUpdate;
        internal Sequence m_parent;
        internal bool m_active = true;
        internal bool m_playing = true;
        internal bool m_started;
        internal bool m_complete;
        internal float m_time;
        internal int m_bornFrame;
        private int m_zeroLoops;

        internal Tween(Ease _ease)
        {
            m_ease = _ease;
            DOTween.Add(this);
        }

        /// <summary>Delay plus all loops; infinite for endless loops.</summary>
        internal float FullDuration => m_loops < 0 ? float.PositiveInfinity : m_delay + m_duration * m_loops;

        /// <summary>Stops the tween for good; with _complete (finite loops only) it first jumps to its end and calls OnComplete.</summary>
        public void Kill(bool _complete = false)
        {
            if (!m_active)
            {
                return;
            }
            if (_complete && m_loops >= 0)
            {
                Goto(FullDuration, true);
            }
            m_active = false;
            DOTween.Remove(this);
        }

        public void Play()
        {
            m_playing = true;
        }

        public void Pause()
        {
            m_playing = false;
        }

        public void TogglePause()
        {
            m_playing = !m_playing;
        }

        public bool IsPlaying()
        {
            return m_active && m_playing;
        }

        /// <summary>Moves the timeline to _time (delay included) and applies the values there.</summary>
        internal void Goto(float _time, bool _callbacks)
        {
            m_time = _time;
            if (_time < m_delay)
            {
                if (m_started)
                {
                    Apply(0, 0f, false);
                }
                m_complete = false;
                return;
            }
            if (!m_started)
            {
                m_started = true;
                Startup();
            }

            float inner = _time - m_delay;
            int loop;
            float position;
            bool done;
            if (m_duration <= 0f)
            {
                done = m_loops >= 0;
                loop = done ? Math.Max(0, m_loops - 1) : m_zeroLoops++;
                position = 1f;
            }
            else
            {
                done = m_loops >= 0 && (inner >= m_duration * m_loops || _time >= FullDuration);
                loop = done ? m_loops - 1 : (int)(inner / m_duration);
                position = done ? 1f : (inner - loop * m_duration) / m_duration;
            }
            if (m_loopType == LoopType.Yoyo && loop % 2 == 1)
            {
                position = 1f - position;
            }

            Apply(loop, position, _callbacks);
            if (_callbacks && m_onUpdate != null)
            {
                Call(m_onUpdate);
            }
            if (done && !m_complete)
            {
                m_complete = true;
                if (_callbacks && m_onComplete != null)
                {
                    Call(m_onComplete);
                }
            }
            else if (!done)
            {
                m_complete = false;
            }
        }

        /// <summary>As DOTween's safe mode: an exception in a callback is logged and the tweens go on.</summary>
        private static void Call(TweenCallback _callback)
        {
            try
            {
                _callback();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("DOTween: a tween callback threw: " + e);
            }
        }

        /// <summary>Called once when the timeline first passes the delay.</summary>
        internal virtual void Startup()
        {
        }

        /// <summary>Applies loop _loop at _position (0..1 of one loop, before easing).</summary>
        internal abstract void Apply(int _loop, float _position, bool _callbacks);
    }

    /// <summary>A tween that changes one value from a start to an end.</summary>
    public abstract class Tweener : Tween
    {
        internal Tweener() : base(Ease.OutQuad)
        {
        }

        /// <summary>Makes the given end value the start (applied at once) and the current value the end.</summary>
        internal abstract void SetFrom();
    }

    /// <summary>
    /// Tweener over a getter/setter pair. The start is read when the delay has passed; _lerp maps
    /// (start, end, eased position) to the value, past 1 for Incremental loops.
    /// </summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly Func<T> m_getter;
        private readonly Action<T> m_setter;
        private readonly Func<T, T, float, T> m_lerp;
        private readonly Func<T, T> m_endFromStart;
        private readonly Action m_onStartup;
        private T m_start;
        private T m_end;
        private bool m_fixedStart;

        internal ValueTweener(UnityEngine.Object _target, Func<T> _getter, Action<T> _setter, T _end, float _duration,
            Func<T, T, float, T> _lerp, Func<T, T> _endFromStart = null, Action _onStartup = null)
        {
            m_target = _target;
            m_getter = _getter;
            m_setter = _setter;
            m_end = _end;
            m_duration = _duration;
            m_lerp = _lerp;
            m_endFromStart = _endFromStart;
            m_onStartup = _onStartup;
        }

        internal override void Startup()
        {
            if (m_onStartup != null)
            {
                m_onStartup();
            }
            if (m_fixedStart)
            {
                return;
            }
            m_start = m_getter();
            if (m_endFromStart != null)
            {
                m_end = m_endFromStart(m_start);
            }
        }

        internal override void Apply(int _loop, float _position, bool _callbacks)
        {
            float eased = _position <= 0f ? 0f : _position >= 1f ? 1f : Easing.Evaluate(m_ease, _position);
            if (m_loopType == LoopType.Incremental)
            {
                eased += _loop;
            }
            m_setter(m_lerp(m_start, m_end, eased));
        }

        internal override void SetFrom()
        {
            m_start = m_end;
            m_end = m_getter();
            m_fixedStart = true;
            m_setter(m_start);
        }
    }

    /// <summary>
    /// A timeline of tweens placed at positions; the sequence's time (eased) drives each child,
    /// the child's own delay included.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private readonly List<float> m_positions = new List<float>();
        private readonly List<Tween> m_children = new List<Tween>();
        private int m_lastLoop;
        private float m_lastPosition;

        internal Sequence() : base(Ease.Linear)
        {
        }

        public Sequence Append(Tween _tween)
        {
            return Insert(m_duration, _tween);
        }

        public Sequence AppendInterval(float _interval)
        {
            m_duration += _interval;
            return this;
        }

        public Sequence Insert(float _atPosition, Tween _tween)
        {
            DOTween.Remove(_tween);
            _tween.m_parent = this;
            m_positions.Add(_atPosition);
            m_children.Add(_tween);
            m_duration = Math.Max(m_duration, _atPosition + _tween.FullDuration);
            return this;
        }

        internal override void Apply(int _loop, float _position, bool _callbacks)
        {
            float time = _position <= 0f ? 0f : _position >= 1f ? m_duration : Easing.Evaluate(m_ease, _position) * m_duration;
            if (_loop > m_lastLoop)
            {
                // A new loop: finish the children of the last one, then take them back to their start.
                Drive(m_duration, _callbacks);
                Drive(0f, false);
            }
            m_lastLoop = _loop;
            Drive(time, _callbacks);
        }

        private void Drive(float _time, bool _callbacks)
        {
            bool backwards = _time < m_lastPosition;
            m_lastPosition = _time;
            for (int n = 0; n < m_children.Count; ++n)
            {
                int i = backwards ? m_children.Count - 1 - n : n;
                Tween child = m_children[i];
                float local = _time >= m_duration ? child.FullDuration : Math.Clamp(_time - m_positions[i], 0f, child.FullDuration);
                if (local != child.m_time)
                {
                    child.Goto(local, _callbacks);
                }
            }
        }
    }

    /// <summary>DOTween's tween controls are extension methods: on a tween never made they only log.</summary>
    public static class TweenExtensions
    {
        /// <summary>Back to the start values (before or after the delay) and paused.</summary>
        public static void Rewind(this Tween _tween, bool _includeDelay = true)
        {
            if (_tween == null)
            {
                UnityEngine.Debug.LogWarning("DOTween: Rewind called on a null tween");
                return;
            }
            if (!_tween.m_active)
            {
                return;
            }
            _tween.Goto(_includeDelay ? 0f : _tween.m_delay, false);
            _tween.m_playing = false;
        }
    }

    /// <summary>The easing curves: eased position for a position 0..1.</summary>
    internal static class Easing
    {
        private const float c_back = 1.70158f;

        internal static float Evaluate(Ease _ease, float _t)
        {
            float u = 1f - _t;
            switch (_ease)
            {
                case Ease.InQuad:
                    return _t * _t;
                case Ease.OutQuad:
                    return 1f - u * u;
                case Ease.InOutQuad:
                    return _t < 0.5f ? 2f * _t * _t : 1f - 2f * u * u;
                case Ease.InCubic:
                    return _t * _t * _t;
                case Ease.OutCubic:
                    return 1f - u * u * u;
                case Ease.InOutCubic:
                    return _t < 0.5f ? 4f * _t * _t * _t : 1f - 4f * u * u * u;
                case Ease.InBack:
                    return _t * _t * ((c_back + 1f) * _t - c_back);
                case Ease.OutBack:
                    return 1f - u * u * ((c_back + 1f) * u - c_back);
                default:
                    return _t;
            }
        }
    }
}
