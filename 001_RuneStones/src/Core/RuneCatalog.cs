/*
 * Holds the fixed definitions of the six rune stone kinds and looks them up by kind. Make builds
 * each definition: it derives the prefab name and localization tokens from the key and records the
 * default station, recipe and radius limits. Settings.Bind reads these defaults to create the
 * config entries. Get does a linear search over All, and TryParseColor turns a definition's hex
 * color into channels from 0 to 1.
 */
using System.Collections.Generic;
using System.Globalization;

namespace RuneStones.Core
{
    /// <summary>Описание одного вида камня.</summary>
    public sealed class RuneDef
    {
        public RuneKind Kind;
        /// <summary>
        /// These fields are assigned only through Make; the null-forgiving initializers only
        /// silence nullable warnings until then.
        /// </summary>
        public string Key = null!;
        public string Prefab = null!;
        public string NameToken = null!;
        public string DescriptionToken = null!;
        public string NameRu = null!;
        public string NameEn = null!;
        public string DescriptionRu = null!;
        public string DescriptionEn = null!;
        public string ColorHex = null!;
        public string DefaultStation = null!;
        public string DefaultRecipe = null!;
        public bool HasRadius;
        public float DefaultRadius;
        public float MinRadius;
        public float MaxRadius;
    }

    /// <summary>
    /// Все шесть камней с настройками по умолчанию.
    /// </summary>
    public static class RuneCatalog
    {
        /// <summary>
        /// Prefab names of the crafting stations, used as the default Station values below.
        /// </summary>
        public const string Workbench = "piece_workbench";
        public const string Stonecutter = "piece_stonecutter";

        /// <summary>
        /// In each entry, the three radius numbers are the default, the minimum and the maximum, in
        /// that order. Settings uses them as the default value and the accepted range of the Radius
        /// entry.
        /// </summary>
        public static readonly IReadOnlyList<RuneDef> All = new List<RuneDef>
        {
            Make(RuneKind.Repair, "Repair", "FF9A2E", Stonecutter, "Stone:30, Iron:10, ElderBark:20, SurtlingCore:5", 20f, 1f, 60f,
                "Рунный камень: Починка", "Runestone: Repair",
                "Постройки и корабли рядом с камнем понемногу чинятся сами.",
                "Buildings and ships near the stone slowly mend themselves."),
            Make(RuneKind.Calm, "Calm", "2E9BFF", Stonecutter, "Stone:30, Chitin:20, SerpentScale:5, Silver:5", 30f, 5f, 100f,
                "Рунный камень: Штиль", "Runestone: Calm",
                "Волны рядом с камнем не качают корабли и пловцов при любом ветре.",
                "Waves near the stone do not rock ships and swimmers in any wind."),
            Make(RuneKind.Hearth, "Hearth", "FF3B1F", Workbench, "Stone:20, SurtlingCore:5, Coal:20, Resin:10", 10f, 1f, 30f,
                "Рунный камень: Очаг", "Runestone: Hearth",
                "Греет как костёр: рядом можно согреться, обсохнуть и отдохнуть.",
                "Warms like a campfire: get warm, dry and rested nearby."),
            Make(RuneKind.Clarity, "Clarity", "BFF6FF", Stonecutter, "BlackMarble:30, Wisp:30, Eitr:10, YggdrasilWood:20", 20f, 1f, 40f,
                "Рунный камень: Ясность", "Runestone: Clarity",
                "Рассеивает туман Туманных земель вокруг камня.",
                "Disperses the mist of the Mistlands around the stone."),
            Make(RuneKind.Comfort, "Comfort", "5CFF7A", Workbench, "Stone:20, FineWood:20, AmberPearl:5, Ruby:2", 0f, 0f, 0f,
                "Рунный камень: Покой", "Runestone: Comfort",
                "Прибавляет комфорт отдыхающим под крышей рядом с камнем.",
                "Adds comfort to those resting under a roof near the stone."),
            Make(RuneKind.Ward, "Ward", "B04DFF", Stonecutter, "Stone:40, BlackMetal:20, Needle:20, Crystal:10", 30f, 1f, 100f,
                "Рунный камень: Оберег", "Runestone: Ward",
                "Рядом с камнем монстры не появляются.",
                "Monsters do not spawn near the stone."),
        };

        /// <summary>
        /// Casts the kind to int and delegates, so both overloads share one search.
        /// </summary>
        public static RuneDef? Get(RuneKind kind)
        {
            return Get((int)kind);
        }

        /// <summary>
        /// This overload takes an int, so a serialized kind field can be matched without a cast. An
        /// unknown value returns null, and RuneStone treats that as a stone that does nothing.
        /// </summary>
        public static RuneDef? Get(int kind)
        {
            for (int i = 0; i < All.Count; i++)
            {
                if ((int)All[i].Kind == kind)
                {
                    return All[i];
                }
            }
            return null;
        }

        /// <summary>Разбирает цвет «RRGGBB» (можно с #) в доли от 0 до 1.</summary>
        public static bool TryParseColor(string? hex, out float r, out float g, out float b)
        {
            r = g = b = 0f;
            if (hex == null)
            {
                return false;
            }
            // After trimming spaces and any leading # characters, exactly six hex digits are
            // required. AllowHexSpecifier parses them without a 0x prefix.
            string digits = hex.Trim().TrimStart('#');
            if (digits.Length != 6 || !int.TryParse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int value))
            {
                return false;
            }
            // Example: "#102030" gives value 0x102030, so r is 16/255, g is 32/255 and b is
            // 48/255.
            r = ((value >> 16) & 255) / 255f;
            g = ((value >> 8) & 255) / 255f;
            b = (value & 255) / 255f;
            return true;
        }

        private static RuneDef Make(RuneKind kind, string key, string color, string station, string recipe,
            float radius, float minRadius, float maxRadius, string nameRu, string nameEn, string descRu, string descEn)
        {
            // The Key "Repair" becomes prefab "elralix_runestone_repair", with tokens
            // "$elralix_runestone_repair" and "$elralix_runestone_repair_desc".
            string id = key.ToLowerInvariant();
            // HasRadius is derived from maxRadius. Passing zero for all three radius values, as
            // Comfort does, therefore marks a kind with no Radius setting at all.
            return new RuneDef
            {
                Kind = kind,
                Key = key,
                Prefab = "elralix_runestone_" + id,
                NameToken = "$elralix_runestone_" + id,
                DescriptionToken = "$elralix_runestone_" + id + "_desc",
                NameRu = nameRu,
                NameEn = nameEn,
                DescriptionRu = descRu,
                DescriptionEn = descEn,
                ColorHex = color,
                DefaultStation = station,
                DefaultRecipe = recipe,
                HasRadius = maxRadius > 0f,
                DefaultRadius = radius,
                MinRadius = minRadius,
                MaxRadius = maxRadius,
            };
        }
    }
}
