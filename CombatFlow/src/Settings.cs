/*
 * Holds the mod's configuration. Bind registers every entry with the BepInEx config file and
 * builds a CancelSettings snapshot from their values, which Snapshot hands to readers such as
 * Plugin.Current. Any later change to an entry raises SettingChanged, which rebuilds the snapshot
 * and writes a config line to both log channels. Until Bind runs, readers get
 * CancelSettings.Default. ComboLabLog is kept beside the snapshot for the log gates.
 */
using System;
using BepInEx.Configuration;
using CombatFlow.Core;
using UnityEngine;

namespace CombatFlow
{
    internal static class Settings
    {
        /// <summary>
        /// These are the defaults until Bind runs, so Snapshot() has a value before any config is
        /// read.
        /// </summary>
        private static CancelSettings _snapshot = CancelSettings.Default;

        /// <summary>
        /// Enabled and ToggleKey are internal because Plugin.Update reads the key and flips Enabled
        /// directly. The other entries are private and reach the rest of the code only through the
        /// snapshot.
        /// </summary>
        internal static ConfigEntry<bool> Enabled { get; private set; } = null;
        internal static ConfigEntry<KeyboardShortcut> ToggleKey { get; private set; } = null;
        /// <summary>
        /// Each entry stays null until Bind assigns it.
        /// </summary>
        private static ConfigEntry<bool> _maxCombo = null;
        private static ConfigEntry<MaxComboMode> _maxComboMode = null;
        private static ConfigEntry<int> _maxComboLoopCap = null;
        private static ConfigEntry<bool> _swapButtons = null;
        private static ConfigEntry<bool> _axesMaxCombo = null;
        private static ConfigEntry<bool> _dodge = null;
        private static ConfigEntry<bool> _autoParry = null;
        private static ConfigEntry<CancelEmote> _emote = null;
        private static ConfigEntry<float> _delayAfterHit = null;
        private static ConfigEntry<bool> _debugLog = null;
        private static ConfigEntry<bool> _comboLab = null;
        /// <summary>
        /// Set on the first LogConfig failure, so later failures are not logged again.
        /// </summary>
        private static bool _configReported;

        internal static bool ComboLabLog { get; private set; }

        /// <summary>
        /// Rebuild assigns a new CancelSettings rather than altering the stored one, so a value
        /// fetched earlier is not updated when a setting changes; callers should fetch it again
        /// each time they need it.
        /// </summary>
        internal static CancelSettings Snapshot() => _snapshot;

