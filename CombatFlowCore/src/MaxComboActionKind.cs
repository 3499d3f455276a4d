/*
 * What a max-combo decision asks for, from nothing to abort.
 */
namespace CombatFlow.Core
{
    public enum MaxComboActionKind
    {
        None,
        TriggerSwing1,
        TriggerSwing2,
        CancelNow,
        Abort,
        Progress
    }
}
