using System;

namespace CombatFlow.Core
{
    // What a max-combo run needs from a weapon: the attack it hangs off, the clips that
    // identify its swings, how many hits count as the last one, and the triggers that
    // start them. Adding a weapon is adding an instance of this, not new branches.
    //
    // The run is the same shape for every weapon:
    //   swing1 -> swing2 -> cancel      (sword)
    //   swing1 -> swing2 -> swing1 ...  (looping, while held)
    public sealed class MaxComboProfile
    {
        /// <summary>
        /// Log name for the weapon, written by WeaponFields.
        /// </summary>
        public string Weapon { get; }
        public AttackKind Kind { get; }
        public string StartClip { get; }
        public string Swing1Clip { get; }
        public string Swing2Clip { get; }
        /// <summary>
        /// Hit counts mark the last hit: the sword's swings have one each, the axes' two.
        /// </summary>
        public int StartHits { get; }
        public int Swing1Hits { get; }
        public int Swing2Hits { get; }
        public string Swing1Trigger { get; }
        public string Swing2Trigger { get; }

        // Every attack-slot trigger, so the abort can flush whichever one no longer holds.
        public string[] SwingTriggers { get; }
        public string[] AbortTriggers { get; }

        // The vanilla dual-axes second swing re-fires its own entry on release and reads the
        // live input, so it needs the button held while it plays, where the sword's plain
        // state machine does not.
        public bool HoldPrimary { get; }
        /// <summary>
        /// Picks the switch and the eligibility rule; the axes use AxesMaxCombo and their own chain
        /// checks.
        /// </summary>
        readonly bool _axes;

        public const string AxesPrimaryAnimation = "dualaxes";
        public const string AxesSecondaryAnimation = "dualaxes_secondary";
        public const int AxesMinChainLevels = 4;
        public const string AxesFinisherClip = "DualAxes_Attack_4";
        public const string AxesSwing1Clip = "DualAxes_Attack_3_2";

        private MaxComboProfile(string weapon, AttackKind kind, string startClip, int startHits,
            string swing1Clip, int swing1Hits, string swing2Clip, int swing2Hits,
            string swing1Trigger, string swing2Trigger, string[] swingTriggers, bool holdPrimary, bool axes)
        {
            Weapon = weapon;
            Kind = kind;
            StartClip = startClip;
            StartHits = startHits;
            Swing1Clip = swing1Clip;
            Swing1Hits = swing1Hits;
            Swing2Clip = swing2Clip;
            Swing2Hits = swing2Hits;
            Swing1Trigger = swing1Trigger;
            Swing2Trigger = swing2Trigger;
            SwingTriggers = swingTriggers;
            // Built from the profile's own triggers, so the axes get dualaxes2 and dualaxes3
            // rather than the sword's.
            AbortTriggers = new[] { swing1Trigger, swing2Trigger };
            HoldPrimary = holdPrimary;
            _axes = axes;
        }

        public static MaxComboProfile Sword { get; } = new MaxComboProfile(
            "sword", AttackKind.SwordSecondary,
            MaxComboPolicy.SecondaryClip, 1,
            MaxComboPolicy.Swing1Clip, 1,
            MaxComboPolicy.Swing2Clip, 1,
            MaxComboPolicy.Swing1Trigger, MaxComboPolicy.Swing2Trigger,
            MaxComboPolicy.SwingTriggers, false, false);

        // The two-handed version of the same run, on the vanilla dual-axes chain.
        public static MaxComboProfile Axes { get; } = new MaxComboProfile(
            "axes", AttackKind.AxesCombo,
            AxesFinisherClip, 2,
            AxesSwing1Clip, 2,
            AxesFinisherClip, 2,
            "dualaxes2", "dualaxes3",
            new[] { "dualaxes0", "dualaxes1", "dualaxes2", "dualaxes3" }, true, true);

        // The profile's own feature switch. The sword keeps riding the existing one.
        public bool IsOn(CancelSettings s) { return _axes ? s.AxesMaxCombo : s.MaxCombo; }

        /// <summary>
        /// Null for any kind without a max-combo run, including SwordCombo and AxesSecondary.
        /// </summary>
        public static MaxComboProfile For(AttackKind kind)
        {
            switch (kind)
            {
                case AttackKind.SwordSecondary: return Sword;
                case AttackKind.AxesCombo: return Axes;
                default: return null;
            }
        }

        // A forecast clip carries the file name's underscores, the state name spaces.
        public static bool SameClip(string fired, string expected)
        {
            // Equal length is checked first, which holds because each space becomes exactly one
            // underscore; a null or empty fired clip never matches.
            if (string.IsNullOrEmpty(fired) || fired.Length != expected.Length) return false;
            return string.Equals(fired.Replace(' ', '_'), expected.Replace(' ', '_'), StringComparison.Ordinal);
        }

        // Whether this profile's own weapon is what is wielded and running the chain.
        internal bool Eligible(string attackAnimation, int attackLevel, int attackLevels,
            string primaryAnimation, int primaryLevels, string secondaryAnimation)
        {
            // Axes also require the last level of a chain at least four long; with four levels,
            // attackLevel must be 3.
            if (!_axes) return MaxComboPolicy.Eligible(attackAnimation, primaryAnimation, primaryLevels);
            return attackAnimation == AxesPrimaryAnimation
                && primaryAnimation == AxesPrimaryAnimation
                && secondaryAnimation == AxesSecondaryAnimation
                && attackLevels >= AxesMinChainLevels
                && attackLevel == attackLevels - 1;
        }

        public string TriggerFor(MaxComboActionKind k)
        {
            switch (k)
            {
                case MaxComboActionKind.TriggerSwing1: return Swing1Trigger;
                case MaxComboActionKind.TriggerSwing2: return Swing2Trigger;
                default: return null;
            }
        }
    }
}
