/*
 * Holds the string constants that tie bosses to their summon events. A Bosses value is compared
 * with Character.m_name, and a match selects the EventNames entry that is passed to
 * RandEventSystem.SetRandomEventByName.
 */
namespace Telretia.TrialsOfOdin.Patches
{
    public static class Bosses
    {
        /// <summary>
        /// Prefabs/Characters
        /// </summary>
        public const string Eikthyr = "$enemy_eikthyr";
        public const string Elder = "$enemy_gdking";
        public const string Bonemass = "$enemy_bonemass";
        public const string Moder = "$enemy_moder";
        /// <summary>
        /// These values must match the cases in DifficultyIncreases.SetRandomEvent, where each boss
        /// maps to the event of the same name.
        /// </summary>
        public const string Yagluth = "$enemy_goblinking";
    }

    /// <summary>
    /// Events
    /// </summary>
    public static class EventNames
    {
        /// <summary>
        /// Boss Events
        /// </summary>
        public const string Eikthyr = "army_eikthyr";
        public const string Elder = "army_theelder";
        public const string Bonemass = "army_bonemass";
        public const string Moder = "army_moder";
        public const string Yagluth = "army_goblin";

        /// <summary>
        /// Additional Events
        /// </summary>
        public const string Wolves = "wolves";
        public const string Skeletons = "skeletons";
        public const string Blobs = "blobs";
        public const string Trolls = "foresttrolls";
        public const string Surtlings = "surtlings";
    }
}
