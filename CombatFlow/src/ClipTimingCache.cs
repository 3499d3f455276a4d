/*
 * Finds the damage-event timing of the clip the animator is playing. ForCurrent reads the current
 * state and, during a transition, the next one. ClipPick.Choose picks between them, and the chosen
 * state's timing, speed, clip name and phase come back through out parameters. Each clip's timing
 * is built once from its animation events and then cached. Clips is a scratch list shared by every
 * read.
 */
using System.Collections.Generic;
using System.Linq;
using CombatFlow.Core;
using UnityEngine;

namespace CombatFlow;

internal static class ClipTimingCache
{
    private static readonly Dictionary<string, ClipTiming> Cache = [];
    /// <summary>
    /// Reused and cleared on each read, so no list is allocated per call.
    /// </summary>
    private static readonly List<AnimatorClipInfo> Clips = [];

    public static ClipTiming? ForCurrent(Animator a, out float stateSpeed, out string clipName, out float clipT, out string clipPick)
    {
        // These defaults are what the caller gets when null is returned.
        stateSpeed = 1f;
        clipName = "";
        clipT = 0f;
        clipPick = ClipPick.LogValue(ClipPickResult.Current);
        Read? cur = ReadState(a, next: false);
        Read? next = a.IsInTransition(0) ? ReadState(a, next: true) : null;
        ClipPickResult pick = ClipPick.Choose(cur?.Timing, cur?.ClipT ?? 0f, cur?.Length ?? 0f,
            next?.Timing, next?.ClipT ?? 0f, next?.Length ?? 0f);
        clipPick = ClipPick.LogValue(pick);
        // The next state is used when the pick says so or the current one is unreadable. Null
        // comes back when neither is readable.
        Read? chosen = ClipPick.UseNext(pick) || cur == null ? next : cur;
        if (chosen == null) return null;

        Read read = chosen.Value;
        stateSpeed = read.StateSpeed;
        clipName = read.ClipName;
        clipT = read.ClipT;
        return read.Timing;
    }

    // Cache keyed by clip name only; phase = normalizedTime fraction x clip length.
    private static Read? ReadState(Animator a, bool next)
    {
        AnimatorStateInfo info = next ? a.GetNextAnimatorStateInfo(0) : a.GetCurrentAnimatorStateInfo(0);

        Clips.Clear();
        if (next) a.GetNextAnimatorClipInfo(0, Clips); else a.GetCurrentAnimatorClipInfo(0, Clips);

        // Takes the clip with the highest blend weight. On a tie the first one is kept.
        AnimationClip? clip = null;
        float weight = float.NegativeInfinity;
        foreach (AnimatorClipInfo ci in Clips)
            if (ci.clip != null && ci.weight > weight) { clip = ci.clip; weight = ci.weight; }
        if (clip == null) return null;

        string clipName = clip.name;

        float norm = info.normalizedTime;
        // The fraction of normalizedTime times the clip length gives seconds into the current
        // loop. Example: 2.25 on a 1.2 s clip gives 0.25 × 1.2 = 0.3 s.
        float phase = (norm - Mathf.Floor(norm)) * clip.length;

        if (!Cache.TryGetValue(clipName, out ClipTiming? timing))
        {
            // Built from every animation event's time and function name.
            timing = ClipTiming.FromEvents(clip.events.Select(e => (e.time, e.functionName)));
            Cache[clipName] = timing;
        }

        return new Read(timing, info.speed, clipName, phase, clip.length);
    }

    /// <summary>
    /// One state's reading: cached timing, state speed, clip name, phase in seconds and clip
    /// length.
    /// </summary>
    private readonly struct Read
    {
        public readonly ClipTiming Timing;
        public readonly float StateSpeed;
        public readonly string ClipName;
        public readonly float ClipT;
        public readonly float Length;

        public Read(ClipTiming timing, float stateSpeed, string clipName, float clipT, float length)
        {
            Timing = timing;
            StateSpeed = stateSpeed;
            ClipName = clipName;
            ClipT = clipT;
            Length = length;
        }
    }
}
