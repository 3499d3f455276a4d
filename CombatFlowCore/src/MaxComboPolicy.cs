/*
 * Decides each step of a max-combo run with pure functions over an immutable MaxComboState. Decide
 * reads a fired clip and its hit count and returns an action, Watch checks a running run for abort
 * conditions without a clip, and Next folds an action into the following state. Unless each
 * acted-on action is passed to Next, Step, StepTime and Loop go stale and the timeout and loop cap
 * misjudge the run. Weapon-specific values come from a MaxComboProfile, and the overloads without
 * one use the sword profile. SkipReason mirrors Decide's checks to label a hit that started
 * nothing.
 */
using System;
using System.Globalization;

namespace CombatFlow.Core
{
    public static class MaxComboPolicy
    {
        /// <summary>
        /// Seconds allowed between steps of a running run; AbortReason aborts only when the gap is
        /// strictly greater, so exactly 1.0 still continues.
        /// </summary>
        public const float Timeout = 1.0f;
        /// <summary>
        /// A loop cap of 0 means no cap, because LoopHit only checks the cap when it is above zero.
        /// </summary>
        public const int DefaultLoopCap = 0;
        public const int MinLoopCap = 0;
        public const int MaxLoopCap = 1000;
        public const string SecondaryAnimation = "sword_secondary";
        public const string PrimaryAnimation = "swing_longsword";
        public const int MinPrimaryLevels = 3;
        public const string SecondaryClip = "Sword-Attack-R4";
        public const string Swing1Clip = "Attack2";
        public const string Swing2Clip = "Attack3";
        public const string Swing1Trigger = "swing_longsword1";
        public const string Swing2Trigger = "swing_longsword2";
        public static readonly string[] SwingTriggers =
            { "swing_longsword0", Swing1Trigger, Swing2Trigger };
        /// <summary>
        /// Holds just the two triggers a run itself sets; the first entry of SwingTriggers is not
        /// among them.
        /// </summary>
        public static readonly string[] AbortTriggers = { Swing1Trigger, Swing2Trigger };

        /// <summary>
        /// Sword rule: the attack must be the sword secondary and the primary the longsword swing
        /// with at least three chain levels, so a two-level primary fails.
        /// </summary>
        public static bool Eligible(string attackAnimation, string primaryAnimation, int primaryChainLevels)
        {
            return attackAnimation == SecondaryAnimation
                && primaryAnimation == PrimaryAnimation
                && primaryChainLevels >= MinPrimaryLevels;
        }

        /// <summary>
        /// Forwards to the profile, which applies the sword rule above or the axes rule depending
        /// on its weapon.
        /// </summary>
        public static bool Eligible(MaxComboProfile profile,
            string attackAnimation, int attackLevel, int attackLevels,
            string primaryAnimation, int primaryLevels, string secondaryAnimation)
        {
            return profile.Eligible(attackAnimation, attackLevel, attackLevels, primaryAnimation, primaryLevels, secondaryAnimation);
        }

        public static bool Routes(AttackKind kind, CancelSettings s, bool eligible)
        {
            return Routes(MaxComboProfile.Sword, kind, s, eligible);
        }

        public static bool Routes(MaxComboProfile profile, AttackKind kind, CancelSettings s, bool eligible)
        {
            // Routing needs the master switch, the profile's own switch, a matching attack kind
            // and eligibility, so an AxesCombo attack never routes through the sword profile.
            return s.Enabled && profile.IsOn(s) && kind == profile.Kind && eligible;
        }

        /// <summary>
        /// Abort and None are excluded, so only the swing triggers, the closing cancel and Progress
        /// count as acting on a hit.
        /// </summary>
        public static bool Acts(MaxComboActionKind k)
        {
            return k == MaxComboActionKind.TriggerSwing1
                || k == MaxComboActionKind.TriggerSwing2
                || k == MaxComboActionKind.CancelNow
                || k == MaxComboActionKind.Progress;
        }

        /// <summary>
        /// Checks in the same order as Decide's idle branch, so the first failing condition is the
        /// one logged; "-" means nothing blocked the hit.
        /// </summary>
        public static string SkipReason(MaxComboProfile profile, MaxComboState state, string firedClip, int swingHit,
            CancelSettings s, bool eligible, bool staggering)
        {
            if (state.Running)
            {
                // While running, only the clip expected for the current step is compared; abort
                // conditions are not weighed here.
                var expected = state.Step == 1 ? profile.Swing1Clip : profile.Swing2Clip;
                return MaxComboProfile.SameClip(firedClip, expected) ? "-" : "clip";
            }
            if (!s.Enabled || !profile.IsOn(s)) return "off";
            if (!eligible) return "not_eligible";
            if (staggering) return "staggering";
            if (!MaxComboProfile.SameClip(firedClip, profile.StartClip)) return "clip";
            if (swingHit < profile.StartHits) return "not_last_hit";
            return "-";
        }

