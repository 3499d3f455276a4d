using BepInEx.Logging;
using CombatFlow.Core;
using UnityEngine;

namespace CombatFlow
{
    // The AC debug lines, gated by the Debug log setting.
    internal static class ReviewLog
    {
        /// <summary>
        /// This is the same gate as the lab, asked for LogKind.Review.
        /// </summary>
        internal static bool On => Log != null && LogGate.Allows(LogKind.Review, Plugin.Current.DebugLog, Settings.ComboLabLog);

        internal static void Write(string ev, params (string Key, string Value)[] kv)
        {
            if (!On) return;
            Log.LogInfo(DebugLine.Format(Time.time, Time.frameCount, ev, kv));
        }

        /// <summary>
        /// This is null until Awake assigns it, and until then nothing is written.
        /// </summary>
        internal static ManualLogSource Log;
    }
}
