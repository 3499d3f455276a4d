/*
 * Runs the dodge cancel, the button swap and the auto parry through a Host, which loads the
 * plug-in with a written config and drives the player's methods. Each test asserts the effect on
 * the player or animator and the event lines the plug-in logged.
 */
using UnityEngine;

namespace CombatFlow.Tests;

// The dodge cancel, the button swap and the auto parry, through the patched stand-in game.
public class FeatureTests
{
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void End_of_dodge_invincibility_cancels_the_roll_only_with_the_setting_on(bool on)
    {
        using var host = new Host(Host.DebugOn, $"[Dodge]\nCancel after invincibility = {on}");
        // The player sits in the dodge state at 0.3 of the clip when the invincibility ends.
        host.State("Dodge", 0.3f, Animator.StringToHash("dodge"));
        host.Player.OnDodgeMortal();
        // On, the cancel shows as the emote_nonono trigger plus exactly one cancel line of kind
        // dodge; off, neither appears.
        Assert.Equal(on, host.Animator.triggers.Contains("emote_nonono"));
        Assert.Equal(on ? 1 : 0, host.Lines("cancel").Count(l => l.Contains("kind=dodge")));
    }

    [Fact]
    public void Swap_attack_buttons_swaps_with_a_sword_outside_place_mode_and_the_lab_writes_the_input()
    {
        // Combo lab log is added so input lines are written.
        using var host = new Host(Host.DebugOn + "\nCombo lab log = true", "[Sword]\nSwap attack buttons = true");
        var p = host.Player;
        host.Sword();
        // Attack and attack hold are pressed; with a sword they arrive on the secondary pair, and
        // the lab line records swapped=1.
        p.SetControls(default, true, true, false, false, false, false);
        Assert.Equal((false, false, true, true), (p.m_attack, p.m_attackHold, p.m_secondaryAttack, p.m_secondaryAttackHold));
        Assert.Contains("attack=0 attackHold=0 secondary=1 secondaryHold=1 block=0 blockHold=0 swapped=1",
            Assert.Single(host.Lines("input")));

        // In place mode the inputs stay put, and the last input line ends at blockHold, with no
        // swapped field.
        p.m_placeMode = true;
        p.SetControls(default, true, true, false, false, false, false);
        Assert.Equal((true, true), (p.m_attack, p.m_attackHold));
        Assert.EndsWith("blockHold=0", host.Lines("input").Last().TrimEnd());

        p.m_placeMode = false;
        // An axe is not a sword, so its inputs are not swapped.
        host.Wield("Axe", "axe_swing", 3, "axe_secondary");
        p.SetControls(default, true, true, false, false, false, false);
        Assert.Equal((true, true), (p.m_attack, p.m_attackHold));
    }

    [Fact]
    public void Auto_parry_blocks_a_hit_from_the_front_as_perfect_but_not_from_behind_or_in_a_dodge_and_a_late_block_is_plain()
    {
        using var host = new Host(Host.DebugOn + "\nCombo lab log = true", "[Combat]\nAuto perfect parry = true");
        // A timed block bonus of 1.5 on the sword lets the forced block count as perfect.
        host.Sword().m_shared.m_timedBlockBonus = 1.5f;
        var attacker = new Character();
        // A hit travelling along -z counts as from the front and one along +z as from behind.
        host.Player.Damage(new HitData { m_dir = new Vector3(0f, 0f, -1f), m_attacker = attacker });
        Assert.Equal(1, host.Player.m_perfectBlocks);
        Assert.Contains("reason=force outcome=perfect", Assert.Single(host.Lines("parry")));

        host.Player.Damage(new HitData { m_dir = new Vector3(0f, 0f, 1f), m_attacker = attacker });
        Assert.Contains("reason=behind outcome=-", host.Lines("parry").Last());
        host.Player.m_inDodge = true;
        host.Player.Damage(new HitData { m_dir = new Vector3(0f, 0f, -1f), m_attacker = attacker });
        Assert.Contains("reason=dodge outcome=-", host.Lines("parry").Last());
        Assert.Equal(1, host.Player.m_perfectBlocks);
        // Only the front hit raised the block, so there is one line turning it on and one turning
        // it off.
        Assert.Equal(["on=1", "on=0"], host.Lines("block").Select(l => l.Split(' ').Last().Trim()));

        // Switched off, a block held past the timed window is a plain block, shield bonus or not.
        host.Player.m_inDodge = false;
        // F8 turns the plug-in off, so the parry reason becomes off.
        host.Frame(key: KeyCode.F8);
        host.Player.m_blocking = true;
        host.Player.m_blockTimer = 1f;
        host.Player.Damage(new HitData { m_dir = new Vector3(0f, 0f, -1f), m_attacker = attacker });
        Assert.Contains("reason=off outcome=blocked", host.Lines("parry").Last());
    }
}
