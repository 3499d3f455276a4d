/*
 * Checks the small rule helpers by direct calls. These cover AutoParry's gate order, outcome and
 * facing, and when SwapButtons applies and how it exchanges inputs. They also cover LogGate's two
 * switches, AttackClear's window and caller trace, and the culture-independent DebugLine and
 * LabLine formats. The last test covers the two hit counters.
 */
using System.Globalization;
using CombatFlow.Core;

namespace CombatFlow.Tests.Core;

// The parry, button swap and log rules, and the hit counters.
public class ParryInputAndLogRulesTests
{
    // Each row fails one gate with every later gate failing too, so the first failing gate names
    // the reason.
    [Theory]
    [InlineData(0, "off")]
    [InlineData(1, "off")]
    [InlineData(2, "not_local")]
    [InlineData(3, "not_blockable")]
    [InlineData(4, "behind")]
    [InlineData(5, "no_blocker")]
    [InlineData(6, "dodge")]
    [InlineData(7, "place_mode")]
    [InlineData(8, "encumbered")]
    [InlineData(9, "minor_action")]
    [InlineData(10, "staggering")]
    [InlineData(11, "force")]
    public void Decide_names_the_first_gate_that_fails(int failing, string reason)
    {
        // Gates below failing pass. The first six are pass conditions and the last five are
        // present-when-true conditions, hence the negation. Rows 0 and 1 both read off, and with
        // all eleven passing the verdict is force.
        bool Pass(int gate) => gate < failing;
        var v = AutoParry.Decide(Pass(0), Pass(1), Pass(2), Pass(3), Pass(4), Pass(5),
            !Pass(6), !Pass(7), !Pass(8), !Pass(9), !Pass(10));
        Assert.Equal(reason, v);
        // ForcedBlocking sees only the last five conditions and is true only in the row where none
        // is present, the same row whose verdict is force.
        Assert.Equal(reason == AutoParry.Force, AutoParry.ForcedBlocking(!Pass(6), !Pass(7), !Pass(8), !Pass(9), !Pass(10)));
    }

    [Fact]
    public void Parry_outcome_and_facing()
    {
        // The second flag gives guard_broken first. Perfect needs the third flag and a bonus of
        // 1.5 here; a bonus of 1 is a plain block.
        Assert.Equal("guard_broken", AutoParry.Outcome(1.5f, true, true));
        Assert.Equal("perfect", AutoParry.Outcome(1.5f, false, true));
        Assert.Equal("blocked", AutoParry.Outcome(1f, false, true));
        Assert.Equal("blocked", AutoParry.Outcome(1.5f, false, false));
        // FromFront accepts 0 but not 0.1.
        Assert.True(AutoParry.FromFront(0f));
        Assert.False(AutoParry.FromFront(0.1f));
        // The auto parry switch alone is not enough; Enabled must be on too.
        Assert.False(AutoParry.IsOn(CancelSettings.Default with { AutoParry = true, Enabled = false }));
    }

    [Fact]
    public void Swap_needs_the_setting_a_sword_and_no_place_mode_and_exchanges_the_pairs()
    {
        var s = CancelSettings.Default with { SwapButtons = true };
        Assert.True(SwapButtons.IsOn(s));
        Assert.False(SwapButtons.IsOn(s with { Enabled = false }));
        // The sword's secondary with a three-level swing_longsword primary counts as a sword; the
        // axes do not.
        Assert.True(SwapButtons.IsSword("sword_secondary", "swing_longsword", 3));
        Assert.False(SwapButtons.IsSword("dualaxes_secondary", "dualaxes", 4));
        Assert.True(SwapButtons.ShouldSwap(true, true, false));
        // The third argument is place mode, and it stops the swap.
        Assert.False(SwapButtons.ShouldSwap(true, true, true));
        Assert.Empty(SwapButtons.LabFields(false));
        // The attack pair (true, false) moves into the secondary pair and back, so swapping twice
        // gives the original inputs.
        var inputs = new AttackInputs(true, false, false, true);
        Assert.Equal(new AttackInputs(false, true, true, false), inputs.Swapped());
        Assert.Equal(inputs, inputs.Swapped().Swapped());
    }

    [Fact]
    public void LogGate_needs_the_debug_log_and_lab_lines_also_the_lab_log()
    {
        // Every line needs the debug log; lab lines also need the lab log, while review lines do
        // not.
        Assert.False(LogGate.Allows(LogKind.Review, false, true));
        Assert.True(LogGate.Allows(LogKind.Review, true, false));
        Assert.False(LogGate.Allows(LogKind.Lab, true, false));
        Assert.True(LogGate.Allows(LogKind.Lab, true, true));
    }

