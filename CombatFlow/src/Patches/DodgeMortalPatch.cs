using System;
using CombatFlow.Core;
using HarmonyLib;
using UnityEngine;

namespace CombatFlow.Patches
{
    // Dodge: OnDodgeMortal is the roll's animation event that ends its invincibility. Local player
    // only; with Cancel after invincibility on, the roll is cancelled there, and TickRecovery then
    // ends the emote as for attacks.
    [HarmonyPatch(typeof(Player), nameof(Player.OnDodgeMortal))]
    internal static class DodgeMortalPatch
    {
        private static readonly int TagDodge = Animator.StringToHash("dodge");
        private static bool _reported;

        private static void Postfix(Player __instance)
        {
            try
            {
                if (__instance != Player.m_localPlayer) return;
                var s = Plugin.Current;
                if (!CancelPolicy.ShouldCancelDodge(s).Cancel) return;
                Canceller.Cancel(__instance, s.Emote, TagDodge, "dodge");
            }
            catch (Exception e)
            {
                // Only the first error is logged.
                if (!_reported)
                {
                    _reported = true;
                    ReviewLog.Log?.LogError($"{nameof(DodgeMortalPatch)}: {e}");
                }
            }
        }
    }
}
