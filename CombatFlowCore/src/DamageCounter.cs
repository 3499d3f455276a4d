namespace CombatFlow.Core;

/// <summary>Counts the damage registrations of the current attack instance; a new instance starts again
/// at 1.</summary>
public sealed class DamageCounter
{
    private object? _current;
    private int _seen;

    /// <param name="attackInstance">The attack instance. Identity only.</param>
    public int Register(object attackInstance)
    {
        // Reference identity, not Equals: a different instance restarts the count at 1 even if it
        // compares equal.
        if (!ReferenceEquals(attackInstance, _current))
        {
            _current = attackInstance;
            _seen = 0;
        }
        return ++_seen;
    }
}
