/*
 * These tests call the Core decision functions directly with literal inputs, without a host. Most
 * of the functions answer with a decision that carries a Cancel flag or an Action, plus a Reason
 * string, and the tests compare both. The rows pin the boundaries of each time window by placing
 * one value just inside the edge and one just outside it.
 */
using CombatFlow.Core;

namespace CombatFlow.Tests.Core;

// The cancel, recovery and relaunch rules the cancels rest on.
public class CancelRulesTests
{
    /// <summary>
    /// Each test varies this default with `with` expressions, so only the field under test changes.
    /// </summary>
    private static readonly CancelSettings On = CancelSettings.Default;
    /// <summary>
    /// This clip has one damage event at 0.4 and no chain time.
    /// </summary>
    private static readonly ClipTiming OneHit = new([0.4f], null);

    [Theory]
    [InlineData(false, AttackKind.SwordCombo, 1, "disabled")]
    [InlineData(true, AttackKind.None, 1, "not_handled")]
    [InlineData(true, AttackKind.SwordCombo, 0, "not_last_hit")]
    [InlineData(true, AttackKind.SwordCombo, 2, "not_last_hit")]
    [InlineData(true, AttackKind.SwordCombo, 1, "ok")]
    public void ShouldCancel_cancels_on_exactly_the_last_hit_of_a_handled_attack(bool enabled, AttackKind kind, int seen, string reason)
    {
        // OneHit has a single damage event, so seen = 1 is exactly its last hit, while 0 and 2 are
        // not. Disabled is reported ahead of every other reason.
        var d = CancelPolicy.ShouldCancel(kind, OneHit, seen, 1f, On with { Enabled = enabled });
        Assert.Equal((reason == "ok", reason), (d.Cancel, d.Reason));
    }

    [Fact]
    public void ShouldCancel_needs_a_damage_event_and_keeps_a_chain_before_the_emote_blend_scaled_by_state_speed()
    {
        ClipTiming Chain(float t) => new([0.4f], t);
        // A clip with no damage events never reaches a last hit, so it never cancels.
        Assert.Equal("not_last_hit", CancelPolicy.ShouldCancel(AttackKind.SwordCombo, new([], null), 0, 1f, On).Reason);
        Assert.True(CancelPolicy.ShouldCancel(AttackKind.SwordCombo, Chain(0.6f), 1, 1f, On).Cancel);
        Assert.Equal("chain_faster", CancelPolicy.ShouldCancel(AttackKind.SwordCombo, Chain(0.6f), 1, 2f, On).Reason);
        // A chain at exactly the last hit plus the NoNoNo blend is expected to give chain_faster,
        // so a tie keeps the chain. At speed 2, the chain at 0.6 is also treated as faster.
        var tie = 0.4f + CancelEmotes.BlendSeconds(CancelEmote.NoNoNo) * 1f;
        Assert.Equal("chain_faster", CancelPolicy.ShouldCancel(AttackKind.SwordCombo, Chain(tie), 1, 1f, On).Reason);
    }

    /// <summary>
    /// The arguments are enabled, same attack, staggering and still in attack. Only the combination
    /// of same attack, no stagger and still attacking gives ok. Disabled wins even when a stagger
    /// is set.
    /// </summary>
    [Theory]
    [InlineData(false, false, true, false, "disabled")]
    [InlineData(true, false, false, true, "superseded")]
    [InlineData(true, true, true, true, "superseded")]
    [InlineData(true, true, false, false, "superseded")]
    [InlineData(true, true, false, true, "ok")]
    public void ShouldFireDelayed_is_superseded_by_another_attack_a_stagger_or_no_attack(bool enabled, bool same, bool stagger, bool inAttack, string reason)
        => Assert.Equal(reason, CancelPolicy.ShouldFireDelayed(enabled, same, stagger, inAttack).Reason);

    [Fact]
    public void ShouldFireNow_supersedes_only_a_cancel_when_staggering_and_the_dodge_follows_its_toggle()
    {
        // A stagger overrides only a decision to cancel; any other reason passes through
        // unchanged.
        Assert.Equal("superseded", CancelPolicy.ShouldFireNow(new(true, "ok"), true).Reason);
        Assert.Equal("not_last_hit", CancelPolicy.ShouldFireNow(new(false, "not_last_hit"), true).Reason);
        Assert.True(CancelPolicy.ShouldFireNow(new(true, "ok"), false).Cancel);
        // Disabled is reported before the dodge toggle is looked at.
        Assert.Equal("disabled", CancelPolicy.ShouldCancelDodge(On with { Enabled = false, Dodge = false }).Reason);
        Assert.Equal("toggle_off", CancelPolicy.ShouldCancelDodge(On with { Dodge = false }).Reason);
        Assert.True(CancelPolicy.ShouldCancelDodge(On).Cancel);
    }

