using System;
using System.Collections.Generic;
using System.Text;

namespace CombatFlow.Core;

/// <summary>Whether a clear of the attack name went unexplained, and which call frames caused it.</summary>
public static class AttackClear
{
    /// <summary>Seconds after a logged clear within which an abort counts as explained by it.</summary>
    public const float Window = 0.1f;

    /// <summary>No clear has been logged yet.</summary>
    public const float Never = float.NegativeInfinity;

    /// <summary>True when no clear was logged within the window. The epsilon is the clock's own
    /// rounding.</summary>
    public static bool Unexplained(float now, float lastSeen)
        => now - lastSeen > Window + 0.0001f;

    /// <summary>The frames, innermost first, as Type.Method joined with '>', at most <paramref name="max"/>
    /// of them. Frames of this mod, Harmony and MonoMod and dynamic-method stubs are skipped.
    /// "-" when no name can be given.</summary>
    public static string Callers(IEnumerable<(string Namespace, string Type, string Method)> frames, int max)
    {
        var parts = new StringBuilder();
        var n = 0;
        foreach (var (ns, type, method) in frames)
        {
            // The cap counts only named frames, so skipped frames don't use it up: max 2 over A,
            // Harmony, B, C gives A>B.
            if (n >= max) break;
            // Blank names can't be printed, and the DMD< prefix marks dynamic-method stubs, so
            // both are passed over.
            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(method)
                || Skipped(ns)
                || type.StartsWith("DMD<", StringComparison.Ordinal)
                || method.StartsWith("DMD<", StringComparison.Ordinal))
                continue;
            if (n > 0) parts.Append('>');
            parts.Append(type).Append('.').Append(method);
            n++;
        }
        // No named frame, including when max is 0 or less, gives "-" rather than an empty string.
        return n == 0 ? "-" : parts.ToString();
    }

    /// <summary>Our own frames and Harmony's and MonoMod's wrappers.</summary>
    private static bool Skipped(string ns)
        => ns != null && (Starts(ns, "CombatFlow") || Starts(ns, "HarmonyLib") || Starts(ns, "MonoMod"));

    /// <summary>The namespace itself or one of its children, a name boundary away — "HarmonyLibraryShim"
    /// is no Harmony wrapper.</summary>
    private static bool Starts(string ns, string root)
        => ns == root || ns.StartsWith(root + ".", StringComparison.Ordinal);
}
