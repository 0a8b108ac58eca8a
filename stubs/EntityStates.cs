// Stand-in for the game's entity states (EntityStates): the states that a body's state machine runs,
// which the skills and the main state build on.
using System;
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, Stun }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge, age;
        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        /// <summary>
        /// Always true in this stub. In the game it is true only on the side with authority over
        /// the body.
        /// </summary>
        public bool isAuthority => true;

        protected T GetComponent<T>() => gameObject.GetComponent<T>();
        protected static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        public virtual void FixedUpdate()
        {
            fixedAge += Time.fixedDeltaTime;
            // Both ages advance by the fixed step here. In the game, age advances in Update by
            // frame time.
            age += Time.fixedDeltaTime;
        }
    }

    public class BaseState : EntityState
    {
        protected float damageStat, attackSpeedStat, moveSpeedStat;

        public override void OnEnter()
        {
            damageStat = characterBody.damage;
            attackSpeedStat = characterBody.attackSpeed;
            moveSpeedStat = characterBody.moveSpeed;
        }

        // Bodies here have no crit chance.
        protected bool RollCrit() => false;
        protected Ray GetAimRay() => new Ray(inputBank.aimOrigin, inputBank.aimDirection);
        protected TeamIndex GetTeam() => characterBody.teamIndex;
        protected HitBoxGroup FindHitBoxGroup(string groupName) => Array.Find(modelLocator.modelTransform.gameObject.GetComponents<HitBoxGroup>(), group => group.groupName == groupName);
        protected static void SmallHop(CharacterMotor characterMotor, float verticalVelocity) => characterMotor.velocity.y = verticalVelocity;
        // The camera and the animator are not here.
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration) { }
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;

        protected bool IsKeyDownAuthority() => inputBank.skillButtons[Array.IndexOf(GetComponent<SkillLocator>().allSkills, activatorSkillSlot)].down;
    }

    public class GenericCharacterMain : BaseState
    {
        // Executes the skill of each held button.
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            var skills = GetComponent<SkillLocator>().allSkills;
            for (int i = 0; i < skills.Length; i++)
                if (inputBank.skillButtons[i].down)
                    skills[i].ExecuteIfReady();
        }
    }
}

namespace EntityStates.Merc
{
    public class MercPlaceholder { }
}
