/*
 * Melee swing state that alternates between two animations. It plays the swing, hits the Sword
 * hitbox group once at fireTimePercent of the duration, and ends at the full duration. Holding the
 * primary key past earlyExitTimePercent starts the next swing with the other index. Fire runs at
 * most once per state, including from OnExit if the state ends first. Only the authority applies
 * recoil, fires the attack, and may hop on a hit while airborne.
 */
using EntityStates;
using RoR2;
using RoR2.Networking;
using UnityEngine;

using RoR2.Orbs;
using UnityEngine.Networking;

namespace Pyke.States.Skills
{
    public class Slash : BaseSkillState
    {
        public static float damageCoefficient = 3f;
        public static float procCoefficient = 1f;
        public static float baseDuration = 1f;

        /// <summary>
        /// Both values are fractions of duration; dividing by baseDuration 1 leaves 0.825 and 0.22.
        /// For example, attack speed 2 gives a 0.5 s swing that hits at 0.11 s and can chain from
        /// 0.4125 s.
        /// </summary>
        public static float earlyExitTimePercent = 0.825f/baseDuration;
        public static float fireTimePercent = 0.22f/ baseDuration;
        public static float recoil = 0.75f;
        public static float hitHopVelocity = 5f;

        /// <summary>
        /// Either 0 or 1, selecting the animation named Slash1 or Slash2.
        /// </summary>
        int swingIndex = 0;
        OverlapAttack attack;
        bool hasFired;
        bool hasHopped;
        float duration;
        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            attack = new OverlapAttack()
            {
                attacker = gameObject,
                inflictor = gameObject,
                damage = damageStat * damageCoefficient,
                damageType = DamageType.Generic,
                hitBoxGroup = base.FindHitBoxGroup("Sword"),
                isCrit = base.RollCrit(),
                procCoefficient = procCoefficient,
                teamIndex = GetTeam()
            };
            PlayCrossfade("Gesture, Override", "Slash" + (1 + swingIndex), "Slash.playbackRate", duration, 0.05f);
            
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if(fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
                return;
            }
            if (fixedAge >= duration * fireTimePercent && !hasFired)
            {
                Fire();
            }
            if (inputBank.skill1.down && isAuthority && fixedAge >= duration * earlyExitTimePercent)
            {
                // Toggles the index, 0 to 1 and 1 to 0, so consecutive swings alternate.
                int newSwingIndex = swingIndex;
                if (swingIndex == 0)
                    newSwingIndex = 1;
                else
                    newSwingIndex = 0;
                outer.SetNextState(new Slash { swingIndex = newSwingIndex });
            }
        }
        internal void Fire()
        {
            if (!hasFired)
            {
                hasFired = true;
                // hasFired is set on every copy, so non-authority copies also mark the swing done
                // without attacking.
                if (isAuthority)
                {
                    AddRecoil(-1f * recoil, -2f * recoil, -0.5f * recoil, 0.5f * recoil);
                    // Fire returns true when this call hit something.
                    if (attack.Fire())
                    {
                        OnHitAuthority();
                    }
                }
            }
        }
        internal void OnHitAuthority()
        {
            if (!hasHopped)
            {
                // Hops only in the air, and hasHopped limits it to one hop per swing.
                if (characterMotor && !characterMotor.isGrounded && hitHopVelocity > 0f)
                {
                    SmallHop(characterMotor, hitHopVelocity);
                }
                hasHopped = true;
            }
        }
        public override void OnExit()
        {
            // Covers a state that ends before the hit time, so the swing still lands.
            if(!hasFired)
            {
                Fire();
            }
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
