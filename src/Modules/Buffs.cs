using R2API;
using RoR2;
using UnityEngine;
using System.Linq;

namespace Pyke.Modules
{
    internal class Buffs
    {
        // reference to list of assets from the pykeassetbundle
        internal static BuffDef[] buffDefs;

        // a reference for every unique buff added by this mod

        public static BuffDef invisDef;
        public static BuffDef damageDef;

        internal static void Init()
        {
            CollectBuffs();

            // Order follows the content pack's buff array: index 1 invisibility, index 0 damage.
            // Reordering assets swaps them.
            invisDef = buffDefs[1];
            damageDef = buffDefs[0];
        }

        // straightforward pulling of buff assets
        private static void CollectBuffs()
        {
            buffDefs = Assets.mainContentPack.buffDefs.ToArray();
        }
    }
}
