namespace IXRARIX.Core.Utility
{
    /// <summary>
    /// Result of an operation.
    /// </summary>
    /// <typeparam name="T">Type of optional return value</typeparam>
    public class Return<T>
    {
        private readonly string mError = null;
        private readonly T mItem = default(T);

        /// <summary>
        /// Null on success; a non-null value means the operation failed.
        /// </summary>
        public string Error
        {
            get
            {
                return mError;
            }
        }

        public T Item
        {
            get
            {
                return mItem;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Return&lt;T&gt;"/> class.
        /// Success
        /// </summary>
        /// <param name="item">The item.</param>
        public Return(T item)
        {
            // Success requires a non-null item, so a null item should not be used to signal
            // failure.
            Debugging.AssertObject(item, "item sent to Return");

            mError = null;
            mItem = item;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Return&lt;T&gt;"/> class.
        /// Failure
        /// </summary>
        /// <param name="error">The error.</param>
        public Return(string error)
        {
            Debugging.AssertString(error, "error sent to Return");

            mError = error;
            mItem = default(T);
        }
        /// <summary>
        /// Performs an implicit conversion from <see cref="T"/> to <see cref="IXRARIX.Core.Utility.Return&lt;T&gt;"/>.
        /// Success
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The result of the operation</returns>
        public static implicit operator Return<T>(T item)
        {
            return new Return<T>(item);
        }
        /// <summary>
        /// Performs an implicit conversion from <see cref="IXRARIX.Core.Utility.Return&lt;T&gt;"/> to <see cref="T"/>.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>The resulting value of T</returns>
        public static implicit operator T(Return<T> result)
        {
            // Converting a null Return gives default(T) rather than throwing; a failed result also
            // converts to default(T), so the error is lost.
            if (null != result)
            {
                return result.Item;
            }
            return default(T);
        }
        /// <summary>
        /// Performs an implicit conversion from <see cref="System.String"/> to <see cref="IXRARIX.Core.Utility.Return&lt;T&gt;"/>.
        /// Failure
        /// </summary>
        /// <param name="error">The error.</param>
        /// <returns></returns>
        public static implicit operator Return<T>(string error)
        {
            // When T is string, this and the item conversion have the same signature, so implicit
            // conversion between the two becomes ambiguous.
            return new Return<T>(error);
        }
    }
}
