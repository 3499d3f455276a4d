namespace CombatFlow.Core
{
    // What Swap Attack Buttons needs: the two settings, the one attack's own animations and
    // weapon, the mode that keeps them apart, and the lab's bookkeeping. No read of a live
    // attack, and no knowledge of how a state's clips resolve. Sword-only: only MaxCombo has
    // a second sword attack for the secondary button to reach. The axes two-handed chain
    // shares the animation pair, but no second axe attack exists for the button to reach.
    public static class SwapButtons
    {
        public static bool IsOn(CancelSettings s)
        {
            return s.Enabled && s.SwapButtons;
        }

        // A sword: the secondary is the sword's, and the primary its chain of at least three
        // swings.
        public static bool IsSword(string secondaryAnimation, string primaryAnimation, int primaryChainLevels)
        {
            // Reuses the max-combo rule with the secondary animation as the attack, so the swap
            // follows the same sword test.
            return MaxComboPolicy.Eligible(secondaryAnimation, primaryAnimation, primaryChainLevels);
        }

        public static bool ShouldSwap(bool enabled, bool swordEquipped, bool inPlaceMode)
        {
            // Placement mode wins over the setting.
            return enabled && swordEquipped && !inPlaceMode;
        }

        public static (string, string)[] LabFields(bool swapped)
        {
            // No field when not swapped, so unswapped lines stay unchanged.
            return swapped ? new[] { ("swapped", "1") } : new (string, string)[] { };
        }
    }
}
