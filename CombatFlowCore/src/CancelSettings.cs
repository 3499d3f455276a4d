/*
 * Immutable record of the user's settings for cancels, dodges, the emote, logging, max combo,
 * button swap and auto-parry; CancelPolicy and AutoParry read it.
 */
namespace CombatFlow.Core;

/// <summary>The user's settings for cancels, dodges, the emote, logging, max combo, button swap and
/// auto-parry.</summary>
public sealed record CancelSettings(
    bool Enabled, bool Dodge, CancelEmote Emote, float DelayAfterHit, bool DebugLog,
    bool MaxCombo = false, MaxComboMode MaxComboMode = MaxComboMode.Cycle, int MaxComboLoopCap = MaxComboPolicy.DefaultLoopCap,
    bool SwapButtons = false, bool AutoParry = false, bool AxesMaxCombo = false)
{
    /// <summary>
    /// Default differs from the parameter defaults: MaxCombo and AxesMaxCombo are true and the mode
    /// is Loop, not Cycle.
    /// </summary>
    public static CancelSettings Default { get; } = new(
        Enabled: true, Dodge: true, Emote: CancelEmote.NoNoNo,
        DelayAfterHit: 0f, DebugLog: false,
        MaxCombo: true,
        MaxComboMode: MaxComboMode.Loop, MaxComboLoopCap: MaxComboPolicy.DefaultLoopCap,
        SwapButtons: false, AutoParry: false,
        AxesMaxCombo: true);
}
