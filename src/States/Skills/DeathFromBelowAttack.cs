/*
 * Final strike of Death From Below: the user is held in place during the wind-up, then everything
 * in the DeathFromBelow hitbox group is hit once at fireTimePercent of the duration. Hits carry
 * the shared dummy object as inflictor, which the plugin's damage hook uses to execute low-health
 * targets. If any target struck is dead afterwards, the skill slot gets one stock back. OnExit
 * also calls Fire, so a state that ends early still strikes.
 */
using EntityStates;
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace Pyke.States.Skills
{
    public class DeathFromBelowAttack : BaseSkillState
    {
        public static float damageCoefficient = 10;
        public static float baseDuration = 1f;
        public static float fireTimePercent = 0.75f;
        /// <summary>
        /// A single object shared by every use; it serves only as a marker that the damage hook
        /// compares by reference.
        /// </summary>
        public static GameObject dummy = new GameObject("Death from Below Dummy");

        OverlapAttack attack;
        float duration;
        bool hasFired;
        public override void OnEnter()
        {
            base.OnEnter();
            attack = new OverlapAttack()
            {
                damage = damageCoefficient * damageStat,
                hitBoxGroup = FindHitBoxGroup("DeathFromBelow"),
                procCoefficient = 1f,
                attacker = gameObject,
                inflictor = dummy,
                teamIndex = GetTeam(),
                isCrit = RollCrit(),
                damageType = DamageType.Generic | DamageType.BypassOneShotProtection
            };

            // For example, attack speed 2 halves the state to 0.5 s, with the strike at 0.375 s.
            duration = baseDuration / attackSpeedStat;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Zeroed every step so the user neither falls nor drifts during the wind-up.
            characterMotor.velocity = Vector3.zero;
            if(fixedAge > fireTimePercent * duration)
            {
                Fire();
            }
            if (fixedAge > duration && isAuthority)
            {
                outer.SetNextStateToMain();
                return;
            }
            
        }
        internal void Fire()
        {
            // The authority alone strikes; other copies of the state would strike again.
            if(!hasFired && isAuthority)
            {
                List<HurtBox> list = new List<HurtBox>();
                attack.Fire(list);
                foreach(var hb in list)
                {
                    if (!hb.healthComponent.alive)
                    {
                        // Stops after the first dead target, so one strike refunds one stock
                        // however many targets die.
                        activatorSkillSlot.AddOneStock();
                        break;
                    }
                }
                hasFired = true;
            }
        }

        public override void OnExit()
        {
            Fire();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Stun;
        }
    }
}
