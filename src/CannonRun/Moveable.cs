/*
 * Base for level objects that slide back and forth. Awake records the local start position, Init
 * starts an endless yoyo tween toward the start plus MoveToPosition, and Reset kills the tween and
 * snaps back. IsMoving also reports true while a parent Group is moving.
 */
using UnityEngine;
using DG.Tweening;

namespace CannonRun 
{
    public class Moveable : MonoBehaviour, ILevelObject
    {
        public Vector2 MoveToPosition;
        public float MoveDuration = 0f;
        public float Delay = 0f;
        public Ease MoveEaseType = Ease.InOutQuad;

        public Group Group { get; private set; }
        protected float Difficulty { get; private set; }
        Vector2 m_startPosition;
        
        Tweener m_moveTween;

        public virtual void Init(float _difficulty) 
        {
            // Difficulty is set first, as the tween's duration is scaled by it.
            Difficulty = _difficulty;
            InitMovement();

            if (transform.parent != null)
            {
                this.Group = transform.parent.GetComponent<Group>();
            }
        }

        public virtual void Reset()
        {
            // Completing the tween before killing it, then setting the start position, leaves the
            // object at its start wherever the tween had got to.
            KillTweens(true);
            transform.localPosition = m_startPosition;
        }

        public virtual void ResetToDefault() 
        {
            // A zero duration turns movement off at the next Init.
            MoveDuration = 0f;
            MoveToPosition = Vector2.zero;
        }

        public virtual bool IsMoving() 
        {
            bool isMovingByself = m_moveTween != null && m_moveTween.IsPlaying();

            if (this.Group != null)
            {
                return isMovingByself || this.Group.IsMoving();
            }

            return isMovingByself;
        }

        void InitMovement() 
        {
            // No tween is made when the duration is zero or less or the offset is zero, so such
            // objects stay still. Otherwise each leg takes MoveDuration times Difficulty, so 2 s
            // at Difficulty 0.5 gives 1 s per leg.
            if (MoveDuration <= 0f)
            {
                return;
            }

            if (Mathf.Abs(MoveToPosition.x) + Mathf.Abs(MoveToPosition.y) <= 0f)
            {
                return;
            }
            
            // init movetween
            m_moveTween = transform.DOLocalMove(m_startPosition + MoveToPosition, MoveDuration * Difficulty, false).SetLoops(-1, LoopType.Yoyo).SetEase(MoveEaseType).SetId("moveTween").SetDelay(Delay);
        }

        protected virtual void Awake() 
        {
            m_startPosition = transform.localPosition;
        }

        public virtual void KillTweens(bool _complete = false)
        {
            GameUtils.KillTween(ref this.m_moveTween, _complete);
        }

        public virtual void TweensTogglePause()
        {
            if (this.m_moveTween != null)
            {
                this.m_moveTween.TogglePause();
            }
        }
    }
}
