/*
 * Dash skill: on entry the user's hurtboxes are disabled, a phantom projectile spawns at the start
 * point, and the invisibility and Cloak buffs are applied for buffDuration. Each step then moves
 * the body along the aim direction by root motion until dashDuration, and OnExit restores the
 * hurtboxes. The invisibility buff ties into the PykeComponent skill hook, which converts it to
 * the damage buff on the next skill use.
 */
using EntityStates;
using EntityStates.Merc;
using Pyke.Modules;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace Pyke.States.Skills
{
    public class GhostwaterUndertow : BaseSkillState
    {
        HurtBoxGroup hurtBoxGroup;

        public static float dashDuration = 0.3f;
        public static float dashSpeed = 6;
        public static float buffDuration = 6;
        public static float phantomDuration = 1.5f;
        public static float phantomDamage = 1.5f;
        public static float procCoefficient = 1f;

        [SerializeField]
        public GameObject phantomPrefab;
        public override void OnEnter()
        {
            base.OnEnter();
            hurtBoxGroup = modelLocator.modelTransform.GetComponent<HurtBoxGroup>();
            // Paired with the decrement in OnExit, so the count returns to its previous value
            // however the state ends.
            hurtBoxGroup._hurtBoxesDeactivatorCounter++;
            // Phantom spawns at the start point and later homes back through the owner.
            // The authority alone fires it; other copies of the state would fire again.
            if (isAuthority)
                ProjectileManager.instance.FireProjectile(phantomPrefab,
                    transform.position,
                    transform.rotation,
                    gameObject, damageStat, 0f, RollCrit());
            
            characterBody.AddTimedBuff(Buffs.invisDef.buffIndex, buffDuration);
            characterBody.AddTimedBuff(RoR2Content.Buffs.Cloak, buffDuration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            characterMotor.velocity = Vector3.zero;
            // Speed is moveSpeedStat times dashSpeed, e.g. 7 times 6 gives 42 u/s, about 12.6
            // units over the 0.3 s dash.
            characterMotor.rootMotion += inputBank.aimDirection * (moveSpeedStat * dashSpeed * Time.fixedDeltaTime);
            
            if (fixedAge > dashDuration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            hurtBoxGroup._hurtBoxesDeactivatorCounter--;
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // The lowest priority, so any other state can cut the dash short.
            return InterruptPriority.Any;
        }
    }

}
