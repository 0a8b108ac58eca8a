/*
 * Drives a hooked projectile that flies out along its facing, sweeping a bullet ray one tick long
 * ahead of itself each physics step, and then reels back toward its owner. Start builds one
 * BulletAttack from the projectile's damage data and launches at baseSpeed scaled by the owner's
 * attack speed. FixedUpdate keeps firing that ray until OnHit runs or the harpoon passes range,
 * which sets hasHit. From then on it faces back and accelerates toward the owner, and destroys
 * itself within killDistance. OnHit deals the default damage and pushes a struck character that
 * has a motor back along the reverse of its flight.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace Pyke
{
    [RequireComponent(typeof(ProjectileDamage))]
    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(ProjectileController))]
    public class HarpoonComponent : MonoBehaviour
    {
        
        /// <summary>
        /// Multiplier on the projectile's own damage, so the bullet deals damageComponent.damage
        /// times this value.
        /// </summary>
        public float damageCoefficient;
        public float pullForce;
        public float hopUpFraction;
        public float baseSpeed;
        public float speedGrowth;
        public float range;
        public float killDistance;
        ProjectileController controller;
        CharacterBody body;
        ProjectileDamage damageComponent;
        Rigidbody rigidbody;
        BulletAttack attack;
        bool hasHit = false;
        float currentSpeed;
        public void Start()
        {
            controller = GetComponent<ProjectileController>();
            body = controller.owner.GetComponent<CharacterBody>();
            damageComponent = GetComponent<ProjectileDamage>();
            rigidbody = GetComponent<Rigidbody>();
            attack = new BulletAttack
            {
                damage = damageComponent.damage * damageCoefficient,
                damageType = damageComponent.damageType,
                damageColorIndex = damageComponent.damageColorIndex,
                weapon = gameObject,
                owner = controller.owner,
                maxSpread = 0f,
                bulletCount = 1,
                procCoefficient = controller.procCoefficient,
                falloffModel = BulletAttack.FalloffModel.None,
                isCrit = damageComponent.crit,
                hitMask = LayerIndex.entityPrecise.mask | LayerIndex.world.mask,
                hitCallback = OnHit
            };
            // For example, baseSpeed 40 with attack speed 1.5 launches at 60 units per second, and
            // currentSpeed later serves as the starting reel speed.
            currentSpeed = baseSpeed * body.attackSpeed;
            rigidbody.velocity = transform.forward * currentSpeed;
        }
        public void FixedUpdate()
        {
            // The harpoon goes with an owner that dies or is removed.
            if (!controller.owner)
            {
                Destroy(gameObject);
                return;
            }
            var toOwner = (controller.owner.transform.position - transform.position);
            var dist = toOwner.magnitude;
            toOwner.Normalize();
            // Passing range counts as a hit, so a harpoon that misses still turns around.
            if (dist > range)
                hasHit = true;
            if (!hasHit)
            {
                attack.origin = transform.position;
                attack.aimVector = transform.forward;
                // The ray is as long as this step's travel, e.g. 60 u/s over a 0.02 s step sweeps
                // 1.2 units, so successive rays cover the flight path end to end.
                attack.maxDistance = rigidbody.velocity.magnitude * Time.fixedDeltaTime;
                attack.Fire();
            }
                
            // While reeling, velocity is re-aimed at the owner's current position each step and
            // grows by speedGrowth per second, e.g. 60 u/s plus 20 per second reaches 80 u/s after
            // one second.
            if (hasHit)
            {
                currentSpeed += speedGrowth * Time.fixedDeltaTime;
                transform.rotation = Quaternion.LookRotation(-toOwner);
                rigidbody.velocity = toOwner * currentSpeed;
                if (dist < killDistance)
                {
                    gameObject.SetActive(false);
                    Destroy(gameObject);
                }
                    
            }
        }
        public bool OnHit(ref BulletAttack.BulletHit hit)
        {
            bool result = attack.DefaultHitCallback(ref hit);
            if (hit.entityObject)
            {
                var motor = hit.entityObject.GetComponent<CharacterMotor>();
                if (motor)
                {
                    float weightCoef = 5;
                    // Pulls back toward the thrower, with an upward part only for grounded
                    // targets; e.g. hopUpFraction 0.5 gives (0, 0.5, 0) minus forward before
                    // normalizing, which lifts the target off the ground.
                    var dir = ((motor.isGrounded ? hopUpFraction : 0) * Vector3.up - transform.forward);
                    dir.Normalize();
                    // The force scales with the target's mass, so heavier bodies get a matching
                    // push.
                    var force = dir * pullForce * motor.mass * weightCoef;
                    hit.entityObject.GetComponent<HealthComponent>().TakeDamageForce(force, true, false);
                }
            }
            // A world hit ends the outbound phase just as an entity hit does, so no further rays
            // fire after this step.
            hasHit = true;
            return result;
        }
    }
}
