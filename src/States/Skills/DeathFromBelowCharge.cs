/*
 * Aiming phase of Death From Below: while the key is held, a ray along the aim picks a target
 * spot, and an area indicator shows that spot when it is valid. On release with a valid spot, the
 * user's hurtboxes are disabled and root motion moves the body to the spot over teleportDuration.
 * The state then passes its skill slot on to DeathFromBelowAttack. A release without a valid spot
 * refunds the stock and returns to main. OnExit undoes the hurtbox counter only if the move began,
 * and it always removes the indicator.
 */
using System;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Pyke.States.Skills
{
    public class DeathFromBelowCharge : BaseSkillState
    {
        public float teleportDuration = 0.1f;
        public float maxSlopeAngle = 45;
        [SerializeField]
        public GameObject areaIndicatorPrefab;

        private GameObject areaIndicator;
        private bool goodPlacement = false;
        private bool beginTeleport = false;
        private float teleportTimer;
        private Vector3 velocity;
        public override void OnEnter()
        {
            base.OnEnter();
            areaIndicator = UnityEngine.Object.Instantiate<GameObject>(this.areaIndicatorPrefab);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (IsKeyDownAuthority())
            {
                // Reset on every held step, so a spot found earlier does not stay valid after the
                // aim moves off it.
                goodPlacement = false;
                Ray look = GetAimRay();
                RaycastHit info = new RaycastHit();
                // The ray reaches 1024 units and stops on world geometry or character hurtboxes.
                if (Physics.Raycast(look, out info, 1024, LayerIndex.world.mask | LayerIndex.entityPrecise.mask))
                {
                    // A character hit is always valid; ground counts only when its normal is
                    // within maxSlopeAngle of straight up, e.g. a 30 degree slope passes the 45
                    // limit and a 90 degree wall fails.
                    if (info.transform.gameObject.layer == LayerIndex.entityPrecise.intVal || Vector3.Angle(Vector3.up, info.normal) < maxSlopeAngle)
                    {
                        goodPlacement = true;
                    }
                }
                if (goodPlacement)
                {
                    areaIndicator.transform.position = info.point;
                }
                areaIndicator.SetActive(goodPlacement);
            } else
            {
                // After release, goodPlacement keeps the value from the last held step.
                if (!goodPlacement)
                {
                    if (this.isAuthority)
                    {
                        activatorSkillSlot.AddOneStock();
                        this.outer.SetNextStateToMain();
                    }
                    return;
                }
                teleportTimer += Time.fixedDeltaTime;
                if(this.teleportTimer > teleportDuration)
                {
                    // The slot is passed on so the attack can refund a stock on a kill.
                    outer.SetNextState(new DeathFromBelowAttack() { activatorSkillSlot = this.activatorSkillSlot });
                    return;
                }
                if(!beginTeleport)
                {
                    // Velocity is fixed once, from the position at release; e.g. a spot 8 units
                    // away over 0.1 s gives 80 u/s, enough to cover the distance in the teleport
                    // window.
                    velocity = (areaIndicator.transform.position - characterBody.corePosition)/teleportDuration;
                    // Raising the counter disables the hurtboxes, and OnExit lowers it only when
                    // this ran, which keeps the count balanced.
                    characterBody.hurtBoxGroup._hurtBoxesDeactivatorCounter++;
                    beginTeleport = true;

                }
                
                // Motor velocity is zeroed so gravity and momentum do not add to the scripted
                // path.
                this.characterMotor.velocity = Vector3.zero;
                this.characterMotor.rootMotion += velocity * Time.fixedDeltaTime;
            }
        }

        public override void OnExit()
        {
            if (beginTeleport)
                characterBody.hurtBoxGroup._hurtBoxesDeactivatorCounter--;
            Destroy(areaIndicator);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Stun;
        }
    }
}
