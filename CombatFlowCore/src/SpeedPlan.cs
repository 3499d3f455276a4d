namespace CombatFlow.Core
{
    // How a cancel puts the animation speed back, from the game's pause timer: while it runs,
    // the pause speed is restored (Pause); once it is out, the animator speed is rolled back to 1
    // (Rollback).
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
