/*
 * Writes an "attack_cleared" line to ReviewLog whenever the player's current attack is dropped,
 * tagged with how it happened. OnUnequip and OnStartFailed stamp _lastSeen with Time.time before
 * writing. That lets OnInstanceAbort log as "unknown" only those aborts that
 * AttackClear.Unexplained does not tie to such a recent known clear. Every game value is read
 * through helpers that turn an exception into "?" and report each failing site once through
 * Report. Callers adds a short trail of the calling methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using CombatFlow.Core;
using HarmonyLib;
using UnityEngine;

namespace CombatFlow;

// attack_cleared: things that cleared m_currentAttack, which StartAttack then checks.
internal static class AttackClearLog
{
    /// <summary>
    /// Time.time of the latest known clear. It starts at AttackClear.Never, which means no known
    /// clear has happened yet.
    /// </summary>
    private static float _lastSeen = AttackClear.Never;
    /// <summary>
    /// Sites that have already logged an error, so a getter that throws on every attack logs only
    /// its first exception.
    /// </summary>
    private static readonly HashSet<string> Reported = [];
    /// <summary>
    /// How many caller frames AttackClear.Callers keeps for the log.
    /// </summary>
    private const int CallerCount = 3;

    internal static void OnUnequip(ItemDrop.ItemData item)
    {
        _lastSeen = Time.time;
        ReviewLog.Write("attack_cleared", ("via", "unequip"),
            ("item", item.m_shared != null ? item.m_shared.m_name : "-"), ("caller", Callers()));
    }

    internal static void OnStartFailed(Player p, bool secondary, bool inAttackBefore)
    {
        _lastSeen = Time.time;
        ReviewLog.Write("attack_cleared", ("via", "start_failed"), ("secondary", DebugLine.Bool(secondary)),
            ("stamina", Get(() => p.GetStamina())), ("need", Need(p, secondary)),
            ("inAttack", DebugLine.Bool(inAttackBefore)), ("inDodge", Get(() => p.InDodge())),
            ("canMove", Get(() => p.CanMove())), ("staggering", Get(() => p.IsStaggering())),
            ("minorAction", Get(() => p.InMinorAction())), ("caller", Callers()));
    }

    internal static void OnInstanceAbort(Player p)
    {
        // Aborts close enough to a logged unequip or failed start are treated as explained and not
        // logged again.
        if (!AttackClear.Unexplained(Time.time, _lastSeen)) return;
        ReviewLog.Write("attack_cleared", ("via", "unknown"), ("current", ComboLab.Anim(p.m_currentAttack)));
    }

    internal static void Report(string where, Exception e)
    {
        // HashSet.Add returns false for a key already present, so each where string is logged at
        // most once.
        if (!Reported.Add(where)) return;
        ReviewLog.Log?.LogError($"{nameof(AttackClearLog)}.{where}: {e}");
    }

    /// <summary>
    /// Stamina cost of the primary or secondary attack. Character and weapon are set on a clone
    /// rather than on the weapon's shared Attack, and GetAttackStamina is read from the clone.
    /// Returns "-" without a weapon or attack, and "?" on an exception.
    /// </summary>
    private static string Need(Player p, bool secondary)
    {
        try
        {
            ItemDrop.ItemData weapon = p.GetCurrentWeapon();
            Attack? attack = weapon?.m_shared == null ? null : secondary ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack;
            if (attack == null) return "-";
            Attack t = attack.Clone();
            t.m_character = p;
            t.m_weapon = weapon;
            return Dp1(t.GetAttackStamina());
        }
        catch (Exception e)
        {
            Report(nameof(Need), e);
            return "?";
        }
    }

    private static string Get(Func<bool> getter)
    {
        // The delegate's method name keys Report, so each getter reports at most once.
        try { return DebugLine.Bool(getter()); }
        catch (Exception e) { Report(getter.Method.Name, e); return "?"; }
    }

    private static string Get(Func<float> getter)
    {
        try { return Dp1(getter()); }
        catch (Exception e) { Report(getter.Method.Name, e); return "?"; }
    }

    private static string Dp1(float v)
    {
        // One decimal in the invariant culture keeps the log the same on every locale, e.g.
        // 12.345f becomes "12.3", never "12,3".
        return v.ToString("0.0", CultureInfo.InvariantCulture);
    }

    private static string Callers()
    {
        try
        {
            // Skipping one frame leaves Callers itself out. GetFrames may return null, hence the
            // empty fallback.
            StackFrame[] frames = new StackTrace(1, false).GetFrames() ?? [];
            IEnumerable<(string?, string?, string?)> list = frames.Select(f =>
            {
                // Each frame becomes namespace, type name and method name, any of which may be
                // null when the frame has no method.
                System.Reflection.MethodBase m = f.GetMethod();
                Type? t = m?.DeclaringType;
                return (t?.Namespace, t?.Name, m?.Name);
            });
            return AttackClear.Callers(list, CallerCount);
        }
        catch (Exception e)
        {
            Report(nameof(Callers), e);
            return "?";
        }
    }
}
