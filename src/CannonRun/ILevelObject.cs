namespace CannonRun
{
    /// <summary>
    /// An object placed in a level part; LevelPart resets and inits them at the player's difficulty.
    /// </summary>
    public interface ILevelObject
    {
        void Init(float _difficulty);
        void Reset();
    }
}
