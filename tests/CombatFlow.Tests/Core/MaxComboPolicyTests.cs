/*
 * Checks MaxComboPolicy's max combo rules for the sword and axes profiles with no game involved.
 * Decide picks the next action from the run state, the clip and hit being played and the settings.
 * Watch and SkipReason give the reason a run aborts or does not start. Next folds each action back
 * into a new state, so a caller goes state, decide, then Next. Most cases go through the Decide
 * helper, so each assertion changes only the input it is about.
 */
using CombatFlow.Core;

namespace CombatFlow.Tests.Core;

// The max combo run's rules: when it starts, steps, loops, ends and aborts.
public class MaxComboPolicyTests
{
    /// <summary>
    /// Cycle is also the helper's fallback settings, so a run without an explicit s ends after its
    /// second swing instead of looping.
    /// </summary>
    private static readonly CancelSettings Cycle = CancelSettings.Default with { MaxComboMode = MaxComboMode.Cycle };
    /// <summary>
    /// Loop keeps the default mode and only sets a cap of 2; the Loop test shows the default mode
    /// loops while held, and that a state whose loop count has reached 2 ends with reason cap.
    /// </summary>
    private static readonly CancelSettings Loop = CancelSettings.Default with { MaxComboLoopCap = 2 };
    private static readonly MaxComboProfile Sword = MaxComboProfile.Sword;
    private static readonly MaxComboProfile Axes = MaxComboProfile.Axes;

    /// <summary>
    /// Defaults describe a passing case: hit 1, same attack instance, 0.2 s since the last step,
    /// eligible, not staggering, button held, and Cycle when s is null. The helper passes same
    /// before the settings, which is the policy's order.
    /// </summary>
    private static MaxComboAction Decide(MaxComboProfile profile, MaxComboState state, string clip, int hit = 1,
        CancelSettings s = null, bool same = true, float since = 0.2f, bool eligible = true, bool staggering = false, bool held = true)
        => MaxComboPolicy.Decide(profile, state, clip, hit, same, s ?? Cycle, since, eligible, staggering, held);

    [Fact]
    public void An_idle_run_starts_only_on_the_last_hit_of_the_start_clip_of_an_eligible_switched_on_attack()
    {
        var idle = MaxComboState.Idle;
        // Each None row below turns off one gate of this TriggerSwing1 case: the switch,
        // eligibility, stagger, then the clip.
        Assert.Equal(MaxComboActionKind.TriggerSwing1, Decide(Sword, idle, "Sword-Attack-R4").Kind);
        Assert.Equal(MaxComboActionKind.None, Decide(Sword, idle, "Sword-Attack-R4", s: Cycle with { MaxCombo = false }).Kind);
        Assert.Equal(MaxComboActionKind.None, Decide(Sword, idle, "Sword-Attack-R4", eligible: false).Kind);
        Assert.Equal(MaxComboActionKind.None, Decide(Sword, idle, "Sword-Attack-R4", staggering: true).Kind);
        Assert.Equal(MaxComboActionKind.None, Decide(Sword, idle, "Attack2").Kind);
        // The axes start clip has two hits, so hit 1 is not the last and does nothing while hit 2
        // starts the run; the sword start clip passes with the default hit of 1.
        Assert.Equal(MaxComboActionKind.None, Decide(Axes, idle, "DualAxes_Attack_4", hit: 1).Kind);
        Assert.Equal(MaxComboActionKind.TriggerSwing1, Decide(Axes, idle, "DualAxes_Attack_4", hit: 2).Kind);
    }

    [Fact]
    public void A_running_run_steps_through_its_swings_and_ends_in_Cycle()
    {
        // States read (step, value kept from the run's start, step time, loop count); the
        // three-argument form leaves the loop count at its default.
        var step1 = new MaxComboState(1, 5, 0f);
        var step2 = new MaxComboState(2, 5, 0f);
        Assert.Equal(MaxComboActionKind.TriggerSwing2, Decide(Sword, step1, "Attack2").Kind);
        // On the first of the two hits of DualAxes_Attack_3_2 the axes run only reports Progress,
        // which Next turns into a new step time.
        Assert.Equal(MaxComboActionKind.Progress, Decide(Axes, new(1, 5, 0f), "DualAxes_Attack_3_2", hit: 1).Kind);
        // Step 2 on Attack3 ends with CancelNow and an empty reason; the same state on the wrong
        // clip, Attack2, is ignored.
        var end = Decide(Sword, step2, "Attack3");
        Assert.Equal((MaxComboActionKind.CancelNow, ""), (end.Kind, end.Reason));
        Assert.Equal(MaxComboActionKind.None, Decide(Sword, step2, "Attack2").Kind);
    }

