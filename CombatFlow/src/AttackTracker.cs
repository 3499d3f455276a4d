/*
 * Follows each classified attack and decides, on each damage event, whether to cancel it.
 * OnAttackStarted logs the start and, through Canceller.TryConsumeRelaunch, whether it follows a
 * cancel. OnDamageEvent counts the hit, reads clip timing and lets MaxComboRun or CancelPolicy
 * decide. It then either cancels at once or stores one pending cancel due DelayAfterHit seconds
 * later. Tick runs MaxComboRun and Canceller recovery. It fires the pending cancel only while that
 * same attack is still current on the local player.
 */
using CombatFlow.Core;
using UnityEngine;

namespace CombatFlow;

internal static class AttackTracker
{
    /// <summary>
    /// One pending delayed cancel: the player, the attack it was decided for, the emote and the
    /// Time.time it falls due.
    /// </summary>
    private static Player? _pendingPlayer;
    private static Attack? _pendingAttack;
    private static CancelEmote _pendingEmote;
    private static float _pendingDue;
    /// <summary>
    /// Numbers the damage events of each attack. The shot number feeds the policy and the "n" log
    /// field.
    /// </summary>
    private static readonly DamageCounter Counter = new();
    /// <summary>
    /// Timing with no event times, used when no clip can be read.
    /// </summary>
    private static readonly ClipTiming NoTiming = new(System.Array.Empty<float>(), null);
    private static bool _tickReported;

    internal static void OnAttackStarted(Player player)
    {
        Attack? atk = player.m_currentAttack;
        // Consumed before the null and logging checks, so an in-flight cancel is ended on every
        // start, even with logging off.
        bool wasRelaunched = Canceller.TryConsumeRelaunch(out var dtSinceCancel);
        if (atk == null || !ReviewLog.On) return;
        AttackKind kind = AttackClassifier.Classify(atk.m_attackAnimation);
        if (kind == AttackKind.None) return;

        string lvl = atk.m_currentAttackCainLevel.ToString();
        ReviewLog.Write("attack_start", ("kind", kind.ToString()), ("lvl", lvl), ("levels", atk.m_attackChainLevels.ToString()),
            ("clip", "-"), ("stateSpeed", "-"), ("trigger", TriggerName(atk)));
        if (wasRelaunched)
            ReviewLog.Write("relaunch", ("kind", kind.ToString()), ("lvl", lvl), ("dtSinceCancel", DebugLine.Num(dtSinceCancel)));
    }

    internal static void OnDamageEvent(Player player, CancelSettings s)
    {
        Attack? atk = player.m_currentAttack;
        if (atk == null || player.GetCurrentWeapon() == null || player.m_animator == null) return;
        AttackKind kind = AttackClassifier.Classify(atk.m_attackAnimation);
        if (kind == AttackKind.None) return;

        // This event's shot number within atk, e.g. the second hit of one swing gives 2.
        int shot = Counter.Register(atk);

        // Reads the current or next clip, whichever ClipPick chose, and falls back to NoTiming.
        ClipTiming timing = ClipTimingCache.ForCurrent(player.m_animator, out float stateSpeed, out string clipName, out float clipT, out string clipPick) ?? NoTiming;
        string lvl = atk.m_currentAttackCainLevel.ToString();

        // Tells MaxComboRun that the timing came from the clip being transitioned into.
        bool nextClip = clipPick == ClipPick.LogValue(ClipPickResult.Next);
        CancelDecision decision;
        // When MaxComboRun takes the hit, it alone decides: cancelNow cancels as "ok", otherwise
        // "maxcombo". Otherwise the policy gets its hit count if positive, else this attack's shot
        // number.
        if (MaxComboRun.OnHit(player, atk, kind, s, clipName, nextClip,
                out bool cancelNow, out int hits))
            decision = new CancelDecision(cancelNow, cancelNow ? "ok" : "maxcombo");
        else
            decision = CancelPolicy.ShouldCancel(kind, timing, hits > 0 ? hits : shot, stateSpeed, s);
        // With no delay, ShouldFireNow re-checks the decision against stagger right away. Delayed
        // cancels are re-checked in TickCore instead.
        if (s.DelayAfterHit <= 0f)
            decision = CancelPolicy.ShouldFireNow(decision, player.IsStaggering());

        if (ReviewLog.On)
        {
            ReviewLog.Write("damage", ("kind", kind.ToString()), ("lvl", lvl),
                ("n", $"{shot}/{timing.DamageEventTimes.Count}"), ("clipT", DebugLine.Num(clipT)),
                ("clip", clipName), ("stateSpeed", DebugLine.Num(stateSpeed)), ("clipPick", clipPick));
            LogDecision(kind, lvl, decision.Cancel, decision.Reason);
        }
        if (!decision.Cancel) return;

        // Only one pending cancel is kept, so a later hit before it falls due replaces it and
        // restarts the delay. Example: DelayAfterHit 0.2 at Time.time 10.0 fires on the first Tick
        // at or after 10.2.
        if (s.DelayAfterHit > 0f)
        {
            _pendingPlayer = player; _pendingAttack = atk;
            _pendingEmote = s.Emote;
            _pendingDue = Time.time + s.DelayAfterHit;
        }
        else Canceller.Cancel(player, s.Emote, kindOverride: null);
    }

