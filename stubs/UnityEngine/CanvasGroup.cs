// Stand-in for UnityEngine.CanvasGroup: the alpha of a UI group.
namespace UnityEngine
{
    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }
}
