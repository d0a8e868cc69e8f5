/*
 * Drives how one pickup looks: the mesh, material and particle colour its type gets, an endless
 * spin of the fruit model, and a scale pulse timed to the music's beat. Init must run before
 * Collect, because Collect uses the particle object and type that ChangeMesh sets. The pulse
 * reschedules itself from its own completion callback, so it repeats each beat until
 * ResetBeatPulse clears the tweener. Mesh, particle colour and pulse apply only in play mode,
 * while the material is also set in the editor.
 */
using UnityEngine;
using GarneRa;
using DG.Tweening;

namespace CannonRun
{
    [ExecuteInEditMode]
    public class PickupVisual : MonoBehaviour
    {
        public GameObject FruitAsset;
        public GameObject FruitFX;
        public GameObject HeartFX;
        public PickupScore PickupScore;

        /// <summary>
        /// These are shared by every instance and loaded once; Init reloads all three if the aiming
        /// or heart material is null.
        /// </summary>
        static Material m_aimingHelpMaterial;
        static Material m_pickupMaterial;
        static Material m_heartMaterial;

        Tweener m_bpmTweener;
        GameObject m_particleFX;
        Pickup.PickupType m_type;

        public SkinnedMeshRenderer MeshRenderer { get; set; }

        public void Init(Pickup _pickup)
        {
            if (m_aimingHelpMaterial == null || m_heartMaterial == null)
            {
                m_aimingHelpMaterial = Resources.Load("Pickups/Materials/AimingHelp", typeof(Material)) as Material;
                m_pickupMaterial     = Resources.Load("Pickups/Materials/Pickup_Fruits", typeof(Material)) as Material;
                m_heartMaterial      = Resources.Load("Pickups/Materials/heart", typeof(Material)) as Material;
            }

            ChangeMesh(_pickup.Type);

            FruitFX.SetActive(false);
            HeartFX.SetActive(false);
            PickupScore.gameObject.SetActive(false);

            FruitAsset.transform.DOKill();
            // Killing earlier tweens first keeps repeated Init calls from stacking spins. This
            // tween turns 360 degrees every 5 seconds and loops forever, adding onto the angle
            // each loop.
            FruitAsset.transform.DOLocalRotate(Vector3.up * 360, 5, RotateMode.FastBeyond360)
                        .SetLoops(-1, LoopType.Incremental)
                        .SetEase(Ease.Linear)
                        .SetId("FruitRotation");

            transform.localScale = Vector3.one;
            // Clearing before triggering leaves at most one pulse tweener running on this pickup.
            ResetBeatPulse();
            TriggerBeatPulse();
        }

        public void ChangeMesh(Pickup.PickupType _type)
        {
            m_type = _type;

            MeshRenderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>(true);
            transform.localScale = Vector3.one;
            if (Application.isPlaying)
                MeshRenderer.sharedMesh = Singleton<GraphicsManager>.Instance.FruitMesh[(int)_type];

            MeshRenderer.material = _type == Pickup.PickupType.AIM ? m_aimingHelpMaterial :
                                    _type == Pickup.PickupType.HEART ? m_heartMaterial :
                                    m_pickupMaterial;

            m_particleFX = FruitFX;
            if (Application.isPlaying)
                m_particleFX.GetComponent<ParticleSystem>().startColor = Singleton<GraphicsManager>.Instance.FruitColors[(int)_type];
        }

        public void Collect(int _score, Transform _pickupTransform)
        {
            ResetBeatPulse();
            m_particleFX.SetActive(true);
            // AIM pickups play only particles and show no score.
            if (m_type != Pickup.PickupType.AIM)
            {
                PickupScore.Init(_score, _pickupTransform);
            }
        }

        public void ResetBeatPulse()
        {
            if (m_bpmTweener == null)
                return;
            m_bpmTweener.Kill();
            m_bpmTweener = null;
            transform.localScale = Vector3.one;
        }

        public void TriggerBeatPulse()
        {
            if (!Application.isPlaying)
                return;

            // The delay waits for the next beat, the punch adds half the scale and settles in 0.2
            // seconds, and the independent update ignores time scale.
            m_bpmTweener = transform.DOPunchScale(Vector3.one * 0.5f, 0.2f, 0)
                                    .SetDelay(Singleton<AudioSystem>.Instance.GetTimeToNextBeat())
                                    .SetRecyclable(true)
                                    .OnComplete(RestartTriggerBeat)
                                    .SetUpdate(UpdateType.Normal, true);
        }

        void OnDisable()
        {
            FruitAsset.transform.DOKill();
        }

        void RestartTriggerBeat()
        {
            // A null tweener means ResetBeatPulse has run, which ends the chain.
            if (m_bpmTweener == null)
                return;
            m_bpmTweener.Kill();
            transform.localScale = Vector3.one;
            TriggerBeatPulse();
        }
    }
}
