/*
 * Tracks recent damage taken by its body and heals it back over time once the body is out of
 * combat or cloaked. AddHit, called from the plugin's damage hook, records each hit with its time,
 * adds it to the running total and resets the combat timer. Each physics step drops hits older
 * than rememberDuration from both the list and the total. When healing starts, the remaining total
 * is spread evenly over healDuration. Awake also hooks skill use, so activating a skill while
 * invisible trades the remaining invisibility time for the damage buff.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Pyke.Modules;
using RoR2;

namespace Pyke
{
    public class PykeComponent : MonoBehaviour
    {
        [NonSerialized]
        public List<KeyValuePair<float, float>> damageTracker = new List<KeyValuePair<float, float>>();
        [Tooltip("How long the OoC healing should take")]
        public float healDuration;
        [Tooltip("How recent damage has to have been to be healed")]
        public float rememberDuration;
        float healPerSec;
        bool heal;
        float healTimer;
        float outOfCombatTimer;
        private CharacterBody body;

        public float total { get; private set; }
        public void Awake()
        {
            body = GetComponent<CharacterBody>();
            body.onSkillActivatedServer += (GenericSkill self) =>
            {
                if (self.characterBody.HasBuff(Buffs.invisDef))
                {
                    // The invisibility buff's leftover timer becomes the damage buff's duration,
                    // e.g. 4 s of invisibility left gives 4 s of the damage buff.
                    float invisLeft = (float)self.characterBody.timedBuffs.Find(timedBuff => timedBuff.buffIndex == Buffs.invisDef.buffIndex)?.timer;
                    self.characterBody.ClearTimedBuffs(Buffs.invisDef);
                    // Cloak is cleared as well because GhostwaterUndertow applies it together with
                    // the invisibility buff.
                    if (self.characterBody.HasBuff(RoR2Content.Buffs.Cloak))
                        self.characterBody.ClearTimedBuffs(RoR2Content.Buffs.Cloak);
                    self.characterBody.AddTimedBuff(Buffs.damageDef, invisLeft);
                }
            };
        }
        public void FixedUpdate()
        {
            List<KeyValuePair<float, float>> toRemove = new List<KeyValuePair<float, float>>();
            foreach (var entry in damageTracker)
            {
                if (Time.fixedTime - entry.Key >= rememberDuration)
                    toRemove.Add(entry);
            }
            // Removal runs in a second loop because the list must not change while foreach walks
            // it.
            foreach(var entry in toRemove)
            {
                damageTracker.Remove(entry);
                total -= entry.Value;
            }
            outOfCombatTimer += Time.fixedDeltaTime;
            // Healing begins after 7 s with no recorded hit while the body counts as out of
            // combat, or at once while cloaked; otherwise healing stops.
            if ((outOfCombatTimer >= 7f && body.outOfCombat) || body.hasCloakBuff)
            {
                // This guard keeps BeginHealing from rerunning every step, which would reset the
                // timer and, with total already cleared, drop the rate to zero.
                if(!heal)
                {
                    BeginHealing();
                }
            } else
            {
                heal = false;
            }
            if (heal)
            {
                healTimer += Time.fixedDeltaTime;
                body.healthComponent.Heal(healPerSec * Time.fixedDeltaTime, default(ProcChainMask), false);
                if (healTimer > healDuration)
                {
                    heal = false;
                    healTimer = 0;
                }
            }
        }
        public void AddHit(float damage)
        {
            outOfCombatTimer = 0;
            damageTracker.Add(new KeyValuePair<float, float>(Time.fixedTime, damage));
            total += damage;
        }
        public void BeginHealing()
        {
            heal = true;
            healTimer = 0;
            damageTracker.Clear();
            // For example, 60 tracked damage with healDuration 3 heals 20 per second; total is
            // zeroed so the same damage is not queued for healing twice.
            healPerSec = total / healDuration;
            total = 0;
        }
    }
}
