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

    public bool IsStaggering() => m_staggering;
    public bool InDodge() => m_inDodge;
    public bool CanMove() => !m_staggering;
    public bool InMinorAction() => m_minorAction;
}

public class Humanoid : Character
{
    public Attack m_currentAttack;
    public ItemDrop.ItemData m_currentWeapon;

    public ItemDrop.ItemData GetCurrentWeapon() => m_currentWeapon;
    public bool InAttack() => m_currentAttack != null;

    // The attack animation's damage event.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnAttackTrigger()
    {
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public bool m_attackHold;
    public bool m_secondaryAttackHold;
    public float m_stamina = 100f;
    // The frame whose attack answer is cached, and that answer.
    public int m_cachedFrame = -1;
    public bool m_cachedAttack;

    public float GetStamina() => m_stamina;
}

public class Attack
{
    public string m_attackAnimation = "";
    public int m_currentAttackCainLevel;
    public int m_attackChainLevels = 1;
    public float m_attackStamina;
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
