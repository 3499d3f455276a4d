// Stand-in for the game: the characters, attacks, items and HUD that the plug-in reads and
// patches, with plain bodies. The host (the example or a test) sets the fields a frame would;
// the methods a patch targets are real methods, kept from inlining so Harmony can patch them.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public Animator m_animator = new Animator();
    public CharacterAnimEvent m_animEvent = new CharacterAnimEvent();
    public bool m_staggering;
    public bool m_inDodge;
    public bool m_minorAction;
    public float m_stamina = 100f;

    public float GetStamina() => m_stamina;
    public bool IsStaggering() => m_staggering;
    public bool InDodge() => m_inDodge;
    public bool CanMove() => !m_staggering;
    public bool InMinorAction() => m_minorAction;
}

public class Humanoid : Character
{
    public Attack m_currentAttack;
    public ItemDrop.ItemData m_currentWeapon;
    public bool m_blocking;
    // Seconds since the block was raised; below 0 when it is not.
    public float m_blockTimer = -1f;
    public int m_perfectBlocks;

    public ItemDrop.ItemData GetCurrentWeapon() => m_currentWeapon;
    public ItemDrop.ItemData GetCurrentBlocker() => m_currentWeapon;
    public bool InAttack() => m_currentAttack != null;

    // The attack animation's damage event.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnAttackTrigger()
    {
    }

    // Clears the current attack, then makes the weapon's attack current when stamina allows.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        var weapon = GetCurrentWeapon();
        var attack = weapon == null ? null : secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack;
        if (attack == null) return false;
        m_currentAttack = null;
        var clone = attack.Clone();
        clone.m_character = this;
        clone.m_weapon = weapon;
        if (GetStamina() < clone.GetAttackStamina()) return false;
        m_currentAttack = clone;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (m_currentAttack != null && m_currentAttack.m_weapon == item) m_currentAttack = null;
        if (m_currentWeapon == item) m_currentWeapon = null;
    }

    // A blockable hit while blocking goes to BlockAttack; the stand-in applies no damage.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (hit.m_blockable && IsBlocking()) BlockAttack(hit, hit.m_attacker);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsBlocking() => m_blocking;

    // Refuses a hit from behind or without a blocker; a timed block early enough is perfect.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool BlockAttack(HitData hit, Character attacker)
    {
        var blocker = GetCurrentBlocker();
        if (Vector3.Dot(hit.m_dir, transform.forward) > 0f || blocker == null) return false;
        if (blocker.m_shared.m_timedBlockBonus > 1f && m_blockTimer >= 0f && m_blockTimer < 0.25f) m_perfectBlocks++;
        return true;
    }
}

public class HitData
{
    public bool m_blockable = true;
    public Vector3 m_dir;
    public Character m_attacker;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public bool m_attackHold;
    public bool m_secondaryAttackHold;
    public bool m_attack;
    public bool m_secondaryAttack;
    public bool m_placeMode;
    public bool m_encumbered;
    public bool m_dodgeInvincible;
    // The frame whose attack answer is cached, and that answer.
    public int m_cachedFrame = -1;
    public bool m_cachedAttack;

    public bool InPlaceMode() => m_placeMode;
    public bool IsEncumbered() => m_encumbered;

    // The frame's control input.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold, bool block, bool blockHold)
    {
        m_attack = attack;
        m_attackHold = attackHold;
        m_secondaryAttack = secondaryAttack;
        m_secondaryAttackHold = secondaryAttackHold;
        m_blocking = blockHold;
    }

    // The dodge animation's event that ends its invincibility.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDodgeMortal() => m_dodgeInvincible = false;
}

public class Attack
{
    public string m_attackAnimation = "";
    public int m_currentAttackCainLevel;
    public int m_attackChainLevels = 1;
    public float m_attackStamina;
    public float m_damageMultiplier = 1f;
    public float m_lastChainDamageMultiplier = 1f;
    public Humanoid m_character;
    public ItemDrop.ItemData m_weapon;

    public Attack Clone() => (Attack)MemberwiseClone();
    public float GetAttackStamina() => m_attackStamina;
}

public class ItemDrop
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public class SharedData
        {
            public string m_name = "";
            public Attack m_attack;
            public Attack m_secondaryAttack;
            public float m_timedBlockBonus = 1f;
        }
    }
}

public class CharacterAnimEvent
{
    public float m_pauseTimer;
    public float m_pauseSpeed = 1f;
}

// Keeps the last message shown and prints it.
public class MessageHud
{
    public static MessageHud instance;
    public string m_lastMessage;

    public enum MessageType
    {
        TopLeft,
    }

    public void ShowMessage(MessageType type, string text)
    {
        m_lastMessage = text;
        Console.WriteLine($"[HUD {type}] {text}");
    }
}

public static class MonoUpdaters
{
    public static int UpdateCount;
}
