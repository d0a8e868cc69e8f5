/*
 * Lets the player send feedback by opening the device mail client with a prefilled mailto link,
 * either with the typed text or with an empty body. It briefly locks the send and back buttons
 * after a press.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using DG.Tweening;
using I2.Loc;
using DoozyUI;


namespace CannonRun
{
	public class FeedbackPanel : MonoBehaviour 
	{
        public TMP_InputField TextInput;
        public Button SendButton;
        public Button BackButton;


        public void SendEmail()
        {
            string email = "feedback@gamestudio.example";
            // Subject and body are percent-escaped so spaces, ampersands and line breaks survive
            // inside the mailto URL.
            string emailSubject = Uri.EscapeDataString("Feedback Juicy Jelly Barrel Blast");
            string emailBody = Uri.EscapeDataString(TextInput.text);
            Application.OpenURL("mailto:" + email + "?subject=" + emailSubject + "&body=" + emailBody);                        
        }

        public void SendMailWithoutText()
        {
            string email = "feedback@gamestudio.example";
            string emailSubject = Uri.EscapeDataString("Feedback Juicy Jelly Barrel Blast");
            string emailBody = String.Empty;
            Application.OpenURL("mailto:" + email + "?subject=" + emailSubject + "&body=" + emailBody);      
        }

        public void OnButtonPress()
        {
            SetButtonState(false, 1f);
        }
        
        /// <summary>
        /// Disabling both buttons schedules their re-enable after _resetDelay seconds. The delayed
        /// call passes true and returns before scheduling again.
        /// </summary>
        public void SetButtonState(bool _enable, float _resetDelay)
        {
            SendButton.interactable = _enable;
            BackButton.interactable = _enable;

            if (_enable)
                return;

            DOVirtual.DelayedCall(_resetDelay, delegate()
            {
                SetButtonState(true, 0f);
            });
        }
	}
}
