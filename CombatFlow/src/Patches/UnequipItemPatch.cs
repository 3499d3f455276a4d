/*
 * Reports an unequip that ended the local player's attack: the prefix keeps the attack held before
 * the game's UnequipItem runs, and the postfix logs only when one was held and none is left.
 */
using System;
using HarmonyLib;

namespace CombatFlow.Patches
{
    // Unequip: when it cleared the local player's current attack, AttackClearLog writes the
    // attack_cleared line.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UnequipItem))]
    internal static class UnequipItemPatch
    {
        private static bool _reported;

        /// <summary>
        /// Taken before the call, since UnequipItem may set m_currentAttack to null.
        /// </summary>
        private static void Prefix(Humanoid __instance, out Attack __state) => __state = __instance.m_currentAttack;

        private static void Postfix(Humanoid __instance, ItemDrop.ItemData item, Attack __state)
        {
            try
            {
                // An unequip with no attack before, or with an attack still current after, writes
                // nothing.
                if (__instance != Player.m_localPlayer || __state is null || __instance.m_currentAttack != null) return;
                if (ReviewLog.On) AttackClearLog.OnUnequip(item);
            }
            catch (Exception e)
            {
                // Only the first error is logged.
                if (!_reported)
                {
                    _reported = true;
                    ReviewLog.Log?.LogError($"{nameof(UnequipItemPatch)}: {e}");
                }
            }
        }
    }
}
