/*
 * Measures a level section and drives its children. Init finds the lowest and highest cannons,
 * takes the vertical extent from all Moveable children, then initialises cannons, pickups, groups
 * and obstacles in that order. Reset runs Reset and then Init on each of them and moves the part
 * back to the origin. ResetForContinue does the same for all but pickups and leaves the part where
 * it is. Children are found including inactive ones, so collected pickups and exploded cannons are
 * reached too.
 */
using UnityEngine;

namespace CannonRun 
{
    [ExecuteInEditMode]
    public class LevelPart : MonoBehaviour 
    {
        public bool ShowGizmos = false;
        public bool IsTutorial = false;
        public int TutorialIndex = 0;
        public bool MidForwardFocus = false;
        [Range(0, 4)]
        public int Difficulty = 1;

        public float BottomPos { get; private set; }
        public float TopPos { get; private set; }
        public float SizeY { get; private set; }
        public int Used { get; set; }

        public Cannon FirstCannon { get; private set; }
        public Cannon LastCannon { get; private set; }

        bool m_gizmosUpdated = false;

        public void Init()
        {
            // These sentinels let the first cannon set both bounds. The cannon pass only picks
            // FirstCannon and LastCannon, and the bounds are worked out again from the Moveables
            // below.
            this.BottomPos = float.MaxValue;
            this.TopPos = float.MinValue;

            Cannon[] cannons = GetComponentsInChildren<Cannon>(true);
            foreach (Cannon cannon in cannons)
            {
                float cannonHeight = cannon.transform.position.y;
                if(BottomPos > cannonHeight)
                {
                    BottomPos = cannonHeight;
                    // The cannon that was the lowest so far is no longer the first one.
                    if (FirstCannon != null)
                    {
                        FirstCannon.IsFirstCannon = false;
                    }
                    FirstCannon = cannon;
                    FirstCannon.IsFirstCannon = true;
                }

                if (TopPos < cannonHeight)
                {
                    TopPos = cannonHeight;
                    LastCannon = cannon;
                }
            }


            this.BottomPos = float.MaxValue;
            this.TopPos = float.MinValue;
            // Uses the world-space y of each Moveable. With no Moveables the sentinels remain, and
            // SizeY comes out as negative infinity.
            Moveable[] allMoveables = GetComponentsInChildren<Moveable>(true);
            foreach (Moveable moveable in allMoveables)
            {
                float posY = moveable.transform.position.y;
                if (BottomPos > posY)
                {
                    BottomPos = posY;
                }

                if (TopPos < posY)
                {
                    TopPos = posY;
                }
            }

            SizeY = TopPos - BottomPos;

            /// init stuff
            Init<Cannon>();
            Init<Pickup>();
            Init<Group>();

            Init<Obstacle>();
        }

        public void Reset() 
        {
            Reset<Cannon>();
            Reset<Pickup>();
            Reset<Group>();


            Reset<Obstacle>();

            transform.position = Vector3.zero;
        }

        public void ResetForContinue()
        {
            Reset<Cannon>();
            Reset<Group>();
            Reset<Obstacle>();
        }

        public void Reset<T>() where T : ILevelObject
        {
            T[] all = GetComponentsInChildren<T>(true);
            foreach (T levelObject in all)
            {
                levelObject.Reset();
                // Init follows Reset so that each object restarts its tweens from its restored
                // position.
                levelObject.Init(Singleton<Game>.Instance.Player.Difficulty);
            }
        }

        public void Init<T>() where T : ILevelObject
        {
            T[] all = GetComponentsInChildren<T>(true);
            foreach (T levelObject in all)
            {
                levelObject.Init(Singleton<Game>.Instance.Player.Difficulty);
            }
        }

        void OnDrawGizmos()
        {
        }
    }
}
