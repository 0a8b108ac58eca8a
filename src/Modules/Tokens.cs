/*
 * Registers the Pyke survivor's display strings with R2API's LanguageAPI under keys built from the
 * plugin's developer prefix. Most text is fixed, but several damage percentages are read at call
 * time from skill state constants and from projectile prefabs in the content pack. The
 * descriptions therefore match the values loaded when Init runs.
 */
using Pyke.States.Skills;
using R2API;
using RoR2;
using RoR2.Projectile;
using System;

namespace Pyke.Modules
{
    internal static class Tokens
    {
        /// <summary>
        /// Both prefixes are appended to PykePlugin.developerPrefix, so a body key reads as that
        /// prefix followed by _PYKE_BODY_NAME, and skill keys follow the same shape with
        /// _PYKE_SKILL_.
        /// </summary>
        internal const string pykePrefix = "_PYKE_BODY_";
        internal const string pykeSkillPrefix = "_PYKE_SKILL_";

        /// <summary>
        /// Assets.mainContentPack.projectilePrefabs must already hold at least three prefabs in the
        /// expected order before this runs, because entries 0, 1 and 2 are read by position.
        /// </summary>
        internal static void Init()
        {
            string token = PykePlugin.developerPrefix + pykePrefix;
            // Paragraphs are separated by two Environment.NewLine breaks, and the style tags stay
            // in the text for the game's rich-text rendering.
            string desc = "Pyke is an assassin that deals high damage while weaving in-and-out of combat." + Environment.NewLine + Environment.NewLine;
            desc += "<style=cSub>< ! > Pyke's Bone Harpoon always throws enemies the same distance, allowing you to send them behind you or into obstacles." + Environment.NewLine + Environment.NewLine;
            desc += "< ! > Ghostwater Undertow allows Pyke to activate his passive even in the middle of combat." + Environment.NewLine + Environment.NewLine;
            desc += "< ! > The damage gained from Gift of the Drowned Ones is always based on absolute health - use this with percentiles for big damage.</style>" + Environment.NewLine + Environment.NewLine;

            string outroFailure = "...and so he vanished, to another realm.";
            string outroSuccess = "...and so he left, having conquered another medium.";

            LanguageAPI.Add(token + "NAME", "Pyke");
            LanguageAPI.Add(token + "DESCRIPTION", desc);
            LanguageAPI.Add(token + "SUBTITLE", "The Assassin");
            LanguageAPI.Add(token + "LORE", "TBD");
            LanguageAPI.Add(token + "OUTRO", outroSuccess);
            LanguageAPI.Add(token + "OUTRO_FAILURE", outroFailure);
            LanguageAPI.Add(token + "DEFAULT_SKIN_NAME", "Default");

            // Reassigning token moves every later key from the body prefix to the skill prefix.
            token = PykePlugin.developerPrefix + pykeSkillPrefix;

            string passiveDesc = "When invisible or out of combat, Pyke regains health equal to the amount lost in combat in the past <style=cIsUtility>12 seconds</style> over <style=cIsUtility>2 seconds</style>" + Environment.NewLine + Environment.NewLine;
            passiveDesc += "Modifiers to maximum health instead apply to damage at <style=cIsDamage>33% of their value.</style>";


            LanguageAPI.Add(token + "PASSIVE_NAME", "Gift of the Drowned Ones");
            LanguageAPI.Add(token + "PASSIVE_DESCRIPTION", passiveDesc);

            LanguageAPI.Add(token + "PRIMARY_NAME", "Slash");
            // The coefficient is scaled to a percentage, so a damageCoefficient of 2.5 is shown as
            // "250% damage".
            LanguageAPI.Add(token + "PRIMARY_DESCRIPTION", "Pyke swings his sword for <style=cIsDamage>" + 100f * Slash.damageCoefficient + "% damage</style>.");

            // Position 2 of the projectile list must be the skewer prefab carrying
            // ProjectileOverlapAttack. Reordering that list changes which coefficient appears
            // here. The slow percentage and its duration are literal text and do not follow any
            // code value.
            string secondaryDesc = "Quickly tap to throw a Bone Skewer which pierces enemies, dealing <style=cIsDamage>" + 100f * Assets.mainContentPack.projectilePrefabs[2].GetComponent<ProjectileOverlapAttack>().damageCoefficient + "% damage</style> and slowing them by <style=cIsUtility>60%</style> for <style=cIsUtility>2 seconds</style>." + Environment.NewLine + Environment.NewLine;
            // Position 0 must carry a HarpoonComponent, whose own damageCoefficient is shown
            // rather than one from ProjectileOverlapAttack.
            secondaryDesc += "Hold and release to instead throw a Bone Harpoon, which deals <style=cIsDamage>" + 100f * Assets.mainContentPack.projectilePrefabs[0].GetComponent<HarpoonComponent>().damageCoefficient + "%</style> damage and reels in the target.";

            LanguageAPI.Add(token + "SECONDARY_NAME", "Bone Skewer");
            LanguageAPI.Add(token + "SECONDARY_DESCRIPTION", secondaryDesc);

            string utilityDesc = "Pyke dashes forward a short distance, leaving behind a <style=cIsUtility>Drowned Phantom</style>. At the end of the dash, he gains invisibility, <style=cIsUtility>25%</style> increased movement speed, and <style=cIsUtility>+30 armor</style> for <style=cIsUtility>4 seconds</style>." + Environment.NewLine;
            // Position 1 supplies the phantom's damage, and the stun and timing values around it
            // are fixed text.
            utilityDesc += "After <style=cIsUtility>1.5 seconds</style>, the Drowned Phantom returns to Pyke, dealing <style=cIsDamage>" + 100f * Assets.mainContentPack.projectilePrefabs[1].GetComponent<ProjectileOverlapAttack>().damageCoefficient + "%</style> damage to all targets in its path and <style=cIsUtility>stunning them</style>." + Environment.NewLine + Environment.NewLine;
            utilityDesc += "Attacking during the initial buff effect replaces it with another buff which grants <style=cIsUtility>30% damage and attack speed</style> for the remaining duration.";

            LanguageAPI.Add(token + "UTILITY_NAME", "Ghostwater Undertow");
            LanguageAPI.Add(token + "UTILITY_DESCRIPTION", utilityDesc);

            // Only the damage figure comes from DeathFromBelowAttack. The 10% execute threshold
            // and the limit of 3 uses are typed into the string and will not follow changes in
            // code.
            LanguageAPI.Add(token + "SPECIAL_NAME", "Death from Below");
            LanguageAPI.Add(token + "SPECIAL_DESCRIPTION", "Pyke teleports under a target, then strikes in an X-shaped area for <style=cIsDamage>" + 100f * DeathFromBelowAttack.damageCoefficient + "%</style> damage. Targets below 10% HP are executed. Enemies killed this way <style=cIsUtility>grant Pyke an extra use of Death from Below, up to 3 times total.</style>");
        }
    }
}
