/*
 * Plays a heart overlay. The object drops from y 1250 to 0 in half a second, then the heart spins
 * endlessly with particles. With a positive time, StopAnimation runs after that many seconds,
 * slides it back up, deactivates it and invokes the stored callback. PlayAnimationEndless
 * schedules no stop.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using System;


namespace CannonRun
{
	public class HeartAnimation : MonoBehaviour 
	{
        private const float START_YPOS = 1250f;

        public GameObject HeartAsset;                 
        public ParticleSystem HeartParticles;
        public TextMeshProUGUI Text;

        private Action m_callback;
        private float m_time = -1f;
        private Quaternion m_startRotation;


        
        public void PlayAnimationEndless()
        {
            // With -1 the m_time > 0 check in PlayTurnAnimation fails, so the overlay stays until
            // StopAnimation is called.
            m_time = -1f;
            PlayAnimation();
        }
        
        public void PlayAnimation(Action _callback, float _time, bool _showText)
        {
            m_callback = _callback;
            m_time = _time;
            Text.gameObject.SetActive(_showText);
            PlayAnimation();
        }

        public void StopAnimation()
        {
            transform.DOLocalMoveY(START_YPOS, .5f).SetEase(Ease.OutCubic).OnComplete(StopAnimationDone);
        }

        private void StopAnimationDone()
        {
            gameObject.SetActive(false);
            HeartAsset.transform.DOKill();

            if (m_callback != null)
                m_callback();

            // Clearing the callback keeps a later StopAnimation from calling it again.
            m_time = 0;
            m_callback = null;
        }

        private void PlayAnimation()
        {               
            HeartParticles.Clear();
            gameObject.SetActive(true);
            transform.DOLocalMoveY(0f, .5f).SetEase(Ease.InCubic).OnComplete(PlayTurnAnimation);
        }

        private void PlayTurnAnimation()
        {
            HeartParticles.Play();

            HeartAsset.transform.rotation = m_startRotation;
            // Rotation is reset to the Awake value so each play starts from the same angle. The
            // spin uses unscaled time.
            HeartAsset.transform.DOLocalRotate(Vector3.up * 360f, .5f, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear).SetUpdate(true);

            if (m_time > 0)
                DOVirtual.DelayedCall(m_time, StopAnimation);
        }

        private void Awake()
        {           
            m_startRotation = HeartAsset.transform.rotation;  

            // Starts hidden above its place, so the first drop-in begins at START_YPOS.
            transform.localPosition = new Vector3(0f, START_YPOS, 0f);
            gameObject.SetActive(false);
        }
	}
}
