namespace CombatFlow.Core;

/// <summary>The attack-animation names a classic combo uses while one of our weapons is drawn — the ones a
/// dodge or emote may cancel. Everything else stays untouched.</summary>
public static class AttackClassifier
{
    /// <summary>
    /// Exact, case-sensitive names; any other value, null included, gives None, which CancelPolicy
    /// never cancels.
    /// </summary>
    public static AttackKind Classify(string attackAnimation) => attackAnimation switch
    {
        "swing_longsword" => AttackKind.SwordCombo,
        "sword_secondary" => AttackKind.SwordSecondary,
        "dualaxes" => AttackKind.AxesCombo,
        "dualaxes_secondary" => AttackKind.AxesSecondary,
        _ => AttackKind.None,
    };
}
