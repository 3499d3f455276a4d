/*
 * Drives the plug-in end to end through the Host. It covers config loading and its log line, the
 * quiet default log, the F8 toggle, and cancels on the last hit or after a delay. It also covers
 * the recovery that ends the cancel emote, the sword and axes max combo runs, and the lab state
 * line. Each test builds a fresh Host that writes the config, wakes the plug-in and captures its
 * output. Frame advances time by hand and Start plus Hit play a swing, so timings follow the dt
 * values passed.
 */
using UnityEngine;

namespace CombatFlow.Tests;

// The plug-in's jobs, run through Plugin.Awake and the stand-in game's patched methods.
public class PluginTests
{
    [Fact]
    public void Loading_writes_the_config_line_with_the_cfg_entries()
    {
        using var host = new Host(Host.DebugOn, "[Sword]\nMax combo mode = Cycle");
        Assert.Contains("CombatFlow 0.1.0 loaded", host.Output);
        // Exactly one config line is written, and it carries the Cycle mode from the cfg.
        Assert.Contains("enabled=true maxCombo=true maxComboMode=Cycle", Assert.Single(host.Lines("config")));
    }

    [Fact]
    public void With_Debug_log_off_a_cancel_writes_no_line()
    {
        // With no config the debug log stays off. The cancel still happens, but the only output is
        // the load line.
        using var host = new Host();
        host.Start(host.Sword().m_shared.m_attack, 2);
        host.Hit("Attack3", 0.4f, 0.4f);
        Assert.Contains("emote_nonono", host.Animator.triggers);
        Assert.Equal("[Info   :CombatFlow] CombatFlow 0.1.0 loaded", host.Output.Trim());
    }

    [Fact]
    public void Hotkey_toggles_Enabled_unless_a_gui_control_has_focus()
    {
        using var host = new Host(Host.DebugOn);
        // F8 turns Enabled off, logs one toggle line and shows the OFF message.
        host.Frame(key: KeyCode.F8);
        Assert.Contains("enabled=false", Assert.Single(host.Lines("toggle")));
        Assert.Equal("CombatFlow OFF", MessageHud.instance.m_lastMessage);

        // While a GUI control has keyboard focus, F8 is ignored, so there is still one toggle
        // line.
        GUIUtility.keyboardControl = 7;
        host.Frame();
        host.Frame(key: KeyCode.F8);
        Assert.Single(host.Lines("toggle"));

        GUIUtility.keyboardControl = 0;
        host.Frame();
        // With focus cleared, F8 turns the plug-in back on.
        host.Frame(key: KeyCode.F8);
        Assert.Equal("CombatFlow ON", MessageHud.instance.m_lastMessage);
    }

    [Fact]
    public void Last_hit_cancels_at_once()
    {
        using var host = new Host(Host.DebugOn);
        // Level 2 is the last of the sword's three-level chain. The clip sits at 0.4 with its only
        // hit at 0.4, so this is the last hit and the cancel fires within the Hit call.
        host.Start(host.Sword().m_shared.m_attack, 2);
        host.Hit("Attack3", 0.4f, 0.4f);
        Assert.Contains("emote_nonono", host.Animator.triggers);
        Assert.Contains("cancel=true reason=ok", Assert.Single(host.Lines("decision")));
        Assert.Contains("kind=SwordCombo lvl=2 emote=NoNoNo", Assert.Single(host.Lines("cancel")));
    }

