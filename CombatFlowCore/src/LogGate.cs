namespace CombatFlow.Core;

/// <summary>The lab-sample gate over the mod's two toggles: every line needs the debug log, and lab lines
/// (<see cref="LabLine.Format"/>) also need the combo lab log.</summary>
public static class LogGate
{
    /// <summary>The shipped default — lab lines off.</summary>
    public const bool ComboLabLogDefault = false;

    /// <summary>
    /// With the debug log off nothing passes; the lab toggle alone never enables a line.
    /// </summary>
    public static bool Allows(LogKind kind, bool debugLog, bool comboLabLog)
        => debugLog && (kind != LogKind.Lab || comboLabLog);
}
