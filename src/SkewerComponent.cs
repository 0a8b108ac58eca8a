/*
 * Flies a thrown projectile straight out at a speed scaled by the owner's attack speed. It turns
 * back toward the owner's core position once it passes range or a world raycast one tick long
 * finds geometry ahead. While returning it speeds up by speedGrowth per second, faces away from
 * the owner, and destroys itself when caught. The plugin's damage hook looks for this component on
 * the inflictor to slow the targets it hits.
 */
using RoR2.Projectile;
using RoR2;
using UnityEngine;

namespace Pyke
{
    [RequireComponent(typeof(ProjectileController))]
    [RequireComponent(typeof(Rigidbody))]
    public class SkewerComponent : MonoBehaviour
    {
        public float range;
        public float baseSpeed;
        public float speedGrowth;
        private float age;
        private bool returning;
        ProjectileController controller;
        CharacterBody ownerBody;
        Rigidbody rigidbody;
        float currentSpeed;
        public void Start()
        {
            // The owner's body is cached once, and the per-step owner check tests this cached
            // reference.
            ownerBody = GetComponent<ProjectileController>().owner.GetComponent<CharacterBody>();
            rigidbody = GetComponent<Rigidbody>();
            currentSpeed = baseSpeed * ownerBody.attackSpeed;
            rigidbody.velocity = currentSpeed * transform.forward;
        }
        public void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            // The skewer goes with an owner that dies or is removed.
            if (!ownerBody)
            {
                Destroy(gameObject);
                return;
            }
            var toOwner = (ownerBody.corePosition - transform.position);
            var dist = toOwner.magnitude;
            toOwner.Normalize();
            // The ray is one tick of travel long, e.g. 50 u/s over 0.02 s looks 1 unit ahead, so
            // the skewer reverses before it reaches a wall; trigger colliders are ignored.
            if (dist >= range || Physics.Raycast(transform.position, transform.forward, rigidbody.velocity.magnitude * Time.fixedDeltaTime, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                returning = true;
            if (returning)
            {
                // Caught within a radius around the owner's core position, or within this tick's
                // travel so that a fast return can't overshoot.
                if (dist < 0.25f || dist < currentSpeed * Time.fixedDeltaTime)
                {
                    gameObject.SetActive(false);
                    Destroy(gameObject);
                    return;
                }
                // The return starts from the outbound speed and grows from there.
                currentSpeed += speedGrowth * Time.fixedDeltaTime;
                rigidbody.velocity = toOwner * currentSpeed;
                transform.rotation = Quaternion.LookRotation(-toOwner);
            }
        }
    }
}
