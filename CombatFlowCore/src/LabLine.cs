using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CombatFlow.Core;

/// <summary>Animation-lab log lines: a time, a frame, a second frame counter <c>ff</c>, an event and its
/// values.</summary>
public static class LabLine
{
    /// <summary>
    /// Same shape as DebugLine but with the CL prefix and the extra ff counter, so lab lines and
    /// debug lines grep apart.
    /// </summary>
    public static string Format(double t, int frame, int ff, string ev,
        IReadOnlyList<(string Key, string Value)> kv)
    {
        var sb = new StringBuilder(80);
        sb.Append("CL t=").Append(t.ToString("0.000", CultureInfo.InvariantCulture))
          .Append(" f=").Append(frame.ToString(CultureInfo.InvariantCulture))
          .Append(" ff=").Append(ff.ToString(CultureInfo.InvariantCulture))
          .Append(" ev=").Append(ev);
        for (var i = 0; i < kv.Count; i++)
            sb.Append(' ').Append(kv[i].Key).Append('=').Append(Token(kv[i].Value));
        return sb.ToString();
    }

    /// <summary>Fixed-decimal formatting.</summary>
    public static string Dp(double v, int decimals)
        => v.ToString("F" + decimals.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);

    /// <summary>
    /// Single-digit flags keep lab lines short, unlike the true/false of DebugLine.Bool.
    /// </summary>
    public static string Bit(bool b) => b ? "1" : "0";

    /// <summary>The last of several chain levels; its swing takes the last-chain multiplier when that is
    /// above 1.</summary>
    public static bool IsLastChain(int lvl, int levels) => levels > 1 && lvl == levels - 1;
    /// <summary>
    /// Levels count from 0, so with 3 levels only lvl 2 is last. There, 1.2 and 1.5 give 1.8; a
    /// single level is never last.
    /// </summary>
    public static float SwingMultiplier(float damageMultiplier, float lastChainMultiplier, int lvl, int levels)
        => IsLastChain(lvl, levels) && lastChainMultiplier > 1f ? damageMultiplier * lastChainMultiplier : damageMultiplier;

    /// <summary>Packed input mask for the input= sample: attack/attackHold/secondary/secondaryHold/block/blockHold.</summary>
    public static int InputMask(
        bool attack, bool attackHold, bool secondary, bool secondaryHold, bool block, bool blockHold)
        => (attack ? 1 : 0) | (attackHold ? 2 : 0)
           | (secondary ? 4 : 0) | (secondaryHold ? 8 : 0)
           | (block ? 16 : 0) | (blockHold ? 32 : 0);

    /// <summary>Bucket an animation tag against the attack, emote, dodge and idle tag ints.</summary>
    public static string TagName(int tag, int attack, int emote, int dodge, int idle)
    {
        // Checked in this order, so when two tag ints are equal the earlier bucket wins.
        if (tag == attack) return "attack";
        if (tag == emote) return "emote";
        if (tag == dodge) return "dodge";
        if (tag == idle) return "idle";
        return "other";
    }

    /// <summary>A value as one token: spaces become underscores, empty becomes "-".</summary>
    private static string Token(string v) => string.IsNullOrEmpty(v) ? "-" : v.Replace(' ', '_');
}
