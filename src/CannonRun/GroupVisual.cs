/*
 * Holds a reference to the group asset; Init accepts a Moveable and does nothing with it.
 */
using UnityEngine;

namespace CannonRun
{
  using DG.Tweening;
  using I2.Loc;
  using TMPro;

  public class GroupVisual : MonoBehaviour, IVisual
  {
    public GameObject GroupAsset;

    public void Init(Moveable _moveable)
    {

    }
  }
}
