using System;

namespace TalreRix.SharedLocalBLL
{
    /// <summary>
    /// Event arguments that carry one value.
    /// </summary>
    public class Args<T> : EventArgs
    {
        public readonly T Value;

        public Args(T value)
        {
            Value = value;
        }
    }
}
