/*
 * Maps game event names to notifications: "Unlocked" shows "UI/Notification" for 2 seconds and
 * "GetHeart" shows "UI/Notification_Button" for 5 seconds. Matching is exact and case-sensitive,
 * and any other name is ignored.
 */
namespace CannonRun
{
    using UnityEngine;
    using DoozyUI;
    /************************************************************************
       //
       //Class Name : DoozyNotifcationTest
       //
      ***********************************************************************/	
    public class DoozyNotifcationTest : MonoBehaviour
    {
        #region PUBLIC METHODS

        public void GameEvent(string gameEvent)
        {
            switch (gameEvent)
            {
                case "Unlocked":
                    UIManager.ShowNotification(
                        "UI/Notification",
                        2f,
                        true);
                    break;
                case "GetHeart":
                    UIManager.ShowNotification(
                        "UI/Notification_Button",
                        5f,
                        false);
                    break;
            }
        }

        #endregion
    }
}
