// Stand-in for DOTween: the chained settings of a tween (delay, ease, loops, id, update, callbacks, From).
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T _tween, float _delay) where T : Tween
        {
            _tween.m_delay = _delay;
            return _tween;
        }

        public static T SetEase<T>(this T _tween, Ease _ease) where T : Tween
        {
            _tween.m_ease = _ease;
            return _tween;
        }

        /// <summary>_loops -1 loops endlessly.</summary>
        public static T SetLoops<T>(this T _tween, int _loops) where T : Tween
        {
            _tween.m_loops = _loops;
            return _tween;
        }

        public static T SetLoops<T>(this T _tween, int _loops, LoopType _loopType) where T : Tween
        {
            _tween.m_loops = _loops;
            _tween.m_loopType = _loopType;
            return _tween;
        }

        public static T SetId<T>(this T _tween, object _id) where T : Tween
        {
            _tween.m_id = _id;
            return _tween;
        }

        /// <summary>Normal update, on unscaled time when _isIndependentUpdate.</summary>
        public static T SetUpdate<T>(this T _tween, bool _isIndependentUpdate) where T : Tween
        {
            return SetUpdate(_tween, UpdateType.Normal, _isIndependentUpdate);
        }

        public static T SetUpdate<T>(this T _tween, UpdateType _updateType, bool _isIndependentUpdate = false) where T : Tween
        {
            _tween.m_updateType = _updateType;
            _tween.m_independent = _isIndependentUpdate;
            return _tween;
        }

        /// <summary>The stand-in keeps no pool of killed tweens, so there is nothing to recycle.</summary>
        public static T SetRecyclable<T>(this T _tween, bool _recyclable = true) where T : Tween
        {
            return _tween;
        }

        public static T OnComplete<T>(this T _tween, TweenCallback _action) where T : Tween
        {
            _tween.m_onComplete = _action;
            return _tween;
        }

        public static T OnUpdate<T>(this T _tween, TweenCallback _action) where T : Tween
        {
            _tween.m_onUpdate = _action;
            return _tween;
        }

        /// <summary>Runs from the given end value (set at once) to the value the target has now.</summary>
        public static Tweener From(this Tweener _tween)
        {
            _tween.SetFrom();
            return _tween;
        }
    }
}
