namespace CombatFlow.Core;

/// <summary>
/// A cancel verdict with a short reason token naming the check that decided it.
/// </summary>
public readonly struct CancelDecision
{
    public bool Cancel { get; }
    public string Reason { get; }

    public CancelDecision(bool cancel, string reason)
    {
        Cancel = cancel;
        Reason = reason;
    }
}

public static class CancelPolicy
{
    /// <summary>Cancel once the last damage event of a handled attack has been seen, unless the clip's chain
    /// point comes before the emote could blend in after that hit — a fast chain is kept.</summary>
    public static CancelDecision ShouldCancel(AttackKind kind, ClipTiming timing,
        int damageEventsSeen, float stateSpeed, CancelSettings s)
    {
        if (!s.Enabled) return new(false, "disabled");
        if (kind == AttackKind.None) return new(false, "not_handled");
        var events = timing.DamageEventTimes;
        // Cancel only on exactly the last hit. A clip with no damage events never cancels, and a
        // count past the list doesn't either.
        if (events.Count == 0 || damageEventsSeen != events.Count)
            return new(false, "not_last_hit");
        // Blend time is scaled by state speed into clip time. With the last hit at 0.40, a 0.11
        // blend and speed 1.0, the emote is in at 0.51, so a chain at 0.50 is kept. A tie also
        // keeps the chain, and no chain point means there is nothing to keep.
        if (timing.ChainTime is { } tChain && !(events[events.Count - 1] + CancelEmotes.BlendSeconds(s.Emote) * stateSpeed < tChain))
            return new(false, "chain_faster");
        return new(true, "ok");
    }

    /// <summary>Whether a delayed cancel still fires: a different attack, a stagger of the local player or no
    /// attack running any more supersedes it.</summary>
    public static CancelDecision ShouldFireDelayed(bool enabled, bool sameAttack, bool staggering, bool inAttack)
    {
        if (!enabled) return new(false, "disabled");
        // Disabled is checked first, so it wins the reason over superseded.
        if (!sameAttack || staggering || !inAttack) return new(false, "superseded");
        return new(true, "ok");
    }

    /// <summary>A due cancel is superseded when the game staggered the local player.</summary>
    public static CancelDecision ShouldFireNow(CancelDecision d, bool staggering)
        => staggering && d.Cancel ? new(false, "superseded") : d;

    /// <summary>Dodge cancels follow the mod switch and their own toggle.</summary>
    public static CancelDecision ShouldCancelDodge(CancelSettings s)
    {
        if (!s.Enabled) return new(false, "disabled");
        if (!s.Dodge) return new(false, "toggle_off");
        return new(true, "ok");
    }
}
