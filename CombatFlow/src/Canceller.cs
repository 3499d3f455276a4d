/*
 * Cancels an attack by setting an emote trigger, or a chained trigger, on the player's animator,
 * then manages the aftermath through shared static state. Cancel and Chain record the state left
 * in CancelledState and restore animation speed; only Cancel sets InFlight. On the next attack
 * start, TryConsumeRelaunch ends the flight and may start a relaunch block. While the block is up,
 * RefuseStartAttack turns attack starts away until RelaunchBlock lifts it. TickRecovery lifts the
 * block, forgets CancelledState, clears the spent emote trigger, and stops or expires the emote.
 * Disable and Reset tear all of it down.
 */
using System;
using CombatFlow.Core;
using UnityEngine;

namespace CombatFlow;

internal static class Canceller
{
    /// <summary>
    /// Compared against AnimatorStateInfo.tagHash to tell attack states from emote states.
    /// </summary>
    private static readonly int TagAttack = Animator.StringToHash("attack");
    private static readonly int TagEmote = Animator.StringToHash("emote");
    private const string EmoteStop = "emote_stop";

    /// <summary>
    /// Set by Cancel. Cleared by TryConsumeRelaunch, by TickRecovery on stop or expiry, and by
    /// Disable and Reset.
    /// </summary>
    internal static bool InFlight;
    /// <summary>
    /// Every dtSinceCancel is measured from this time.
    /// </summary>
    internal static float LastCancelTime;
    internal static int? CancelledState;   // state we left; re-entering it within a frame is a detour
    internal static bool Relaunched;       // a new attack already launched on us

    // The emote trigger has to be cleared on every exit, or the next Play pops a second
    // emote. "emote_stop" is only the recovery OUT; the IN is spent the same way.
    private static string? _emoteTrigger;
    /// <summary>
    /// -1 while not fully in an emote. Otherwise, the Time.time at which the current state became
    /// an emote with no transition running.
    /// </summary>
    private static float _fullyInEmoteSince = -1f;

    public static void Cancel(Player p, CancelEmote e, int? stateTag = null, string? kindOverride = null)
    {
        Animator? a = p.m_animator;
        if (a == null) return;
        float speedBefore = a.speed;
        float pauseTimer = p.m_animEvent != null ? p.m_animEvent.m_pauseTimer : 0f;

        // Prefer the entering (next) state inside a transition.
        bool inNext = a.IsInTransition(0) && a.GetNextAnimatorStateInfo(0).tagHash == (stateTag ?? TagAttack);
        CancelledState = inNext ? a.GetNextAnimatorStateInfo(0).fullPathHash : a.GetCurrentAnimatorStateInfo(0).fullPathHash;
        // Cleared so only a start after this cancel counts as a relaunch.
        Relaunched = false;

        // A block left from an earlier cancel is lifted before the new cancel.
        LiftBlock("cancel");
        // A leftover emote_stop is cleared so it cannot end the new emote as soon as it enters.
        a.ResetTrigger(EmoteStop);
        // Kept so ResetEmoteTrigger can clear the trigger once the emote is entered or the cancel
        // ends.
        _emoteTrigger = CancelEmotes.Trigger(e);
        a.SetTrigger(_emoteTrigger);

        // pauseTimer was read before the triggers changed, and it chooses how speed is restored.
        string plan = ApplySpeedPlan(p, a, pauseTimer);
        InFlight = true;
        LastCancelTime = Time.time;
        _fullyInEmoteSince = -1f;
        if (ReviewLog.On)
        {
            Attack? cur = p.m_currentAttack;
            ReviewLog.Write("cancel", ("kind", kindOverride ?? AttackClassifier.Classify(cur?.m_attackAnimation).ToString()),
                ("lvl", (cur?.m_currentAttackCainLevel ?? 0).ToString()), ("emote", e.ToString()),
                ("pauseTimer", DebugLine.Num(pauseTimer)), ("animSpeedBefore", DebugLine.Num(speedBefore)),
                ("plan", plan));
        }
    }

    // Returns the SpeedPlan key for the log.
    internal static string? Chain(Player p, string trigger, bool useNext, string[] staleTriggers)
    {
        Animator? a = p.m_animator;
        if (a == null) return null;

        float pauseTimer = p.m_animEvent != null ? p.m_animEvent.m_pauseTimer : 0f;
        // useNext counts only during a transition. Otherwise the current state is recorded.
        CancelledState = useNext && a.IsInTransition(0) ? a.GetNextAnimatorStateInfo(0).fullPathHash : a.GetCurrentAnimatorStateInfo(0).fullPathHash;
        Relaunched = false;

        LiftBlock("cancel");
        a.ResetTrigger(EmoteStop);
        // Clears the emote trigger and the caller's stale triggers, so only the new trigger is
        // pending.
        ResetEmoteTrigger(a);
        foreach (string stale in staleTriggers) a.ResetTrigger(stale);
        a.SetTrigger(trigger);

        string? plan = ApplySpeedPlan(p, a, pauseTimer);

        // InFlight is not set here, so TickRecovery tracks only CancelledState and the block after
        // a chain.
        LastCancelTime = Time.time;
        return plan;
    }

