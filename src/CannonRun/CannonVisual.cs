/*
 * Presents a cannon: it picks the mesh by type, plays the shoot, load, vibrate and explode
 * animations and effects, and links the Animator's AnimationStateChange behaviour to callbacks.
 * Init must be called with a Cannon before the other methods. On first use it caches the asset,
 * animator and start scale, and it selects the shoot effect. Load and Shoot pass their completion
 * callbacks to that behaviour. For every type except AUTO, Load starts the BonusStarMeter and
 * Shoot stops it. Explode shrinks the asset to zero, and the next Init undoes this by restoring
 * the cached start scale.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace CannonRun
{
  [ExecuteInEditMode]
  public class CannonVisual : MonoBehaviour, IVisual
  {
    public Mesh StandardCannon;
    public Mesh TurnCannon;
    public Mesh AutoCannon;
    public Mesh ExplodingCannon;
    public Mesh BonusCannon;

    public GameObject ShootExplosion;
    public GameObject BarrelExplosion;
    public GameObject BonusShotFX;
    public GameObject FXRoot;

    public TurnCannonVisual TurnCannonVisualPrefab;
    public TurnCannonVisual TurnCannonVisual { get; private set; }
    public SkinnedMeshRenderer MeshRenderer { get; private set; }

    private GameObject m_cannonAsset;
    private Animator m_animator;
    private Vector3 m_startScale;
    private GameObject m_shootFX;

    private Cannon m_cannon;
    private Tweener m_vibrateTweener;

    /// <summary>
    /// Only a Cannon is accepted; any other Moveable throws. Init can run again when the object is
    /// reused: the lookups happen once, while the scale, shoot effect and mesh are reset each time.
    /// </summary>
    public void Init(Moveable _moveable)
    {
      m_cannon = _moveable as Cannon;

      if (null == m_cannon)
      {
        throw new ApplicationException("cannon visual can only be initalized with a cannon object!");
      }

      if (null == m_cannonAsset)
      {
        m_cannonAsset = transform.FindChild("Cannon_Asset").gameObject;
        if (null == m_cannonAsset)
        {
          throw new ApplicationException("this should never happen, cannon has no cannon asset!");
        }

        // This is captured only on the first Init, so the scale restored later is the asset's
        // authored scale, not whatever Explode left.
        m_startScale = m_cannonAsset.transform.localScale;

        MeshRenderer = m_cannonAsset.GetComponent<SkinnedMeshRenderer>();

        m_animator = m_cannonAsset.GetComponent<Animator>();
        AnimationStateChange animStateChange = m_animator.GetBehaviour<AnimationStateChange>();
        if (null != animStateChange)
        {
          // The behaviour gets a back-reference to this visual.
          animStateChange.CannonVisual = this;
        }
      }

      if (null != m_cannonAsset)
      {
        m_cannonAsset.transform.localScale = m_startScale;
      }

      // The turn helper is created only for TURN cannons, once, and is kept across later Inits.
      if (m_cannon.Type == Cannon.CannonType.TURN && null == TurnCannonVisual)
      {
        TurnCannonVisual = Instantiate(TurnCannonVisualPrefab, transform, false);
        if (null != TurnCannonVisual)
        {
          TurnCannonVisual.Init();
        }
      }

      // Exploding cannons fire the barrel-explosion effect instead of the normal shoot effect. It
      // starts hidden until Shoot.
      m_shootFX = m_cannon.Explode ? BarrelExplosion : ShootExplosion;
      m_shootFX.SetActive (false);

      ExchangeMesh(m_cannon);
    }

    public void ResetCannonAssetPosition()
    {
      m_cannonAsset.transform.localPosition = Vector3.zero;
    }

    public void ExchangeMesh(Cannon _cannon)
    {
      if (null == MeshRenderer)
      {
        MeshRenderer = m_cannonAsset.GetComponent<SkinnedMeshRenderer>();
      }

      if (null == MeshRenderer)
      {
        return;
      }

      // For STANDARD cannons the exploding mesh takes precedence over the bonus mesh, which needs
      // Bonus above zero. A type not listed here keeps its current mesh.
      switch (_cannon.Type)
      {
        case Cannon.CannonType.STANDARD:
          if (true == _cannon.Explode)
          {
            MeshRenderer.sharedMesh = ExplodingCannon;
          }
          else if (_cannon.Bonus > 0)
          {
            MeshRenderer.sharedMesh = BonusCannon;
          }
          else
          {
            MeshRenderer.sharedMesh = StandardCannon;
          }
          break;
        case Cannon.CannonType.AUTO:
          MeshRenderer.sharedMesh = AutoCannon;
          break;
        case Cannon.CannonType.TURN:
          MeshRenderer.sharedMesh = TurnCannon;
          break;
      }
    }

    public void Shoot(float _force, Action _onComplete = null)
    {
      // A running vibration is completed and killed first, so it does not overlap the recoil
      // punch.
      if (null != m_vibrateTweener)
      {
        m_vibrateTweener.Kill(true);
      }

      m_shootFX.SetActive (true);
      m_animator.SetTrigger("Shoot");
      // Recoil depth scales with force. Force 50 punches the asset 0.5 down and the effect 0.33
      // down, over a quarter second.
      m_cannonAsset.transform.DOPunchPosition(new Vector3(0, -1f * _force / 100, 0), .25f, 10, 1f, false).SetId("CannonVisual");
      m_shootFX.transform.DOPunchPosition(new Vector3(0, -1f * _force / 150, 0), .25f, 10, 1f, false).SetId("CannonVisual");

      if (m_cannon.Type != Cannon.CannonType.AUTO)
      {
        Singleton<BonusStarMeter>.Instance.StopBonusMeter();
      }

      // if there is no on complete action we are done.
      if (null == _onComplete)
      {
        return;
      }

      // If the animator has no state behaviour, the callback runs at once instead of waiting for
      // the animation.
      AnimationStateChange animStateChange = m_animator.GetBehaviour<AnimationStateChange>();
      if (null != animStateChange)
      {
        animStateChange.SetOnComplete(_onComplete);
      }
      else
      {
        _onComplete();
      }
    }

    public void Explode(Action _onComplete = null)
    {

      // cannon asset:

      m_cannonAsset.transform.DOPunchScale(Vector3.one * 1.5f, 0.25f, 50, 0.5f);

      // The shrink starts just as the 0.25 s punch ends, and the callback runs only after the
      // asset reaches zero scale.
      m_cannonAsset.transform.DOScale(Vector3.zero, .1f).SetDelay(0.25f).OnComplete(() =>
      {
        if (null != _onComplete)
        {
          _onComplete();
        }
      });

      Camera.main.GetComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake>().Shake();

      if (m_cannon.Type != Cannon.CannonType.AUTO)
      {
        Singleton<BonusStarMeter>.Instance.StopBonusMeter();
      }
    }

    public void ShowBonusEffect ()
    {
      BonusShotFX.SetActive (true);
    }

    public void Vibrate(float _duration)
    {
      if (null != m_vibrateTweener)
      {
        m_vibrateTweener.Kill(true);
      }

      // Any earlier vibration is replaced, so only one shake tween runs on the asset.
      m_vibrateTweener = m_cannonAsset.transform.DOShakeScale(_duration, Vector3.one * 0.5f, 100, 90)
        .SetId("CannonVisual");
    }

    public void Load(Action _onComplete = null)
    {
      if (m_cannon.Type != Cannon.CannonType.AUTO)
      {
        Singleton<BonusStarMeter>.Instance.StartBonusMeter();
      }

      m_animator.SetTrigger("Loading");

      // Unlike Shoot, Load requires the behaviour and throws when it is missing.
      AnimationStateChange animStateChange = m_animator.GetBehaviour<AnimationStateChange>();
      if (null != animStateChange)
      {
        animStateChange.SetOnComplete(_onComplete);
      }
      else
      {
        throw new ApplicationException("this should never happen!");
      }
    }



    private bool AnimatorIsPlaying(string _stateName)
    {
      return m_animator.GetCurrentAnimatorStateInfo(0).IsName(_stateName);
    }
  }
}
