/*
 * Cycle ends a max-combo run after swing two; Loop repeats it.
 */
namespace CombatFlow.Core
{
    public enum MaxComboMode
    {
        Cycle,
        Loop
    }
}
