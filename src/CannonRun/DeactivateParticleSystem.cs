/*
 * Each time the object is enabled, a coroutine checks every half second whether the particle
 * system and its children have finished. When they have, it either deactivates the object, so it
 * can be reused, or destroys it.
 */
namespace CannonRun
{
    using UnityEngine;
    using System.Collections;

    [RequireComponent(typeof(ParticleSystem))]
    /************************************************************************
       //
       //Class Name : DeactivateParticleSystem
       //
      ***********************************************************************/
    public class DeactivateParticleSystem : MonoBehaviour
    {
        #region PUBLIC FIELDS

        public bool OnlyDeactivate;

        #endregion

        #region PRIVATE METHODS

        void OnEnable()
        {
            // Unity stops coroutines when the object is deactivated, so starting the coroutine
            // here restarts polling each time a deactivated object is enabled again.
            StartCoroutine("CheckIfAlive");
        }

        IEnumerator CheckIfAlive()
        {
            while (true)
            {
                yield return new WaitForSeconds(0.5f);
                if (!GetComponent<ParticleSystem>().IsAlive(true))
                {
                    if (OnlyDeactivate)
                    {
                        gameObject.SetActive(false);
                    } else
                    {
                        Destroy(gameObject);
                    }
                    break;
                }
            }

        }

        #endregion
    }
}
