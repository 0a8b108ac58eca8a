// Stand-in for the game's API (RoR2 and its sub-namespaces), which can't be had here: bodies and their
// stats, health and damage through the On.RoR2 hooks, timed buffs, bullet and overlap attacks, the
// motor, input, skills, projectiles, content loading and language strings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.ContentManagement;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex { Player, Monster }
    public enum BuffIndex { None = -1 }
    public enum DamageColorIndex { Default }
    [Flags] public enum DamageType { Generic = 0, Stun1s = 1, BypassOneShotProtection = 2, BypassArmor = 4 }
    public struct ProcChainMask { }
    public class EffectDef { }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
    }

    public class TimedBuff
    {
        public BuffIndex buffIndex;
        public float timer;
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef Slow60 = new BuffDef { name = "Slow60" }, Cloak = new BuffDef { name = "Cloak" };
        }
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;
        public static readonly LayerIndex world = new LayerIndex { intVal = 1 }, entityPrecise = new LayerIndex { intVal = 2 };
    }

    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public static string GetString(string token) => strings.TryGetValue(token, out var text) ? text : token;
    }

    public class DamageInfo
    {
        public float damage;
        public bool rejected;
        public GameObject attacker, inflictor;
        public DamageType damageType;
    }

    public class CharacterBody : MonoBehaviour
    {
        [Flags] public enum BodyFlags { None = 0, ImmuneToExecutes = 1 }

        public string baseNameToken, subtitleNameToken;
        public TeamIndex teamIndex;
        public BodyFlags bodyFlags;
        public float baseMaxHealth, levelMaxHealth, baseDamage, levelDamage, baseAttackSpeed = 1, baseMoveSpeed, baseArmor, level = 1;
        // The max health that items would add.
        public float bonusMaxHealth;
        public float maxHealth, damage, attackSpeed, moveSpeed, armor;
        public List<TimedBuff> timedBuffs = new List<TimedBuff>();
        float lastCombatTime = float.NegativeInfinity;
        public event Action<GenericSkill> onSkillActivatedServer;

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public HurtBoxGroup hurtBoxGroup => GetComponent<ModelLocator>().modelTransform.GetComponent<HurtBoxGroup>();
        public Vector3 corePosition => transform.position + Vector3.up;
        public bool outOfCombat => Time.fixedTime - lastCombatTime >= 5;
        public bool hasCloakBuff => HasBuff(RoR2Content.Buffs.Cloak);

        void Awake()
        {
            RecalculateStats();
            healthComponent.health = maxHealth;
        }

        public void RecalculateStats() => On.RoR2.CharacterBody.Hooked(self =>
        {
            // Only base values, level and bonusMaxHealth enter the stats here. The game's
            // RecalculateStats also counts items, buffs and the level growth of the other stats.
            self.maxHealth = self.baseMaxHealth + self.levelMaxHealth * (self.level - 1) + self.bonusMaxHealth;
            self.damage = self.baseDamage + self.levelDamage * (self.level - 1);
            self.attackSpeed = self.baseAttackSpeed;
            self.moveSpeed = self.baseMoveSpeed;
            self.armor = self.baseArmor;
        })(this);

        public bool HasBuff(BuffDef buffDef) => buffDef != null && timedBuffs.Exists(buff => buff.buffIndex == buffDef.buffIndex);
        public void AddTimedBuff(BuffDef buffDef, float duration) => AddTimedBuff(buffDef.buffIndex, duration);

        public void AddTimedBuff(BuffIndex buffIndex, float duration)
        {
            timedBuffs.Add(new TimedBuff { buffIndex = buffIndex, timer = duration });
            RecalculateStats();
        }

        // At max stacks, the stack nearest its end is renewed instead.
        public void AddTimedBuff(BuffDef buffDef, float duration, int maxStacks)
        {
            var stacks = timedBuffs.FindAll(buff => buff.buffIndex == buffDef.buffIndex);
            if (stacks.Count < maxStacks)
                AddTimedBuff(buffDef, duration);
            else
                stacks.OrderBy(buff => buff.timer).First().timer = duration;
        }

        public void ClearTimedBuffs(BuffDef buffDef)
        {
            timedBuffs.RemoveAll(buff => buff.buffIndex == buffDef.buffIndex);
            RecalculateStats();
        }

        void FixedUpdate()
        {
            timedBuffs.ForEach(buff => buff.timer -= Time.fixedDeltaTime);
            if (timedBuffs.RemoveAll(buff => buff.timer <= 0) > 0)
                RecalculateStats();
        }

        internal void EnterCombat() => lastCombatTime = Time.fixedTime;
        internal void OnSkillActivated(GenericSkill skill) => onSkillActivatedServer?.Invoke(skill);
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public bool godMode;
        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body.maxHealth;
        public bool alive => health > 0;
        /// <summary>
        /// This is health alone here. In the game, combinedHealth also counts shield and barrier.
        /// </summary>
        public float combinedHealth => health;
        public float combinedHealthFraction => combinedHealth / fullHealth;

        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.Hooked((self, info) =>
        {
            if (self.godMode)
            {
                info.rejected = true;
                return;
            }
            // Armor lowers the damage taken: 100 armor halves it.
            var damage = (info.damageType & DamageType.BypassArmor) == 0 ? info.damage * 100 / (100 + Math.Max(0, self.body.armor)) : info.damage;
            self.health = Math.Max(0, self.health - damage);
            self.body.EnterCombat();
            if (info.attacker)
                info.attacker.GetComponent<CharacterBody>()?.EnterCombat();
        })(this, damageInfo);

        public void TakeDamageForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            var motor = GetComponent<CharacterMotor>();
            if (motor)
                motor.velocity += force / motor.mass;
        }

        /// <summary>
        /// Returns nothing here and ignores procChainMask and nonRegen. The game's Heal returns the
        /// amount healed.
        /// </summary>
        public void Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (alive)
                health = Math.Min(fullHealth, health + amount);
        }
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes;
        int deactivatorCounter;

        // Above 0, the hurt boxes are switched off and no attack finds them.
        public int _hurtBoxesDeactivatorCounter
        {
            get => deactivatorCounter;
            set
            {
                deactivatorCounter = value;
                foreach (var hurtBox in hurtBoxes)
                    hurtBox.gameObject.SetActive(value <= 0);
            }
        }
    }

    // A box the size of its transform's scale, turned with it.
    public class HitBox : MonoBehaviour
    {
        internal bool Contains(Vector3 point)
        {
            var local = Quaternion.Inverse(transform.rotation) * (point - transform.position);
            return Enumerable.Range(0, 3).All(i => Math.Abs(local[i]) <= transform.localScale[i] / 2);
        }
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes;
    }

    public class OverlapAttack
    {
        public GameObject attacker, inflictor;
        public float damage, procCoefficient;
        public bool isCrit;
        public DamageType damageType;
        public TeamIndex teamIndex;
        public HitBoxGroup hitBoxGroup;
        readonly List<HealthComponent> ignoredHealthComponents = new List<HealthComponent>();

        // Damages each hurt box of another team whose centre lies in a box of the group, each body
        // once per attack, and says whether it hit.
        public bool Fire(List<HurtBox> hitResults = null)
        {
            bool hit = false;
            // A hurt box counts here only if its centre lies in a box. The game tests whether the
            // hit box overlaps the hurt box's collider.
            foreach (var hurtBox in Engine.All<HurtBox>())
            {
                var target = hurtBox.healthComponent;
                if (target.body.teamIndex == teamIndex || ignoredHealthComponents.Contains(target) || !hitBoxGroup.hitBoxes.Any(box => box.Contains(hurtBox.transform.position)))
                    continue;
                ignoredHealthComponents.Add(target);
                hitResults?.Add(hurtBox);
                hit = true;
                target.TakeDamage(new DamageInfo { damage = damage, attacker = attacker, inflictor = inflictor, damageType = damageType });
            }
            return hit;
        }
    }

    public class BulletAttack
    {
        public enum FalloffModel { None }

        public struct BulletHit
        {
            public GameObject entityObject;
            public HurtBox hitHurtBox;
        }

        public delegate bool HitCallback(ref BulletHit hitInfo);

        public GameObject owner, weapon;
        public Vector3 origin, aimVector;
        public float damage, procCoefficient = 1, maxDistance = 200, maxSpread;
        public uint bulletCount = 1;
        public bool isCrit;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
        public FalloffModel falloffModel;
        public LayerMask hitMask;
        public HitCallback hitCallback;

        public BulletAttack() => hitCallback = DefaultHitCallback;

        // Casts along the aim and hands the nearest hit that is not of the owner's team to the callback.
        public void Fire()
        {
            var team = owner.GetComponent<CharacterBody>().teamIndex;
            foreach (var raycastHit in Physics.RaycastAll(origin, aimVector, maxDistance, hitMask))
            {
                var hurtBox = raycastHit.transform.GetComponent<HurtBox>();
                if (hurtBox && hurtBox.healthComponent.body.teamIndex == team)
                    continue;
                var hit = new BulletHit { hitHurtBox = hurtBox, entityObject = hurtBox ? hurtBox.healthComponent.gameObject : null };
                hitCallback(ref hit);
                return;
            }
        }

        public bool DefaultHitCallback(ref BulletHit hitInfo)
        {
            if (!hitInfo.hitHurtBox)
                return false;
            hitInfo.hitHurtBox.healthComponent.TakeDamage(new DamageInfo { damage = damage, attacker = owner, inflictor = weapon, damageType = damageType });
            return true;
        }
    }

    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity, rootMotion;
        public float mass = 100;
        public bool isGrounded;

        // Moves by root motion and velocity, falls in the air, stands on the world within a step's
        // height, and slows to a stop on the ground.
        void FixedUpdate()
        {
            if (isGrounded)
            {
                velocity.x *= 0.8f;
                velocity.z *= 0.8f;
            }
            else
                velocity.y -= 30 * Time.fixedDeltaTime;
            var position = transform.position + rootMotion + velocity * Time.fixedDeltaTime;
            rootMotion = Vector3.zero;
            isGrounded = false;
            if (velocity.y <= 0 && Physics.Raycast(new Ray(position + Vector3.up * 2, -Vector3.up), out var ground, 2.05f, LayerIndex.world.mask))
            {
                isGrounded = true;
                position.y = ground.point.y;
                velocity.y = 0;
            }
            transform.position = position;
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
        }

        public ButtonState skill1, skill2, skill3, skill4;
        public Vector3 aimDirection = Vector3.forward;
        public Vector3 aimOrigin => GetComponent<CharacterBody>().corePosition;
        internal ButtonState[] skillButtons => new[] { skill1, skill2, skill3, skill4 };

        // The body faces its aim.
        void FixedUpdate()
        {
            if (aimDirection.x != 0 || aimDirection.z != 0)
                transform.rotation = Quaternion.LookRotation(new Vector3(aimDirection.x, 0, aimDirection.z));
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, utility, special;
        public string passiveNameToken, passiveDescriptionToken;
        public GenericSkill[] allSkills => new[] { primary, secondary, utility, special };
    }

    // A skill slot, carrying its skill definition's fields.
    public class GenericSkill : MonoBehaviour
    {
        public string skillNameToken, skillDescriptionToken;
        public Type activationState;
        public EntityStateMachine stateMachine;
        public float baseRechargeInterval;
        public int maxStock = 1, stock = 1;
        float rechargeStopwatch;

        public CharacterBody characterBody => GetComponent<CharacterBody>();

        public void AddOneStock() => stock = Math.Min(stock + 1, maxStock);

        // Spends a stock to make the skill's state, as the content configures it, the machine's next.
        public bool ExecuteIfReady()
        {
            if (stock <= 0)
                return false;
            // No check is made against the running state's interrupt priority, which the game
            // checks before a skill may replace a state.
            var state = (BaseSkillState)Activator.CreateInstance(activationState);
            foreach (var configuration in ContentManager.allLoadedContentPacks.SelectMany(pack => pack.entityStateConfigurations))
                if (configuration.targetType == activationState)
                    foreach (var field in configuration.fieldValues)
                        activationState.GetField(field.Key).SetValue(state, field.Value);
            state.activatorSkillSlot = this;
            stateMachine.SetNextState(state);
            stock--;
            characterBody.OnSkillActivated(this);
            return true;
        }

        void FixedUpdate()
        {
            if (stock >= maxStock)
                return;
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch >= baseRechargeInterval)
            {
                stock++;
                rechargeStopwatch = 0;
            }
        }
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public Type mainStateType;
        public EntityState state { get; private set; }
        EntityState nextState;

        void Start() => SetNextStateToMain();
        public void SetNextState(EntityState newNextState) => nextState = newNextState;
        public void SetNextStateToMain() => SetNextState((EntityState)Activator.CreateInstance(mainStateType));

        // Enters the pending state, then runs the current one.
        void FixedUpdate()
        {
            if (nextState != null)
            {
                state?.OnExit();
                state = nextState;
                nextState = null;
                state.outer = this;
                state.OnEnter();
            }
            state?.FixedUpdate();
        }
    }

    // A state type and the field values that each new state of it, made by a skill, gets.
    public class EntityStateConfiguration : ScriptableObject
    {
        public Type targetType;
        public Dictionary<string, object> fieldValues = new Dictionary<string, object>();
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab;
        public string displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
    }
}

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
        public float procCoefficient = 1;
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
    }

    // While enabled, fires its one overlap attack over the projectile's hit boxes every step.
    public class ProjectileOverlapAttack : MonoBehaviour
    {
        public float damageCoefficient;
        OverlapAttack attack;

        void Start()
        {
            var controller = GetComponent<ProjectileController>();
            var projectileDamage = GetComponent<ProjectileDamage>();
            attack = new OverlapAttack
            {
                attacker = controller.owner,
                inflictor = gameObject,
                damage = projectileDamage.damage * damageCoefficient,
                isCrit = projectileDamage.crit,
                damageType = projectileDamage.damageType,
                procCoefficient = controller.procCoefficient,
                teamIndex = controller.owner.GetComponent<CharacterBody>().teamIndex,
                hitBoxGroup = GetComponent<HitBoxGroup>()
            };
        }

        void FixedUpdate() => attack.Fire();
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        // A copy of the prefab, set up before its Start.
        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit)
        {
            // The force argument is ignored here. The game's FireProjectile passes it on to the
            // projectile's damage.
            var projectile = UnityEngine.Object.Instantiate(prefab);
            projectile.transform.position = position;
            projectile.transform.rotation = rotation;
            projectile.GetComponent<ProjectileController>().owner = owner;
            var projectileDamage = projectile.GetComponent<ProjectileDamage>();
            projectileDamage.damage = damage;
            projectileDamage.crit = crit;
        }
    }
}

