// Stand-in for the RRRNpcs mod: its NPC names with an entry each, and its tiered hostile NPCs
// as prefabs in the game's scene.
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;

namespace RRRNpcs
{
    [BepInPlugin("com.britera.rrrnpcs", "RRRNpcs", "1.0.0")]
    [BepInDependency("com.britera.rrrcore")]
    public class Plugin : BaseUnityPlugin
    {
        private void Awake()
        {
            foreach (string name in Names.All)
            {
                RRRCore.Util.BindAndStore(Config, "RRRNpcs", "Npcs.Enabled", name, true, "Disable to remove this NPC.");
            }
            new Harmony("com.britera.rrrnpcs").CreateClassProcessor(typeof(AddPrefabs)).Patch();
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        private static class AddPrefabs
        {
            private static void Postfix()
            {
                for (int tier = 1; tier <= 6; tier++)
                {
                    GameWorld.AddMob(Names.HostileTiered(tier));
                }
            }
        }
    }

    public static class Names
    {
        public static readonly List<string> All = new List<string> { "RRR_Hostile" };

        public static string HostileTiered(int tier) => $"RRR_Hostile_T{tier}";
    }
}
