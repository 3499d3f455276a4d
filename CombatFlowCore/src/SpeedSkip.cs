namespace CombatFlow.Core
{
    // Whether the animator is still on the state a cancel left, within Window of the cancel
    // (ShouldSkip), and when that state can be forgotten (ShouldForget).
    public static class SpeedSkip
    {
        /// <summary>
        /// Same half second as RelaunchBlock.Window, but inclusive: 0.5 still skips.
        /// </summary>
        public const float Window = 0.5f;

        public static bool ShouldSkip(int? cancelledState, int currentState, int nextState,
            float sinceCancel)
        {
            return ShouldSkip(cancelledState, false, currentState, nextState, sinceCancel);
        }

        // The cancelled state counts as the current state, or, before a relaunch, as the next
        // one.
        public static bool ShouldSkip(int? cancelledState, bool relaunched, int currentState, int nextState,
            float sinceCancel)
        {
            // With no cancelled state recorded, nothing is skipped.
            return cancelledState.HasValue && sinceCancel <= Window
                && (currentState == cancelledState.Value
                    || (!relaunched && nextState == cancelledState.Value));
        }

        /// <summary>
        /// Forgets the cancelled state once neither the current nor, before a relaunch, the next
        /// state is it.
        /// </summary>
        public static bool ShouldForget(int? cancelledState, int currentState, int nextState)
        {
            return ShouldForget(cancelledState, false, currentState, nextState);
        }

        /// <summary>
        /// After a relaunch only the current state matters, matching ShouldSkip.
        /// </summary>
        public static bool ShouldForget(int? cancelledState, bool relaunched, int currentState, int nextState)
        {
            return cancelledState.HasValue && currentState != cancelledState.Value
                && (relaunched || nextState != cancelledState.Value);
        }
    }
}
