namespace CombatFlow.Core
{
    // The return to attack is the stun's block written to a timer: the rising edge opens a window,
    // and the windup's layer-0 PrimaryMotion clip lifts it. One window, not one per consumer, so
    // nothing that clears the layer can restore an attack the block refused. The timer is the whole
    // reason the held check cannot tell a fresh click from the frame the cancel landed on.
    public static class RelaunchBlock
    {
        /// <summary>
        /// Half a second after the cancel; both the start and the lift use the same bound.
        /// </summary>
        public const float Window = 0.5f;

        /// <summary>
        /// A negative age never starts a block; 0.5 itself is already outside.
        /// </summary>
        public static bool ShouldStart(float dtSinceCancel) { return dtSinceCancel >= 0f && dtSinceCancel < Window; }

        // The rise is the windup *finishing*, not beginning, and a hold still rising when the cancel
        // lands is the last shape to get wrong. Read across the transition the test drives, the
        // straight press is already attacking on the frame the cancel lands and still attacking three
        // frames later, because the button is held; the hold is still charging on that frame and has
        // risen three frames later, because it was only entering. Read instantaneously, the hold is
        // the false one, so the old test never opened the window at all and nothing was blocked.
        public static bool AttackBegun(bool inTransition, bool currentIsAttack, bool nextIsAttack, bool currentIsCancelled)
        {
            // Mid-windup the real destination is the next state: the animator reports the state it is
            // leaving until the transition settles. The cancelled swing must not count, or a cancel
            // that lands inside the fade reads as an attack still starting.
            return inTransition ? nextIsAttack : (currentIsAttack && !currentIsCancelled);
        }

        // The clip is the windup's own, so the false rise has no word to lift it and the window
        // expires: releasing a hold and pressing again still attacks.
        public static bool ShouldLift(bool active, float sinceCancel, bool layer0Attack) { return active && (layer0Attack || sinceCancel < 0f || sinceCancel >= Window); }

        // The local player's branch of SetPrimaryMotion. Kept beside its siblings so the test
        // reaches the condition the consumer runs rather than a copy of it: none of the ways the
        // true one could be mistyped are reachable through a test that carries its own copy.
        public static bool ShouldRefuse(bool isLocalPlayer, bool active, float sinceCancel, bool layer0Attack) { return isLocalPlayer && active && !ShouldLift(active, sinceCancel, layer0Attack); }
    }
}
