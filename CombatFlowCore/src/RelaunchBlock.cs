namespace CombatFlow.Core
{
    // An attack relaunched within Window of a cancel arms the block: the local player's further
    // attack starts are refused until the relaunched attack shows on layer 0 or the window ends.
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

        // Whether the relaunched attack shows on layer 0: in a transition the next state is an
        // attack; outside one the current state is, and it is not the cancelled state.
        public static bool AttackBegun(bool inTransition, bool currentIsAttack, bool nextIsAttack, bool currentIsCancelled)
        {
            // Mid-windup the real destination is the next state: the animator reports the state it is
            // leaving until the transition settles. The cancelled swing must not count, or a cancel
            // that lands inside the fade reads as an attack still starting.
            return inTransition ? nextIsAttack : (currentIsAttack && !currentIsCancelled);
        }

        // The block lifts once the attack shows on layer 0, or when the time since the cancel is
        // negative or has reached Window.
        public static bool ShouldLift(bool active, float sinceCancel, bool layer0Attack) { return active && (layer0Attack || sinceCancel < 0f || sinceCancel >= Window); }

        // Only the local player's starts are refused, and only while the block stands and does not
        // lift.
        public static bool ShouldRefuse(bool isLocalPlayer, bool active, float sinceCancel, bool layer0Attack) { return isLocalPlayer && active && !ShouldLift(active, sinceCancel, layer0Attack); }
    }
}
