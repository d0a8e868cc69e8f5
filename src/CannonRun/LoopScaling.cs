/*
 * Animates a UI element's size between its authored size and ScaleTo times that size each time the
 * object is enabled, optionally after a pop-in from zero. The size is put back when the object is
 * disabled. The tweens ignore Time.timeScale, so they keep running when time is scaled down.
 */
using UnityEngine;
using DG.Tweening;

namespace CannonRun
{
  public  class LoopScaling : MonoBehaviour
  {
    public float ScaleTo;
    public float ScaleTime;
    public bool Loop;

    public bool PopIn;
    public float PopInTime;
    public float PopInDelay;

    private Vector2 m_originalSize;
    private Vector2 m_TargetSize;

    private RectTransform m_RectTransform;


    private void Awake()
    {
      m_RectTransform = gameObject.GetComponent<RectTransform>();
      m_originalSize = m_RectTransform.sizeDelta;
      // For example, ScaleTo 1.2 on a 200×100 rect gives a 240×120 target.
      m_TargetSize = new Vector2(m_RectTransform.sizeDelta.x * ScaleTo, m_RectTransform.sizeDelta.y * ScaleTo);
    }

    private void StartScaling()
    {
      // The size yoyos between the original and the target. Without Loop it plays one pass and
      // stays at the target.
      m_RectTransform.DOSizeDelta(m_TargetSize, ScaleTime, false).SetLoops(Loop ? -1 : 1, LoopType.Yoyo).SetEase(Ease.Linear).SetId("Scaling").SetUpdate(true);
      
    }

    private void OnEnable()
    {
      Debug.Log("Enable");
      if (PopIn)
      {
        Debug.Log("Popin");
        // From() grows the rect from zero up to its current size after the delay, then hands over
        // to the looping scale.
        m_RectTransform.DOSizeDelta(Vector2.zero, PopInTime, false).From().OnComplete(StartScaling).SetId("PopIn").SetEase(Ease.OutBack).SetUpdate(true).SetDelay(PopInDelay);        
      }
      else
      {
        StartScaling();
      }
    }

    private void OnDisable()
    {
      DOTween.Kill("PopIn", true);
      DOTween.Kill("Scaling", true);
      // Killing with completion and then restoring the size returns the rect to its authored size
      // for the next enable.
      m_RectTransform.sizeDelta = m_originalSize;
    }
  }
}