    [Fact]
    public void Delay_after_hit_cancels_when_due_unless_a_new_attack_superseded_it()
    {
        using var host = new Host(Host.DebugOn, "Delay after hit (s) = 0.1");
        var primary = host.Sword().m_shared.m_attack;
        host.Start(primary, 2);
        host.Hit("Attack3", 0.4f, 0.4f);
        // Starting the attack again before the 0.1 s delay is due replaces the current attack. The
        // frame at 0.11 s therefore drops the pending cancel as superseded.
        host.Start(primary, 2);
        host.Frame(0.11f);
        Assert.Contains("cancel=false reason=superseded", host.Lines("decision").Last());
        Assert.Empty(host.Lines("cancel"));

        // With no newer attack, the cancel has not fired after 0.05 s and has fired after 0.11 s.
        host.Hit("Attack3", 0.4f, 0.4f);
        host.Frame(0.05f);
        Assert.DoesNotContain("emote_nonono", host.Animator.triggers);
        host.Frame(0.06f);
        Assert.Contains("emote_nonono", host.Animator.triggers);
    }

    [Fact]
    public void Recovery_ends_the_emote_on_release_held_timeout_expiry_and_disable()
    {
        using var host = new Host(Host.DebugOn);
        var primary = host.Sword().m_shared.m_attack;
        // CancelInto sets the hold flag and cancels on a last hit. It can also put the animator in
        // the emote state, which the recovery watches.
        void CancelInto(bool emote, bool held)
        {
            host.Player.m_attackHold = held;
            host.Start(primary, 2);
            host.Hit("Attack3", 0.4f, 0.4f);
            if (emote) host.State("Emote", 0.1f, Host.TagEmote);
        }

        // Released with the emote playing, the next frame stops the emote with reason released and
        // raises emote_stop.
        CancelInto(emote: true, held: false);
        host.Frame();
        Assert.Contains("reason=released", host.Lines("recovery_stop").Last());
        Assert.Contains("emote_stop", host.Animator.triggers);

        // Held, nothing more stops after 0.12 s, but after 0.18 s the hold times out.
        CancelInto(emote: true, held: true);
        host.Frame(0.06f);
        host.Frame(0.06f);
        Assert.Single(host.Lines("recovery_stop"));
        host.Frame(0.06f);
        Assert.Contains("reason=held_timeout", host.Lines("recovery_stop").Last());

        // Without the emote state nothing is stopped. The recovery expires after 1.6 s, though not
        // after 1.4 s.
        CancelInto(emote: false, held: false);
        host.Frame(1.4f);
        Assert.Empty(host.Lines("recovery_expire"));
        host.Frame(0.2f);
        Assert.Contains("reason=expired", Assert.Single(host.Lines("recovery_expire")));

        CancelInto(emote: true, held: true);
        // Turning the plug-in off with F8 ends the recovery with reason disabled.
        host.Frame(key: KeyCode.F8);
        host.Frame();
        Assert.Contains("reason=disabled", host.Lines("recovery_stop").Last());
        Assert.DoesNotContain("emote_nonono", host.Animator.triggers);
    }

    [Fact]
    public void Sword_max_combo_in_Cycle_chains_both_swings_then_cancels()
    {
        using var host = new Host(Host.DebugOn, "[Sword]\nMax combo mode = Cycle");
        // The secondary attack is the run's start.
        host.Start(host.Sword().m_shared.m_secondaryAttack);
        // Each step's last hit triggers the next swing: R4 starts swing 1 and Attack2 starts swing
        // 2. In Cycle mode Attack3 cancels, giving one maxcombo line per step, three in all.
        host.Hit("Sword-Attack-R4", 0.5f, 0.5f);
        Assert.Equal(["swing_longsword1"], host.Animator.triggers);
        host.Frame();
        host.Hit("Attack2", 0.3f, 0.3f);
        Assert.Equal(["swing_longsword2"], host.Animator.triggers);
        host.Frame();
        host.Hit("Attack3", 0.4f, 0.4f);
        Assert.Contains("emote_nonono", host.Animator.triggers);
        Assert.Equal(3, host.Lines("maxcombo").Length);
        Assert.Single(host.Lines("cancel"));
    }