        /// <summary>
        /// Must run before anything reads the entries, since Rebuild dereferences every one of
        /// them.
        /// </summary>
        internal static void Bind(ConfigFile config)
        {
            // Entry defaults come from CancelSettings.Default, so a fresh config file starts from
            // the same values the snapshot held before Bind.
            var defaults = CancelSettings.Default;
            Enabled = config.Bind("General", "Enabled", defaults.Enabled,
                Describe("Master switch for animation cancelling.", 100));
            // The toggle key is not part of CancelSettings, so its default is given here directly.
            ToggleKey = config.Bind("General", "Toggle key", new KeyboardShortcut(KeyCode.F8),
                Describe("Turns animation cancelling on or off in game and shows a short message.", 90));
            _maxCombo = config.Bind("Sword", "Max combo (auto)", defaults.MaxCombo,
                Describe("While the secondary attack plays, chain the second and third primary swings into it, then cancel or loop (see Max combo mode). The final cancel honours Delay after hit. Releasing the button takes effect at the next hit, so one more swing may play. Needs a sword whose primary is the three-swing combo. On by default.", 85));
            // One mode entry serves both the sword and the Berserker axes profiles; there is no
            // separate axes mode.
            _maxComboMode = config.Bind("Sword", "Max combo mode", defaults.MaxComboMode,
                Describe("Used by Max combo (auto) of the sword and of the Berserker axes. Sword, Cycle: secondary, second swing, third swing, then cancel (every relaunched secondary costs stamina). Sword, Loop: after the third swing, keep alternating the second and third swings while the secondary button is held; only the first secondary costs stamina. Berserker axes: the same with the combo finisher and the third and fourth blows, while the primary button is held. Releasing the button cancels at the end of the swing playing (one more swing may play). After Max combo loop cap extra swings a still-held button starts a new attack, which costs stamina again.", 84));
            // BepInEx clamps values outside 0..1000 into the range.
            _maxComboLoopCap = config.Bind("Sword", "Max combo loop cap", defaults.MaxComboLoopCap,
                new ConfigDescription(
                    "Max combo mode Loop only, sword and Berserker axes: how many extra swings are chained past the first pass before the run ends with a cancel, from 0 to 1000. A still-held button then starts a new attack, which costs stamina again. 0 means no cap: the loop goes on until the button is released or the run is interrupted.",
                    new AcceptableValueRange<int>(MaxComboPolicy.MinLoopCap, MaxComboPolicy.MaxLoopCap),
                    new ConfigurationManagerAttributes { Order = 83 }));
            _swapButtons = config.Bind("Sword", "Swap attack buttons", defaults.SwapButtons,
                Describe("With a sword only, swap the primary and secondary attack buttons (press and hold), so the primary button starts the secondary and its Max combo loop and the secondary button the light combo. Block, dodge, jump and movement are unchanged; other weapons, tools and build mode are untouched. Works with a gamepad. Needs Enabled on. Off by default.", 82));
            // The axes run has its own on/off switch but shares the mode and loop cap entries of
            // the Sword section.
            _axesMaxCombo = config.Bind("Berserker axes", "Max combo (auto)", defaults.AxesMaxCombo,
                Describe("After the last hit of the primary combo finisher, chain the third and fourth blows into it, then cancel or loop, with Max combo mode and Max combo loop cap of the Sword section. The chained blows keep the finisher's bonus damage. Loop mode keeps going while the primary button is held; releasing it cancels at the end of the swing playing. On by default.", 85));
            _dodge = config.Bind("Dodge", "Cancel after invincibility", defaults.Dodge,
                Describe("End the dodge roll as soon as its invincibility window is over.", 100));
            _autoParry = config.Bind("Combat", "Auto perfect parry", defaults.AutoParry,
                Describe("A blockable hit from the front is parried as a perfect block, even mid-attack and without the block button. Blocks with the shield, weapon or bare hands, as the game does; hits from behind and during a dodge are unchanged. The game's own block rules apply (stamina, guard break, attacker stagger). Applies to every attacker, creatures and players. Needs Enabled on. Off by default.", 100));
            _emote = config.Bind("Advanced", "Cancel emote", defaults.Emote,
                Describe("The emote the game plays under the hood to cut an animation short, NoNoNo or Cheer.", 100, advanced: true));
            // Clamped to 0..0.3 seconds the same way.
            _delayAfterHit = config.Bind("Advanced", "Delay after hit (s)", defaults.DelayAfterHit,
                new ConfigDescription(
                    "Seconds to wait after the hit lands before cancelling, from 0 to 0.3.",
                    new AcceptableValueRange<float>(0f, 0.3f),
                    new ConfigurationManagerAttributes { Order = 90, IsAdvanced = true }));
            // This value reaches ReviewLog.On through the snapshot's DebugLog field. With it off,
            // neither the AC lines nor the combo lab lines are written, per the entry's text.
            _debugLog = config.Bind("Advanced", "Debug log", defaults.DebugLog,
                Describe("Log the timestamp of every damage event and cancel, for measuring DPS. Off: the mod writes nothing to the log apart from its startup line and errors. Off by default.", 80, advanced: true));
            // The default comes from LogGate, not from CancelSettings.Default.
            _comboLab = config.Bind("Advanced", "Combo lab log", LogGate.ComboLabLogDefault, Describe("Measurement only: log inputs, attack starts, animator states, blocking and hits of the local player (CL lines), even with Enabled off. Needs Debug log on as well. Off by default.", 70, advanced: true));
            // Any entry change rebuilds the whole snapshot and writes a new config line.
            config.SettingChanged += (_, __) => { Rebuild(); LogConfig(); };
            // SettingChanged fires only on later changes, so this first call is what replaces
            // CancelSettings.Default with the values loaded from the file.
            Rebuild();
        }

        // Writes the active settings as a config line (AC and CL).
        internal static void LogConfig()
        {
            // Everything runs inside try because the method is called from Awake and from the
            // SettingChanged handler. A logging failure stays here instead of escaping into either
            // caller.
            try
            {
                // There is nothing to write before Awake assigns the logger. Awake calls this
                // again after assigning it.
                if (ReviewLog.Log is null) return;
                // The fields come from the snapshot rather than the entries, so the line shows
                // exactly what readers of Snapshot() receive.
                var fields = MaxComboPolicy.ConfigFields(_snapshot);
                // Both channels get the same fields, each under its own gate.
                if (ReviewLog.On) ReviewLog.Write("config", fields);
                if (ComboLab.On) ComboLab.Write("config", fields);
            }
            catch (Exception e)
            {
                // First error only; later failures stay silent.
                if (!_configReported)
                {
                    // The flag is set before LogError is called, so an error raised while logging
                    // cannot lead to a second report.
                    _configReported = true;
                    ReviewLog.Log?.LogError($"{nameof(Settings)}.{nameof(LogConfig)}: {e}");
                }
            }
        }

        /// <summary>
        /// A non-advanced entry gets IsAdvanced as null rather than false, leaving the attribute
        /// unset. Order carries the display position passed by each Bind call.
        /// </summary>
        private static ConfigDescription Describe(string text, int order, bool advanced = false) =>
            new ConfigDescription(text, null, new ConfigurationManagerAttributes
            {
                Order = order,
                IsAdvanced = advanced ? true : null,
            });

        /// <summary>
        /// Reads every entry's Value, so it throws if any entry is still null. It runs only from
        /// Bind and from the handler Bind registers, after all the entries exist.
        /// </summary>
        private static void Rebuild()
        {
            // ComboLabLog lives outside the snapshot, and the log gates read it directly.
            ComboLabLog = _comboLab.Value;
            // The arguments are positional, so their order must match CancelSettings' constructor.
            _snapshot = new CancelSettings(Enabled.Value, _dodge.Value, _emote.Value, _delayAfterHit.Value, _debugLog.Value, _maxCombo.Value, _maxComboMode.Value, _maxComboLoopCap.Value, _swapButtons.Value, _autoParry.Value, _axesMaxCombo.Value);
        }
    }
}
