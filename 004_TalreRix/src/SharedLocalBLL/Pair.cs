using System;
using System.Collections.Generic;

namespace TalreRix.SharedLocalBLL
{
    /// <summary>
    /// Two values kept together. Pairs with equal values are equal, so a pair can be a key of a
    /// dictionary or a hash set.
    /// </summary>
    [Serializable]
    public class Pair<T1, T2> : IEquatable<Pair<T1, T2>>
    {
        public readonly T1 Value1;
        public readonly T2 Value2;

        public Pair(T1 value1, T2 value2)
        {
            Value1 = value1;
            Value2 = value2;
        }

        public bool Equals(Pair<T1, T2> other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return EqualityComparer<T1>.Default.Equals(Value1, other.Value1)
                && EqualityComparer<T2>.Default.Equals(Value2, other.Value2);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Pair<T1, T2>);
        }

        public override int GetHashCode()
        {
            int hash1 = EqualityComparer<T1>.Default.GetHashCode(Value1);
            int hash2 = EqualityComparer<T2>.Default.GetHashCode(Value2);
            return (hash1 * 397) ^ hash2;
        }
    }
}