    [Fact]
    public void FromEvents_takes_sorted_damage_events_and_the_earliest_chain()
    {
        // Both "Hit" at 0.2 and "OnAttackTrigger" at 0.6 count as damage events, but "hit" at 0.3
        // does not, so the name match is case-sensitive. Of the chain events at 0.5 and 0.4, the
        // earlier one is kept.
        var t = ClipTiming.FromEvents([(0.6f, "OnAttackTrigger"), (0.5f, "Chain"), (0.2f, "Hit"), (0.3f, "hit"), (0.4f, "Chain")]);
        Assert.Equal([0.2f, 0.6f], t.DamageEventTimes);
        Assert.Equal(0.4f, t.ChainTime);
    }

    /// <summary>
    /// The current clip has an event at 0.5 and the next clip has one at 0.1. Both clips near their
    /// events, or neither, gives Ambiguous. Exactly one near gives that clip, and a missing clip
    /// leaves the other one to decide.
    /// </summary>
    [Theory]
    [InlineData(true, 0.5f, true, 0.1f, ClipPickResult.Ambiguous)]
    [InlineData(true, 0.3f, true, 0.3f, ClipPickResult.Ambiguous)]
    [InlineData(true, 0.3f, true, 0.1f, ClipPickResult.Next)]
    [InlineData(true, 0.5f, true, 0.3f, ClipPickResult.Current)]
    [InlineData(false, 0f, true, 0.1f, ClipPickResult.Next)]
    [InlineData(true, 0.5f, false, 0f, ClipPickResult.Current)]
    public void ClipPick_chooses_the_clip_with_a_damage_event_near_its_time(bool hasCurrent, float currentT, bool hasNext, float nextT, ClipPickResult pick)
    {
        var timing = new ClipTiming([0.5f], null);
        var cur = hasCurrent ? timing : null;
        var next = hasNext ? new ClipTiming([0.1f], null) : null;
        Assert.Equal(pick, ClipPick.Choose(cur, currentT, 1f, next, nextT, 1f));
        Assert.Equal(pick == ClipPickResult.Next, ClipPick.UseNext(pick));
    }

    [Fact]
    public void HasDamageNear_measures_across_the_loop_of_a_clip_with_a_length()
    {
        // With length 1, time 0.02 is 0.04 from the event at 0.98 across the end of the loop, so
        // it counts as near. Length 0 gives no wrap. At 0.93 (0.05 away) the event is near; at
        // 0.92 (0.06 away) it is not.
        var t = new ClipTiming([0.98f], null);
        Assert.True(ClipPick.HasDamageNear(t, 0.02f, 1f));
        Assert.False(ClipPick.HasDamageNear(t, 0.02f, 0f));
        Assert.True(ClipPick.HasDamageNear(t, 0.93f, 1f));
        Assert.False(ClipPick.HasDamageNear(t, 0.92f, 1f));
    }

    /// <summary>
    /// The arguments are inFlight, emote, inTransition, held, fullyIn and since. The rows put the
    /// held limit between 0.1 and 0.11 and expiry between 1.5 and 1.6. Expiry stops a live emote
    /// but gives Expire when there is none.
    /// </summary>
    [Theory]
    [InlineData(false, true, false, false, 0f, 9f, RecoveryAction.None, "")]
    [InlineData(true, true, false, false, 0f, 0f, RecoveryAction.Stop, "released")]
    [InlineData(true, true, true, false, 0f, 0f, RecoveryAction.None, "")]
    [InlineData(true, true, false, true, 0.1f, 0f, RecoveryAction.None, "")]
    [InlineData(true, true, false, true, 0.11f, 0f, RecoveryAction.Stop, "held_timeout")]
    [InlineData(true, true, false, true, 0f, 1.6f, RecoveryAction.Stop, "expired")]
    [InlineData(true, false, false, true, 0f, 1.6f, RecoveryAction.Expire, "expired")]
    [InlineData(true, false, false, false, 0f, 1.5f, RecoveryAction.None, "")]
    public void Recovery_stops_on_release_held_timeout_or_expiry(bool inFlight, bool emote, bool inTransition, bool held,
        float fullyIn, float since, RecoveryAction action, string reason)
    {
        var d = RecoveryPolicy.Decide(inFlight, emote, inTransition, held, fullyIn, since);
        Assert.Equal((action, reason), (d.Action, d.Reason));
    }

