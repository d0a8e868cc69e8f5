/*
 * Extends Moveable with rotation about the local z axis, either as one continuous looping tween or
 * as a looping sequence of short stepped turns. Awake records the start rotation. Init calls
 * InitRotation to build the automatic rotation from the inspector settings, unless ControlRotate
 * is set. Rotate lets a caller start a continuous spin or toggle its pause. Both tween handles
 * feed IsMoving, KillTweens and TweensTogglePause, and LastRotationPos reports the angle reached
 * after each step.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace CannonRun
{
  public class Rotateable : Moveable
  {
    public enum RotateDirectionType
    {
      NONE,
      ROTATE_TO,
      ENDLESS_LEFT,
      ENDLESS_RIGHT
    }

    private Vector3 m_rotation = Vector3.zero;
    private Vector3 m_startRotation;

    public RotateDirectionType RotateDirection;

    [Range(0.05f, 5f)]
    [HideInInspector]
    public float RotateTime;
    [Range(0, 360f)]
    [HideInInspector]
    public float RotateTo;
    [Range(0, 180f)]
    [HideInInspector]
    public float RotationStep;

    protected bool ControlRotate
    {
      get;
      set;
    }

    public int LastRotationPos { get; private set; }
    private Tweener m_rotateTween;
    private Sequence m_rotationSequence;

    public override void Init(float _difficulty)
    {
      // int.MaxValue marks that no rotation step has finished yet.
      LastRotationPos = int.MaxValue;
      base.Init(_difficulty);
      InitRotation();
    }

    public override void Reset()
    {
      base.Reset();

      // This restores the pose captured in Awake, which is also the base for the next rotation
      // target.
      transform.localEulerAngles = m_startRotation;
      m_rotation = m_startRotation;
    }

    public override void ResetToDefault()
    {
      base.ResetToDefault();

      RotateTime = 1.0f;
      RotateDirection = RotateDirectionType.NONE;
    }

    public override void KillTweens(bool _complete = false)
    {
      base.KillTweens(_complete);
      GameUtils.KillSequence(ref m_rotationSequence, _complete);
      GameUtils.KillTween(ref m_rotateTween, _complete);
    }

    public override bool IsMoving()
    {
      return (null != m_rotationSequence && m_rotationSequence.IsPlaying()) ||
             (null != m_rotateTween && m_rotateTween.IsPlaying()) ||
             base.IsMoving();
    }

    public virtual void Rotate()
    {
      // Once a spin exists, further calls only pause or resume it rather than creating a new one.
      if (null != m_rotateTween)
      {
        TweensTogglePause();
        return;
      }

      // Durations scale with Difficulty. RotateTime 1 and Difficulty 1.5 give 1.5 s per endless
      // turn, or 3 s per leg for a rotate-to swing, whose time is doubled below.
      float duration = RotateTime * Difficulty;
      LoopType loopType;

      if (RotateDirection == RotateDirectionType.ENDLESS_RIGHT)
      {
        // A 359° target with incremental loops makes each loop continue from where the last one
        // ended, giving an endless spin. FastBeyond360 lets the tween travel the full angle
        // instead of the shortest path.
        m_rotation.z = m_startRotation.z - 359f;
        loopType = LoopType.Incremental;
      }
      else if (RotateDirection == RotateDirectionType.ENDLESS_LEFT)
      {
        m_rotation.z = m_startRotation.z + 359f;
        loopType = LoopType.Incremental;
      }
      else
      {
        m_rotation.z = RotateTo;
        duration *= 2;
        loopType = LoopType.Yoyo;
      }

      m_rotateTween = transform.DOLocalRotate(m_rotation, duration, RotateMode.FastBeyond360).
        SetLoops(-1, loopType).SetEase(Ease.Linear).SetId("cannonTween");
    }

    protected void InitRotation()
    {
      // Subclasses that drive rotation themselves set ControlRotate to skip the automatic setup.
      if (true == ControlRotate)
      {
        return;
      }
      if (RotateDirection == RotateDirectionType.NONE)
      {
        return;
      }

      LoopType loopType = LoopType.Incremental;
      int steps = 0;

      if (RotateDirection == RotateDirectionType.ROTATE_TO)
      {
        m_rotation = m_startRotation;
        m_rotation.z = RotateTo;

        if (RotationStep > 0)
        {
          // The step count is truncated. Start 0, RotateTo 100 and step 30 give 3 steps, ending at
          // 90.
          steps = (int)(Mathf.Abs(RotateTo - m_startRotation.z) / RotationStep);
        }

        loopType = LoopType.Yoyo;
      }
      else if (RotateDirection == RotateDirectionType.ENDLESS_RIGHT)
      {
        m_rotation = m_startRotation;
        // Right turns clockwise, as in Rotate(); the stepped rotation takes its direction from this
        // target too.
        m_rotation.z = m_startRotation.z - 359f;
        if (RotationStep > 0)
        {
          // A full turn is split into steps; for example, a 45° step gives 8.
          steps = (int)(360 / RotationStep);
        }
      }
      else if (RotateDirection == RotateDirectionType.ENDLESS_LEFT)
      {
        m_rotation = m_startRotation;
        // Left keeps rotTo equal to the start, so the step loop below adds each step, turning the
        // opposite way from right.
        if (RotationStep > 0)
        {
          steps = (int)(360 / RotationStep);
        }
        else
        {
          m_rotation.z = m_startRotation.z + 359f;
        }
      }

      if (steps > 0)
      {
        m_rotationSequence = DOTween.Sequence();
        float rotTo = m_rotation.z;
        m_rotation = m_startRotation;
        // The steps build on a copy that begins at the start pose.
        LastRotationPos = (int)m_startRotation.z;

        for (int i = 0; i < steps; ++i)
        {
          if (m_startRotation.z > rotTo)
          {
            m_rotation.z -= RotationStep;
          }
          else
          {
            m_rotation.z += RotationStep;
          }

          // Each step waits RotateTime × Difficulty, then turns for 0.1 s, so the object pauses
          // between quick moves.
          Tween rotTween = transform.DOLocalRotate(m_rotation, 0.1f).SetEase(Ease.InOutQuad).
            SetDelay(RotateTime * Difficulty).SetId("rotateTween").OnComplete(() =>
            {
              // This reads the world z angle, not the local one, truncated to an integer.
              LastRotationPos = (int)transform.eulerAngles.z;
            });

          m_rotationSequence.Append(rotTween);
        }

        // ROTATE_TO appends the same number of steps in the opposite direction, from where the
        // forward steps ended, so a Restart loop returns to the start pose.
        if (RotateDirection == RotateDirectionType.ROTATE_TO)
        {
          for (int i = 0; i < steps; ++i)
          {
            if (m_startRotation.z < rotTo)
            {
              m_rotation.z -= RotationStep;
            }
            else
            {
              m_rotation.z += RotationStep;
            }

            Tween rotTween = transform.DOLocalRotate(m_rotation, 0.1f).SetEase(Ease.InOutQuad).
              SetDelay(RotateTime * Difficulty).SetId("rotateTween").OnComplete(() =>
              {
                LastRotationPos = (int)transform.eulerAngles.z;
              });

            m_rotationSequence.Append(rotTween);
          }
        }

        // The whole sequence restarts endlessly from its first step.
        m_rotationSequence.SetLoops(-1, LoopType.Restart).SetId("rotateTween");
      }
      else
      {
        // Without steps, one tween runs over RotateTime × Difficulty. It loops incrementally for
        // endless spins and yoyos between the start and RotateTo for a rotate-to swing.
        m_rotateTween = transform.DOLocalRotate(m_rotation, RotateTime * Difficulty, RotateMode.FastBeyond360).
          SetLoops(-1, loopType).SetEase(Ease.Linear).SetId("rotateTween");
      }
    }

    protected override void Awake()
    {
      base.Awake();

      // This is captured before any tween runs, as the reference pose for Reset and for every
      // rotation target.
      m_startRotation = transform.localEulerAngles;
    }

    public override void TweensTogglePause()
    {
      base.TweensTogglePause();

      if (null != m_rotationSequence)
      {
        m_rotationSequence.TogglePause();
      }

      if (null != m_rotateTween)
      {
        m_rotateTween.TogglePause();
      }
    }
  }
}
