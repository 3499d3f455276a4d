using BepInEx;
using CombatFlow.Core;
using UnityEngine;

namespace CombatFlow
{
    [BepInPlugin("Renlarex.CombatFlow", "CombatFlow", "0.1.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        public static CancelSettings Current => Settings.Snapshot();

        private void Awake()
        {
            Settings.Bind(Config);
            ReviewLog.Log = Logger;
            // The id is the same as the plugin GUID. UnpatchAll with this id in OnDestroy removes
            // only the patches made under it.
            _harmony = new HarmonyLib.Harmony("Renlarex.CombatFlow");
            _harmony.PatchAll();
            Logger.LogInfo("CombatFlow 0.1.0 loaded");
            Settings.LogConfig();
        }
        private HarmonyLib.Harmony _harmony;

        private void OnDestroy() => _harmony?.UnpatchAll(_harmony.Id);

        // Sample the GUI focus flag used by the hotkey gate.
        private void OnGUI() => InputGate.SampleGuiFocus();

        private void Update()
        {
            // The trackers tick every frame, before the hotkey check can return early.
            AttackTracker.Tick();
            ComboLab.Tick();
            if (!Settings.ToggleKey.Value.IsDown() || !InputGate.AcceptsHotkey()) return;
            // Changing the entry raises SettingChanged, which rebuilds the snapshot and logs the
            // config.
            Settings.Enabled.Value = !Settings.Enabled.Value;
            var label = Settings.Enabled.Value ? "ON" : "OFF";
            if (ReviewLog.On) ReviewLog.Write("toggle", ("enabled", DebugLine.Bool(Settings.Enabled.Value)));
            if (MessageHud.instance != null)
            {
                MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, "CombatFlow " + label);
            }
        }
    }
}
