using System;
using CombatFlow.Core;
using HarmonyLib;
using UnityEngine;

namespace CombatFlow.Patches
{
    // Auto perfect parry, on the local player's damage path as one hit: Damage decides, IsBlocking
    // answers true for a forced hit so the game's own block code runs, and BlockAttack tells how
    // it went. One parry line per hit.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.Damage))]
    internal static class AutoParryPatch
    {
        /// <summary>
        /// Decide's answer for the hit in progress; null outside a hit of the local player.
        /// </summary>
        internal static string Reason;
        internal static string Outcome;
        private static bool _reported;

        private static void Prefix(Humanoid __instance, HitData hit)
        {
            try
            {
                Reason = null;
                Outcome = null;
                if (__instance != Player.m_localPlayer) return;
                var p = Player.m_localPlayer;
                var s = Plugin.Current;
                Reason = AutoParry.Decide(s.Enabled, s.AutoParry, true, hit.m_blockable,
                    AutoParry.FromFront(Vector3.Dot(hit.m_dir, p.transform.forward)), p.GetCurrentBlocker() != null,
                    p.InDodge(), p.InPlaceMode(), p.IsEncumbered(), p.InMinorAction(), p.IsStaggering());
                // A block timer of PerfectBlockTimer makes the game count the block as timed.
                if (Reason == AutoParry.Force) p.m_blockTimer = AutoParry.PerfectBlockTimer;
            }
            catch (Exception e) { Report(e); }
        }

        private static void Postfix()
        {
            try
            {
                if (Reason != null && ReviewLog.On) ReviewLog.Write("parry", ("reason", Reason), ("outcome", Outcome ?? "-"));
            }
            catch (Exception e) { Report(e); }
            finally { Reason = null; }
        }

        internal static void Report(Exception e)
        {
            // Only the first error is logged.
            if (_reported) return;
            _reported = true;
            ReviewLog.Log?.LogError($"{nameof(AutoParryPatch)}: {e}");
        }
    }

    // The blocking answer: forced for the hit in progress while the forced-block gates hold. The
    // local player's answer goes to the lab.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.IsBlocking))]
    internal static class IsBlockingPatch
    {
        private static void Postfix(Humanoid __instance, ref bool __result)
        {
            try
            {
                if (__instance != Player.m_localPlayer) return;
                var p = Player.m_localPlayer;
                if (AutoParryPatch.Reason == AutoParry.Force && AutoParry.ForcedBlocking(p.InDodge(), p.InPlaceMode(),
                        p.IsEncumbered(), p.InMinorAction(), p.IsStaggering()))
                    __result = true;
                if (ComboLab.On) ComboLab.OnBlocking(__result);
            }
            catch (Exception e) { AutoParryPatch.Report(e); }
        }
    }

    // What the block turned out to be, for the parry line.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.BlockAttack))]
    internal static class BlockAttackPatch
    {
        private static void Postfix(Humanoid __instance, Character attacker, bool __result)
        {
            try
            {
                if (AutoParryPatch.Reason == null || !__result) return;
                var blocker = __instance.GetCurrentBlocker();
                // A guard break leaves the player staggering. The timed-block bonus stands only for
                // a block raised within the game's timed window.
                var timed = __instance.m_blockTimer >= 0f && __instance.m_blockTimer < AutoParry.TimedBlockWindow;
                AutoParryPatch.Outcome = AutoParry.Outcome(blocker != null && timed ? blocker.m_shared.m_timedBlockBonus : 1f,
                    __instance.IsStaggering(), attacker != null);
            }
            catch (Exception e) { AutoParryPatch.Report(e); }
        }
    }
}