namespace RoR2.ContentManagement
{
    public class ContentPack
    {
        public string identifier;
        public List<GameObject> bodyPrefabs = new List<GameObject>(), projectilePrefabs = new List<GameObject>();
        public List<BuffDef> buffDefs = new List<BuffDef>();
        public List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        public List<EntityStateConfiguration> entityStateConfigurations = new List<EntityStateConfiguration>();

        public static void Copy(ContentPack from, ContentPack to)
        {
            to.bodyPrefabs.AddRange(from.bodyPrefabs);
            to.projectilePrefabs.AddRange(from.projectilePrefabs);
            to.buffDefs.AddRange(from.buffDefs);
            to.survivorDefs.AddRange(from.survivorDefs);
            to.entityStateConfigurations.AddRange(from.entityStateConfigurations);
        }
    }

    public class SerializableContentPack : ScriptableObject
    {
        public GameObject[] bodyPrefabs, projectilePrefabs;
        public BuffDef[] buffDefs;
        public SurvivorDef[] survivorDefs;
        public EntityStateConfiguration[] entityStateConfigurations;

        public ContentPack CreateContentPack() => new ContentPack
        {
            bodyPrefabs = bodyPrefabs.ToList(),
            projectilePrefabs = projectilePrefabs.ToList(),
            buffDefs = buffDefs.ToList(),
            survivorDefs = survivorDefs.ToList(),
            entityStateConfigurations = entityStateConfigurations.ToList()
        };
    }

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public class ContentLoadArgs
    {
        public float progress;
        public void ReportProgress(float progress) => this.progress = progress;
    }

