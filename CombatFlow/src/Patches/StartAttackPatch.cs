using System;
using CombatFlow.Core;
using HarmonyLib;

namespace CombatFlow.Patches
{
    // Attack start: the relaunch block may refuse it; for the local player a started attack goes
    // to AttackTracker, and a start that failed after clearing the current attack to
    // AttackClearLog. Every start also gets a lab line, even with Enabled off.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack))]
    internal static class StartAttackPatch
    {
        private static bool _reported;

        /// <summary>
        /// A refused start skips the game's StartAttack and returns false. The state carries
        /// whether the player was in an attack before the call, and whether the block refused it.
        /// </summary>
        private static bool Prefix(Humanoid __instance, ref bool __result, out (bool InAttack, bool Refused) __state)
        {
            __state = (__instance.InAttack(), false);
            try
            {
                if (!Canceller.RefuseStartAttack(__instance)) return true;
                __state.Refused = true;
                __result = false;
                return false;
            }
            catch (Exception e)
            {
                Report(e);
                return true;
            }
        }

        private static void Postfix(Humanoid __instance, bool secondaryAttack, bool __result, (bool InAttack, bool Refused) __state)
        {
            try
            {
                if (__instance != Player.m_localPlayer) return;
                var p = Player.m_localPlayer;
                if (ComboLab.On)
                {
                    var inAttack = ComboLab.InAttackNoCache(p, out var cached);
                    ComboLab.Write("attack", ("secondary", LabLine.Bit(secondaryAttack)), ("ok", LabLine.Bit(__result)),
                        ("refused", LabLine.Bit(__state.Refused)), ("anim", ComboLab.Anim(p.m_currentAttack)),
                        ("inAttack", LabLine.Bit(inAttack)), ("cached", LabLine.Bit(cached)));
                }
                // With Enabled off, no start reaches AttackTracker.
                if (__result && Plugin.Current.Enabled) AttackTracker.OnAttackStarted(p);
                else if (!__result && !__state.Refused && p.m_currentAttack == null && ReviewLog.On)
                    AttackClearLog.OnStartFailed(p, secondaryAttack, __state.InAttack);
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        private static void Report(Exception e)
        {
            // Only the first error is logged.
            if (_reported) return;
            _reported = true;
            ReviewLog.Log?.LogError($"{nameof(StartAttackPatch)}: {e}");
        }
    }
}
