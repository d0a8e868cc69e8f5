using TMPro;
using UnityEngine;

namespace GarneRa.UI.Tooltip
{
    /// <summary>
    /// A short hint shown next to a position (for example a button) that hides itself after
    /// ShowTime seconds of unscaled time, so it also goes away while the game is paused.
    /// </summary>
    public class UIToolTip : MonoBehaviour
    {
        public TextMeshProUGUI Text;
        public Vector3 Offset = new Vector3(0f, 1f, 0f);
        public float ShowTime = 2f;

        private float m_timeLeft;

        public void Show(Vector3 _position, string _text)
        {
            transform.position = _position + Offset;
            Text.text = _text;
            m_timeLeft = ShowTime;
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            m_timeLeft = 0f;
            gameObject.SetActive(false);
        }

        private void Update()
        {
            m_timeLeft -= Time.unscaledDeltaTime;
            if (m_timeLeft <= 0f)
                Hide();
        }
    }
}
