/*
 * Runs an obstacle in a level part. Init loads the visual that matches its Type, restores scale
 * and collision, and puts the object on the moving or the static obstacle layer. Destruct shrinks
 * it away with effects, a camera shake and a sound. The visual is held as IVisual, so the
 * collider, trigger and effect calls check for the two concrete visual classes and do nothing for
 * any other.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using Com.LuisPedroFonseca.ProCamera2D;
using DarkTonic.MasterAudio;

namespace CannonRun 
{
    [ExecuteInEditMode]
    public class Obstacle : Rotateable
    {
        public enum ObstacleType
        {
            SLURPY,
            SMALL,
            MEDIUM,
            BIG,

            NUM
        };

        /// <summary>
        /// Indexed by ObstacleType, so the order must match the enum; NUM has no entry.
        /// </summary>
        private readonly static string[] FILE_NAMES = { "Enemy", "Small", "Medium", "Big" };

        /// <summary>
        /// Init picks the layer from IsMoving, which also counts a moving parent group.
        /// </summary>
        public const int MOVING_OBSTACLE_LAYER = 9;
        public const int STATIC_OBSTACLE_LAYER = 12;

        public static  List<PickupData> DataList;

        public ObstacleType Type;

        string m_currentFile;
        GameObject m_fx;

        public IVisual Visual { get; private set; }

        public override void Init(float _difficulty) 
        {
            ControlRotate = false;

            base.Init(_difficulty);

            ChangeVisual();

            this.Visual.Init(this);
            // Undoes the shrink to zero left by Destruct.
            transform.localScale = Vector3.one;

            SetCollider(true);
            GarneRa.utility.Utils.SetLayerRecursively(this.gameObject, (IsMoving()) ? MOVING_OBSTACLE_LAYER : STATIC_OBSTACLE_LAYER);
        }


        public void ChangeVisual() 
        {
            // For example, MEDIUM gives Obstacles/ObstacleMediumVisual.
            string fileName = "Obstacles/Obstacle" + FILE_NAMES[(int)Type] + "Visual";

            // The same resource as last time keeps the existing visual. m_currentFile starts null,
            // so the first call always loads.
            if (fileName == m_currentFile)
            {
                return;
            }

            m_currentFile = fileName;

            Transform visualsChild = this.transform.FindChild("Visuals");
            if (visualsChild)
            {
                // Once destroyed, the child compares equal to null under Unity's object check, so
                // both branches below instantiate a fresh visual.
                DestroyImmediate(visualsChild.gameObject);
            }

            switch (Type)
            {
                case ObstacleType.SLURPY:
                    Visual = (visualsChild) ? visualsChild.GetComponent<ObstacleEnemyVisual>() : GarneRa.utility.Utils.InstantiateFromResource<ObstacleEnemyVisual>(m_currentFile, transform, "Visuals");
                    break;
                default:
                    Visual = (visualsChild) ? visualsChild.GetComponent<ObstacleVisual>() : GarneRa.utility.Utils.InstantiateFromResource<ObstacleVisual>(m_currentFile, transform, "Visuals");
                    break;

            }
        }

        public void Destruct()
        {
            // Collision goes off first so the shrinking obstacle cannot be hit again.
            SetCollider(false);
            KillTweens(false);

            this.transform.DOScale(0f, 0.25f);

            ObstacleVisual visual = Visual as ObstacleVisual;
            if (visual != null) 
            {
                visual.EnableFX(true);
            }
            else 
            {
                ObstacleEnemyVisual enemyVisual = Visual as ObstacleEnemyVisual;
                if (enemyVisual != null)
                {
                   enemyVisual.EnableFX(true);
                }
            }

            // This needs a ProCamera2DShake on the main camera.
            Camera.main.GetComponent<ProCamera2DShake>().Shake();

            MasterAudio.PlaySoundAndForget("Crackboxes");
        }

        public void TriggerHitAnimation(System.Action _action = null)
        {
            // Only SLURPY obstacles have a hit animation; for any other type the callback is never
            // invoked.
            if (Type != ObstacleType.SLURPY) 
            {
                return;
            }

            ObstacleEnemyVisual enemyVisual = Visual as ObstacleEnemyVisual;
            if (enemyVisual != null)
            {
                enemyVisual.PlayHitAnimation(_action);
            }
        }

        public void SetCollider(bool _set)
        {
            ObstacleVisual visual = Visual as ObstacleVisual;
            if (visual != null)
            {
                visual.EnableCollider(_set);
            }
            else
            {
                ObstacleEnemyVisual enemyVisual = Visual as ObstacleEnemyVisual;
                if (enemyVisual != null)
                {
                    enemyVisual.EnableCollider(_set);
                }
            }
        }

        public void SetTriggerCollider(bool _set)
        {
            ObstacleVisual visual = Visual as ObstacleVisual;
            if (visual != null)
            {
                visual.SetTriggerColliderFlag(_set);
            }
            else
            {
                ObstacleEnemyVisual enemyVisual = Visual as ObstacleEnemyVisual;
                if (enemyVisual != null)
                {
                    enemyVisual.SetTriggerColliderFlag(_set);
                }
            }
        }

        void OnDisable()
        {
            // Kills the movement tweens when the object is deactivated.
            KillTweens(false);
        }

        protected override void Awake()
        {
            base.Awake();
        }
    }
}
