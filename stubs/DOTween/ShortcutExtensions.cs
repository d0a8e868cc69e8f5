// Stand-in for DOTween: the shortcut tweens the game starts on Transform, RectTransform, Material, Image, CanvasGroup and TextMeshPro.
namespace DG.Tweening
{
    using System;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public static class ShortcutExtensions
    {
        public static Tweener DOMoveZ(this Transform _target, float _endValue, float _duration, bool _snapping = false)
        {
            return new ValueTweener<float>(_target, () => _target.position.z, _v =>
            {
                Vector3 position = _target.position;
                position.z = Snap(_v, _snapping);
                _target.position = position;
            }, _endValue, _duration, Lerp.Float);
        }

        public static Tweener DOLocalMove(this Transform _target, Vector3 _endValue, float _duration, bool _snapping = false)
        {
            return new ValueTweener<Vector3>(_target, () => _target.localPosition,
                _v => _target.localPosition = _snapping ? new Vector3(Snap(_v.x, true), Snap(_v.y, true), Snap(_v.z, true)) : _v,
                _endValue, _duration, Lerp.Vector3);
        }

        public static Tweener DOLocalMoveX(this Transform _target, float _endValue, float _duration, bool _snapping = false)
        {
            return new ValueTweener<float>(_target, () => _target.localPosition.x, _v =>
            {
                Vector3 position = _target.localPosition;
                position.x = Snap(_v, _snapping);
                _target.localPosition = position;
            }, _endValue, _duration, Lerp.Float);
        }

        public static Tweener DOLocalMoveY(this Transform _target, float _endValue, float _duration, bool _snapping = false)
        {
            return new ValueTweener<float>(_target, () => _target.localPosition.y, _v =>
            {
                Vector3 position = _target.localPosition;
                position.y = Snap(_v, _snapping);
                _target.localPosition = position;
            }, _endValue, _duration, Lerp.Float);
        }

        public static Tweener DOScale(this Transform _target, Vector3 _endValue, float _duration)
        {
            return new ValueTweener<Vector3>(_target, () => _target.localScale, _v => _target.localScale = _v,
                _endValue, _duration, Lerp.Vector3);
        }

        public static Tweener DOScale(this Transform _target, float _endValue, float _duration)
        {
            return DOScale(_target, new Vector3(_endValue, _endValue, _endValue), _duration);
        }

        public static Tweener DOScaleX(this Transform _target, float _endValue, float _duration)
        {
            return new ValueTweener<float>(_target, () => _target.localScale.x, _v =>
            {
                Vector3 scale = _target.localScale;
                scale.x = _v;
                _target.localScale = scale;
            }, _endValue, _duration, Lerp.Float);
        }

        public static Tweener DOScaleY(this Transform _target, float _endValue, float _duration)
        {
            return new ValueTweener<float>(_target, () => _target.localScale.y, _v =>
            {
                Vector3 scale = _target.localScale;
                scale.y = _v;
                _target.localScale = scale;
            }, _endValue, _duration, Lerp.Float);
        }

        /// <summary>Rotates to the world euler angles _endValue.</summary>
        public static Tweener DORotate(this Transform _target, Vector3 _endValue, float _duration, RotateMode _mode = RotateMode.Fast)
        {
            return new ValueTweener<Vector3>(_target, () => _target.eulerAngles, _v => _target.rotation = Quaternion.Euler(_v),
                _endValue, _duration, Lerp.Vector3, RotationEnd(_endValue, _mode));
        }

        /// <summary>Rotates to the local euler angles _endValue (or by them, with LocalAxisAdd).</summary>
        public static Tweener DOLocalRotate(this Transform _target, Vector3 _endValue, float _duration, RotateMode _mode = RotateMode.Fast)
        {
            return new ValueTweener<Vector3>(_target, () => _target.localEulerAngles, _v => _target.localEulerAngles = _v,
                _endValue, _duration, Lerp.Vector3, RotationEnd(_endValue, _mode));
        }

        /// <summary>Punches the local scale towards _punch and back in a damped swing; it ends on the scale it started from.</summary>
        public static Tweener DOPunchScale(this Transform _target, Vector3 _punch, float _duration, int _vibrato = 10, float _elasticity = 1f)
        {
            return new ValueTweener<Vector3>(_target, () => _target.localScale, _v => _target.localScale = _v,
                Vector3.zero, _duration, Punch(_punch, _duration, _vibrato, _elasticity));
        }

        /// <summary>Punches the local position towards _punch and back in a damped swing; it ends where it started.</summary>
        public static Tweener DOPunchPosition(this Transform _target, Vector3 _punch, float _duration, int _vibrato = 10,
            float _elasticity = 1f, bool _snapping = false)
        {
            return new ValueTweener<Vector3>(_target, () => _target.localPosition,
                _v => _target.localPosition = _snapping ? new Vector3(Snap(_v.x, true), Snap(_v.y, true), Snap(_v.z, true)) : _v,
                Vector3.zero, _duration, Punch(_punch, _duration, _vibrato, _elasticity));
        }

        /// <summary>
        /// Unlike DOTween, whose DOShakeScale also takes a fadeOut argument (true by default), this
        /// stub has no such argument, so the shake always fades to zero.
        /// </summary>
        public static Tweener DOShakeScale(this Transform _target, float _duration, float _strength = 1f, int _vibrato = 10, float _randomness = 90f)
        {
            return DOShakeScale(_target, _duration, new Vector3(_strength, _strength, _strength), _vibrato, _randomness);
        }

        /// <summary>Shakes the local scale at random, fading out; it ends on the scale it started from.</summary>
        public static Tweener DOShakeScale(this Transform _target, float _duration, Vector3 _strength, int _vibrato = 10, float _randomness = 90f)
        {
            ShakePath path = new ShakePath(_strength, Math.Max(2, (int)(_vibrato * _duration)), _randomness);
            return new ValueTweener<Vector3>(_target, () => _target.localScale, _v => _target.localScale = _v,
                Vector3.zero, _duration, (_start, _end, _t) => _t >= 1f ? _start : _start + path.Evaluate(_t), null, path.Prepare);
        }

        /// <summary>Kills the tweens running on _target (completing them first when _complete).</summary>
        public static int DOKill(this Component _target, bool _complete = false)
        {
            return DOTween.Kill(_target, _complete);
        }

        public static Tweener DOColor(this Material _target, Color _endValue, float _duration)
        {
            return new ValueTweener<Color>(_target, () => _target.color, _v => _target.color = _v, _endValue, _duration, Lerp.Color);
        }

        /// <summary>
        /// Unlike DOTween, which logs and returns null when the material lacks _property, this stub
        /// has no HasProperty check and reads and sets the property regardless.
        /// </summary>
        public static Tweener DOColor(this Material _target, Color _endValue, string _property, float _duration)
        {
            return new ValueTweener<Color>(_target, () => _target.GetColor(_property), _v => _target.SetColor(_property, _v),
                _endValue, _duration, Lerp.Color);
        }

        public static Tweener DOSizeDelta(this RectTransform _target, Vector2 _endValue, float _duration, bool _snapping = false)
        {
            return new ValueTweener<Vector2>(_target, () => _target.sizeDelta,
                _v => _target.sizeDelta = _snapping ? new Vector2(Snap(_v.x, true), Snap(_v.y, true)) : _v,
                _endValue, _duration, Lerp.Vector2);
        }

        public static Tweener DOFade(this Image _target, float _endValue, float _duration)
        {
            return new ValueTweener<float>(_target, () => _target.color.a, _v =>
            {
                Color color = _target.color;
                color.a = _v;
                _target.color = color;
            }, _endValue, _duration, Lerp.Float);
        }

        public static Tweener DOFade(this CanvasGroup _target, float _endValue, float _duration)
        {
            return new ValueTweener<float>(_target, () => _target.alpha, _v => _target.alpha = _v, _endValue, _duration, Lerp.Float);
        }

        public static Tweener DOFade(this TMP_Text _target, float _endValue, float _duration)
        {
            return new ValueTweener<float>(_target, () => _target.color.a, _v =>
            {
                Color color = _target.color;
                color.a = _v;
                _target.color = color;
            }, _endValue, _duration, Lerp.Float);
        }

        private static float Snap(float _value, bool _snapping)
        {
            return _snapping ? MathF.Round(_value) : _value;
        }

        /// <summary>The end angles from the start angles: the shortest way per axis (Fast), as given, or added (LocalAxisAdd).</summary>
        private static Func<Vector3, Vector3> RotationEnd(Vector3 _angles, RotateMode _mode)
        {
            switch (_mode)
            {
                case RotateMode.Fast:
                    return _start => _start + new Vector3(Shortest(_angles.x - _start.x), Shortest(_angles.y - _start.y), Shortest(_angles.z - _start.z));
                case RotateMode.LocalAxisAdd:
                    return _start => _start + _angles;
                default:
                    return null;
            }
        }

        private static float Shortest(float _delta)
        {
            _delta %= 360f;
            if (_delta > 180f)
            {
                return _delta - 360f;
            }
            return _delta <= -180f ? _delta + 360f : _delta;
        }

        /// <summary>
        /// Offset of a punch at eased time t: a sine of max(1, vibrato * duration) half swings, damped
        /// to zero at the end; swings against the punch are scaled by the elasticity.
        /// </summary>
        private static Func<Vector3, Vector3, float, Vector3> Punch(Vector3 _punch, float _duration, int _vibrato, float _elasticity)
        {
            int swings = Math.Max(1, (int)(_vibrato * _duration));
            return (_start, _end, _t) =>
            {
                if (_t >= 1f)
                {
                    return _start;
                }
                float swing = MathF.Sin(MathF.PI * swings * _t) * (1f - _t);
                return _start + _punch * (swing < 0f ? swing * _elasticity : swing);
            };
        }

        /// <summary>
        /// A shake's offsets: random points, each turned about half a circle (give or take the
        /// randomness in degrees) from the last, fading to zero; drawn with UnityEngine.Random when
        /// the tween starts.
        /// </summary>
        private sealed class ShakePath
        {
            private readonly Vector3 m_strength;
            private readonly float m_randomness;
            private readonly Vector3[] m_points;

            internal ShakePath(Vector3 _strength, int _segments, float _randomness)
            {
                m_strength = _strength;
                m_randomness = _randomness;
                m_points = new Vector3[_segments + 1];
            }

            internal void Prepare()
            {
                int segments = m_points.Length - 1;
                float angle = UnityEngine.Random.Range(0f, 360f);
                for (int i = 1; i < segments; ++i)
                {
                    float fade = 1f - (float)i / segments;
                    float radians = angle * MathF.PI / 180f;
                    m_points[i] = new Vector3(MathF.Cos(radians) * m_strength.x, MathF.Sin(radians) * m_strength.y,
                        UnityEngine.Random.Range(-1f, 1f) * m_strength.z) * fade;
                    angle += 180f + UnityEngine.Random.Range(-m_randomness, m_randomness);
                }
            }

            internal Vector3 Evaluate(float _t)
            {
                if (_t <= 0f)
                {
                    return Vector3.zero;
                }
                float f = _t * (m_points.Length - 1);
                int i = Math.Min((int)f, m_points.Length - 2);
                return Vector3.LerpUnclamped(m_points[i], m_points[i + 1], f - i);
            }
        }
    }

    /// <summary>Unclamped interpolation for the tweened value types; exactly the end value at 1.</summary>
    internal static class Lerp
    {
        internal static float Float(float _a, float _b, float _t)
        {
            return _t == 1f ? _b : _a + (_b - _a) * _t;
        }

        internal static Vector2 Vector2(Vector2 _a, Vector2 _b, float _t)
        {
            return _t == 1f ? _b : UnityEngine.Vector2.LerpUnclamped(_a, _b, _t);
        }

        internal static Vector3 Vector3(Vector3 _a, Vector3 _b, float _t)
        {
            return _t == 1f ? _b : UnityEngine.Vector3.LerpUnclamped(_a, _b, _t);
        }

        internal static Color Color(Color _a, Color _b, float _t)
        {
            return _t == 1f ? _b : UnityEngine.Color.LerpUnclamped(_a, _b, _t);
        }
    }
}