    [Fact]
    public void Sword_max_combo_in_Loop_goes_on_while_held_and_ends_at_the_cap_or_on_release()
    {
        // The default mode loops, here with a cap of 1, while the secondary button is held.
        using var host = new Host(Host.DebugOn, "[Sword]\nMax combo loop cap = 1");
        var secondary = host.Sword().m_shared.m_secondaryAttack;
        host.Player.m_secondaryAttackHold = true;
        host.Start(secondary);
        host.Hit("Sword-Attack-R4", 0.5f, 0.5f);
        host.Hit("Attack2", 0.3f, 0.3f);
        // The Attack3 hit loops back to swing 1 instead of cancelling.
        host.Hit("Attack3", 0.4f, 0.4f);
        Assert.Equal(["swing_longsword1"], host.Animator.triggers);
        // The next Attack2 hit reaches the cap, ends the run with reason cap and cancels.
        host.Hit("Attack2", 0.3f, 0.3f);
        Assert.Contains("reason=cap", Assert.Single(host.Lines("maxcombo_end")));
        Assert.Contains("emote_nonono", host.Animator.triggers);

        host.Start(secondary);
        host.Hit("Sword-Attack-R4", 0.5f, 0.5f);
        host.Hit("Attack2", 0.3f, 0.3f);
        // Releasing during swing 2 ends the run at the Attack3 hit with reason released.
        host.Player.m_secondaryAttackHold = false;
        host.Hit("Attack3", 0.4f, 0.4f);
        Assert.Contains("reason=released", host.Lines("maxcombo_end").Last());
        Assert.Contains("emote_nonono", host.Animator.triggers);
    }

    [Fact]
    public void Axes_max_combo_chains_the_third_and_fourth_blows_after_the_finisher()
    {
        // Only the [Sword] section's mode is set, and the axes run also ends after a single pass.
        using var host = new Host(Host.DebugOn, "[Sword]\nMax combo mode = Cycle");
        var axes = host.Wield("Axes", "dualaxes", 4, "dualaxes_secondary");
        // Level 3 of the four-level dualaxes chain is the finisher; its clip has hits at 0.3 and
        // 0.5.
        host.Start(axes.m_shared.m_attack, 3);
        // The first hit is not the clip's last, so nothing fires; the second starts the run with
        // dualaxes2.
        host.Hit("DualAxes_Attack_4", 0.3f, 0.3f, 0.5f);
        Assert.Empty(host.Animator.triggers);
        host.Hit("DualAxes_Attack_4", 0.5f, 0.3f, 0.5f);
        Assert.Equal(["dualaxes2"], host.Animator.triggers);
        // The first hit of the 3_2 clip only progresses, the second triggers dualaxes3, and the
        // last hit of the next DualAxes_Attack_4 ends the run with the cancel.
        host.Hit("DualAxes_Attack_3_2", 0.2f, 0.2f, 0.4f);
        host.Hit("DualAxes_Attack_3_2", 0.4f, 0.2f, 0.4f);
        Assert.Equal(["dualaxes3"], host.Animator.triggers);
        host.Hit("DualAxes_Attack_4", 0.3f, 0.3f, 0.5f);
        host.Hit("DualAxes_Attack_4", 0.5f, 0.3f, 0.5f);
        Assert.Contains("emote_nonono", host.Animator.triggers);
        // Every maxcombo line is tagged with the axes weapon.
        Assert.All(host.Lines("maxcombo"), l => Assert.Contains("weapon=axes", l));
    }

    [Fact]
    public void Combo_lab_log_writes_a_state_line_when_the_animator_state_changes()
    {
        using var host = new Host(Host.DebugOn + "\nCombo lab log = true");
        host.State("Attack2", 0.1f, Host.TagAttack);
        host.Frame();
        // Two frames in the same state give one state line, so the line is written on a change
        // only.
        host.Frame();
        Assert.Contains("CL t=", Assert.Single(host.Lines("state")));
        // Switching to the emote state writes another line naming its tag.
        host.State("Emote", 0.1f, Host.TagEmote);
        host.Frame();
        Assert.Contains("curTag=emote", host.Lines("state").Last());
    }
}
