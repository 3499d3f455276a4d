using UnityEngine;

namespace CombatFlow
{
    // The hotkey gate: while an IMGUI control (a text field, say) has keyboard focus, the toggle
    // key is typed into it and does not toggle.
    internal static class InputGate
    {
        private static bool _guiFocused;

        // Called from OnGUI, where the focus is known.
        internal static void SampleGuiFocus() => _guiFocused = GUIUtility.keyboardControl != 0;

        internal static bool AcceptsHotkey() => !_guiFocused;
    }
}
