/*
 * Gives an object a short, non-overlapping scale punch that always ends at unit scale. The HUD's
 * juice bar uses it.
 */
namespace CannonRun
{
    using DG.Tweening;
    using UnityEngine;

    public class PunchScale : MonoBehaviour
    {
        private bool m_IsScaling;

        private void Start()
        {
            transform.localScale = Vector3.one;
        }

        public void Punchscale()
        {
            // Calls made while a punch is running are dropped; the flag clears and the scale
            // resets when the tween completes.
            if (m_IsScaling) return;
            m_IsScaling = true;
            transform.DOPunchScale(Vector3.one * 1.05f, .20f).OnComplete(() =>
            {
                m_IsScaling = false;
                transform.localScale = Vector3.one;
            });
        }

        public void Reset()
        {
            transform.localScale = Vector3.one;
        }
    }
}
