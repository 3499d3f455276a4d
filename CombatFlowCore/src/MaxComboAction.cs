/*
 * One max-combo decision: a kind plus a reason that only Abort and End fill; the other factories
 * leave the reason empty.
 */
namespace CombatFlow.Core;

public readonly struct MaxComboAction
{
    public MaxComboActionKind Kind { get; }
    public string Reason { get; }

    /// <summary>
    /// Private, so every value comes from the factories below.
    /// </summary>
    private MaxComboAction(MaxComboActionKind kind, string reason) { Kind = kind; Reason = reason; }

    public static MaxComboAction None => new(MaxComboActionKind.None, "");
    public static MaxComboAction TriggerSwing1 => new(MaxComboActionKind.TriggerSwing1, "");
    public static MaxComboAction TriggerSwing2 => new(MaxComboActionKind.TriggerSwing2, "");
    /// <summary>
    /// End returns this same kind, told apart only by its non-empty reason.
    /// </summary>
    public static MaxComboAction CancelNow => new(MaxComboActionKind.CancelNow, "");
    public static MaxComboAction Progress => new(MaxComboActionKind.Progress, "");
    public static MaxComboAction Abort(string reason) => new(MaxComboActionKind.Abort, reason);
    /// <summary>End by cancelling now, with the reason for ending.</summary>
    public static MaxComboAction End(string reason) => new(MaxComboActionKind.CancelNow, reason);
}
