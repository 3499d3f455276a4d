using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CombatFlow.Core;

/// <summary>Format of the mod's debug-log lines — values simple and greppable.</summary>
public static class DebugLine
{
    public static string Format(double t, int frame, string ev, IReadOnlyList<(string Key, string Value)> kv)
    {
        var sb = new StringBuilder(64);
        // Invariant culture keeps a dot decimal in every locale, and t always has three decimals:
        // 1.5 gives t=1.500.
        sb.Append("AC t=").Append(t.ToString("0.000", CultureInfo.InvariantCulture))
          .Append(" f=").Append(frame.ToString(CultureInfo.InvariantCulture))
          .Append(" ev=").Append(ev);
        for (var i = 0; i < kv.Count; i++)
            sb.Append(' ').Append(kv[i].Key).Append('=').Append(Token(kv[i].Value));
        return sb.ToString();
    }

    /// <summary>A number with at most three decimals.</summary>
    public static string Num(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>A log flag as the true/false tokens the tooling matches.</summary>
    public static string Bool(bool b) => b ? "true" : "false";

    /// <summary>A value as one token: spaces become underscores, empty becomes "-".</summary>
    private static string Token(string v) => string.IsNullOrEmpty(v) ? "-" : v.Replace(' ', '_');
}
