/*
 * Runs a level cannon that holds the player, times how long it has held them, fires them on Shoot
 * and, when Explode is set, blows up and respawns after a delay. Init pauses the movement of
 * cannons that are neither AlwaysActive nor TURN. SetHoldsPlayer toggles that movement back on and
 * Shoot toggles it off again, so those cannons move only while loaded, and this depends on the
 * calls alternating. Update fires the player itself once the held time reaches a limit scaled by
 * difficulty. CannonVisual plays the load, shot and explosion, and calls back into ShootComplete,
 * CheckForAutoCannon and ExplosionDone.
 */
using UnityEngine;
using System;
using DG.Tweening;
using DarkTonic.MasterAudio;

namespace CannonRun
{
    /// <summary>
    /// This class contains all kind of cannons.
    /// </summary>
    
    [ExecuteInEditMode]
    public class Cannon : Rotateable
    {
        public const float STANDARD_FORCE = 250.0f;
        /// <summary>
        /// Both times are in seconds before scaling by Difficulty. At Difficulty 1 the warning
        /// comes at 3 s and the forced shot at 6.5 s; at 0.8 they come at 2.4 s and 5.2 s.
        /// </summary>
        public const float MAX_CANNON_TIME = 6.5f;
        public const float WARN_CANNON_TIME = 3.0f;
        public const float EXPLOSION_RESPAWN = 4f;

        public enum CannonType
        {
            STANDARD,
            TURN,
            AUTO
        };

        public CannonType Type;
        public float Force;
        public float ResetTime = 0.25f;
        public bool IsFirstCannon { get; set; }
        public bool Explode;
        public int Bonus;
        public bool AlwaysActive;

        public static Vector3 PlayerPunchScale = Vector3.one * 1.05f;

        public CannonVisual Visual { get; private set; }

        public bool HasPlayer { get; set; }
        float TimeInCannon { get; set; }
        bool m_vibrateWarning;

        float m_maxCannonTime;

        /// <summary>
        /// Tweens
        /// </summary>
        Tweener m_resetRotationTween;
        Tweener m_resetMoveTween;
        /// <summary>
        /// Pending respawn call from ExplosionDone, kept so that KillResetTweens can cancel it.
        /// </summary>
        Tween m_respawnTween;
        float m_difficulty;

        public override void Init(float _difficulty)
        {
            m_difficulty = _difficulty;
            gameObject.SetActive(true);

            // reset collider
            BoxCollider collider = GetComponent<BoxCollider>();
            collider.size = new Vector3(1f, 1f, 1.2f);

            base.Init(_difficulty);

            ControlRotate = (Type == CannonType.TURN);

            Transform visualsChild = this.transform.FindChild("Visuals");

            this.Visual = visualsChild ? visualsChild.GetComponent<CannonVisual>() : GarneRa.utility.Utils.InstantiateFromResource<CannonVisual>("Cannons/CannonVisuals", transform, "Visuals");
            // Pausing here keeps a cannon that is neither AlwaysActive nor TURN still until
            // SetHoldsPlayer toggles its movement back on.
            if (!AlwaysActive && Type != CannonType.TURN)
            {
                TweensTogglePause();
            }

            this.Visual.Init(this);
        }

        public override void Reset()
        {
            // reset collider
            Collider collider = GetComponent<Collider>();
            collider.enabled = true;

            gameObject.SetActive(true);

            base.Reset();

            // This also cancels a pending respawn, so a Reset during the explosion delay does not
            // run Respawn later.
            KillResetTweens();
            m_vibrateWarning = false;
        }
       
        /// <summary>
        /// Kills every running tween with these ids, on all objects, without completing them.
        /// moveTween is the id that Moveable gives its movement tween.
        /// </summary>
        public static void OnKillAllTweens()
        {
            DOTween.Kill("resetTween", false);
            DOTween.Kill("moveTween", false);
            DOTween.Kill("rotateTween", false);

        }

        public void SetHoldsPlayer() 
        {
            HasPlayer = true;
            if (!AlwaysActive && Type != CannonType.TURN)
            {
                TweensTogglePause();
            }

            // Load gets CheckForAutoCannon as its callback, which fires AUTO cannons without
            // player input.
            this.Visual.Load(CheckForAutoCannon);

            m_maxCannonTime = MAX_CANNON_TIME * Difficulty;
            TimeInCannon = 0.0f;

            if (Type == CannonType.TURN)
            {
                this.Visual.TurnCannonVisual.ToggleCogwheel(true);
            }

            MasterAudio.PlaySoundAndForget("loadCannon");
        }

