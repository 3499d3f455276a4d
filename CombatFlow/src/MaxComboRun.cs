/*
 * Runs the max combo loop for the local player. OnHit is called for each hit, asks MaxComboPolicy
 * what to do, and applies the answer: it fires the next swing trigger through Canceller.Chain,
 * advances the step, or tells the caller to cancel. Tick watches a running combo every frame and
 * aborts it when the policy says so. Both share static state: the policy state, the chained Attack
 * object, its profile and the swing-hit counter. Any exception is reported once per path and drops
 * everything back to Idle.
 */
using System;
using System.Runtime.CompilerServices;
using CombatFlow.Core;
using UnityEngine;

namespace CombatFlow
{
    // The max combo driver: on each hit, MaxComboPolicy decides whether to chain the next swing,
    // end the run with the cancel emote, or abort it.
    internal static class MaxComboRun
    {
        private static readonly int TagDodge = Animator.StringToHash("dodge");
        private static readonly SwingHitCounter SwingHits = new SwingHitCounter();

        private static MaxComboState _state = MaxComboState.Idle;
        private static Attack _attack;
        private static MaxComboProfile _profile = MaxComboProfile.Sword;
        private static bool _hitReported;
        private static bool _tickReported;

        // A hit was raised: run the policy for it. cancelNow asks the caller to cancel right away.
        internal static bool OnHit(Player p, Attack atk, AttackKind kind, CancelSettings s,
                                   string clip, bool clipIsNext, out bool cancelNow, out int swingHit)
        {
            cancelNow = false;
            swingHit = 0;
            var startProfile = MaxComboProfile.For(kind);
            // With no run active, a hit kind that has no profile, or whose profile is off in these
            // settings, is ignored before anything is touched.
            if (!_state.Running && (startProfile == null || !startProfile.IsOn(s))) return false;
            var prior = _state.Running;
            // A running combo keeps the profile it started with, even if this hit's kind maps to
            // another one.
            var profile = prior ? _profile : startProfile;
            var sameAttack = ReferenceEquals(atk, _attack);
            var priorStep = _state.Step;
            try
            {
                var eligible = startProfile != null && Eligible(startProfile, p, atk);
                // The routing check only gates starting a run; once running, every hit reaches the
                // policy so it can progress, end or abort the loop.
                if (!(startProfile != null && MaxComboPolicy.Routes(startProfile, kind, s, eligible)) && !prior)
                {
                    return false;
                }
                var now = Time.time;
                var staggering = p.IsStaggering();
                // RuntimeHelpers.GetHashCode gives the object-identity hash, so the id follows
                // this Attack instance and ignores any overridden GetHashCode.
                var id = RuntimeHelpers.GetHashCode(atk);
                swingHit = SwingHits.Register(id, clip);
                var action = MaxComboPolicy.Decide(profile, _state, clip, swingHit, sameAttack, s,
                    now - _state.StepTime, eligible, staggering, Held(profile, p));
                if (action.Kind == MaxComboActionKind.Abort)
                {
                    // Abort sets _state to Idle and resets _profile's abort triggers, so the
                    // second Decide below judges the hit as the first of a new run, with
                    // sameAttack false and zero elapsed time.
                    Abort(p, action.Reason);
                    action = MaxComboAction.None;
                    if (startProfile != null)
                    {
                        // The menu button interrupted a loop: the new attack starts a fresh run.
                        profile = startProfile;
                        action = MaxComboPolicy.Decide(profile, _state, clip, swingHit, false, s, 0f,
                            eligible, staggering, Held(profile, p));
                    }
                }
                switch (action.Kind)
                {
                    case MaxComboActionKind.TriggerSwing1:
                    case MaxComboActionKind.TriggerSwing2:
                    {
                        var trigger = profile.TriggerFor(action.Kind);
                        var plan = Canceller.Chain(p, trigger, clipIsNext, profile.SwingTriggers);
                        // A null plan leaves the state untouched, so the next hit is judged
                        // against the same step.
                        if (plan == null)
                        {
                            LogSkip(profile, "no_animator", clip, swingHit, priorStep);
                            return false;
                        }
                        // The attack, profile and state are committed only once Chain returned a
                        // plan, so Tick and later hits compare against the chained attack.
                        _attack = atk;
                        _profile = profile;
                        _state = MaxComboPolicy.Next(_state, action, id, now);
                        LogStep(p, action.Kind, clip, _state.InstanceId, _state.Loop, plan);
                        break;
                    }
                    case MaxComboActionKind.Progress:
                        _state = MaxComboPolicy.Next(_state, action, id, now);
                        break;
                    case MaxComboActionKind.CancelNow:
                    {
                        // Loop and instance are read before Next replaces the state, so the log
                        // carries the values of the run being cancelled.
                        var loop = _state.Loop;
                        var instance = _state.InstanceId;
                        _state = MaxComboPolicy.Next(_state, action, id, now);
                        _attack = null;
                        // An empty reason logs the cancel as a normal step; any other reason logs
                        // it as the end of the run.
                        if (action.Reason.Length == 0) LogStep(p, action.Kind, clip, instance, loop, null);
                        else LogEnd(p, action.Reason, clip, instance, loop);
                        cancelNow = true;
                        break;
                    }
                    default:
                        // Uses the current _state.Step, which after an abort is the idle state's
                        // step rather than priorStep.
                        LogSkip(profile, MaxComboPolicy.SkipReason(profile, _state, clip, swingHit, s, eligible, staggering), clip, swingHit, _state.Step);
                        break;
                }
                return MaxComboPolicy.Acts(action.Kind);
            }
            catch (Exception e)
            {
                if (!_hitReported)
                {
                    _hitReported = true;
                    ReviewLog.Log?.LogError($"{nameof(MaxComboRun)}.{nameof(OnHit)}: {e}");
                }
                // SafeAbort clears the run even if Abort itself throws. The outputs are zeroed so
                // a failed hit has no effect on the caller.
                SafeAbort(p, "error");
                cancelNow = false; // an internal error never raises the cancel emote
                swingHit = 0;
                return false;
            }
        }