    [Fact]
    public void AttackClear_explains_a_clear_within_its_window_and_names_the_callers_outside_the_mod()
    {
        // 0.1 s after the recorded time is within the window and 0.2 s is not; with Never
        // recorded, a clear at 0 is unexplained.
        Assert.False(AttackClear.Unexplained(10.1f, 10f));
        Assert.True(AttackClear.Unexplained(10.2f, 10f));
        Assert.True(AttackClear.Unexplained(0f, AttackClear.Never));
        (string, string, string)[] frames =
        [
            ("CombatFlow.Patches", "P", "Postfix"), ("", "A", "Run"), ("HarmonyLib", "H", "M"), (null, "DMD<x>", "M"),
            ("Game", "B", ""), ("MonoMod.Utils", "U", "M"), ("HarmonyLibraryShim", "C", "Go"), ("", "D", "Go"),
        ];
        // Frames from CombatFlow, HarmonyLib, MonoMod, DMD<> types and frames with no method are
        // passed over. HarmonyLibraryShim is kept, so the match is not a bare prefix. Names join
        // with > and stop at the limit of 2, before D.Go.
        Assert.Equal("A.Run>C.Go", AttackClear.Callers(frames, 2));
        // A limit of 0, or no frame left after filtering, gives "-".
        Assert.Equal("-", AttackClear.Callers(frames, 0));
        Assert.Equal("-", AttackClear.Callers([("CombatFlow", "X", "Y")], 3));
    }

    [Fact]
    public void Debug_and_lab_lines_use_the_invariant_culture_and_one_token_per_value()
    {
        var culture = CultureInfo.CurrentCulture;
        // German culture writes decimals with a comma, so the expected dots prove the formats
        // ignore the current culture; finally restores it.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // A space inside a value becomes an underscore and an empty value becomes "-"; t has
            // three decimals.
            Assert.Equal("AC t=1.500 f=3 ev=cancel plan=a_b kind=-",
                DebugLine.Format(1.5, 3, "cancel", [("plan", "a b"), ("kind", "")]));
            // Lab lines start with CL and add ff; Dp(1.8, 2) gives 1.80.
            Assert.Equal("CL t=0.250 f=4 ff=5 ev=hit mult=1.80",
                LabLine.Format(0.25, 4, 5, "hit", [("mult", LabLine.Dp(1.8, 2))]));
            Assert.Equal("0.123", DebugLine.Num(0.12345));
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void Lab_values_mask_tags_and_the_last_chain_multiplier()
    {
        // The i-th true flag sets bit i: flags 0, 3 and 5 give 1 + 8 + 32 = 41.
        Assert.Equal(1 | 8 | 32, LabLine.InputMask(true, false, false, true, false, true));
        // A tag equal to the first known hash is attack, even when the next hash is the same
        // value; one matching none is other.
        Assert.Equal("attack", LabLine.TagName(1, 1, 1, 3, 4));
        Assert.Equal("other", LabLine.TagName(9, 1, 2, 3, 4));
        // At the last level of a 3-level chain, 1.2 is scaled by 1.5 to 1.8. An earlier level, a
        // factor of 1, or a one-level chain leaves 1.2.
        Assert.Equal(1.8f, LabLine.SwingMultiplier(1.2f, 1.5f, 2, 3), 4);
        Assert.Equal(1.2f, LabLine.SwingMultiplier(1.2f, 1.5f, 1, 3));
        Assert.Equal(1.2f, LabLine.SwingMultiplier(1.2f, 1f, 2, 3));
        Assert.Equal(1.2f, LabLine.SwingMultiplier(1.2f, 1.5f, 0, 1));
    }

    [Fact]
    public void Hit_counters_restart_on_a_new_attack_or_clip_and_on_reset()
    {
        var swings = new SwingHitCounter();
        // Repeats on id 5 with Attack2 count 1, 2; a new clip or a new id restarts at 1, and so
        // does Reset.
        Assert.Equal(1, swings.Register(5, "Attack2"));
        Assert.Equal(2, swings.Register(5, "Attack2"));
        Assert.Equal(1, swings.Register(5, "Attack3"));
        Assert.Equal(1, swings.Register(6, "Attack3"));
        swings.Reset();
        Assert.Equal(1, swings.Register(6, "Attack3"));

        // The count restarts for each different object. The equal but separate string also
        // restarts it, so objects are told apart by reference, not value.
        var damage = new DamageCounter();
        var attack = new Attack();
        Assert.Equal(1, damage.Register(attack));
        Assert.Equal(2, damage.Register(attack));
        Assert.Equal(1, damage.Register(new Attack()));
        Assert.Equal(1, damage.Register("a"));
        Assert.Equal(1, damage.Register(new string('a', 1)));
    }
}
