/*
 * Shows a pickup's score as text that pops with a punch-scale tween and then fades out. Awake
 * caches the text component and start position, then hides the object. Init shows it under the
 * pickup's parent, and the fade's callback puts it back under the pickup, so the next Init starts
 * from the same place.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

namespace CannonRun
{
    public class PickupScore : MonoBehaviour 
    {
        TextMeshPro m_score;
        Vector3 m_oldPosition;
        
        public void Awake()
        {
            m_score = gameObject.GetComponent<TextMeshPro>();
            m_oldPosition = transform.localPosition;

            gameObject.SetActive(false);
        }

        public void Init(int _score, Transform _pickupTransform)
        {
            gameObject.SetActive(true);

            transform.SetParent(_pickupTransform.parent);
            m_score.text = _score.ToString();
            m_score.color = Color.white;
            // The fade starts only after this punch completes, with the scale first reset to one.
            transform.DOPunchScale(Vector3.one, 0.2f, 10)
                .OnComplete(() => FadeOut(_pickupTransform));
        }

        void FadeOut(Transform _pickupTransform)
        {
            transform.localScale = Vector3.one;

            m_score.DOFade(0, 0.25f)
                .OnComplete(() => { 
                    transform.SetParent(_pickupTransform); 
                    transform.localPosition = m_oldPosition;
                    gameObject.SetActive(false);
                });

        }
    }
}
