using System;

namespace CombatFlow.Core;

/// <summary>Chooses between the current clip and the next one by which of them has a damage event near its
/// own time.</summary>
public static class ClipPick
{
    /// <summary>Seconds within which a damage event counts as near.</summary>
    public const float Tolerance = 0.05f;

    public static ClipPickResult Choose(ClipTiming? current, float currentT, float currentLength,
        ClipTiming? next, float nextT, float nextLength)
    {
        // With next unknown the current clip stands, even if it is unknown too; an unknown current
        // with a known next picks next.
        if (next is null) return ClipPickResult.Current;
        if (current is null) return ClipPickResult.Next;
        var nowHas = HasDamageNear(current, currentT, currentLength, Tolerance);
        var nextHas = HasDamageNear(next, nextT, nextLength, Tolerance);
        // Both near or neither near is Ambiguous, which UseNext treats like current.
        if (nowHas == nextHas) return ClipPickResult.Ambiguous;
        return nextHas ? ClipPickResult.Next : ClipPickResult.Current;
    }

    /// <summary>Only a clear <see cref="ClipPickResult.Next"/> switches to the next clip.</summary>
    public static bool UseNext(ClipPickResult r) => r == ClipPickResult.Next;

    /// <summary>True when any damage event lies within <paramref name="tolerance"/> of
    /// <paramref name="clipT"/>, accounting for looping clips (the distance is taken across the modulus).</summary>
    public static bool HasDamageNear(ClipTiming t, float clipT, float clipLength, float tolerance = Tolerance)
    {
        foreach (var d in t.DamageEventTimes)
        {
            var dist = Math.Abs(d - clipT);
            // Wrap-around for looping clips: in a 1.0 s clip an event at 0.98 and t=0.02 are 0.04
            // apart. A length of 0 or less skips wrapping.
            if (clipLength > 0f) { dist %= clipLength; dist = Math.Min(dist, clipLength - dist); }
            // The 1e-4 slack stops a distance of exactly the tolerance from failing on float
            // rounding.
            if (dist <= tolerance + 1e-4f) return true;
        }
        return false;
    }

    /// <summary>The pick's name as it is logged.</summary>
    public static string LogValue(ClipPickResult r) => r switch
    {
        ClipPickResult.Next => "next",
        ClipPickResult.Ambiguous => "ambiguous",
        _ => "current",
    };
}
