// Stand-ins for the mod loader BepInEx, the R2API library and the On.RoR2 hook events generated from
// the game, none of which can be had here.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace BepInEx
{
    public class BaseUnityPlugin : MonoBehaviour { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string Name, Version;
        /// <summary>
        /// Keeps only Name and Version, with Version as a string. BepInEx's attribute also keeps
        /// the GUID and parses the version into a System.Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }
}

namespace R2API
{
    public static class R2API
    {
        public const string PluginGUID = "r2api";
    }

    public static class PrefabAPI
    {
        public static readonly List<GameObject> networkPrefabs = new List<GameObject>();
        /// <summary>
        /// Only adds the prefab to this list, whereas R2API's call also readies it for networking.
        /// </summary>
        public static void RegisterNetworkPrefab(GameObject prefab) => networkPrefabs.Add(prefab);
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.strings[key] = value;
    }

    public static class SoundAPI { }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }
    public enum VersionStrictness { EveryoneNeedSameModVersion }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel compatibility, VersionStrictness versionStrictness) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class R2APISubmoduleDependency : Attribute
    {
        public R2APISubmoduleDependency(params string[] submodules) { }
    }
}

// Each hook wraps the ones added before it around the vanilla method.
namespace On.RoR2
{
    public static class CharacterBody
    {
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);
        public static event hook_RecalculateStats RecalculateStats;

        internal static orig_RecalculateStats Hooked(orig_RecalculateStats orig)
        {
            foreach (hook_RecalculateStats hook in RecalculateStats?.GetInvocationList() ?? new Delegate[0])
            {
                var inner = orig;
                orig = self => hook(inner, self);
            }
            return orig;
        }
    }

    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, DamageInfo damageInfo);
        public static event hook_TakeDamage TakeDamage;

        internal static orig_TakeDamage Hooked(orig_TakeDamage orig)
        {
            foreach (hook_TakeDamage hook in TakeDamage?.GetInvocationList() ?? new Delegate[0])
            {
                var inner = orig;
                orig = (self, damageInfo) => hook(inner, self, damageInfo);
            }
            return orig;
        }
    }
}
