/*
 * Loads the mod's asset bundle from the folder that holds the plugin assembly and builds the
 * content pack stored inside it, then hands that pack to ContentPackProvider. Init runs the bundle
 * load, the sound bank step and the populate check in that order. A missing bundle logs an error
 * and sets PykePlugin.cancel, which stops the plugin's remaining setup. The bundle load is
 * guarded, so a second call reuses the bundle already loaded.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using R2API;
using UnityEngine;
using static R2API.SoundAPI;
using RoR2.ContentManagement;
using RoR2;

namespace Pyke.Modules
{
    internal static class Assets
    {
        //the assetbundle to load assets from
        internal const string assetBundleName = "pykeassetbundle";
        /// <summary>
        /// Name of the SerializableContentPack asset read from inside the bundle.
        /// </summary>
        internal const string contentPackName = "PykeContentPack";
        internal const string soundBankName = "";

        internal static AssetBundle mainAssetBundle = null;
        internal static ContentPack mainContentPack = null;
        internal static SerializableContentPack serialContentPack = null;
        internal static List<EffectDef> effectDefs = new List<EffectDef>();

        internal static void Init()
        {
            LoadAssetBundle();
            LoadSoundBank();
            PopulateAssets();
        }

        internal static void LoadAssetBundle()
        {
            if (mainAssetBundle == null)
            {
                // The bundle file is looked up beside the plugin assembly, not in a fixed game
                // folder.
                string pluginDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                mainAssetBundle = AssetBundle.LoadFromFile(System.IO.Path.Combine(pluginDirectory, assetBundleName));
                if (!mainAssetBundle)
                {
                    UnityEngine.Debug.LogError("Pyke: AssetBundle not found");
                    PykePlugin.cancel = true;
                    return;
                }
                // The content pack loads only once a bundle is found, so when this returns early
                // mainContentPack stays null for its later readers.
                LoadContentPack();
            }

        }

        internal static void LoadContentPack()
        {
            serialContentPack = mainAssetBundle.LoadAsset<SerializableContentPack>(contentPackName);
            // Converts the serialized asset into the runtime pack that GenerateContentPackAsync
            // later copies into the game.
            mainContentPack = serialContentPack.CreateContentPack();
            ContentPackProvider.contentPack = mainContentPack;
        }
        internal static void LoadSoundBank()
        {
            // Only logs a warning; no bank is registered here.
            UnityEngine.Debug.LogWarning("Pyke: SoundBank name not provided; skipping");
        }

        internal static void PopulateAssets()
        {
            // Checks the bundle again and sets cancel on failure; when the bundle is present this
            // method does nothing further.
            if (!mainAssetBundle)
            {
                UnityEngine.Debug.LogError("Pyke: AssetBundle not found. Unable to populate");
                PykePlugin.cancel = true;
                return;
            }
        }
    }
}
