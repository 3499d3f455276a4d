/*
 * Names three kinds of log line; no behavior is attached here.
 */
namespace CombatFlow.Core
{
    public enum LogKind
    {
        Review,
        Lab,
        Info,
    }
}
