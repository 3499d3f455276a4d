/*
 * These tests drive the patched StartAttack and UnequipItem on a Host built from config text, then
 * count and read the log lines that the start and clear hooks wrote. Each test sets up the sword,
 * the attack's chain level and the stamina, then calls the game methods in the order a play
 * session would.
 */
namespace CombatFlow.Tests;

// The attack-start and attack-clear hooks, through StartAttack and UnequipItem as patched.
public class AttackStartTests
{
    [Fact]
    public void After_a_cancel_a_relaunch_is_logged_and_the_block_refuses_a_second_start_until_it_lifts()
    {
        using var host = new Host(Host.DebugOn);
        host.Sword();
        Assert.True(host.Player.StartAttack(null, false));
        // Chain level 2 makes this the third swing of a three-level combo, so the hit that follows
        // is the last one and is the hit that cancels.
        host.Player.m_currentAttack.m_currentAttackCainLevel = 2;
        host.Hit("Attack3", 0.4f, 0.4f);
        host.Frame(0.1f);
        // This start comes 0.1 s after the cancel, so it still succeeds but is logged as a
        // relaunch that carries that delay.
        Assert.True(host.Player.StartAttack(null, false));
        Assert.Equal(2, host.Lines("attack_start").Length);
        Assert.Contains("dtSinceCancel=0.1", Assert.Single(host.Lines("relaunch")));

        // A second start inside the block window is refused. After 0.5 s more, the block lifts
        // with reason window and the next start goes through.
        Assert.False(host.Player.StartAttack(null, false));
        host.Frame(0.5f);
        Assert.Contains("blocked=1 reason=window", Assert.Single(host.Lines("relaunch_block")));
        Assert.True(host.Player.StartAttack(null, false));
    }

    [Fact]
    public void Attack_cleared_lines_tell_a_start_that_failed_for_stamina_and_an_unequip()
    {
        using var host = new Host(Host.DebugOn);
        var sword = host.Sword();
        sword.m_shared.m_attack.m_attackStamina = 12f;
        Assert.True(host.Player.StartAttack(null, false));
        host.Player.m_stamina = 5f;
        // StartAttack clears the current attack before its stamina check, and 5 is below 12. The
        // postfix therefore sees a failed start that was not refused and has no current attack,
        // and logs start_failed with inAttack taken from the prefix's state.
        Assert.False(host.Player.StartAttack(null, false));
        Assert.Contains("via=start_failed secondary=false stamina=5.0 need=12.0 inAttack=true",
            Assert.Single(host.Lines("attack_cleared")));

        host.Player.m_stamina = 50f;
        Assert.True(host.Player.StartAttack(null, false));
        host.Player.UnequipItem(sword);
        Assert.Contains("via=unequip item=Sword", host.Lines("attack_cleared").Last());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Lab_writes_attack_and_hit_lines_with_Enabled_off_and_none_without_its_gate(bool lab)
    {
        // Enabled is off, and the theory argument alone switches the lab gate.
        using var host = new Host($"[General]\nEnabled = false\n{Host.DebugOn}\nCombo lab log = {lab}");
        var primary = host.Sword().m_shared.m_attack;
        primary.m_damageMultiplier = 1.2f;
        primary.m_lastChainDamageMultiplier = 1.5f;
        host.Player.StartAttack(null, false);
        host.Player.m_currentAttack.m_currentAttackCainLevel = 2;
        host.Hit("Attack3", 0.4f, 0.4f);
        Assert.Equal(lab ? 1 : 0, host.Lines("attack").Length);
        // On the last chain level the test expects 1.2 × 1.5 = 1.80 as the hit line's multiplier.
        Assert.Equal(lab ? ["mult=1.80"] : [], host.Lines("hit").Select(l => l.Split(' ').Last().Trim()));
        Assert.Empty(host.Lines("cancel"));
    }
}
