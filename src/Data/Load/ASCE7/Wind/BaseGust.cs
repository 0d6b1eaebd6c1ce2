namespace IXRARIX.Data.Load.ASCE7.Wind
{
    /// <summary>
    /// The base gust type.
    /// </summary>
    public abstract class BaseGust
    {
        /// <summary>
        /// Checks if this object is valid.
        /// </summary>
        /// <returns>The error reason if the gust is invalid; otherwise null.</returns>
        public abstract string IsValid();

        /// <summary>
        /// Subclasses must override Equals and GetHashCode so that the == operator below compares
        /// values rather than references.
        /// </summary>
        public abstract override bool Equals(object obj);

        public abstract override int GetHashCode();

        /// <summary>
        /// Two nulls compare equal, and a null never equals a non-null gust; otherwise the
        /// comparison is passed to the virtual Equals.
        /// </summary>
        public static bool operator ==(BaseGust a, BaseGust b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (a is null || b is null)
            {
                return false;
            }
            return a.Equals(b);
        }
        public static bool operator !=(BaseGust a, BaseGust b) => !(a == b);
    }
}
