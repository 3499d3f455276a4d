/*
 * Enumerates attack kinds, with None for no attack, plus two cancel emotes.
 */
namespace CombatFlow.Core
{
    public enum AttackKind
    {
        None,
        SwordCombo,
        SwordSecondary,
        AxesCombo,
        AxesSecondary
    }

    public enum CancelEmote
    {
        NoNoNo,
        Cheer
    }
}