    public class LoadStaticContentAsyncArgs : ContentLoadArgs { }
    public class FinalizeAsyncArgs : ContentLoadArgs { }

    public class GetContentPackAsyncArgs : ContentLoadArgs
    {
        public ContentPack output = new ContentPack();
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;
        public static readonly List<ContentPack> allLoadedContentPacks = new List<ContentPack>();
        public static BuffDef[] buffDefs;

        // What the game does at start: collects the providers, runs their three steps, keeps their
        // packs, and numbers the buffs, the game's own first.
        public static void LoadContent()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            foreach (var provider in providers)
            {
                var args = new GetContentPackAsyncArgs();
                foreach (var step in new[] { provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()), provider.GenerateContentPackAsync(args), provider.FinalizeAsync(new FinalizeAsyncArgs()) })
                    while (step.MoveNext()) { }
                args.output.identifier = provider.identifier;
                allLoadedContentPacks.Add(args.output);
            }
            buffDefs = new[] { RoR2Content.Buffs.Slow60, RoR2Content.Buffs.Cloak }.Concat(allLoadedContentPacks.SelectMany(pack => pack.buffDefs)).ToArray();
            for (int i = 0; i < buffDefs.Length; i++)
                buffDefs[i].buffIndex = (BuffIndex)i;
        }
    }
}

namespace RoR2.Networking
{
    public class NetworkingPlaceholder { }
}

namespace RoR2.Orbs
{
    public class OrbsPlaceholder { }
}
