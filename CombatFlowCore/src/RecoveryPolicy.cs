namespace CombatFlow.Core
{
    /// <summary>
    /// Stop ends the emote now; Expire closes a window that never reached the emote.
    /// </summary>
    public enum RecoveryAction
    {
        None,
        Stop,
        Expire
    }

    public readonly struct RecoveryDecision
    {
        public RecoveryAction Action { get; }
        public string Reason { get; }
        public RecoveryDecision(RecoveryAction action, string reason) { Action = action; Reason = reason; }
    }

    // Pure rule for what to do while a cancel is in flight: once fully in the emote, a released
    // attack button stops it, and so does one held past HeldGrace; after Expiry the window ends,
    // stopping the emote if it is up. A window that no cancel opened is never touched.
    public static class RecoveryPolicy
    {
        // Seconds fully in the emote that a held attack button is given before the emote is
        // stopped all the same.
        public const float HeldGrace = 0.1f;

        // sinceCancel is the cancel's age on the clock the window is judged by; the caller
        // picks it, so a frozen game cannot close the window under itself.
        // fullyInEmoteFor is the uninterrupted time spent fully inside the emote's loop.
        public static RecoveryDecision Decide(bool inFlight, bool currentTagIsEmote,
            bool inTransition, bool attackHeld, float fullyInEmoteFor, float sinceCancel)
        {
            // With no cancel in flight the policy never acts.
            if (!inFlight) return Wait;
            // An emote still fading in does not count, so release and held-timeout checks wait for
            // the state to settle.
            bool inEmote = currentTagIsEmote && !inTransition;
            if (inEmote && !attackHeld) return new RecoveryDecision(RecoveryAction.Stop, "released");
            // Past HeldGrace, for example 0.15 s fully in the emote, a held button ends it as
            // held_timeout.
            if (inEmote && fullyInEmoteFor > HeldGrace) return new RecoveryDecision(RecoveryAction.Stop, "held_timeout");
            // Expiry stops the emote if it is up; otherwise it only expires the window.
            if (sinceCancel > Expiry) return new RecoveryDecision(inEmote ? RecoveryAction.Stop : RecoveryAction.Expire, "expired");
            return Wait;
        }

        // The cancel is spent the moment the emote is on its way: either its state is up,
        // or its fade is running and the next state already names it. Until then a fresh
        // cancel is still outstanding.
        public static bool EmoteTriggerSpent(bool currentTagIsEmote, bool nextTagIsEmote)
        {
            return currentTagIsEmote || nextTagIsEmote;
        }

        // Switching off while the emote is up or on its way clears every trigger, so
        // a toggled-off modder is back to vanilla immediately instead of waiting out the
        // expiry. Outside that window there is nothing of ours to stop: an armed cancel
        // waits for its next hit, which with us off defers to vanilla and expires, and a
        // cancel already spent is the base game's to finish.
        public static bool StopOnDisable(bool inFlight, bool currentTagIsEmote, bool nextTagIsEmote)
        {
            return inFlight && (currentTagIsEmote || nextTagIsEmote);
        }

        public const float Expiry = 1.5f;

        /// <summary>
        /// Empty reason; callers act only on the action.
        /// </summary>
        static readonly RecoveryDecision Wait = new RecoveryDecision(RecoveryAction.None, "");
    }
}
