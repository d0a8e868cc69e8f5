/*
 * Presents an enemy obstacle that bobs up and down and plays a hit animation with a completion
 * callback. Callers can toggle its collider, trigger mode and effect. Init can run again on reuse:
 * it caches the animator once, hides the effect and restarts the hover.
 */
using System;
using UnityEngine;
using DG.Tweening;

namespace CannonRun
{
  public class ObstacleEnemyVisual : MonoBehaviour, IVisual
  {
    public GameObject ObstacleEnemyAsset;
    public GameObject ObstacleEnemyHover;
    public GameObject FX;

    private Animator m_animator;

    public void Init(Moveable _moveable)
    {
      if (null == m_animator)
      {
        m_animator = ObstacleEnemyAsset.GetComponent<Animator>();
      }

      FX.SetActive(false);

      // Completing and killing the old hover first keeps loops from stacking across Inits;
      // OnDisable does the same.
      ObstacleEnemyHover.transform.DOKill(true);
      ObstacleEnemyHover.transform.DOLocalMoveY(0.25f, 1.0f).
        SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutCubic).SetId("ObstacleHover");
    }

    public void PlayHitAnimation(Action _onComplete = null)
    {
      m_animator.SetTrigger("HitPlayer");
      // The callback goes to the animator's AnimationStateChange behaviour.
      m_animator.GetBehaviour<AnimationStateChange>().SetOnComplete(_onComplete);
    }

    public void SetTriggerColliderFlag(bool _set)
    {
      GetComponent<Collider>().isTrigger = _set;
    }

    void Start()
    {

    }

    public void EnableCollider(bool _enable)
    {
      GetComponent<Collider>().enabled = _enable;
    }

    public void EnableFX(bool _enable)
    {
      FX.SetActive(_enable);
    }

    private void OnDisable()
    {
      ObstacleEnemyHover.transform.DOKill(true);
    }
  }
}