    private static void LogDecision(AttackKind kind, string lvl, bool cancel, string reason)
    {
        ReviewLog.Write("decision", ("kind", kind.ToString()), ("lvl", lvl),
            ("cancel", DebugLine.Bool(cancel)), ("reason", reason));
    }

    internal static void Tick()
    {
        // The first exception is logged. Later ones are swallowed silently through _tickReported.
        try { TickCore(); }
        catch (System.Exception e)
        {
            if (_tickReported) return;
            _tickReported = true;
            ReviewLog.Log?.LogError($"{nameof(AttackTracker)}.{nameof(Tick)}: {e}");
        }
    }

    private static void TickCore()
    {
        MaxComboRun.Tick(Plugin.Current);  // runs while disabled too

        // While disabled, the pending cancel is dropped and Canceller undoes its own state.
        if (!Plugin.Current.Enabled)
        {
            _pendingPlayer = null;
            _pendingAttack = null;
            Canceller.Disable();
            return;
        }
        Canceller.TickRecovery();   // the emote may never have entered; expire then

        // The pending fields are cleared before firing, so each stored cancel is tried once.
        if (_pendingAttack == null || Time.time < _pendingDue) return;
        Player? p = _pendingPlayer;
        Attack? a = _pendingAttack;
        CancelEmote emote = _pendingEmote;
        _pendingPlayer = null;
        _pendingAttack = null;

        // The cancel still applies only if the stored player is the local player.
        // ShouldFireDelayed also gets whether the same attack is still current and whether the
        // player is staggering or in an attack.
        bool alive = p != null && p == Player.m_localPlayer;
        CancelDecision decision = CancelPolicy.ShouldFireDelayed(
            true,
            alive && p!.m_currentAttack == a,
            alive && p!.IsStaggering(),
            alive && p!.InAttack());
        if (!decision.Cancel)
        {
            // The stored attack is known non-null from the check above.
            if (ReviewLog.On)
                LogDecision(AttackClassifier.Classify(a.m_attackAnimation), a.m_currentAttackCainLevel.ToString(),
                    cancel: false, decision.Reason);
            return;
        }
        Canceller.Cancel(p!, emote, kindOverride: null);
    }

    private static string TriggerName(Attack atk)
    {
        // A one-level attack uses its animation name. Longer chains append the level, e.g.
        // animation "atk" at level 2 gives "atk2".
        return atk.m_attackChainLevels <= 1
            ? atk.m_attackAnimation
            : atk.m_attackAnimation + atk.m_currentAttackCainLevel;
    }
}
