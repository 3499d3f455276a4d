using System;

namespace CombatFlow.Core
{
    // The four trigger reads the attack state machine acts on, carried past the pre-Render
    // sample (#16). The nine reads it stands in for all sit in the same window, so at the frame
    // boundary these four take the place of nine reads the OnUpdate defers to that are not
    // coherent with it; the frame owns the pre-frame reads. A transition edge is forfeited only
    // where equal input genuinely runs the defer, so a release that runs nothing without our
    // rules never reads as an edge and hands the stale timer to the next real one.
    public readonly struct AttackInputs : IEquatable<AttackInputs>
    {
        public bool Attack { get; }
        public bool AttackHold { get; }
        public bool Secondary { get; }
        public bool SecondaryHold { get; }

        public AttackInputs(bool attack, bool attackHold, bool secondary, bool secondaryHold)
        {
            Attack = attack;
            AttackHold = attackHold;
            Secondary = secondary;
            SecondaryHold = secondaryHold;
        }

        /// <summary>
        /// Swapping exchanges the primary and secondary pairs as whole units; calling it twice
        /// gives the original back.
        /// </summary>
        public AttackInputs Swapped() { return new AttackInputs(Secondary, SecondaryHold, Attack, AttackHold); }

        public bool Equals(AttackInputs o)
        {
            return Attack == o.Attack && AttackHold == o.AttackHold
                && Secondary == o.Secondary && SecondaryHold == o.SecondaryHold;
        }

        public override bool Equals(object obj) { return obj is AttackInputs o && Equals(o); }

        public override int GetHashCode()
        {
            // The four flags map to distinct bits, so the hash is unique for each of the 16
            // combinations.
            return (Attack ? 1 : 0) | (AttackHold ? 2 : 0) | (Secondary ? 4 : 0) | (SecondaryHold ? 8 : 0);
        }
    }
}
