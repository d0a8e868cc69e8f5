// Stand-in for DOTween: the enums and delegate types the game names.
namespace DG.Tweening
{
    /// <summary>Easing curves (the ones the game names).</summary>
    public enum Ease
    {
        Linear,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InBack,
        OutBack
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    public enum RotateMode
    {
        /// <summary>Shortest way to the target angles.</summary>
        Fast,
        /// <summary>The target angles as given, turning beyond 360 if needed.</summary>
        FastBeyond360,
        /// <summary>The given angles are added to the local rotation.</summary>
        LocalAxisAdd
    }

    public enum UpdateType
    {
        /// <summary>Advanced after the behaviours' Update.</summary>
        Normal,
        /// <summary>Advanced after the behaviours' LateUpdate.</summary>
        Late
    }

    public delegate void TweenCallback();
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T _value);
}
