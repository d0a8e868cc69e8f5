/*
 * Gives animation events a method that shakes the main camera through its shake component, which
 * is looked up again on every call.
 */
namespace CannonRun
{
    using UnityEngine;

    /************************************************************************
    //
    //Class Name : AnimationTimelineEvents
    //
    ***********************************************************************/
    public class AnimationTimelineEvents : MonoBehaviour
    {
        #region PUBLIC METHODS

        public void ShakeCamera()
        {
            Camera.main.GetComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake>().Shake();
        }

        #endregion
    }
}
