using System;

namespace CombatFlow.Core
{
    // The frame's primary and secondary attack buttons, press and hold, as SetControls hands
    // them to the player; Swap attack buttons passes them on Swapped.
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