    [Fact]
    public void In_Loop_a_held_run_loops_and_ends_on_release_or_at_the_cap()
    {
        Assert.Equal(MaxComboActionKind.TriggerSwing1, Decide(Sword, new(2, 5, 0f), "Attack3", s: Loop).Kind);
        // Released in the first pass at step 1, swing 2 still plays; once the run has looped, or
        // at step 2, release ends it with reason released.
        Assert.Equal(MaxComboActionKind.TriggerSwing2, Decide(Sword, new(1, 5, 0f), "Attack2", s: Loop, held: false).Kind);
        Assert.Equal("released", Decide(Sword, new(1, 5, 0f, 1), "Attack2", s: Loop, held: false).Reason);
        Assert.Equal("released", Decide(Sword, new(2, 5, 0f), "Attack3", s: Loop, held: false).Reason);
        Assert.Equal(MaxComboActionKind.TriggerSwing2, Decide(Sword, new(1, 5, 0f, 1), "Attack2", s: Loop).Kind);
        // Loop count 2 against cap 2 ends with reason cap, while with a cap of 0 the same state
        // loops on.
        var cap = Decide(Sword, new(2, 5, 0f, 2), "Attack3", s: Loop);
        Assert.Equal((MaxComboActionKind.CancelNow, "cap"), (cap.Kind, cap.Reason));
        Assert.Equal(MaxComboActionKind.TriggerSwing1,
            Decide(Sword, new(2, 5, 0f, 2), "Attack3", s: Loop with { MaxComboLoopCap = 0 }).Kind);
    }

    /// <summary>
    /// Each row clears the previous row's failing condition while every later one still fails, so
    /// the reasons come out in Watch's priority. Exactly 1 s since the step is not yet a timeout,
    /// so that row has no reason.
    /// </summary>
    [Theory]
    [InlineData(false, false, true, true, 2f, "disabled")]
    [InlineData(true, false, true, true, 2f, "instance")]
    [InlineData(true, true, true, true, 2f, "stagger")]
    [InlineData(true, true, false, true, 2f, "dodge")]
    [InlineData(true, true, false, false, 1.01f, "timeout")]
    [InlineData(true, true, false, false, 1f, "")]
    public void Watch_aborts_a_running_run_in_its_order(bool on, bool same, bool staggering, bool dodging, float since, string reason)
    {
        var s = Cycle with { MaxCombo = on };
        var a = MaxComboPolicy.Watch(Sword, new(1, 5, 0f), same, s, since, staggering, dodging);
        Assert.Equal(reason, a.Reason);
        // An idle state aborts nothing, even with every abort condition present.
        Assert.Equal(MaxComboActionKind.None, MaxComboPolicy.Watch(Sword, MaxComboState.Idle, false, s, since, true, true).Kind);
        // Decide takes no dodge input, so only the rows without a dodge must give Watch's reason.
        if (!dodging) Assert.Equal(reason, Decide(Sword, new(1, 5, 0f), "Attack2", s: s, same: same, since: since, staggering: staggering).Reason);
    }

    [Fact]
    public void Next_counts_loops_only_after_the_first_pass()
    {
        // From idle, TriggerSwing1 records the passed value 9 and time 1 with loop 0.
        var start = MaxComboPolicy.Next(MaxComboState.Idle, MaxComboAction.TriggerSwing1, 9, 1f);
        Assert.Equal(new MaxComboState(1, 9, 1f, 0), start);
        // Later steps keep the start value (still 9, not 4) and only replace the step time.
        var s2 = MaxComboPolicy.Next(start, MaxComboAction.TriggerSwing2, 4, 2f);
        Assert.Equal(new MaxComboState(2, 9, 2f, 0), s2);
        // Going from step 2 back to swing 1 counts a loop, 0 to 1. After that TriggerSwing2 also
        // counts, 1 to 2, whereas in the first pass it left 0.
        var back = MaxComboPolicy.Next(s2, MaxComboAction.TriggerSwing1, 4, 3f);
        Assert.Equal(new MaxComboState(1, 9, 3f, 1), back);
        Assert.Equal(2, MaxComboPolicy.Next(back, MaxComboAction.TriggerSwing2, 4, 4f).Loop);
        Assert.Equal(3.5f, MaxComboPolicy.Next(back, MaxComboAction.Progress, 4, 3.5f).StepTime);
        // Progress on idle stays idle, End returns to idle, and None leaves the state as it was.
        Assert.Equal(MaxComboState.Idle, MaxComboPolicy.Next(MaxComboState.Idle, MaxComboAction.Progress, 4, 3.5f));
        Assert.Equal(MaxComboState.Idle, MaxComboPolicy.Next(back, MaxComboAction.End("cap"), 4, 5f));
        Assert.Equal(back, MaxComboPolicy.Next(back, MaxComboAction.None, 4, 5f));
    }

