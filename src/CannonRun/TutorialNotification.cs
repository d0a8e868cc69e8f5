/*
 * Shows one of three tutorial panels over a paused game. Awake hides all panels and pauses,
 * SetTutorial reveals the requested one and logs it, and OnClose unpauses and hides every
 * notification.
 */
namespace CannonRun
{
  using UnityEngine;
  using DoozyUI;

  public class TutorialNotification : MonoBehaviour
  {
    /// <summary>
    /// Each value reveals its matching content object in SetTutorial.
    /// </summary>
    public enum TypeEnum
    {
      GENERAL,
      STARS,
      HELMET
    }

    public GameObject HelmetContent;
    public GameObject StarContent;
    public GameObject GeneralContent;

    public void OnClose()
    {
      this.UnpauseGame();

      Singleton<Game>.Instance.HideAllNotifications();
    }

    /// <summary>
    /// Only the chosen panel is activated, relying on Awake having hidden all three.
    /// </summary>
    public void SetTutorial(TypeEnum _tutorialType)
    {
      switch (_tutorialType)
      {
      case TypeEnum.GENERAL:
        this.GeneralContent.SetActive(true);
        GoogleAnalyticsV4.instance.LogEvent("GameEvent", "Tutorial_GENERAL", string.Empty, 1);
        break;
      case TypeEnum.STARS:
        this.StarContent.SetActive(true);
        GoogleAnalyticsV4.instance.LogEvent("GameEvent", "Tutorial_STAR", string.Empty, 1);
        break;
      case TypeEnum.HELMET:
        this.HelmetContent.SetActive(true);
        GoogleAnalyticsV4.instance.LogEvent("GameEvent", "Tutorial_HELMET", string.Empty, 1);
        break;
      }
    }

    private void Awake()
    {
      this.HelmetContent.SetActive(false);
      this.StarContent.SetActive(false);
      this.GeneralContent.SetActive(false);

      this.PauseGame();
    }

    /// <summary>
    /// UIManager offers only a toggle, so checking the current pause flag keeps a repeated call
    /// from flipping the state the wrong way.
    /// </summary>
    private void UnpauseGame()
    {
      if (UIManager.gamePaused)
      {
        UIManager.TogglePause();
      }
    }

    private void PauseGame()
    {
      if (!UIManager.gamePaused)
      {
        UIManager.TogglePause();
      }
    }

  }
}
