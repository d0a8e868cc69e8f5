/*
 * Shows the turn-cannon button and a cogwheel that scales in and out. Init shows the object with
 * the wheel hidden. ToggleCogwheel grows the wheel from its current scale to 1 over 0.25 seconds,
 * or shrinks it to 0 and hides it once the shrink ends.
 */
using UnityEngine;
using DG.Tweening;

namespace CannonRun
{
    public class TurnCannonVisual : MonoBehaviour
    {
        public GameObject TurnCannonButton;
        public GameObject TurnCannonWheel;

        public void Init()
        {
            gameObject.SetActive(true);
            TurnCannonWheel.SetActive(false);
        }

        public void TurnCannonIsRotating(bool _isRotating)
        {
            // The button is hidden while the cannon is rotating.
            TurnCannonButton.SetActive(!_isRotating);
        }

        public void ToggleCogwheel(bool _isActive)
        {
            float scale = _isActive ? 1 : 0;
            if (_isActive)
            {
                // A shrink still running is killed uncompleted, so its callback cannot hide the wheel.
                TurnCannonWheel.transform.DOKill();
                TurnCannonWheel.SetActive(true);
                TurnCannonWheel.transform.DOScale(scale, 0.25f).SetEase(Ease.OutQuad);
            }
            else
            {
                // Hiding waits until the shrink finishes, so the wheel is seen scaling away.
                TurnCannonWheel.transform.DOScale(scale, 0.25f).SetEase(Ease.OutQuad)
                .OnComplete(() => TurnCannonWheel.SetActive(false));
            }
        }
    }
}
