/*
 * Runs a collectible pickup whose Value comes from a shared table loaded from data/PickupData.
 * Awake loads the table once, Init looks up the value and attaches the visual, and Collect
 * disables, shrinks and hides the pickup. ActivateSuperPickup and DeactivateSuperPickup swap the
 * type to SUPERPICKUP and back, recomputing the value and animating the change.
 */
using UnityEngine;
using System.Collections.Generic;
using GarneRa.utility;
using System;
using DG.Tweening;
using DarkTonic.MasterAudio;

namespace CannonRun 
{
    [ExecuteInEditMode]
    public class Pickup : Moveable 
    {
        public enum PickupType
        {
            STRAWBERRY,
            PINEAPPLE,
            CHERRY,
            MELON,

            ORANGE,
            GRAPES,
            APPLE,
            PAPAYA,
            LEMON,

            SUPERPICKUP,

            AIM,
            HEART,

            NUM
        };

        public static  List<PickupData> DataList;

        public PickupType Type;
        public int Value;

        public PickupVisual Visual { get; private set; }

        PickupType m_lastType;

        public static void LoadPickupData()
        {
            if(DataList == null)
            {
                // Turns each Probablity into a running total, so 0.5, 0.3, 0.2 become 0.5, 0.8,
                // 1.0. The null check keeps this from adding up twice across pickups.
                DataList = Utils.LoadTextData<PickupData>("data/PickupData");

                for (int i = 0; i < DataList.Count; i++)
                {
                    if (i > 0)
                    {
                        DataList[i].Probablity += DataList[i - 1].Probablity;
                    }
                }
            }
        }

        public void Collect(int _value)
        {
            // The collider goes off at once so the pickup cannot be collected twice during its
            // 0.25 s shrink, after which it is deactivated. Reset turns both back on.
            this.GetComponent<Collider>().enabled = false;

            // shrink anim
            this.transform.DOScale(Vector3.zero, 0.25f).OnComplete(delegate() { this.gameObject.SetActive(false);  });

            // start particle
            this.Visual.Collect( _value, gameObject.transform );

            MasterAudio.PlaySoundAndForget("eatFruit");
        }

        public override void Reset()
        {
            base.Reset();

            this.gameObject.SetActive(true);
            transform.localScale = Vector3.one;
            GetComponent<Collider>().enabled = true;
        }

        public override void Init(float _difficulty)
        {
            this.GetComponent<Collider>().enabled = true;

            base.Init(_difficulty);

            UpdateValue();

            // inti visual
            Transform visualsChild = this.transform.FindChild("Visuals");

            this.Visual = visualsChild ? visualsChild.GetComponent<PickupVisual>() : Utils.InstantiateFromResource<PickupVisual>("Pickups/Pickup_Visual", transform, "Visuals");
            this.Visual.Init(this);
        }

        public void ActivateSuperPickup()
        {
            if (this.Type == PickupType.AIM || this.Type == PickupType.HEART)
            {
                return;
            }

            // The previous type is kept for DeactivateSuperPickup, which restores whatever was
            // last stored, or STRAWBERRY if activation never ran.
            this.m_lastType = this.Type;
            this.Type = PickupType.SUPERPICKUP;
            UpdateValue();

            AnimateChange();
        }

        public void DeactivateSuperPickup()
        {
            if (this.Type == PickupType.AIM || this.Type == PickupType.HEART)
            {
                return;
            }

            this.Type = this.m_lastType;
            UpdateValue();

            AnimateChange();
        }

        private void AnimateChange()
        {
            // A random delay of 0 to 0.5 s spreads the change across pickups. The mesh is swapped
            // while the scale is zero, then the pickup grows back and is punched.
            float delay = UnityEngine.Random.Range(0f, 0.5f);
            this.transform.DOScale(Vector3.zero, 0.1f).OnComplete(() => 
            {
                this.Visual.ChangeMesh(this.Type);
            })
            .SetDelay(delay);

            this.transform.DOScale(Vector3.one, 0.1f).SetDelay((0.1f + delay));
            this.transform.DOPunchScale((Vector3.one * 1.5f), 0.25f).SetDelay((0.2f + delay));
        }

        private void UpdateValue()
        {
            // SUPERPICKUP is worth double the entry of the highest unlocked pickup, so
            // PickupsUnlocked 3 doubles entry 2, and PickupsUnlocked must be at least 1. Other
            // types index the table by enum value, so its rows must follow the enum order.
            this.Value = (this.Type == PickupType.SUPERPICKUP) ? DataList[Singleton<Game>.Instance.Player.PickupsUnlocked-1].Value * 2 : DataList[(int)this.Type].Value;
        }

        protected override void Awake() 
        {
            LoadPickupData();
            base.Awake();
        }
    }
}
