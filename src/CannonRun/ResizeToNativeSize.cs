/*
 * Sets the attached Image to its sprite's native size once, at startup.
 */
namespace CannonRun
{
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(Image))]
    public class ResizeToNativeSize : MonoBehaviour
    {
        private void Start()
        {
            gameObject.GetComponent<Image>().SetNativeSize();
        }
    }
}
