/*
 * Presents a static obstacle. Init hides its effect, and callers toggle the effect, the collider
 * and whether that collider acts as a trigger.
 */
using UnityEngine;

namespace CannonRun
{
  public class ObstacleVisual : MonoBehaviour, IVisual
  {
    public GameObject ObstacleAsset;
    public GameObject FX;

    public void Init(Moveable _moveable)
    {
      FX.SetActive (false);
    }

    public void SetTriggerColliderFlag(bool _set)
    {
      GetComponent<Collider>().isTrigger = _set;
    }

    public void EnableCollider(bool _enable)
    {
      GetComponent<Collider>().enabled = _enable;
    }

    public void EnableFX(bool _enable)
    {
      FX.SetActive(_enable);
    }
  }
}
