/*
 * A rotating container for level objects. Init runs the shared Rotateable setup, turns off
 * player-controlled rotation and attaches a rotator visual. Moveable children look it up through
 * their parent, so the group's motion counts toward their IsMoving.
 */
using UnityEngine;
using GarneRa.utility;
using System.Collections.Generic;

namespace CannonRun 
{
    [ExecuteInEditMode]
    public class Group :Rotateable 
    {
        public enum GroupType { ROTATOR = 0 };

        public static List<PickupData> DataList;

        public GroupType Type;

        public GroupVisual Visual { get; private set; }

        public override void Init(float _difficulty)
        {
            base.Init(_difficulty);

            ControlRotate = false;
            Transform visualsChild = this.transform.FindChild("Visuals");
            
            // inti visual
            switch (Type)
            {
                case GroupType.ROTATOR:
                    // Reuses an existing Visuals child, or else instantiates the rotator visual
                    // prefab under this group.
                    this.Visual = visualsChild ? visualsChild.GetComponent<GroupVisual>() : Utils.InstantiateFromResource<GroupVisual>("Groups/RotatorVisual", transform, "Visuals");
                    break;
                default:
                    break;
            }

            
            this.Visual.Init(this);
        }

        void OnDisable()
        {
            KillTweens(false);
        }

        protected override void Awake() 
        {
            base.Awake();
        }
    }
}
