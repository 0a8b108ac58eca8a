/*
 * Registers a provider with the game's content manager that hands over the content pack Assets
 * built. Initialize must run after Assets has set contentPack, because GenerateContentPackAsync
 * copies whatever that static field holds when the game asks for it. The static-load and finalize
 * steps report completion at once and do no work.
 */
using System.Collections;
using System.Collections.Generic;
using RoR2.ContentManagement;

namespace Pyke.Modules
{
    public class ContentPackProvider : IContentPackProvider
    {
        public static SerializableContentPack serializableContentPack;
        public static ContentPack contentPack;

        public static string contentPackName;

        public string identifier
        {
            get
            {
                return PykePlugin.MODNAME;
            }
        }
        internal static void Initialize()
        {
            contentPackName = Assets.contentPackName;
            // Subscribing here makes the game create a new provider instance during its content
            // collection pass.
            ContentManager.collectContentPackProviders += AddCustomContent;
        }
        private static void AddCustomContent(ContentManager.AddContentPackProviderDelegate addContentPackProvider)
        {
            addContentPackProvider(new ContentPackProvider());
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }
        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // Copies from the shared static pack, so every instance serves the same content.
            ContentPack.Copy(contentPack, args.output);
            args.ReportProgress(1f);
            yield break;
        }
        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }
    }
    
}
