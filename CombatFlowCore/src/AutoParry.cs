namespace CombatFlow.Core;

/// <summary>Auto-parry: holding block the instant an enemy attack lands, as an accessibility aid.</summary>
public static class AutoParry
{
    /// <summary>The answer of <see cref="Decide"/> when every gate holds.</summary>
    public const string Force = "force";

    public const float PerfectBlockTimer = 0f;

    /// <summary>Seconds after raising the block within which the game counts it as timed.</summary>
    public const float TimedBlockWindow = 0.25f;

    /// <summary>Whether the mod would act at all: the toggle is on and the feature switch is on.</summary>
    public static bool IsOn(CancelSettings s) => s.Enabled && s.AutoParry;

    /// <summary>Facing test behind the direction gate: a positive dot is from behind, anything else counts
    /// as from the front.</summary>
    public static bool FromFront(float dotDirForward) => !(dotDirForward > 0f);

    /// <summary>Convenience form of <see cref="Decide"/> for the call sites that only branch on the forced
    /// case.</summary>
    public static bool ShouldForce(bool enabled, bool autoParry, bool isLocalPlayer, bool blockable,
        bool fromFront, bool hasBlocker, bool inDodge, bool inPlaceMode, bool encumbered,
        bool inMinorAction, bool staggering)
        => Decide(enabled, autoParry, isLocalPlayer, blockable, fromFront, hasBlocker, inDodge, inPlaceMode,
            encumbered, inMinorAction, staggering) == Force;

    /// <summary>The forced-block answer with the reason it was not forced — <see cref="Force"/> when every
    /// gate holds, otherwise the first gate that failed in their order. Pure and side-effect free.</summary>
    public static string Decide(bool enabled, bool autoParry, bool isLocalPlayer, bool blockable,
        bool fromFront, bool hasBlocker, bool inDodge, bool inPlaceMode, bool encumbered,
        bool inMinorAction, bool staggering)
    {
        // The order is part of the answer: when several gates fail, only the first is reported, so
        // reordering changes the reason.
        if (!enabled || !autoParry) return "off";
        if (!isLocalPlayer) return "not_local";
        if (!blockable) return "not_blockable";
        if (!fromFront) return "behind";
        if (!hasBlocker) return "no_blocker";
        // From here on the gates match ForcedBlocking one for one and in order; keep the two lists
        // in step.
        if (inDodge) return "dodge";
        if (inPlaceMode) return "place_mode";
        if (encumbered) return "encumbered";
        if (inMinorAction) return "minor_action";
        if (staggering) return "staggering";
        return Force;
    }

    /// <summary>Every forced-block gate <see cref="Decide"/> checks beyond the state checks (enabled, local,
    /// blockable, fromFront, hasBlocker), in its order.</summary>
    public static bool ForcedBlocking(bool inDodge, bool inPlaceMode, bool encumbered,
        bool inMinorAction, bool staggering)
        => !inDodge && !inPlaceMode && !encumbered && !inMinorAction && !staggering;

    /// <summary>What a blocked attack turned out to be: guard broken, perfect when a timed-block bonus above 1
    /// stood and there was an attacker, otherwise blocked.</summary>
    public static string Outcome(float timedBlockBonus, bool guardBroken, bool hasAttacker)
    {
        // Guard break is checked first, so a broken guard is never reported as perfect, whatever
        // the bonus.
        if (guardBroken) return "guard_broken";
        // The bonus must be strictly above 1: 1.0 with an attacker is blocked, and so is 1.5 with
        // no attacker.
        return timedBlockBonus > 1f && hasAttacker ? "perfect" : "blocked";
    }
}
