namespace CombatFlow.Core
{
    // A pauseless cancel must not read as a level-up. The post-cancel window open is the change
    // the consumer keys on, and at catch-up speed cancel -> attack -> emote collapses into two
    // samples on one frame, so the level-up emote reads as the window's first attack and fires.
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

        // A post-cancel attack counts as current at the join: samples at the catch-up speed can
        // skip the attack entirely, so the emote is the next state when the window opens. It
        // counts while current only.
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
