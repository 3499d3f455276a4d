/*
 * Maps each cancel emote to its animator trigger and blend-in seconds; any value but Cheer falls
 * back to the nonono values.
 */
namespace CombatFlow.Core;

/// <summary>Choreographed trigger + blend-in time per user choice.</summary>
public static class CancelEmotes
{
    public static string Trigger(CancelEmote e) => e switch
    {
        CancelEmote.Cheer => "emote_cheer",
        _ => "emote_nonono",
    };

    public static float BlendSeconds(CancelEmote e) => e switch
    {
        CancelEmote.Cheer => 0.19f,
        _ => 0.11f,
    };
}
