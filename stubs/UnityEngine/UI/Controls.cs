// Stand-in for UnityEngine.UI's controls: Button, Toggle, Slider and Image, with their events and values.
namespace UnityEngine.UI
{
    using System;
    using UnityEngine.Events;

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>Host side: a tap on the button; only an active, interactable button answers.</summary>
        public void Click()
        {
            if (isActiveAndEnabled && interactable)
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool m_isOn;

        /// <summary>Setting a new value calls the onValueChanged listeners.</summary>
        public bool isOn
        {
            get { return m_isOn; }
            set
            {
                if (m_isOn == value)
                {
                    return;
                }
                m_isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue;
        public float maxValue = 1f;
        private float m_value;

        /// <summary>Kept within minValue..maxValue; a new value calls the onValueChanged listeners.</summary>
        public float value
        {
            get { return m_value; }
            set
            {
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if (m_value == clamped)
                {
                    return;
                }
                m_value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    [RequireComponent(typeof(CanvasRenderer))]
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        private float m_fillAmount = 1f;

        /// <summary>Kept within 0..1.</summary>
        public float fillAmount
        {
            get { return m_fillAmount; }
            set { m_fillAmount = Mathf.Clamp01(value); }
        }

        public CanvasRenderer canvasRenderer
        {
            get { return GetComponent<CanvasRenderer>(); }
        }

        /// <summary>Fades the alpha the image is drawn with (its CanvasRenderer's) linearly to the value.</summary>
        public void CrossFadeAlpha(float _alpha, float _duration, bool _ignoreTimeScale)
        {
            canvasRenderer.Fade(_alpha, _duration, _ignoreTimeScale);
        }

        /// <summary>Sizes the object's RectTransform to the sprite's size in pixels.</summary>
        public void SetNativeSize()
        {
            if (sprite != null && transform is RectTransform rect)
            {
                rect.sizeDelta = new Vector2(sprite.rect.xMax - sprite.rect.x, sprite.rect.yMax - sprite.rect.y);
            }
        }
    }
}
