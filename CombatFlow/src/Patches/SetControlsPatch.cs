using System;
using CombatFlow.Core;
using HarmonyLib;

namespace CombatFlow.Patches
{
    // Control input: SetControls hands the player the frame's buttons. Local player only; with
    // Swap attack buttons on and a sword drawn outside place mode, the primary and secondary
    // press-and-hold pairs are exchanged before the game reads them. The lab gets the input as
    // passed on.
    [HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
    internal static class SetControlsPatch
    {
        private static bool _reported;

        private static void Prefix(Player __instance, ref bool attack, ref bool attackHold,
            ref bool secondaryAttack, ref bool secondaryAttackHold, bool block, bool blockHold)
        {
            try
            {
                if (__instance != Player.m_localPlayer) return;
                var shared = __instance.GetCurrentWeapon()?.m_shared;
                var sword = shared?.m_attack != null && SwapButtons.IsSword(shared.m_secondaryAttack?.m_attackAnimation,
                    shared.m_attack.m_attackAnimation, shared.m_attack.m_attackChainLevels);
                var swapped = SwapButtons.ShouldSwap(SwapButtons.IsOn(Plugin.Current), sword, __instance.InPlaceMode());
                if (swapped)
                {
                    var inputs = new AttackInputs(attack, attackHold, secondaryAttack, secondaryAttackHold).Swapped();
                    attack = inputs.Attack;
                    attackHold = inputs.AttackHold;
                    secondaryAttack = inputs.Secondary;
                    secondaryAttackHold = inputs.SecondaryHold;
                }
                if (ComboLab.On) ComboLab.OnInput(attack, attackHold, secondaryAttack, secondaryAttackHold, block, blockHold, swapped);
            }
            catch (Exception e)
            {
                // Only the first error is logged.
                if (!_reported)
                {
                    _reported = true;
                    ReviewLog.Log?.LogError($"{nameof(SetControlsPatch)}: {e}");
                }
            }
        }
    }
}
