// Stand-in for the RRRMonsters mod: its monster names with an entry each, and the monsters as
// prefabs in the game's scene.
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;

namespace RRRMonsters
{
    [BepInPlugin("com.britera.rrrmonsters", "RRRMonsters", "1.0.0")]
    [BepInDependency("com.britera.rrrcore")]
    public class Plugin : BaseUnityPlugin
    {
        private void Awake()
        {
            foreach (string name in Names.All)
            {
                RRRCore.Util.BindAndStore(Config, "RRRMonsters", "Monsters.Enabled", name, true, "Disable to remove this monster.");
            }
            new Harmony("com.britera.rrrmonsters").CreateClassProcessor(typeof(AddPrefabs)).Patch();
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        private static class AddPrefabs
        {
            private static void Postfix()
            {
                Names.All.ForEach(name => GameWorld.AddMob(name));
            }
        }
    }

    public static class Names
    {
        public static readonly List<string> All = new List<string> { "RRR_TrollTosser", "RRR_GhostVengeful" };
    }
}
