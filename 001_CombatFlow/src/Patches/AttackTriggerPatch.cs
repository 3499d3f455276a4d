using System;
using HarmonyLib;

namespace CombatFlow.Patches
{
    // Primary hit: OnAttackTrigger is the attack animation's event that damages. Local player only;
    // hands the hit over to AttackTracker.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.OnAttackTrigger))]
    internal static class AttackTriggerPatch
    {
        private static bool _reported;

        /// <summary>
        /// This postfix runs after the game's own OnAttackTrigger.
        /// </summary>
        private static void Postfix(Humanoid __instance)
        {
            try
            {
                // Triggers from other humanoids are ignored.
                if (__instance != Player.m_localPlayer) return;
                if (__instance.m_currentAttack is null) return;
                var s = Plugin.Current;
                // With Enabled off, no hit reaches AttackTracker.
                if (!s.Enabled) return;
                AttackTracker.OnDamageEvent(Player.m_localPlayer, s);
            }
            catch (Exception e)
            {
                // Only the first error is logged.
                if (!_reported)
                {
                    _reported = true;
                    ReviewLog.Log?.LogError($"{nameof(AttackTriggerPatch)}: {e}");
                }
            }
        }
    }
}