        /// <summary>
        /// Counts spaces in the clip name, which SameClip treats as underscores; a null clip logs
        /// as "-" with a count of 0.
        /// </summary>
        public static (string, string)[] SkipFields(string reason, string clip, int swingHit, int step)
        {
            int spaces = 0;
            var raw = clip ?? "";
            for (int i = 0; i < raw.Length; i++) if (raw[i] == ' ') spaces++;
            return new[]
            {
                ("reason", reason),
                ("clip", string.IsNullOrEmpty(clip) ? "-" : clip),
                ("clipSpaces", spaces.ToString(CultureInfo.InvariantCulture)),
                ("hit", swingHit.ToString(CultureInfo.InvariantCulture)),
                ("step", step.ToString(CultureInfo.InvariantCulture))
            };
        }

        /// <summary>
        /// Passes swingHit 1, which meets the sword profile's one-hit thresholds, so every matching
        /// clip counts as its swing's last hit.
        /// </summary>
        public static MaxComboAction Decide(MaxComboState state, string firedClip, bool sameInstance,
            CancelSettings s, float sinceLastStep, bool eligible, bool staggering, bool held = false)
        {
            return Decide(MaxComboProfile.Sword, state, firedClip, 1, sameInstance, s, sinceLastStep, eligible, staggering, held);
        }

        public static MaxComboAction Decide(MaxComboProfile profile, MaxComboState state, string firedClip, int swingHit, bool sameInstance,
            CancelSettings s, float sinceLastStep, bool eligible, bool staggering, bool held = false)
        {
            // Combines the master and per-profile switches; turning either off aborts a running
            // run and blocks a new one.
            bool on = s.Enabled && profile.IsOn(s);
            if (state.Running)
            {
                // Dodging is passed as false here, so only Watch can abort a run on a dodge.
                var aborted = AbortReason(on, sameInstance, staggering, false, sinceLastStep);
                if (aborted.Kind == MaxComboActionKind.Abort) return aborted;
                bool loop = s.MaxComboMode == MaxComboMode.Loop;
                if (state.Step == 1 && MaxComboProfile.SameClip(firedClip, profile.Swing1Clip))
                {
                    // Below the swing's hit count the run only refreshes StepTime through
                    // Progress, e.g. the axes' first hit of two, which keeps the timeout from
                    // firing between hits.
                    if (swingHit < profile.Swing1Hits) return MaxComboAction.Progress;
                    // Loop is still 0 on the first pass through step 1, so the first swing2 fires
                    // without checking hold or cap; later passes go through LoopHit.
                    return loop && state.Loop > 0
                        ? LoopHit(state, s, held, MaxComboAction.TriggerSwing2)
                        : MaxComboAction.TriggerSwing2;
                }
                if (state.Step == 2 && MaxComboProfile.SameClip(firedClip, profile.Swing2Clip))
                {
                    if (swingHit < profile.Swing2Hits) return MaxComboAction.Progress;
                    // In Cycle mode the run ends here with a cancel; in Loop mode the hold and the
                    // cap decide whether swing1 starts again.
                    return loop
                        ? LoopHit(state, s, held, MaxComboAction.TriggerSwing1)
                        : MaxComboAction.CancelNow;
                }
                // A clip that does not match the current step changes nothing and leaves the
                // timeout running.
                return MaxComboAction.None;
            }
            // An idle run starts only on the profile's start clip at or past its start hit count,
            // e.g. the axes finisher's second hit.
            if (!on || !eligible || staggering) return MaxComboAction.None;
            if (!MaxComboProfile.SameClip(firedClip, profile.StartClip)) return MaxComboAction.None;
            if (swingHit < profile.StartHits) return MaxComboAction.None;
            return MaxComboAction.TriggerSwing1;
        }

        public static MaxComboAction Watch(MaxComboState state, bool sameInstance,
            CancelSettings s, float sinceLastStep, bool staggering, bool dodging)
        {
            return Watch(MaxComboProfile.Sword, state, sameInstance, s, sinceLastStep, staggering, dodging);
        }

        public static MaxComboAction Watch(MaxComboProfile profile, MaxComboState state, bool sameInstance,
            CancelSettings s, float sinceLastStep, bool staggering, bool dodging)
        {
            if (!state.Running) return MaxComboAction.None;
            return AbortReason(s.Enabled && profile.IsOn(s), sameInstance, staggering, dodging, sinceLastStep);
        }

        /// <summary>
        /// Ends the run when the button is released or the loop count has reached a positive cap;
        /// otherwise passes the next trigger through.
        /// </summary>
        static MaxComboAction LoopHit(MaxComboState state, CancelSettings s, bool held, MaxComboAction next)
        {
            if (!held) return MaxComboAction.End("released");
            // With cap 2, Loop is 1 after the second swing1 and 2 after the following swing2, so
            // that swing2's last hit ends the run with "cap".
            if (s.MaxComboLoopCap > 0 && state.Loop >= s.MaxComboLoopCap) return MaxComboAction.End("cap");
            return next;
        }

