using System;
using CombatFlow.Core;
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
                var atk = __instance.m_currentAttack;
                if (atk is null) return;
                // The lab line comes before the Enabled check: lab lines are written even with
                // Enabled off.
                if (ComboLab.On)
                {
                    var mult = LabLine.SwingMultiplier(atk.m_damageMultiplier, atk.m_lastChainDamageMultiplier,
                        atk.m_currentAttackCainLevel, atk.m_attackChainLevels);
                    ComboLab.Write("hit", ("anim", ComboLab.Anim(atk)), ("lvl", atk.m_currentAttackCainLevel.ToString()),
                        ("mult", LabLine.Dp(mult, 2)));
                }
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