    [Fact]
    public void Recovery_trigger_is_spent_once_the_emote_is_on_its_way_and_disable_stops_only_an_emote_in_flight()
    {
        Assert.True(RecoveryPolicy.EmoteTriggerSpent(false, true));
        Assert.False(RecoveryPolicy.EmoteTriggerSpent(false, false));
        // StopOnDisable is true only in the first pattern; a false first or third argument keeps
        // the emote.
        Assert.True(RecoveryPolicy.StopOnDisable(true, false, true));
        Assert.False(RecoveryPolicy.StopOnDisable(false, true, true));
        Assert.False(RecoveryPolicy.StopOnDisable(true, false, false));
    }

    [Fact]
    public void RelaunchBlock_starts_within_half_a_second_and_lifts_at_its_edge_or_when_the_attack_begins()
    {
        // A block can start for a delay from 0 up to, but not including, 0.5. It lifts at 0.5, at
        // a negative delay, or once its third argument is true, but never while its first argument
        // is false.
        Assert.True(RelaunchBlock.ShouldStart(0f));
        Assert.False(RelaunchBlock.ShouldStart(0.5f));
        Assert.False(RelaunchBlock.ShouldStart(-0.01f));
        Assert.False(RelaunchBlock.ShouldLift(false, 9f, true));
        Assert.False(RelaunchBlock.ShouldLift(true, 0.49f, false));
        Assert.True(RelaunchBlock.ShouldLift(true, 0.5f, false));
        Assert.True(RelaunchBlock.ShouldLift(true, -0.01f, false));
        Assert.True(RelaunchBlock.ShouldLift(true, 0.1f, true));
        Assert.True(RelaunchBlock.ShouldRefuse(true, true, 0.1f, false));
        Assert.False(RelaunchBlock.ShouldRefuse(false, true, 0.1f, false));
        Assert.True(RelaunchBlock.AttackBegun(true, false, true, false));
        Assert.False(RelaunchBlock.AttackBegun(true, true, false, false));
        Assert.False(RelaunchBlock.AttackBegun(false, true, false, true));
        Assert.True(RelaunchBlock.AttackBegun(false, true, false, false));
    }

    [Fact]
    public void SpeedSkip_window_is_inclusive_and_a_relaunch_stops_the_next_state_counting()
    {
        // The window is inclusive: 0.5 still skips and 0.51 does not. A null first state never
        // skips.
        Assert.True(SpeedSkip.ShouldSkip(7, 7, 0, 0.5f));
        Assert.False(SpeedSkip.ShouldSkip(7, 7, 0, 0.51f));
        Assert.False(SpeedSkip.ShouldSkip(null, 7, 7, 0f));
        Assert.True(SpeedSkip.ShouldSkip(7, false, 1, 7, 0f));
        Assert.False(SpeedSkip.ShouldSkip(7, true, 1, 7, 0f));
        Assert.False(SpeedSkip.ShouldForget(7, 1, 7));
        Assert.True(SpeedSkip.ShouldForget(7, true, 1, 7));
        Assert.False(SpeedSkip.ShouldForget(7, true, 7, 1));
        Assert.False(SpeedSkip.ShouldForget(null, 1, 2));
    }

    [Fact]
    public void HoldDrop_watches_to_the_edge_of_its_window_and_never_a_future_cancel()
    {
        // A true first argument always watches. Otherwise the time must lie from the cancel up to
        // 0.5 s after it, so 10.5 is watched, while 10.51 and the earlier 9 are not.
        Assert.True(HoldDrop.ShouldWatch(true, 0f, 9f));
        Assert.True(HoldDrop.ShouldWatch(false, 10.5f, 10f));
        Assert.False(HoldDrop.ShouldWatch(false, 10.51f, 10f));
        Assert.False(HoldDrop.ShouldWatch(false, 9f, 10f));
        Assert.True(HoldDrop.WasDropped(true, false));
        Assert.False(HoldDrop.WasDropped(true, true));
    }
}