        // Per-frame watch: abort a running combo that the hit path did not end.
        internal static void Tick(CancelSettings s)
        {
            if (!_state.Running) return;
            try
            {
                var p = Player.m_localPlayer;
                // If the local player is gone, the run is dropped without Abort, so no trigger
                // reset or abort line is written.
                if (p == null) { _state = MaxComboState.Idle; _attack = null; return; }
                var anim = p.m_animator;
                // Dodging counts when layer 0 is in a dodge-tagged state or moving into one.
                var dodgeNow = anim != null && (anim.GetCurrentAnimatorStateInfo(0).tagHash == TagDodge
                    || (anim.IsInTransition(0) && anim.GetNextAnimatorStateInfo(0).tagHash == TagDodge));
                var action = MaxComboPolicy.Watch(_profile, _state,
                    ReferenceEquals(p.m_currentAttack, _attack), s, Time.time - _state.StepTime,
                    p.IsStaggering(), dodgeNow);
                if (action.Kind == MaxComboActionKind.Abort) Abort(p, action.Reason);
            }
            catch (Exception e)
            {
                if (!_tickReported)
                {
                    _tickReported = true;
                    ReviewLog.Log?.LogError($"{nameof(MaxComboRun)}.{nameof(Tick)}: {e}");
                }
                SafeAbort(Player.m_localPlayer, "error");
            }
        }

        // Eligibility from the current weapon's primary chain and secondary animation.
        private static bool Eligible(MaxComboProfile profile, Player p, Attack atk)
        {
            // A hit is not eligible without an equipped weapon or a primary attack on it; the
            // secondary animation may be null.
            var shared = p.GetCurrentWeapon()?.m_shared;
            var primary = shared is null ? null : shared.m_attack;
            return primary != null && MaxComboPolicy.Eligible(profile, atk.m_attackAnimation,
                atk.m_currentAttackCainLevel, atk.m_attackChainLevels,
                primary.m_attackAnimation, primary.m_attackChainLevels,
                shared.m_secondaryAttack?.m_attackAnimation);
        }

        /// <summary>
        /// Reads the hold flag of the button the profile uses: primary when HoldPrimary is set,
        /// secondary otherwise.
        /// </summary>
        private static bool Held(MaxComboProfile profile, Player p) =>
            profile.HoldPrimary ? p.m_attackHold : p.m_secondaryAttackHold;

        private static void SafeAbort(Player p, string reason)
        {
            try { if (p != null) Abort(p, reason); }
            catch (Exception) { /* the teardown below still runs: the error is already reported */ }
            finally
            {
                // The finally block always leaves the run Idle with the swing-hit counter cleared,
                // which plain Abort does not do.
                _state = MaxComboState.Idle;
                _attack = null;
                SwingHits.Reset();
            }
        }

        private static void Abort(Player p, string reason)
        {
            // Loop is captured before the state is reset, so the abort line reports how far the
            // run got. The triggers reset are those of _profile, the run being aborted.
            var loop = _state.Loop;
            _state = MaxComboState.Idle;
            _attack = null;
            var anim = p.m_animator;
            if (anim != null)
            {
                foreach (var t in _profile.AbortTriggers) anim.ResetTrigger(t);
            }
            if (ReviewLog.On) ReviewLog.Write("maxcombo_abort", Concat(
                MaxComboPolicy.AbortFields(reason), MaxComboPolicy.RunFields(loop, null, p.GetStamina()), MaxComboPolicy.WeaponFields(_profile)));
            if (reason == "instance" && ReviewLog.On) AttackClearLog.OnInstanceAbort(p);
        }

        private static void LogSkip(MaxComboProfile profile, string reason, string clip, int swingHit, int step)
        {
            if (!ReviewLog.On) return;
            ReviewLog.Write("maxcombo_skip", Concat(
                MaxComboPolicy.SkipFields(reason, clip, swingHit, step), MaxComboPolicy.WeaponFields(profile)));
        }

        private static void LogStep(Player p, MaxComboActionKind k, string clip, int id, int loop, string plan)
        {
            if (!ReviewLog.On) return;
            ReviewLog.Write("maxcombo", Concat(MaxComboPolicy.StepFields(MaxComboPolicy.StepNumber(k), clip, id),
                MaxComboPolicy.RunFields(loop, plan, p.GetStamina()), MaxComboPolicy.WeaponFields(_profile)));
        }

        private static void LogEnd(Player p, string reason, string clip, int id, int loop)
        {
            if (!ReviewLog.On) return;
            ReviewLog.Write("maxcombo_end", Concat(MaxComboPolicy.EndFields(reason),
                new[] { ("clip", clip), ("attack", MaxComboPolicy.ShortId(id)) }, MaxComboPolicy.RunFields(loop, null, p.GetStamina()), MaxComboPolicy.WeaponFields(_profile)));
        }

        /// <summary>
        /// Flattens the field arrays in order into one array. For example, parts of lengths 2, 3
        /// and 1 give six entries, with the second part starting at index 2.
        /// </summary>
        private static (string Key, string Value)[] Concat(params (string Key, string Value)[][] parts)
        {
            int n = 0;
            foreach (var x in parts) n += x.Length;
            var r = new (string, string)[n];
            int i = 0;
            foreach (var x in parts) { x.CopyTo(r, i); i += x.Length; }
            return r;
        }
    }
}
