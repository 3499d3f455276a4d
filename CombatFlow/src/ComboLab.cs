/*
 * Records a lab trace of the local player's combat. Tick samples layer 0 of the animator each
 * frame, while OnInput, OnBlocking and the hit patch report events. Each writer drops repeats of
 * its last logged value, so only changes produce lines. Local() ties the cached input mask, block
 * flag and animator state to one player object and clears them when that object changes. Report
 * logs only the first exception from each location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using CombatFlow.Core;
using UnityEngine;

namespace CombatFlow
{
    // Lab recorder (Settings.ComboLabLog, own gate): input intent, animator state of the local
    // player, blocking and hits. CL lines, written even with Enabled off.
    internal static class ComboLab
    {
        /// <summary>
        /// True only when a log source exists and the shared gate allows the Lab kind for the
        /// current debug-log setting and ComboLabLog.
        /// </summary>
        internal static bool On => ReviewLog.Log != null && LogGate.Allows(LogKind.Lab, Plugin.Current.DebugLog, Settings.ComboLabLog);

        internal static void Write(string ev, params (string Key, string Value)[] kv)
        {
            if (!On) return;
            ReviewLog.Log.LogInfo(LabLine.Format(Time.time, Time.frameCount, MonoUpdaters.UpdateCount, ev, kv));
        }

        private static readonly int TagAttack = Animator.StringToHash("attack");
        private static readonly int TagEmote = Animator.StringToHash("emote");
        private static readonly int TagDodge = Animator.StringToHash("dodge");
        private static readonly int TagIdle = Animator.StringToHash("idle");

        internal static Player Local()
        {
            var p = Player.m_localPlayer;
            // ReferenceEquals sidesteps Unity's overloaded equality, so any new player object
            // resets the dedupe caches. Because -1 never equals a block value of 0 or 1, the next
            // OnBlocking call after a reset is always written.
            if (!ReferenceEquals(p, _player)) { _player = p; _inputMask = -1; _block = -1; _stateKnown = false; }
            // Unity's == treats a destroyed object as null, so a destroyed player is returned as a
            // real null.
            return p == null ? null : p;
        }

        private static Player _player;
        private static bool _stateKnown;
        private static int _cur, _next;

        internal static void Tick()
        {
            try
            {
                // Clearing _player makes Local() reset the caches when logging is switched back
                // on, so the first sample after that is written again.
                if (!On) { _player = null; return; }
                var p = Local();
                var anim = p != null ? p.m_animator : null;
                if (anim == null) return;
                var st = anim.GetCurrentAnimatorStateInfo(0);
                // Zero stands for no transition; a change in either hash writes a new state line.
                var next = anim.IsInTransition(0) ? anim.GetNextAnimatorStateInfo(0).fullPathHash : 0;
                if (_stateKnown && st.fullPathHash == _cur && next == _next) return;
                _stateKnown = true; _cur = st.fullPathHash; _next = next;
                Write("state", ("cur", _cur.ToString()), ("next", _next.ToString()),
                    ("curTag", LabLine.TagName(st.tagHash, TagAttack, TagEmote, TagDodge, TagIdle)),
                    ("t01", LabLine.Dp(st.normalizedTime, 2)));
            }
            catch (Exception ex) { Report("Tick", ex); }
        }

        private static int _inputMask = -1;
        private static int _block = -1;

        internal static void OnInput(bool attack, bool attackHold, bool secondary, bool secondaryHold, bool block, bool blockHold, bool swapped)
        {
            // Bit 6 (value 64) adds the swapped flag to the mask; an unchanged mask writes
            // nothing.
            var mask = LabLine.InputMask(attack, attackHold, secondary, secondaryHold, block, blockHold) | (swapped ? 1 << 6 : 0);
            if (mask == _inputMask) return;
            _inputMask = mask;
            var fields = new[] {
                ("attack", LabLine.Bit(attack)), ("attackHold", LabLine.Bit(attackHold)),
                ("secondary", LabLine.Bit(secondary)), ("secondaryHold", LabLine.Bit(secondaryHold)),
                ("block", LabLine.Bit(block)), ("blockHold", LabLine.Bit(blockHold)),
            };
            Write("input", swapped ? fields.Concat(SwapButtons.LabFields(true)).ToArray() : fields);
        }

        internal static void OnBlocking(bool on)
        {
            var v = on ? 1 : 0;
            if (v == _block) return;
            _block = v;
            Write("block", ("on", LabLine.Bit(on)));
        }

        internal static bool InAttackNoCache(Player p, out bool cached)
        {
            // A value cached for this update count is returned as is. Otherwise every animator
            // layer is scanned, reading the target state's tag while a layer is transitioning, and
            // the result is not stored back.
            cached = p.m_cachedFrame == MonoUpdaters.UpdateCount;
            if (cached) return p.m_cachedAttack;
            var anim = p.m_animator;
            for (var i = 0; i < anim.layerCount; i++)
            {
                var tag = anim.IsInTransition(i) ? anim.GetNextAnimatorStateInfo(i).tagHash : anim.GetCurrentAnimatorStateInfo(i).tagHash;
                if (tag == TagAttack) return true;
            }
            return false;
        }

        internal static string Anim(Attack atk) => atk == null ? "-" : atk.m_attackAnimation;

        private static readonly HashSet<string> Reported = new HashSet<string>();

        internal static void Report(string where, Exception e)
        {
            // HashSet.Add returns false for a location already seen, so each location logs only
            // its first exception.
            if (!Reported.Add(where)) return;
            ReviewLog.Log?.LogError($"{nameof(ComboLab)}.{where}: {e}");
        }
    }
}
