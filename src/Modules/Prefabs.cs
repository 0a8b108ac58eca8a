using System.Linq;
using R2API;

namespace Pyke.Modules
{
    internal class Prefabs
    {
        // The content pack's body and projectiles, registered so that they can be networked.
        internal static void Init()
        {
            foreach (var prefab in Assets.mainContentPack.bodyPrefabs.Concat(Assets.mainContentPack.projectilePrefabs))
                PrefabAPI.RegisterNetworkPrefab(prefab);
        }
    }
}