        public void Shoot()
        {
            HasPlayer = false;

            if (Type != CannonType.TURN && !AlwaysActive)
            {
                TweensTogglePause();
            }

            this.Visual.Shoot(this.Force, ShootComplete);
            m_vibrateWarning = false;
            TimeInCannon = 0f;

            // The collider is off for 0.1 s so the departing player does not trigger this cannon
            // again; an exploding cannon keeps it off until it respawns.
            this.GetComponent<Collider>().enabled = false;

            DG.Tweening.DOVirtual.DelayedCall(0.1f, () =>
            {
                this.GetComponent<Collider>().enabled = !Explode;
            });

            if (Explode)
            {
                ExplodeNow();
            }

            // Only the lowest cannon of its level part has IsFirstCannon set, by LevelPart.Init.
            if (IsFirstCannon)
            {
                Singleton<GraphicsManager>.Instance.ChangeBGColors();
            }

            MasterAudio.PlaySoundAndForget("Shot");
            MasterAudio.PlaySoundAndForget("Swoosh");
        }

        public void ShootComplete()
        {
            // For TURN cannons the cogwheel stops at once, and the rotating state is cleared 0.5 s
            // later.
            if (Type == CannonType.TURN)
            {
                DG.Tweening.DOVirtual.DelayedCall(0.5f, () =>
                {
                    this.Visual.TurnCannonVisual.TurnCannonIsRotating(false);

                });
                this.Visual.TurnCannonVisual.ToggleCogwheel(false);
            }
        }

        public void StopRotate() 
        {
            // This toggles rather than pauses, so calling it while the tweens are already paused
            // starts them again.
            TweensTogglePause();
        }

        public override void Rotate()
        {
            base.Rotate();
            this.Visual.TurnCannonVisual.TurnCannonIsRotating(true);
        }

        public override void ResetToDefault()
        {
            base.ResetToDefault();
            this.Force = STANDARD_FORCE;
        }

        void Update()
        {
            // Time is counted only while the cannon is loaded and the game is playing, so pauses
            // do not count toward the limit.
            if(!HasPlayer)
            {
                return;
            }

            if (!Singleton<Game>.Instance.IsPlaying())
            {
                return;
            }

            TimeInCannon += Time.deltaTime;
            // The warning fires once per load, because m_vibrateWarning is cleared only in Shoot
            // and Reset. The visual gets the seconds left, for example 6.5 - 3.0 = 3.5 at
            // Difficulty 1.
            if (TimeInCannon >= WARN_CANNON_TIME * this.Difficulty && !m_vibrateWarning)
            {
                if ((bool)Singleton<Game>.Instance.Player.PersistentData.Vibrate)
                {
                    Handheld.Vibrate();
                }
                m_vibrateWarning = true;

                this.Visual.Vibrate(m_maxCannonTime - TimeInCannon);
            }

            if (TimeInCannon >= m_maxCannonTime)
            {
                Singleton<Game>.Instance.Player.OnShoot();
            }
        }

        void ExplodeNow()
        {
            this.gameObject.GetComponent<Collider>().enabled = false;

            Visual.Explode(ExplosionDone);
        }

        void ExplosionDone()
        {
            // Deactivating also runs OnDisable, which kills the tweens. The respawn is a DOTween
            // delayed call, so it still runs while the object is inactive.
            this.gameObject.SetActive(false);

            m_respawnTween = DG.Tweening.DOVirtual.DelayedCall(EXPLOSION_RESPAWN, () =>
            {
                Respawn();
            });
        }

        void Respawn()
        {
            this.Reset();
            this.Init(m_difficulty);
        }

        void OnDisable()
        {
            KillTweens(false);
        }

        void KillResetTweens(bool _complete = false)
        {
            GameUtils.KillTween(ref this.m_respawnTween, _complete);
            GameUtils.KillTween(ref this.m_resetMoveTween, _complete);
            GameUtils.KillTween(ref this.m_resetRotationTween, _complete);
        }

        protected override void Awake()
        {
            base.Awake();
        }

        void CheckForAutoCannon()
        {
            if (this.Type == CannonType.AUTO)
            {
                Singleton<Game>.Instance.Player.OnShoot();
            }
        }
    }
}
