using HarmonyLib;
using RuneStones.Core;
using UnityEngine;

namespace RuneStones
{
    /// <summary>
    /// Починка по сети. Камень шлёт хозяину ZDO части только долю полной прочности, а лечит хозяин у себя:
    /// он перепроверяет настройки и текущую прочность и рассылает всем изменение прочности.
    /// </summary>
    [HarmonyPatch(typeof(WearNTear), "Awake")]
    internal static class RepairRpc
    {
        /// <summary>
        /// Every peer registers this name on each piece, so the string must be identical on all
        /// clients and the server.
        /// </summary>
        public const string RpcName = "ElralixRuneStones_Heal";

        /// <summary>
        /// Send receives only the piece, so the private m_nview is read through this field
        /// reference.
        /// </summary>
        private static readonly AccessTools.FieldRef<WearNTear, ZNetView> s_nview =
            AccessTools.FieldRefAccess<WearNTear, ZNetView>("m_nview");

        /// <summary>
        /// Runs after WearNTear.Awake has set m_nview. A piece without a ZDO cannot receive routed
        /// RPCs, so no handler is registered.
        /// </summary>
        private static void Postfix(WearNTear __instance, ZNetView? ___m_nview)
        {
            ZNetView? nview = ___m_nview;
            if (nview == null || nview.GetZDO() == null)
            {
                return;
            }

            WearNTear piece = __instance;
            // The closure captures this piece and its view. The sender's id is ignored, and the
            // owner's own checks below decide everything.
            nview.Register<float>(RpcName, (_, fraction) => Heal(piece, nview, fraction));
        }

        /// <summary>
        /// Просит хозяина ZDO части вылечить её на долю полной прочности.
        /// </summary>
        public static void Send(WearNTear piece, float fraction)
        {
            ZNetView? nview = s_nview(piece);
            if (nview != null && nview.IsValid())
            {
                // The overload without a target routes the call to the owner of the piece's ZDO.
                nview.InvokeRPC(RpcName, fraction);
            }
        }

        private static void Heal(WearNTear? piece, ZNetView? nview, float fraction)
        {
            // Ownership can change while the call is in flight, so it is checked again on arrival.
            if (piece == null || nview == null || !nview.IsValid() || !nview.IsOwner())
            {
                return; // лечит только хозяин ZDO части
            }
            // This is the receiver's own setting, not the sender's.
            if (!Settings.Enabled(RuneKind.Repair))
            {
                return; // камень выключили — теперь чинит только молот
            }
            ZDO zdo = nview.GetZDO();
            // Full health comes from the piece's m_health. A ZDO with no stored health counts as
            // fully healed.
            float max = piece.m_health;
            float current = zdo.GetFloat(ZDOVars.s_health, max);
            // The requested fraction is capped by this peer's HealPercent. A request for 0.5 with
            // HealPercent 2 heals only 0.02 of max.
            float next = RepairMath.Heal(current, max, fraction, RepairMath.Fraction(Settings.RepairHealPercent.Value));
            // The negated comparison also catches NaN, and an unchanged value is neither written
            // nor broadcast.
            if (!(next > current))
            {
                return;
            }
            zdo.Set(ZDOVars.s_health, next);
            // The ZDO is written first, then every peer is told through the game's own
            // health-changed RPC.
            nview.InvokeRPC(ZNetView.Everybody, "RPC_HealthChanged", next);
        }
    }
}
