/*
 * Declares one BepInEx config entry per tunable setting and binds them all in Init. The entries
 * are grouped into General, Base, Enemies and EventSystem sections of the plugin's config file.
 * Init binds into TrialsOfOdinPlugin.TrialsOfOdinConfig, so that ConfigFile must exist before Init
 * runs, and every entry must be bound before any patch reads its Value. Bind returns the value
 * already stored in the file when there is one, and otherwise writes the given default. The
 * patches read these static entries on every call, so a changed value takes effect the next time a
 * patch runs.
 */
using BepInEx.Configuration;

namespace Telretia.TrialsOfOdin.Config
{
    internal class Configurator
    {
        /// <summary>
        /// Static holders filled only by Init; each stays null until bound, so reading Value before
        /// Init throws.
        /// </summary>
        internal class TrialsOfOdinConfig
        {
            public static ConfigEntry<bool> IgnoreVersionCheck;
            public static ConfigEntry<float> BaseDifficultyIncreaseFactor;
            public static ConfigEntry<bool> IncreaseBaseDifficulty;
            public static ConfigEntry<bool> IncreaseSpeedWithDifficulty;
            public static ConfigEntry<bool> EnableRageMode;
            public static ConfigEntry<bool> EnableBossAdds;
            public static ConfigEntry<bool> ForceDifficulty;
            public static ConfigEntry<int> ForcedPlayerCount;
            public static ConfigEntry<bool> IncreaseMobDifficulty;
            public static ConfigEntry<int> LowLevelChance;
            public static ConfigEntry<int> MedLevelChance;
            public static ConfigEntry<int> HighLevelChance;
            public static ConfigEntry<int> LowLevelStart;
            public static ConfigEntry<int> MedLevelStart;
            public static ConfigEntry<int> HighLevelStart;
            public static ConfigEntry<int> HighestLevel;
            public static ConfigEntry<bool> FixEventSystem;
        }

        public static void Init()
        {
	        // When true, Awake skips the game-version comparison and applies the patches
	        // regardless of version.
	        TrialsOfOdinConfig.IgnoreVersionCheck = TrialsOfOdinPlugin.TrialsOfOdinConfig.Bind(
		        "TrialsOfOdin.General", "IgnoreVersionCheck", false,
		        "Enable/Disable Version Check on load. (Off by default)");
	        
            // Gates both the boss damage scaling and the max-health override in the difficulty
            // patches.
            TrialsOfOdinConfig.IncreaseBaseDifficulty = TrialsOfOdinPlugin.TrialsOfOdinConfig.Bind(
				"TrialsOfOdin.Base", "IncreaseBaseDifficulty", true,
				"Enable/Disable increased difficulty");

            TrialsOfOdinConfig.BaseDifficultyIncreaseFactor = TrialsOfOdinPlugin.TrialsOfOdinConfig.Bind(
				"TrialsOfOdin.Base", "BaseDifficultyIncreaseFactor", 0.4f,
				"Difficulty Percentage increase per player (40% default value)");

            TrialsOfOdinConfig.IncreaseSpeedWithDifficulty = TrialsOfOdinPlugin.TrialsOfOdinConfig.Bind(
				"TrialsOfOdin.Base", "IncreaseSpeedWithDifficulty", true,
				"Enable/Disable Speed Increase");

            TrialsOfOdinConfig.EnableRageMode = TrialsOfOdinPlugin.TrialsOfOdinConfig.Bind(
				"TrialsOfOdin.Base", "EnableRageMode", true,
				"Difficulty Percentage increase per player (40% default value)");

            TrialsOfOdinConfig.EnableBossAdds = TrialsOfOdinPlugin.TrialsOfOdinConfig.Bind(
				"TrialsOfOdin.Base", "EnableBossAdds", false,
				"Enable/Disable allowing bosses to spawn their associated event during the boss fight.");

            TrialsOfOdinConfig.ForceDifficulty = TrialsOfOdinPlugin.TrialsOfOdinConfig.Bind(
				"TrialsOfOdin.Base", "ForceDifficulty", false,
				"Force Difficulty Increase (used to force difficulty when in Multiplayer)");

            // Read only when ForceDifficulty is true, where it replaces the game's position-based
            // difficulty; values of 1 or less are still raised to 2 by the patches.
            TrialsOfOdinConfig.ForcedPlayerCount = TrialsOfOdinPlugin.TrialsOfOdinConfig.Bind(
				"TrialsOfOdin.Base", "ForcedPlayerCount", 1,
				"Force Number of Players (used to force number of players in Multiplayer)");

            TrialsOfOdinConfig.IncreaseMobDifficulty = TrialsOfOdinPlugin.TrialsOfOdinConfig.Bind(
				"TrialsOfOdin.Enemies", "IncreaseMobDifficulty", true,
				"Enable/Disable use of Trials of Odin Enemy System");

            // The three chances act as weights, not percentages: the spawn patch sums them and
            // draws one number from 1 to that sum, so they need not add up to 100.
            TrialsOfOdinConfig.LowLevelChance = TrialsOfOdinPlugin.TrialsOfOdinConfig.Bind(
				"TrialsOfOdin.Enemies", "LowLevelChance", 95,
				"Chance for monster to spawn between specified LowLevelStart & MedLevelStart. (Default 95%)");

            TrialsOfOdinConfig.MedLevelChance = TrialsOfOdinPlugin.TrialsOfOdinConfig.Bind(
				"TrialsOfOdin.Enemies", "MedLevelChance", 4,
				"Chance for monster to spawn between specified MedLevelStart & HighLevelStart. (Default 4%)");

            TrialsOfOdinConfig.HighLevelChance = TrialsOfOdinPlugin.TrialsOfOdinConfig.Bind(
				"TrialsOfOdin.Enemies", "HighLevelChance", 1,
				"Chance for monster to spawn between specified HighLevelStart & HighestLevel. (Default 1%)");

            // The starts bound the rolled ranges: low is LowLevelStart to MedLevelStart minus one,
            // medium is MedLevelStart to HighLevelStart minus one, and high is HighLevelStart to
            // HighestLevel inclusive; with the defaults that gives 1-4, 5-7 and 8-10.
            TrialsOfOdinConfig.LowLevelStart = TrialsOfOdinPlugin.TrialsOfOdinConfig.Bind(
				"TrialsOfOdin.Enemies", "LowLevelStart", 1,
				"Lowest Level a Monster will spawn (Default 1)");

            TrialsOfOdinConfig.MedLevelStart = TrialsOfOdinPlugin.TrialsOfOdinConfig.Bind(
				"TrialsOfOdin.Enemies", "MedLevelStart", 5,
				"Highest Level of Low Levels, Start of Med Levels (Default 5)");

            TrialsOfOdinConfig.HighLevelStart = TrialsOfOdinPlugin.TrialsOfOdinConfig.Bind(
				"TrialsOfOdin.Enemies", "HighLevelStart", 8,
				"Highest Level of Med Levels, Start of High Levels (Default 8)");

            TrialsOfOdinConfig.HighestLevel = TrialsOfOdinPlugin.TrialsOfOdinConfig.Bind(
				"TrialsOfOdin.Enemies", "HighestLevel", 10, "Highest Level Possible.");

            // Read when the local player spawns, to decide whether global keys without the
            // per-player marker are stripped.
            TrialsOfOdinConfig.FixEventSystem = TrialsOfOdinPlugin.TrialsOfOdinConfig.Bind(
				"TrialsOfOdin.EventSystem", "FixEventSystem", true,
				"Enable/Disable tying events to players.");
        }
    }
}