    [Fact]
    public void SkipReason_follows_Decide_s_order()
    {
        // Skip varies AxesMaxCombo, so the off row shows the axes profile reads that switch.
        string Skip(MaxComboState st, string clip, int hit = 1, bool eligible = true, bool staggering = false, bool on = true)
            => MaxComboPolicy.SkipReason(Axes, st, clip, hit, Cycle with { AxesMaxCombo = on }, eligible, staggering);
        // A run on its expected clip gives "-", meaning nothing is skipped; a clip that does not
        // match its step gives clip.
        Assert.Equal("-", Skip(new(1, 5, 0f), "DualAxes_Attack_3_2"));
        Assert.Equal("clip", Skip(new(2, 5, 0f), "DualAxes_Attack_3_2"));
        Assert.Equal("off", Skip(MaxComboState.Idle, "x", on: false));
        // With eligibility and stagger both failing, not_eligible wins. The order is off,
        // not_eligible, staggering, clip, not_last_hit.
        Assert.Equal("not_eligible", Skip(MaxComboState.Idle, "x", eligible: false, staggering: true));
        Assert.Equal("staggering", Skip(MaxComboState.Idle, "x", staggering: true));
        Assert.Equal("clip", Skip(MaxComboState.Idle, "x"));
        Assert.Equal("not_last_hit", Skip(MaxComboState.Idle, "DualAxes_Attack_4"));
        Assert.Equal("-", Skip(MaxComboState.Idle, "DualAxes_Attack_4", hit: 2));
    }

    [Fact]
    public void Eligible_needs_the_sword_s_three_swing_primary_or_the_last_level_of_the_axes_four_level_chain()
    {
        // The sword's attack is the secondary, and the weapon's primary must be swing_longsword
        // with 3 levels; 2 levels or another primary fails.
        Assert.True(MaxComboPolicy.Eligible(Sword, "sword_secondary", 0, 1, "swing_longsword", 3, "sword_secondary"));
        Assert.False(MaxComboPolicy.Eligible(Sword, "sword_secondary", 0, 1, "swing_longsword", 2, "sword_secondary"));
        Assert.False(MaxComboPolicy.Eligible(Sword, "sword_secondary", 0, 1, "axe_swing", 3, "sword_secondary"));
        // The axes attack must be at level 3 of a 4-level chain, and a weapon without a secondary
        // animation is rejected.
        Assert.True(MaxComboPolicy.Eligible(Axes, "dualaxes", 3, 4, "dualaxes", 4, "dualaxes_secondary"));
        Assert.False(MaxComboPolicy.Eligible(Axes, "dualaxes", 2, 4, "dualaxes", 4, "dualaxes_secondary"));
        // Level 2 of a 3-level chain fails too, so the chain length itself must be 4.
        Assert.False(MaxComboPolicy.Eligible(Axes, "dualaxes", 2, 3, "dualaxes", 3, "dualaxes_secondary"));
        Assert.False(MaxComboPolicy.Eligible(Axes, "dualaxes", 3, 4, "dualaxes", 4, null));
        // Routes takes an axes combo attack for the axes profile but not a sword secondary.
        Assert.True(MaxComboPolicy.Routes(Axes, AttackKind.AxesCombo, Cycle, true));
        Assert.False(MaxComboPolicy.Routes(Axes, AttackKind.SwordSecondary, Cycle, true));
    }

    [Fact]
    public void SameClip_treats_spaces_as_underscores_and_never_matches_an_empty_clip()
    {
        // A space in the first name matches an underscore, but a trailing space is not trimmed,
        // and empty or null names match nothing, not even each other.
        Assert.True(MaxComboProfile.SameClip("DualAxes Attack 4", "DualAxes_Attack_4"));
        Assert.False(MaxComboProfile.SameClip("DualAxes_Attack_4 ", "DualAxes_Attack_4"));
        Assert.False(MaxComboProfile.SameClip("", ""));
        Assert.False(MaxComboProfile.SameClip(null, "Attack2"));
    }
}
