/*
 * Skill state that lets the user hold the key and throws on release or once duration passes. A
 * quick tap throws the skewer and a longer hold throws the harpoon. After the throw it waits
 * waitReturnDuration, then the authority returns to the main state. slowDuration is read by the
 * plugin's damage hook for skewer hits.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Projectile;

namespace Pyke.States.Skills
{
    public class BoneSkewer : BaseSkillState
    {
        /// <summary>
        /// A release before this many seconds throws the skewer, and a later release throws the
        /// harpoon.
        /// </summary>
        public static float holdTime = 0.25f;
        /// <summary>
        /// Hold limit: for example, at 1 s the throw happens even if the key is still held.
        /// </summary>
        public static float duration = 1;
        public static float waitReturnDuration = 0.25f;
        public static float slowDuration = 2f;

        [SerializeField]
        public GameObject skewerPrefab;
        [SerializeField]
        public GameObject harpoonPrefab;

        private bool hasFired = false;
        private float waitReturnTimer = 0;
        public override void OnEnter()
        {
            base.OnEnter();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The authority alone throws; other copies of the state would throw again.
            if (!hasFired && isAuthority)
            {
                if (!IsKeyDownAuthority() || fixedAge >= duration)
                {
                    Fire();
                }
            }
            else
            {
                waitReturnTimer += Time.fixedDeltaTime;
                if(waitReturnTimer >= waitReturnDuration)
                {
                    if (isAuthority)
                        outer.SetNextStateToMain();
                }
            }
        }
        protected void Fire()
        {
            hasFired = true;
            Ray aimRay = base.GetAimRay();
            // For example, a release at 0.1 s throws the skewer and one at 0.5 s throws the
            // harpoon.
            if(age < holdTime)
            {
                // Both projectiles get the full damage stat and no force; the harpoon then scales
                // it by its own damageCoefficient.
                ProjectileManager.instance.FireProjectile(skewerPrefab,
                aimRay.origin,
                Quaternion.LookRotation(aimRay.direction),
                gameObject, damageStat, 0f, RollCrit());
            } else
            {
                ProjectileManager.instance.FireProjectile(harpoonPrefab,
                aimRay.origin,
                Quaternion.LookRotation(aimRay.direction),
                gameObject, damageStat, 0f, RollCrit());
            }
            
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
