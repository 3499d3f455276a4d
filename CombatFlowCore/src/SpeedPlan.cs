namespace CombatFlow.Core
{
    // Speed and pause answer to the same per-player timer, so on the game's one hold they swing in
    // opposite directions -- one zeroing the rate while the other puts it back, the way the
    // attack-state-machine consumers of the inherited flag do on the same guards and the same
    // frame. Decided as one: the timer open is a pause, the timer closed is a rollback, and no
    // reading ever reaches both.
    public static class SpeedPlan
    {
        /// <summary>
        /// Exactly one of the two is ever true; a timer of zero or below rolls back.
        /// </summary>
        public static (bool Rollback, bool Pause) For(float pauseTimer)
        {
            return pauseTimer > 0f ? (false, true) : (true, false);
        }
    }
}
