/*
 * Plugin entry that loads assets, content and buffs when the game loads it, then installs two game
 * hooks. The stat hook applies the two custom buffs. For bodies carrying PykeComponent, it also
 * strips any max health above the level-based base and turns it into damage. The damage hook turns
 * low-health hits from the shared Death From Below dummy into executes, records accepted damage on
 * PykeComponent for out-of-combat healing, and slows targets hit by a skewer. Awake stops right
 * after Assets.Init if the bundle failed to load.
 */
using System.Security.Permissions;
using BepInEx;
using R2API;
using R2API.Utils;
using Pyke.Modules;
using Pyke.States.Skills;
using Pyke.States;
using UnityEngine;
using UnityEngine.Networking;

namespace Pyke
{
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [R2APISubmoduleDependency(nameof(PrefabAPI), nameof(LanguageAPI), nameof(SoundAPI))]
    public class PykePlugin : BaseUnityPlugin
    {
        public const string MODUID = "io.github.drarobex.Pyke";
        public const string MODNAME = "Pyke";
        public const string MODVERSION = "0.1.1";
        public const string developerPrefix = "BLAZER";
        /// <summary>
        /// Set by Assets when the bundle fails to load, and checked once after Assets.Init.
        /// </summary>
        public static bool cancel;
        public static PykePlugin instance;
        private void Awake()
        {
            instance = this;

            Assets.Init();
            // The modules after this point read the content pack, so they are skipped when no
            // bundle loaded.
            if (cancel) return;
            Tokens.Init();
            Prefabs.Init();
            Buffs.Init();
            ContentPackProvider.Initialize();
        }
        public void Start()
        {
            On.RoR2.CharacterBody.RecalculateStats += (orig, self) => {
                // The original recalculation runs first, so these changes adjust its final values
                // rather than being overwritten by it.
                orig(self);
                if (self.HasBuff(Buffs.invisDef))
                {
                    self.moveSpeed *= 1.25f;
                    self.armor += 30;
                }
                if (self.HasBuff(Buffs.damageDef))
                {
                    self.damage *= 1.3f;
                    self.attackSpeed += 0.3f;
                }
                var component = self.GetComponent<PykeComponent>();
                if (!component) return;
                // For example, base 100 with levelMaxHealth 30 at level 3 gives 160; if items had
                // raised maxHealth to 220, the extra 60 becomes 20.4 bonus damage.
                var newMaxHealth = self.baseMaxHealth + (self.level - 1f) * self.levelMaxHealth;
                var bonusHealth = self.maxHealth - newMaxHealth;
                self.maxHealth = newMaxHealth;
                // Current health is clamped so it never sits above the lowered maximum.
                if (self.healthComponent.health > self.maxHealth)
                    self.healthComponent.health = self.maxHealth;
                self.damage += bonusHealth * 0.34f;
            };

            On.RoR2.HealthComponent.TakeDamage += (orig, self, info) =>
            {
                // Execute applies only to hits whose inflictor is the shared dummy object, on
                // targets not immune to executes, below 10% combined health; damage is raised to
                // finish them, and bypasses armor, which would lower it again.
                if (info.inflictor == DeathFromBelowAttack.dummy && 
                (self.body.bodyFlags & RoR2.CharacterBody.BodyFlags.ImmuneToExecutes) == 0 &&
                self.combinedHealthFraction < 0.1f)
                {
                    info.damage = self.combinedHealth;
                    info.damageType |= RoR2.DamageType.BypassArmor;
                }
                // The original call decides rejection, so the checks below read the outcome of
                // this very hit.
                orig(self, info);
                if(!info.rejected)
                {
                    var component = self.GetComponent<PykeComponent>();
                    if (component)
                        component.AddHit(info.damage);
                    if (info.inflictor && info.inflictor.GetComponent<SkewerComponent>())
                    {
                        self.body.AddTimedBuff(RoR2.RoR2Content.Buffs.Slow60, BoneSkewer.slowDuration, 1);
                    }
                }
            };
        }
    }
}
