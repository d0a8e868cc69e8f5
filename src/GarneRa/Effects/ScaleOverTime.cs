/*
 * Animates a UI element in when it starts, growing the chosen axes of its local scale from zero
 * back to the scale it had, using DOTween, and it can fade an Image's alpha at the same time. All
 * setup happens once in Start, and OnDestroy ends any tween still running on the transform.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace GarneRa.Effects
{

    /// <summary>
    ///     Scale this object in over time
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScaleOverTime : MonoBehaviour
    {
        /// <summary>
        ///     If fade is true and fadeOut is true it will go from 1 to 0 alpha, otherwise from 0 to 1
        /// </summary>
        public bool Fade, FadeOut;

        /// <summary>
        ///     Duration time
        /// </summary>
        public float Duration = 2.0f;

        public float Delay;

        public bool ScaleX = true, ScaleY;
        private Vector3 m_originalSize;

        void Start()
        {
            m_originalSize = GetComponent<RectTransform>().localScale;

            if (Fade)
            {
                int startAlpha = 0, finalAlpha = 1;

                if (FadeOut)
                {
                    startAlpha = 1;
                    finalAlpha = 0;
                }

                var img = GetComponent<Image>();
                // A zero-duration cross-fade snaps the alpha to the start value first, so the next
                // call animates over Duration; the fade starts at once without Delay and needs an
                // Image on the same object.
                img.CrossFadeAlpha(startAlpha, 0.0f, false);
                img.CrossFadeAlpha(finalAlpha, Duration, false);
            }

            if (ScaleX && ScaleY)
            {
                var targetSize = m_originalSize;
                m_originalSize = new Vector3(0.0f, 0.0f, 1.0f);
                // Z is set to 1 in every branch, whatever the original z scale was.
                gameObject.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
                gameObject.transform.DOScale(targetSize, Duration).SetDelay(Delay);
            }
            else if (ScaleX)
            {
                var targetSize = m_originalSize.x;
                gameObject.transform.localScale = new Vector3(0.0f, m_originalSize.y, 1.0f);
                gameObject.transform.DOScaleX(targetSize, Duration).SetDelay(Delay);
            }
            else if (ScaleY)
            {
                var targetSize = m_originalSize.y;
                gameObject.transform.localScale = new Vector3(m_originalSize.x, 0.0f, 1.0f);
                gameObject.transform.DOScaleY(targetSize, Duration).SetDelay(Delay);
            }
            else
            {
                // With neither axis checked nothing is animated and only this message is logged.
                Debug.Log("You have to check something on" + gameObject.name);
            }
        }

        void OnDestroy()
        {
            // Passing true completes the tweens before killing them, so the scale ends at its
            // target rather than partway.
            gameObject.transform.DOKill(true);
        }
    }
}
