/*
 * Builds one hammer piece per catalog rune by cloning the guard stone prefab. Shape strips the
 * ward area, comfort and inherited effect zones, then adds a heat zone or fog demister where the
 * rune needs one, plus a RuneStone component. Create runs once, after vanilla prefabs exist, and
 * stores each accepted prefab by rune kind. ApplySettings pushes enabled state, station, recipe,
 * radius and comfort onto those prefabs, and Plugin reruns it when settings change. Paint
 * recolours lights, particles and glowing materials and records their base values, which ApplyGlow
 * later scales by the glow intensity setting.
 */
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using RuneStones.Core;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace RuneStones
{
    /// <summary>
    /// Постройки рун на основе штатного камня-оберега guard_stone: та же модель,
    /// увеличенная, со своим цветом свечения и подписью.
    /// </summary>
    internal static class Prefabs
    {
        private const string BasePrefab = "guard_stone";
        private const string DemisterSource = "dverger_demister";
        /// <summary>
        /// Path of the child inside the demister source prefab whose force field and Demister
        /// components are copied.
        /// </summary>
        private const string DemisterSourcePath = "_enabled/Particle System Force Field";

        /// <summary>
        /// Base values recorded by Paint for one rune. The arrays follow the order in which
        /// GetComponentsInChildren returned the prefab's lights and particle systems.
        /// </summary>
        private sealed class GlowBase
        {
            public Color Color;
            public readonly List<Material> RuneMaterials = new List<Material>();
            public float[] LightIntensity = System.Array.Empty<float>();
            public float[] ParticleAlpha = System.Array.Empty<float>();
        }

        /// <summary>
        /// Only pieces that Jotunn accepted are stored here, so ApplySettings never touches runes
        /// whose creation failed.
        /// </summary>
        private static readonly Dictionary<RuneKind, GameObject> s_prefabs =
            new Dictionary<RuneKind, GameObject>();
        /// <summary>
        /// Filled only when Paint completes. Runes without a graphics device, with an unparseable
        /// colour or with a failed paint have no entry, and ApplyGlow leaves them alone.
        /// </summary>
        private static readonly Dictionary<RuneKind, GlowBase> s_glow =
            new Dictionary<RuneKind, GlowBase>();

        private static bool s_created;

        /// <summary>Во сколько раз модель руны больше основы.</summary>
        private const float ModelScale = 1.5f;

        /// <summary>Множитель цвета эмиссии светящихся материалов.</summary>
        private const float EmissionBoost = 2f;

        private static bool Headless => SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null;

        public static int Count => s_prefabs.Count;

        public static void Create()
        {
            if (s_created)
            {
                return;
            }
            // Set before building, so later invocations return at once even if some runes failed.
            s_created = true;

            var built = new List<string>();
            foreach (RuneDef rune in RuneCatalog.All)
            {
                try
                {
                    // Jotunn clones the base prefab under the rune's prefab name. The name and
                    // description are tokens resolved through the translations Plugin adds.
                    CustomPiece piece = new CustomPiece(rune.Prefab, BasePrefab, new PieceConfig
                    {
                        Name = rune.NameToken,
                        Description = rune.DescriptionToken,
                        PieceTable = "Hammer",
                        Category = "Misc"
                    });
                    GameObject prefab = piece.PiecePrefab;
                    // A missing base leaves PiecePrefab null. That rune is skipped and the
                    // remaining runes are still attempted.
                    if (prefab == null)
                    {
                        Plugin.Log.LogError("Рунные камни: основа guard_stone не найдена, «" + rune.NameRu + "» не создан.");
                        continue;
                    }
                    Shape(prefab, rune);
                    // Shape runs before AddPiece, so the registered prefab already carries the
                    // rune's components and look.
                    if (!PieceManager.Instance.AddPiece(piece))
                    {
                        Plugin.Log.LogError("Рунные камни: Jotunn не принял постройку " + rune.Prefab + ".");
                        continue;
                    }
                    s_prefabs[rune.Kind] = prefab;
                    built.Add(rune.Prefab);
                }
                catch (Exception e)
                {
                    // One rune's exception is logged and does not stop the loop. That rune is
                    // never stored in s_prefabs.
                    Plugin.Log.LogError("Рунные камни: «" + rune.NameRu + "» (" + rune.Prefab + ") не создан: " + e);
                }
            }
            // Applied right after creation, so the pieces start with the configured recipes,
            // stations and radii instead of the base stone's.
            ApplySettings(log: true);
            Plugin.Log.LogInfo(
                "Рунные камни: зарегистрировано построек " + built.Count + " из " +
                RuneCatalog.All.Count + ": " + string.Join(", ", built) + ".");
        }

        /// <summary>
        /// Применяет настройки к префабам рун: доступность, станок, рецепт,
        /// радиус и комфорт, затем яркость свечения.
        /// </summary>
        public static void ApplySettings(bool log)
        {
            foreach (KeyValuePair<RuneKind, GameObject> kv in s_prefabs)
            {
                RuneDef rune = RuneCatalog.Get(kv.Key);
                RuneSettings settings = Settings.Of(kv.Key);
                GameObject prefab = kv.Value;

                // A prefab without a Piece is skipped entirely, including its glow.
                var piece = prefab.GetComponent<Piece>();
                if (piece == null)
                {
                    continue;
                }
                piece.m_enabled = settings.Enabled.Value;
                piece.m_craftingStation = FindStation(rune, settings.Station.Value);
                piece.m_resources = BuildRequirements(rune, settings.Recipe.Value, log);
                float radius = Settings.Radius(kv.Key);
                switch (kv.Key)
                {
                    case RuneKind.Hearth:
                        // The Hearth radius goes onto the trigger sphere that AddArea created with
                        // radius 1. If that child is missing, the radius is ignored.
                        SphereCollider hearth =
                            prefab.transform.Find(RuneStone.AreaChild)?.GetComponent<SphereCollider>();
                        if (hearth != null)
                        {
                            hearth.radius = radius;
                        }
                        break;
                    case RuneKind.Clarity:
                        // The Clarity radius becomes the end range of the copied force field. The
                        // child is absent when AddDemister could not find its source.
                        ParticleSystemForceField field =
                            prefab.transform.Find(RuneStone.DemisterChild)?.GetComponent<ParticleSystemForceField>();
                        if (field != null)
                        {
                            field.endRange = radius;
                        }
                        break;
                    case RuneKind.Comfort:
                        // A disabled Comfort rune gets 0, so the bonus setting only counts while
                        // the rune is enabled.
                        piece.m_comfort = settings.Enabled.Value ? Settings.ComfortBonus.Value : 0;
                        break;
                }
                ApplyGlow(prefab, kv.Key);
            }
        }

        /// <summary>
        /// Масштабирует яркость света, прозрачность частиц и эмиссию материалов
        /// по настройке GlowIntensity от значений, снятых при покраске.
        /// </summary>
        public static void ApplyGlow(GameObject root, RuneKind kind)
        {
            // There is no record when Paint did not finish, so nothing is rescaled.
            if (root == null || !s_glow.TryGetValue(kind, out GlowBase glow))
            {
                return;
            }
            float scale = Settings.GlowIntensity.Value;
            Light[] lights = root.GetComponentsInChildren<Light>(true);
            // Lights are matched to recorded intensities by index, so root's lights must come in
            // the same order as the painted prefab's. The loop stops at the shorter of the two
            // lengths.
            for (int i = 0; i < lights.Length && i < glow.LightIntensity.Length; i++)
            {
                lights[i].intensity = GlowMath.Scale(glow.LightIntensity[i], scale);
            }
            ParticleSystem[] systems = root.GetComponentsInChildren<ParticleSystem>(true);
            for (int i = 0; i < systems.Length && i < glow.ParticleAlpha.Length; i++)
            {
                ParticleSystem.MainModule main = systems[i].main;
                // RGB comes from the rune tint each time, and only alpha is scaled from the
                // recorded value.
                main.startColor = new Color(
                    glow.Color.r, glow.Color.g, glow.Color.b,
                    GlowMath.Scale(glow.ParticleAlpha[i], scale));
            }
            foreach (Material m in glow.RuneMaterials)
            {
                if (m != null)
                {
                    // Emission is recomputed from the tint, not from the material's current
                    // colour, so repeated calls do not compound.
                    m.SetColor("_EmissionColor", glow.Color * GlowMath.Scale(EmissionBoost, scale));
                }
            }
        }

        private static void Shape(GameObject prefab, RuneDef rune)
        {
            // Руна не защищает территорию: зона оберега и её маркеры убираются.
            var originalArea = prefab.GetComponent<PrivateArea>();
            if (originalArea != null)
            {
                // DestroyImmediate removes the component at once, so the later lookups and the
                // registered prefab no longer see it. A plain Destroy would wait until the end of
                // the frame.
                Object.DestroyImmediate(originalArea);
            }
            DestroyChild(prefab, "AreaMarker");
            DestroyChild(prefab, "GuidePoint");

            var piece = prefab.GetComponent<Piece>();
            piece.m_name = rune.NameToken;
            piece.m_description = rune.DescriptionToken;
            piece.m_category = Piece.PieceCategory.Misc;
            piece.m_primaryTarget = false;
            piece.m_randomTarget = true;
            // Comfort is zeroed for every rune here; ApplySettings sets it again for the Comfort
            // rune.
            piece.m_comfort = 0;
            piece.m_comfortGroup = Piece.ComfortGroup.None;
            piece.m_comfortObject = null;
            DestroyChild(prefab, "PlayerBase");

            // This loop runs before the rune's own zone is added, so the new Heat area is not
            // caught by the removal.
            foreach (EffectArea area in prefab.GetComponentsInChildren<EffectArea>(true))
            {
                Plugin.Log.LogWarning(
                    "Рунные камни: у основы guard_stone найдена ещё одна зона EffectArea " +
                    "(" + area.name + ", " + area.m_type + ") — убрана с «" + rune.NameRu + "».");
                Object.DestroyImmediate(area);
            }
            if (rune.Kind == RuneKind.Hearth)
            {
                AddArea(prefab, EffectArea.Type.Heat);
            }
            if (rune.Kind == RuneKind.Clarity)
            {
                AddDemister(prefab);
            }
            prefab.AddComponent<RuneStone>().m_kind = (int)rune.Kind;

            Transform model = prefab.transform.Find("new");
            if (model != null)
            {
                // Scaled by 1.5 from whatever scale the base model already has. Other children
                // keep their own scale.
                model.localScale = model.localScale * ModelScale;
            }
            Transform way = prefab.transform.Find("WayEffect");
            if (way != null)
            {
                way.localScale = way.localScale * ModelScale;
                // Forced active whatever its state on the base prefab.
                way.gameObject.SetActive(true);
            }

            // Painting and icon rendering need a graphics device. Without one the prefab keeps the
            // base look and records no glow.
            if (!Headless)
            {
                // A paint failure only loses the colours, icon and glow record; the piece is still
                // registered.
                try
                {
                    Paint(prefab, rune);
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning("Рунные камни: цвет «" + rune.NameRu + "» не применён: " + e.Message);
                }
            }
        }

        private static void AddArea(GameObject prefab, EffectArea.Type type)
        {
            var zone = new GameObject(RuneStone.AreaChild);
            zone.transform.SetParent(prefab.transform, false);
            zone.layer = LayerMask.NameToLayer("character_trigger");
            var collider = zone.AddComponent<SphereCollider>();
            collider.isTrigger = true;
            // ApplySettings later overwrites this radius with the configured Hearth radius.
            collider.radius = 1f;
            zone.AddComponent<EffectArea>().m_type = type;
        }

        /// <summary>
        /// Копирует штатный рассеиватель тумана из dverger_demister:
        /// ParticleSystemForceField вместе с компонентом Demister.
        /// </summary>
        private static void AddDemister(GameObject prefab)
        {
            GameObject source = PrefabManager.Instance.GetPrefab(DemisterSource);
            Transform field = source != null ? source.transform.Find(DemisterSourcePath) : null;
            // If the source prefab, the child or either component is missing, an error is logged
            // and Clarity gets no fog clearing.
            if (field == null || field.GetComponent<Demister>() == null ||
                field.GetComponent<ParticleSystemForceField>() == null)
            {
                Plugin.Log.LogError(
                    "Рунные камни: рассеиватель " + DemisterSource + "/" + DemisterSourcePath +
                    " не найден, «Ясность» не будет рассеивать туман.");
                return;
            }
            // Instantiating copies the whole child with its components. The name DemisterChild is
            // what ApplySettings looks up to set the range.
            GameObject demister = Object.Instantiate(field.gameObject, prefab.transform);
            demister.name = RuneStone.DemisterChild;
            // Placed one unit above the stone's origin, with no rotation relative to it.
            demister.transform.localPosition = new Vector3(0f, 1f, 0f);
            demister.transform.localRotation = Quaternion.identity;
            demister.SetActive(true);
        }

        /// <summary>
        /// Перекрашивает свет, частицы и светящиеся материалы в цвет руны,
        /// запоминает исходную яркость для ApplyGlow и рисует иконку постройки.
        /// </summary>
        private static void Paint(GameObject prefab, RuneDef rune)
        {
            // An unparseable colour leaves the prefab unpainted and stores no GlowBase, so
            // ApplyGlow does nothing for this rune.
            if (!RuneCatalog.TryParseColor(rune.ColorHex, out float r, out float g, out float b))
            {
                return;
            }
            var tint = new Color(r, g, b, 1f);
            var glow = new GlowBase { Color = tint };
            Light[] lights = prefab.GetComponentsInChildren<Light>(true);
            glow.LightIntensity = new float[lights.Length];
            for (int i = 0; i < lights.Length; i++)
            {
                lights[i].color = tint;
                // Range is raised to at least 6 and never lowered.
                lights[i].range = Mathf.Max(lights[i].range, 6f);
                glow.LightIntensity[i] = lights[i].intensity;
            }

            ParticleSystem[] systems = prefab.GetComponentsInChildren<ParticleSystem>(true);
            glow.ParticleAlpha = new float[systems.Length];
            for (int i = 0; i < systems.Length; i++)
            {
                ParticleSystem.MainModule main = systems[i].main;
                ParticleSystem.MinMaxGradient start = main.startColor;
                // Only single-colour mode has one alpha to keep. Any other mode falls back to
                // alpha 1 and is replaced by a plain colour.
                float alpha = start.mode == ParticleSystemGradientMode.Color ? start.color.a : 1f;
                main.startColor = new Color(r, g, b, alpha);
                glow.ParticleAlpha[i] = alpha;
            }

            foreach (var renderer in prefab.GetComponentsInChildren<MeshRenderer>(true))
            {
                // sharedMaterials returns a copy of the array, so replacements must be assigned
                // back. That happens below only when a material was actually replaced.
                Material[] materials = renderer.sharedMaterials;
                bool changed = false;
                for (int i = 0; i < materials.Length; i++)
                {
                    Material source = materials[i];
                    if (source == null ||
                        source.name.IndexOf("Glow", StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        continue;
                    }
                    // A new Material per rune leaves the base stone's shared material and the
                    // other runes' colours unchanged. The key suffix makes each copy's name
                    // distinct.
                    var painted = new Material(source) { name = source.name + "_" + rune.Key };
                    painted.EnableKeyword("_EMISSION");
                    painted.SetColor("_EmissionColor", tint * EmissionBoost);
                    if (painted.HasProperty("_Color"))
                    {
                        painted.SetColor("_Color", tint);
                    }
                    materials[i] = painted;
                    glow.RuneMaterials.Add(painted);
                    changed = true;
                }
                if (changed)
                {
                    renderer.sharedMaterials = materials;
                }
            }

            Piece piece = prefab.GetComponent<Piece>();
            // The icon is rendered from the prefab after recolouring, so it shows the rune's tint.
            // A null result keeps the base icon.
            Sprite icon = RenderManager.Instance.Render(new RenderManager.RenderRequest(prefab)
            {
                Rotation = RenderManager.IsometricRotation,
                ParticleSimulationTime = -1f
            });
            if (icon != null)
            {
                piece.m_icon = icon;
            }
            // Stored last, so a Paint that threw earlier leaves no glow entry.
            s_glow[rune.Kind] = glow;
        }

        private static void DestroyChild(GameObject prefab, string name)
        {
            // Transform.Find with a plain name checks only direct children; a missing child is
            // ignored.
            Transform child = prefab.transform.Find(name);
            if (child != null)
            {
                Object.DestroyImmediate(child.gameObject);
            }
        }

        private static CraftingStation FindStation(RuneDef rune, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                // A blank setting returns null and leaves the piece without a crafting station.
                return null;
            }
            CraftingStation station =
                PrefabManager.Cache.GetPrefab<CraftingStation>(name.Trim());
            if (station == null)
            {
                Plugin.Log.LogWarning(
                    "Рунные камни: станка " + name + " нет в игре — «" + rune.NameRu +
                    "» строится у " + rune.DefaultStation + ".");
                station = PrefabManager.Cache.GetPrefab<CraftingStation>(rune.DefaultStation);
            }
            return station;
        }

        private static Piece.Requirement[] BuildRequirements(RuneDef rune, string recipe, bool log)
        {
            var errors = new List<string>();
            List<Piece.Requirement> resolved = Resolve(RecipeParser.Parse(recipe, errors), errors);
            // If nothing resolves, for example when the recipe's only item does not exist, the
            // rune's default recipe is parsed instead and its problems join the same list.
            if (resolved.Count == 0)
            {
                errors.Add("взят рецепт по умолчанию");
                resolved = Resolve(RecipeParser.Parse(rune.DefaultRecipe, errors), errors);
            }
            // Errors are always collected but only logged when log is true.
            if (log)
            {
                foreach (string problem in errors)
                {
                    Plugin.Log.LogWarning("Рунные камни: рецепт «" + rune.NameRu + "» — " + problem + ".");
                }
            }
            return resolved.ToArray();
        }

        private static List<Piece.Requirement> Resolve(List<Cost> costs, List<string> errors)
        {
            var result = new List<Piece.Requirement>();
            foreach (Cost cost in costs)
            {
                // Items are looked up by prefab name in Jotunn's cache. Unknown items are reported
                // and dropped, and the rest of the recipe is kept.
                ItemDrop item = PrefabManager.Cache.GetPrefab<ItemDrop>(cost.Item);
                if (item == null)
                {
                    errors.Add("предмета " + cost.Item + " нет в игре");
                    continue;
                }
                result.Add(new Piece.Requirement
                {
                    m_resItem = item,
                    m_amount = cost.Amount,
                    m_recover = true
                });
            }
            return result;
        }
    }
}
