/*
 * Holds a spawned phantom projectile still for waitDuration, then enables its overlap attack and
 * flies it at constant speed toward the owner's current position, destroying it once it comes
 * within killDistance. The controller switches the attack component on once, when the wait ends.
 * Age grows by one fixed step at a time, so with waitDuration 1.5 and 0.02 s steps the phantom
 * starts moving on the 75th step.
 */
using System;
using RoR2.Projectile;
using UnityEngine;
using RoR2;

namespace Pyke
{
    [RequireComponent(typeof(ProjectileOverlapAttack))]
    [RequireComponent(typeof(Rigidbody))]
    public class PhantomController : MonoBehaviour
    {
        public float waitDuration;
        public float speed;
        [Tooltip("How close this projectile must come to the owner before it gets destroyed")]
        public float killDistance;
        ProjectileController controller;
        ProjectileOverlapAttack attack;
        Rigidbody rigidbody;
        bool hasFired = false;
        internal float age;
        private void Start()
        {
            controller = this.GetComponent<ProjectileController>();
            attack = this.GetComponent<ProjectileOverlapAttack>();
            rigidbody = this.GetComponent<Rigidbody>();
            // Starts at rest whatever launch speed the projectile was given.
            rigidbody.velocity = Vector3.zero;
        }
        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            // The phantom goes with an owner that dies or is removed.
            if (!controller.owner)
            {
                Destroy(gameObject);
                return;
            }
            if(age >= waitDuration)
            {
                if (!hasFired)
                {
                    attack.enabled = true;
                    hasFired = true;
                }
                var toOwner = (controller.owner.transform.position - transform.position);
                // Compared before normalizing, while the vector still holds the real distance.
                if(toOwner.magnitude < killDistance)
                {
                    gameObject.SetActive(false);
                    Destroy(gameObject);
                    return;
                }
                toOwner.Normalize();
                // Velocity is recomputed every step, so the phantom follows a moving owner.
                rigidbody.velocity = toOwner * speed;
            }
        }
    }
}
