/*
 * A component on each placed rune stone. In Awake it looks up the stone's kind in the catalog.
 * Only if that succeeds and the network view is valid does the stone mark itself live, join a
 * static list of live stones, register with the Calm or Ward field, start a once-per-second repair
 * timer (Repair stones only) and apply the current settings. Apply pushes settings into child
 * objects or into the game's set of comfort pieces. ApplyAll reapplies every live stone and
 * rebuilds both fields after settings change. OnDestroy undoes what a live stone registered.
 */
using System.Collections.Generic;
using HarmonyLib;
using RuneStones.Core;
using UnityEngine;

namespace RuneStones
{
    /// <summary>
    /// Рунный камень. Живой камень (с ZDO и известным видом) записывается в поля Штиля и Оберега,
    /// применяет настройки к своим дочерним объектам, а камень Починки у хозяина ZDO
    /// раз в секунду отсчитывает шаг и просит хозяев повреждённых частей рядом их подлечить.
    /// </summary>
    public sealed class RuneStone : MonoBehaviour, Hoverable
    {
        /// <summary>Дочерний объект с SphereCollider области действия камня Очага.</summary>
        public const string AreaChild = "RuneArea";

        public const string DemisterChild = "RuneDemister";

        /// <summary>
        /// Holds every live stone, so ApplyAll can reapply settings to all of them. OnDestroy
        /// removes entries, and destroyed objects are pruned before use.
        /// </summary>
        private static readonly List<RuneStone> s_instances = new List<RuneStone>();

        /// <summary>
        /// Scratch lists shared by the ticks of all Repair stones. s_candidates and
        /// s_candidatePieces are filled in step, so a candidate's Id is its index into
        /// s_candidatePieces.
        /// </summary>
        private static readonly List<RepairCandidate> s_candidates = new List<RepairCandidate>();
        private static readonly List<WearNTear> s_candidatePieces = new List<WearNTear>();
        private static readonly List<int> s_picked = new List<int>();
        /// <summary>
        /// Gives direct access to the game's private static set of comfort pieces, so a Comfort
        /// stone can add itself to it or remove itself from it.
        /// </summary>
        private static readonly AccessTools.FieldRef<HashSet<Piece>> s_comfortPieces =
            AccessTools.StaticFieldRefAccess<HashSet<Piece>>(AccessTools.Field(typeof(Piece), "s_allComfortPieces"));

        /// <summary>
        /// The kind as an int, matched against RuneCatalog by value. Awake reads it, so it must
        /// hold the kind before the component wakes.
        /// </summary>
        public int m_kind;

        private ZNetView? m_nview;
        private Piece? m_piece;
        private RuneDef? m_rune;
        private float m_repairElapsed;
        /// <summary>
        /// True only after Awake passed its checks. OnDestroy and the hover text use it to skip
        /// stones that never registered.
        /// </summary>
        private bool m_live;

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            m_piece = GetComponent<Piece>();
            m_rune = RuneCatalog.Get(m_kind);

            if (m_rune == null || m_nview == null || !m_nview.IsValid())
            {
                return; // неизвестный вид или камень без ZDO: камень не действует
            }
            m_live = true;
            s_instances.Add(this);
            if (m_rune.Kind == RuneKind.Calm)
            {
                CalmField.Register(this);
            }
            if (m_rune.Kind == RuneKind.Ward)
            {
                WardField.Register(this);
            }
            if (m_rune.Kind == RuneKind.Repair)
            {
                // The random first delay of one to two seconds spreads the ticks of many stones.
                // After that the tick runs every second and counts the seconds itself.
                InvokeRepeating(nameof(RepairTick), Random.Range(1f, 2f), 1f);
            }
            Apply();
        }

        private void OnDestroy()
        {
            if (!m_live)
            {
                return; // неживой камень нигде не регистрировался
            }
            s_instances.Remove(this);
            if (m_rune.Kind == RuneKind.Calm)
            {
                CalmField.Unregister(this);
            }
            if (m_rune.Kind == RuneKind.Ward)
            {
                WardField.Unregister(this);
            }
            if (m_rune.Kind == RuneKind.Comfort && m_piece != null)
            {
                s_comfortPieces().Remove(m_piece);
            }
        }

        public static void ApplyAll()
        {
            // Unity's overloaded == makes destroyed stones compare equal to null, so they are
            // dropped before Apply is called on them.
            s_instances.RemoveAll(s => s == null);
            foreach (RuneStone stone in s_instances)
            {
                stone.Apply();
            }
            CalmField.Rebuild();
            WardField.Rebuild();
        }

