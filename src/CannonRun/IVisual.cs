namespace CannonRun
{
    /// <summary>
    /// The visual part of a level object, set up by the object's own Init.
    /// </summary>
    public interface IVisual
    {
        void Init(Moveable _moveable);
    }
}
