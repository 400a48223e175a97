/*
 * Binds every configuration entry through BepInEx and exposes the entries to the rest of the mod.
 * Bind must run before any lookup. For each catalog kind it creates Enabled, Station and Recipe
 * entries, plus Radius for kinds that have an area, all from the catalog defaults. It also creates
 * extra entries for Repair, Calm and Comfort. Every entry except GlowIntensity is tagged
 * admin-only. For a kind that was never bound, Enabled returns false and Radius returns 0, while
 * Of throws.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using RuneStones.Core;

namespace RuneStones
{
    /// <summary>Настройки одного камня. Радиуса нет у камня без области действия.</summary>
    internal sealed class RuneSettings
    {
        /// <summary>
        /// Radius stays null for kinds whose catalog entry has no radius; Settings.Radius turns
        /// that into 0.
        /// </summary>
        public ConfigEntry<bool> Enabled = null!;
        public ConfigEntry<string> Station = null!;
        public ConfigEntry<string> Recipe = null!;
        public ConfigEntry<float>? Radius;
    }

    internal static class Settings
    {
        private static readonly Dictionary<RuneKind, RuneSettings> s_runes = new Dictionary<RuneKind, RuneSettings>();

        /// <summary>
        /// These are assigned only in Bind, so code reading their Value needs Bind to have run
        /// first.
        /// </summary>
        public static ConfigEntry<float> RepairInterval = null!;
        public static ConfigEntry<float> RepairHealPercent = null!;
        public static ConfigEntry<int> RepairMaxPieces = null!;
        public static ConfigEntry<float> CalmEdgeWidth = null!;
        public static ConfigEntry<float> CalmStrength = null!;
        public static ConfigEntry<int> ComfortBonus = null!;
        public static ConfigEntry<float> CalmVisualRadius = null!;
        public static ConfigEntry<float> GlowIntensity = null!;

        public static void Bind(ConfigFile config)
        {
            // Bound without Admin(), so it is not marked admin-only and each client keeps its own
            // value.
            GlowIntensity = config.Bind("Visual", "GlowIntensity", GlowMath.Default, new ConfigDescription(
                "Яркость рунных камней на этом клиенте (настройка клиента, сервер её не задаёт): " +
                "множитель 0–1 к свету камня, свечению вырезанных рун и частицам. " +
                "1 — вид версии 0.1.0, 0 — камень не светится. Применяется сразу ко всем шести камням, " +
                "включая стоящие.",
                new AcceptableValueRange<float>(0f, 1f)));

            // Each catalog kind gets a config section named after its Key, such as Repair or Calm.
            foreach (RuneDef rune in RuneCatalog.All)
            {
                string section = rune.Key;
                RuneSettings settings = new RuneSettings
                {
                    Enabled = config.Bind(section, "Enabled", true, Admin(
                        $"«{rune.NameRu}»: можно строить, а стоящие камни действуют. " +
                        "false — камень убран из молота, стоящие камни остаются, но не действуют.")),
                    Station = config.Bind(section, "Station", rune.DefaultStation, Admin(
                        "Префаб станка, рядом с которым строится камень (piece_workbench, piece_stonecutter, forge…). Пусто — станок не нужен.")),
                    Recipe = config.Bind(section, "Recipe", rune.DefaultRecipe, Admin(
                        $"Стоимость: «Предмет:количество» через запятую, не больше {RecipeParser.MaxEntries} предметов " +
                        "(имена префабов предметов). При разборе камня материалы возвращаются. " +
                        "Нераспознанный рецепт заменяется рецептом по умолчанию.")),
                };
                if (rune.HasRadius)
                {
                    // The catalog's minimum and maximum radius become the accepted range of the
                    // entry, which BepInEx uses to clamp values outside it.
                    settings.Radius = config.Bind(section, "Radius", rune.DefaultRadius, Admin(
                        RadiusText(rune.Kind), new AcceptableValueRange<float>(rune.MinRadius, rune.MaxRadius)));
                }
                // Assigning through the indexer overwrites any earlier group, so calling Bind
                // again replaces the entries for each kind.
                s_runes[rune.Kind] = settings;

                switch (rune.Kind)
                {
                    case RuneKind.Repair:
                        // The lower bound reuses RepairPicker.MinInterval, so the configured range
                        // matches the one-second floor that IsDue enforces.
                        RepairInterval = config.Bind(section, "Interval", 10f, Admin(
                            "Шаг починки, с: раз во столько секунд каждая повреждённая постройка и корабль в радиусе " +
                            "получают HealPercent своей полной прочности.",
                            new AcceptableValueRange<float>(RepairPicker.MinInterval, 600f)));
                        // The same value caps remote heals, because the receiving owner recomputes
                        // the limit from its own copy. Example from the text: 2 percent every 10
                        // seconds means about 50 steps, roughly 500 seconds, to restore a piece
                        // near zero health.
                        RepairHealPercent = config.Bind(section, "HealPercent", RepairMath.DefaultHealPercent, Admin(
                            "Сколько процентов полной прочности часть получает за один шаг. " +
                            "2 при шаге 10 с — около 12 % в минуту, полностью разбитая часть восстанавливается за ~8 минут. " +
                            "100 — сразу до полной, как молотом. Это же значение — верхний предел для запросов починки от клиентов.",
                            new AcceptableValueRange<float>(RepairMath.MinHealPercent, RepairMath.MaxHealPercent)));
                        // The upper bound, RepairMath.MaxPiecesLimit, caps how many heal requests
                        // one stone can send per step.
                        RepairMaxPieces = config.Bind(section, "MaxPiecesPerTick", RepairMath.DefaultMaxPieces, Admin(
                            "Не больше скольких частей один камень чинит за шаг (ограничение сетевого трафика: одно сообщение на часть). " +
                            "Если повреждённых больше — самые повреждённые первыми, остальные ждут. " +
                            "Заменяет ключ PiecesPerTick версий 0.1.0–0.1.2 (он больше не читается).",
                            new AcceptableValueRange<int>(1, RepairMath.MaxPiecesLimit)));
                        break;

                    case RuneKind.Calm:
                        CalmEdgeWidth = config.Bind(section, "EdgeWidth", 10f, Admin(
                            "Ширина переходной полосы у границы радиуса, м: в ней волна плавно растёт от спокойной до обычной. " +
                            "Больше радиуса не бывает.",
                            new AcceptableValueRange<float>(0f, 100f)));
                        CalmStrength = config.Bind(section, "Strength", 1f, Admin(
                            "Доля высоты волны, которую камень убирает внутри радиуса: 1 — полный штиль, 0.5 — волна вдвое ниже, 0 — без действия.",
                            new AcceptableValueRange<float>(0f, 1f)));
                        CalmVisualRadius = config.Bind(section, "VisualRadius", 70f, Admin(
                            "Радиус видимого штиля, м: в нём гасятся и нарисованные волны (через глубины углов плиток воды, сетка 64 м — " +
                            "зона выходит крупнее и грубее, чем Radius; подробности в README). Меньше ~46 м камень в середине плитки " +
                            "ничего не изменит. 0 — нарисованная вода не меняется, спокойна только физика в Radius.",
                            new AcceptableValueRange<float>(0f, 200f)));
                        break;

                    case RuneKind.Comfort:
                        ComfortBonus = config.Bind(section, "Bonus", 2, Admin(
                            "Сколько комфорта даёт камень. Считается игрой: под крышей, в 10 м от игрока, несколько таких камней не складываются.",
                            new AcceptableValueRange<int>(0, 5)));
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the indexer directly, so it throws KeyNotFoundException for a kind that Bind did
        /// not register.
        /// </summary>
        public static RuneSettings Of(RuneKind kind)
        {
            return s_runes[kind];
        }

        /// <summary>
        /// A kind that was never bound counts as disabled, so stones asked before Bind stay inert.
        /// </summary>
        public static bool Enabled(RuneKind kind)
        {
            return s_runes.TryGetValue(kind, out RuneSettings settings) && settings.Enabled.Value;
        }

        public static float Radius(RuneKind kind)
        {
            // Returns 0 for kinds without a Radius entry, such as Comfort. WardField treats a
            // radius that is not positive as no area.
            return s_runes.TryGetValue(kind, out RuneSettings settings) && settings.Radius != null
                ? settings.Radius.Value
                : 0f;
        }

        private static string RadiusText(RuneKind kind)
        {
            // Kinds without a specific text fall to the generic label. Comfort never reaches this
            // method, because its catalog radius limits are zero and it gets no Radius entry.
            switch (kind)
            {
                case RuneKind.Repair:
                    return "Радиус, м: постройки и корабли ближе этого расстояния понемногу чинятся.";
                case RuneKind.Calm:
                    return "Радиус, м (по горизонтали): за ним волны обычные.";
                case RuneKind.Hearth:
                    return "Радиус тепла, м (у костра в игре 8 м).";
                case RuneKind.Clarity:
                    return "Радиус без тумана, м. Большой радиус тратит больше частиц тумана на клиенте.";
                case RuneKind.Ward:
                    return "Радиус, м (по горизонтали), в котором не появляются монстры биома и участники набегов. " +
                           "Обитателей локаций, гнёзда и призывы камень не останавливает; зоны базы у него нет.";
                default:
                    return "Радиус, м.";
            }
        }

        /// <summary>Описание параметра, который меняет только администратор сервера.</summary>
        private static ConfigDescription Admin(string text, AcceptableValueBase? range = null)
        {
            // Wraps the text and the optional range together with ConfigurationManagerAttributes
            // whose IsAdminOnly flag is set. A null range leaves the value unconstrained.
            return new ConfigDescription(text, range,
                new ConfigurationManagerAttributes { IsAdminOnly = true });
        }
    }
}