        private void Apply()
        {
            bool enabled = Settings.Enabled(m_rune.Kind);
            float radius = Settings.Radius(m_rune.Kind);
            Prefabs.ApplyGlow(gameObject, m_rune.Kind);
            switch (m_rune.Kind)
            {
                case RuneKind.Hearth:
                    Transform area = transform.Find(AreaChild);
                    if (area != null)
                    {
                        SphereCollider trigger = area.GetComponent<SphereCollider>();
                        if (trigger != null)
                        {
                            trigger.radius = radius;
                        }
                        // выключенный дочерний объект снимает действие камня
                        area.gameObject.SetActive(enabled);
                    }
                    break;
                case RuneKind.Clarity:
                    Transform demister = transform.Find(DemisterChild);
                    if (demister != null)
                    {
                        ParticleSystemForceField force = demister.GetComponent<ParticleSystemForceField>();
                        if (force != null)
                        {
                            force.endRange = radius;
                        }
                        demister.gameObject.SetActive(enabled);
                    }
                    break;
                case RuneKind.Comfort:
                    if (m_piece != null)
                    {
                        // A disabled stone or a zero bonus takes the piece out of the comfort set,
                        // so the game stops counting it. A positive bonus adds the piece; adding
                        // it again has no effect because the collection is a set.
                        m_piece.m_comfort = enabled ? Settings.ComfortBonus.Value : 0;
                        if (m_piece.m_comfort > 0)
                        {
                            s_comfortPieces().Add(m_piece);
                        }
                        else
                        {
                            s_comfortPieces().Remove(m_piece);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Шаг починки, только у хозяина ZDO камня.
        /// </summary>
        private void RepairTick()
        {
            // Disabling the stone or losing ownership resets the counter, so counting starts again
            // from zero when ticks resume.
            if (!Settings.Enabled(RuneKind.Repair) || m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner())
            {
                m_repairElapsed = 0f;
                return;
            }
            // Each tick adds one whole second, because the tick runs once a second. With interval
            // 10 the heal is sent on the tenth tick; with interval 2.5 it is sent on the third.
            m_repairElapsed++;
            if (!RepairPicker.IsDue(m_repairElapsed, Settings.RepairInterval.Value))
            {
                return;
            }
            m_repairElapsed = 0f;

            float fraction = RepairMath.Fraction(Settings.RepairHealPercent.Value);
            if (!(fraction > 0f))
            {
                return;
            }
            float radius = Settings.Radius(RuneKind.Repair);
            float limit = radius * radius;
            Vector3 stone = transform.position;

            s_candidates.Clear();
            s_candidatePieces.Clear();
            foreach (WearNTear piece in WearNTear.GetAllInstances())
            {
                // A cheap check of squared distance against the squared radius skips far pieces.
                // Example: radius 20 gives limit 400, so a piece 21 m away (441) is skipped.
                if (piece == null || (piece.transform.position - stone).sqrMagnitude > limit)
                {
                    continue;
                }
                float health = piece.GetHealthPercentage();
                if (health >= 1f || health <= 0f)
                {
                    continue; // целая или уже разрушенная часть
                }
                s_candidates.Add(new RepairCandidate(s_candidatePieces.Count, health, Mathf.Sqrt((piece.transform.position - stone).sqrMagnitude)));
                s_candidatePieces.Add(piece);
            }
            if (s_candidates.Count == 0)
            {
                return;
            }

            RepairPicker.Pick(s_candidates, radius, Settings.RepairMaxPieces.Value, s_picked);
            for (int i = 0; i < s_picked.Count; i++)
            {
                // Each picked piece gets its own request to its owner. The owner applies the
                // fraction, capped by its own HealPercent setting.
                RepairRpc.Send(s_candidatePieces[s_picked[i]], fraction);
            }
            s_candidatePieces.Clear();
        }

        public string GetHoverText()
        {
            if (m_rune == null)
            {
                return "";
            }
            string name = Localization.instance.Localize(m_rune.NameToken);
            if (m_live && !Settings.Enabled(m_rune.Kind))
            {
                name += "\n<color=#A0A0A0>" + Localization.instance.Localize("$elralix_runestone_off") + "</color>";
            }
            return name;
        }

        public string GetHoverName()
        {
            return m_rune != null ? Localization.instance.Localize(m_rune.NameToken) : "";
        }

        public float GetHoverOffset()
        {
            return 0f;
        }
    }
}