        /// <summary>
        /// Checks in a fixed order, so the logged reason is the first that applies: disabled,
        /// instance, stagger, dodge, then timeout.
        /// </summary>
        static MaxComboAction AbortReason(bool on, bool sameInstance, bool staggering, bool dodging, float since)
        {
            if (!on) return MaxComboAction.Abort("disabled");
            if (!sameInstance) return MaxComboAction.Abort("instance");
            if (staggering) return MaxComboAction.Abort("stagger");
            if (dodging) return MaxComboAction.Abort("dodge");
            if (since > Timeout) return MaxComboAction.Abort("timeout");
            return MaxComboAction.None;
        }

        /// <summary>
        /// The caller's instanceId is used only when a run starts; a running run keeps its original
        /// InstanceId.
        /// </summary>
        public static MaxComboState Next(MaxComboState state, MaxComboAction a,
            int instanceId, float now)
        {
            switch (a.Kind)
            {
                case MaxComboActionKind.TriggerSwing1:
                    // Loop stays 0 through the opening swing1 and swing2, becomes 1 on the next
                    // swing1, then rises by one with each step.
                    return state.Running
                        ? new MaxComboState(1, state.InstanceId, now, state.Loop + 1)
                        : new MaxComboState(1, instanceId, now, 0);
                case MaxComboActionKind.TriggerSwing2:
                    return new MaxComboState(2, state.InstanceId, now, state.Loop > 0 ? state.Loop + 1 : 0);
                case MaxComboActionKind.Progress:
                    // Progress on an idle state leaves it unchanged rather than setting a StepTime
                    // that no run owns.
                    return state.Running ? state with { StepTime = now } : state;
                case MaxComboActionKind.CancelNow:
                case MaxComboActionKind.Abort:
                    // CancelNow, End's kind too, and Abort end the run: the state goes back to
                    // Idle.
                    return MaxComboState.Idle;
                default:
                    return state;
            }
        }

        /// <summary>
        /// Gives the step just entered, for logs: 3 marks the closing cancel and every other kind
        /// gives 0.
        /// </summary>
        public static int StepNumber(MaxComboActionKind k)
        {
            switch (k)
            {
                case MaxComboActionKind.TriggerSwing1: return 1;
                case MaxComboActionKind.TriggerSwing2: return 2;
                case MaxComboActionKind.CancelNow: return 3;
                default: return 0;
            }
        }

        /// <summary>
        /// Returns the sword triggers only; MaxComboProfile.TriggerFor gives the profile's own.
        /// </summary>
        public static string TriggerFor(MaxComboActionKind k)
        {
            switch (k)
            {
                case MaxComboActionKind.TriggerSwing1: return Swing1Trigger;
                case MaxComboActionKind.TriggerSwing2: return Swing2Trigger;
                default: return null;
            }
        }

        public static (string, string)[] StepFields(int step, string clip, int instanceId)
        {
            return new[]
            {
                ("step", step.ToString(CultureInfo.InvariantCulture)),
                ("clip", string.IsNullOrEmpty(clip) ? "-" : clip),
                ("attack", ShortId(instanceId))
            };
        }

        /// <summary>
        /// Stamina is rounded to one decimal, e.g. 7.26 logs as 7.3, and an empty plan logs as "-".
        /// </summary>
        public static (string, string)[] RunFields(int loop, string plan, float stamina)
        {
            return new[]
            {
                ("loop", loop.ToString(CultureInfo.InvariantCulture)),
                ("plan", string.IsNullOrEmpty(plan) ? "-" : plan),
                ("stamina", stamina.ToString("0.0", CultureInfo.InvariantCulture))
            };
        }

        public static (string, string)[] WeaponFields(MaxComboProfile profile)
        {
            return new[] { ("weapon", profile.Weapon) };
        }

        public static (string, string)[] EndFields(string reason)
        {
            return new[] { ("reason", reason) };
        }

        public static (string, string)[] AbortFields(string reason)
        {
            return new[] { ("reason", reason) };
        }

        public static (string, string)[] ConfigFields(CancelSettings s)
        {
            return new[]
            {
                ("enabled", DebugLine.Bool(s.Enabled)),
                ("maxCombo", DebugLine.Bool(s.MaxCombo)),
                ("maxComboMode", s.MaxComboMode.ToString()),
                ("maxComboLoopCap", s.MaxComboLoopCap.ToString(CultureInfo.InvariantCulture)),
                ("axesMaxCombo", DebugLine.Bool(s.AxesMaxCombo))
            };
        }

        // Four hex digits of the attack's instanceID: enough to tell attacks apart in a
        // log, short enough to read. Masked as unsigned so a negative id cannot place
        // characters outside hex.
        public static string ShortId(int id)
        {
            // For example, id 0x12345 logs as 2345 and id -1 logs as ffff.
            return (id & 0xFFFF).ToString("x4", CultureInfo.InvariantCulture);
        }
    }
}