    internal static bool TryConsumeRelaunch(out float dtSinceCancel)
    {
        dtSinceCancel = 0f;
        // Any start while CancelledState is set marks a relaunch, even when no emote cancel is in
        // flight.
        if (CancelledState != null) Relaunched = true;
        if (!InFlight) return false;

        InFlight = false;
        _fullyInEmoteSince = -1f;
        dtSinceCancel = Time.time - LastCancelTime;
        // RelaunchBlock.ShouldStart decides from dtSinceCancel whether to block further starts.
        // The refusal counter restarts.
        _blockActive = RelaunchBlock.ShouldStart(dtSinceCancel);
        _blocked = 0;
        Player? p = Player.m_localPlayer;
        if (p != null && p.m_animator != null)
        {
            p.m_animator.ResetTrigger(EmoteStop);
            ResetEmoteTrigger(p.m_animator);
        }
        return true;
    }

    internal static void Disable()
    {
        LiftBlock("disabled");
        // Nothing to undo when no cancel, state or trigger is pending. The block was lifted above
        // in any case.
        if (!InFlight && CancelledState == null && _emoteTrigger == null) return;
        Player? p = Player.m_localPlayer;
        Animator? a = p != null ? p.m_animator : null;
        if (p != null && a != null)
        {
            bool inTrans = a.IsInTransition(0);
            bool inEmote = a.GetCurrentAnimatorStateInfo(0).tagHash == TagEmote;
            bool nextEmote = inTrans && a.GetNextAnimatorStateInfo(0).tagHash == TagEmote;
            // StopOnDisable decides from flight and emote state whether the emote must be ended.
            if (RecoveryPolicy.StopOnDisable(InFlight, inEmote, nextEmote))
            {
                SendEmoteStop(p, a);
                if (ReviewLog.On) ReviewLog.Write("recovery_stop", ("dtSinceCancel", DebugLine.Num(Time.time - LastCancelTime)), ("reason", "disabled"));
            }
            ResetEmoteTrigger(a);
        }
        Reset();
    }

    internal static void Reset()
    {
        InFlight = false;
        CancelledState = null;
        Relaunched = false;
        _fullyInEmoteSince = -1f;
        _emoteTrigger = null;
        _blockActive = false;
        _blocked = 0;
    }

    // ---- relaunch block ----

    private static bool _blockActive;
    private static int _blocked;

    /// <summary>
    /// Returns true to refuse an attack start on h. With no player, or when ShouldLift says so, the
    /// block is lifted and the start allowed. Otherwise ShouldRefuse decides, given whether h is
    /// the local player. Each refusal is counted into _blocked for the lift log.
    /// </summary>
    internal static bool RefuseStartAttack(Humanoid h)
    {
        if (!_blockActive) return false;

        Player? p = Player.m_localPlayer;
        if (p == null || p.m_animator == null) { LiftBlock("no_player"); return false; }

        bool started = RelaunchedAttackBegun(p.m_animator);
        float dtSinceCancel = Time.time - LastCancelTime;
        if (RelaunchBlock.ShouldLift(_blockActive, dtSinceCancel, started))
        {
            LiftBlock(started ? "attack" : "window");
            return false;
        }

        if (!RelaunchBlock.ShouldRefuse(ReferenceEquals(h, p), _blockActive, dtSinceCancel, started))
            return false;

        _blocked++;
        return true;
    }

    /// <summary>
    /// Lifts the block on a tick even when no start attempt comes in.
    /// </summary>
    private static void TickBlock(Player p)
    {
        if (!_blockActive || p.m_animator == null) return;
        bool started = RelaunchedAttackBegun(p.m_animator);
        if (RelaunchBlock.ShouldLift(_blockActive, Time.time - LastCancelTime, started))
            LiftBlock(started ? "attack" : "window");
    }

    private static bool RelaunchedAttackBegun(Animator animator)
    {
        bool inTrans = animator.IsInTransition(0);
        AnimatorStateInfo cur = animator.GetCurrentAnimatorStateInfo(0);
        bool nextAttack = inTrans && animator.GetNextAnimatorStateInfo(0).tagHash == TagAttack;
        // True when the current state is still the cancelled one.
        bool leftCancelled = CancelledState != null && cur.fullPathHash == CancelledState.Value;
        return RelaunchBlock.AttackBegun(inTrans, cur.tagHash == TagAttack, nextAttack, leftCancelled);
    }

