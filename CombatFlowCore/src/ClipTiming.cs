using System.Collections.Generic;

namespace CombatFlow.Core;

/// <summary>Everything the patch has to know about one animation: when its damage lands, and where its chain
/// splits off.</summary>
public sealed class ClipTiming
{
    /// <summary>
    /// Ascending when built by FromEvents; the constructor keeps whatever list it is given.
    /// </summary>
    public IReadOnlyList<float> DamageEventTimes { get; }
    /// <summary>The earliest Chain event of the clip, if it has one.</summary>
    public float? ChainTime { get; }

    public ClipTiming(IReadOnlyList<float> damageEventTimes, float? chainTime)
    {
        DamageEventTimes = damageEventTimes;
        ChainTime = chainTime;
    }

    /// <summary>Builds the timing from a clip's named events: Hit and OnAttackTrigger are damage events,
    /// sorted by time; the earliest Chain is the chain point.</summary>
    public static ClipTiming FromEvents(IEnumerable<(float Time, string Name)> events)
    {
        var damage = new List<float>();
        float? chain = null;
        foreach (var (time, name) in events)
        {
            // Names match exactly and case-sensitively; any other event is ignored.
            if (name == "Hit" || name == "OnAttackTrigger")
                damage.Add(time);
            else if (name == "Chain" && (chain is null || time < chain))
                chain = time;
        }
        // Sorted so the last entry is the final hit, which CancelPolicy compares against the chain
        // point.
        damage.Sort();
        return new ClipTiming(damage, chain);
    }
}
