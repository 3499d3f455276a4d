/*
 * Three outcomes of a clip pick: current, next, or ambiguous.
 */
namespace CombatFlow.Core
{
    public enum ClipPickResult
    {
        Current,
        Next,
        Ambiguous,
    }
}
