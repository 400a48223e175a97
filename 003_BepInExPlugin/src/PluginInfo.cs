/*
 * Name, ID and version passed to BepInPlugin; the ID also names the Harmony instance.
 */
namespace BepInExPlugin
{
    internal static class PluginInfo
    {
        public const string PLUGIN_NAME = "FirePoisonDelay";
        public const string PLUGIN_ID = "com.github.modauthor.FirePoisonDelay";
        public const string PLUGIN_VERSION = "1.0.0";
    }
}
