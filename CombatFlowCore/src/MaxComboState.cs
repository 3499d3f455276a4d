/*
 * Immutable max-combo progress; Step 0, as in Idle, means not running.
 */
namespace CombatFlow.Core;

public readonly record struct MaxComboState(int Step, int InstanceId, float StepTime, int Loop = 0)
{
    public static MaxComboState Idle { get; } = new(0, 0, 0f);
    public bool Running => Step > 0;
}
