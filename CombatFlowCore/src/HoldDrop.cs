namespace CombatFlow.Core;

/// <summary>Watch window around the input flip, and how the dropped-hold case reads.</summary>
public static class HoldDrop
{
    /// <summary>Seconds after a cancel during which the hold is still watched.</summary>
    public const float WatchWindow = 0.5f;

    /// <summary>
    /// A cancel time still in the future is never watched, and exactly 0.5 s after a cancel is
    /// still inside the window.
    /// </summary>
    public static bool ShouldWatch(bool inFlight, float now, float lastCancelTime)
        => inFlight || (now >= lastCancelTime && now - lastCancelTime <= WatchWindow);

    public static bool WasDropped(bool incomingHold, bool holdAfter)
        => incomingHold && !holdAfter;
}