    private static void LiftBlock(string via)
    {
        // Does nothing when no block is active, so repeated calls log once.
        if (!_blockActive) return;
        _blockActive = false;
        if (ReviewLog.On) ReviewLog.Write("relaunch_block", ("blocked", _blocked.ToString()), ("reason", via), ("dtSinceCancel", DebugLine.Num(Time.time - LastCancelTime)));
        _blocked = 0;
    }

    // Ends or expires a cancel that is still in flight.
    internal static void TickRecovery()
    {
        // Nothing to track without a flight, a recorded state or a block.
        if (!InFlight && CancelledState == null && !_blockActive) return;
        Player? p = Player.m_localPlayer;
        // Without a player or animator, all cancel state is dropped.
        if (p == null || p.m_animator == null) { Reset(); return; }
        TickBlock(p);

        Animator a = p.m_animator;
        bool inTrans = a.IsInTransition(0);
        AnimatorStateInfo cur = a.GetCurrentAnimatorStateInfo(0);

        if (CancelledState != null)
        {
            int next = inTrans ? a.GetNextAnimatorStateInfo(0).fullPathHash : 0;
            // The next hash is 0 outside a transition. ShouldForget decides from both hashes and
            // Relaunched.
            if (SpeedSkip.ShouldForget(CancelledState, Relaunched, cur.fullPathHash, next))
            {
                CancelledState = null;
                Relaunched = false;
            }
        }

        if (!InFlight) return;

        bool inEmote = cur.tagHash == TagEmote;
        bool nextEmote = inTrans && a.GetNextAnimatorStateInfo(0).tagHash == TagEmote;

        // The trigger is cleared once it is spent, so a later Play does not start a second emote.
        if (_emoteTrigger != null && RecoveryPolicy.EmoteTriggerSpent(inEmote, nextEmote))
            ResetEmoteTrigger(a);

        float now = Time.time;
        // Measures unbroken time fully in the emote. A transition or a non-emote state resets it.
        if (inEmote && !inTrans)
        {
            if (_fullyInEmoteSince < 0f) _fullyInEmoteSince = now;
        }
        else _fullyInEmoteSince = -1f;

        bool charging = p.m_attackHold || p.m_secondaryAttackHold;
        float fullyInEmoteFor = _fullyInEmoteSince < 0f ? 0f : now - _fullyInEmoteSince;

        // Decide gets the charging state, the time fully in the emote and the time since the
        // cancel.
        RecoveryDecision decision = RecoveryPolicy.Decide(InFlight, inEmote, inTrans, charging,
            fullyInEmoteFor, now - LastCancelTime);
        if (decision.Action == RecoveryAction.None) return;

        // Stop also sends emote_stop. Any other non-None action only clears the trigger and ends
        // the flight, and is logged as "recovery_expire".
        if (decision.Action == RecoveryAction.Stop) SendEmoteStop(p, a);
        ResetEmoteTrigger(a);
        InFlight = false;
        _fullyInEmoteSince = -1f;
        if (ReviewLog.On) ReviewLog.Write(decision.Action == RecoveryAction.Stop ? "recovery_stop" : "recovery_expire", ("dtSinceCancel", DebugLine.Num(now - LastCancelTime)), ("reason", decision.Reason));
    }

    private static void ResetEmoteTrigger(Animator animator)
    {
        // The null guard makes repeated calls do nothing after the first.
        if (_emoteTrigger == null) return;
        animator.ResetTrigger(_emoteTrigger);
        _emoteTrigger = null;
    }

    private static void SendEmoteStop(Player p, Animator animator)
    {
        animator.SetTrigger(EmoteStop);
        // Speed is restored again as the emote is stopped.
        float pauseTimer = p.m_animEvent != null ? p.m_animEvent.m_pauseTimer : 0f;
        ApplySpeedPlan(p, animator, pauseTimer);
    }

    private static string ApplySpeedPlan(Player p, Animator animator, float pauseTimer)
    {
        // When SpeedPlan.For calls for rollback, or there is no anim event, animator.speed is set
        // to 1 and "speed" returned. Otherwise m_pauseSpeed is set to 1 and "restore" returned.
        if (SpeedPlan.For(pauseTimer).Rollback || p.m_animEvent == null)
        {
            animator.speed = 1f;
            return "speed";
        }
        p.m_animEvent.m_pauseSpeed = 1f;
        return "restore";
    }
}
