/*
 * Runs a callback once when the animator leaves the state this behaviour is attached to.
 * SetOnComplete stores the callback, and OnStateExit invokes it and then clears it. Later exits
 * therefore do nothing until a new callback is set.
 */
namespace CannonRun
{
    using UnityEngine;
    using System;

    /************************************************************************
       //
       //Class Name : AnimationStateChange
       //
      ***********************************************************************/
    public class AnimationStateChange : StateMachineBehaviour
    {
        #region PUBLIC FIELDS

        public CannonVisual CannonVisual;

        #endregion


        #region PRIVATE FIELDS

        System.Action m_onComplete;

        #endregion

        #region PUBLIC METHODS

        public override void OnStateExit(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex)
        {
            if (m_onComplete != null)
            {
                m_onComplete();
                m_onComplete = null;
            }
        }

        /// <summary>
        /// Replaces any callback still pending, and passing null cancels it.
        /// </summary>
        public void SetOnComplete( System.Action _onComplete )
        {
            m_onComplete = _onComplete;
        }

        #endregion

    }
}
