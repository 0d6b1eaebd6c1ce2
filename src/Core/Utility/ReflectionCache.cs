namespace IXRARIX.Core.Utility
{
    using System;

    /// <summary>
    /// Reflection cache.
    /// </summary>
    /// <typeparam name="T">Target Class Type</typeparam>
    public class ReflectionCache<T>
    {
        private readonly Cache<Type, Cache<string, T>> mCache;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReflectionCache&lt;T&gt;"/> class.
        /// </summary>
        public ReflectionCache()
        {
            mCache = new Cache<Type, Cache<string, T>>();        
        }

        /// <summary>
        /// Gets the specified type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="getter">Code to get the item.</param>
        /// <returns>The object to retrieve.</returns>
        public T Get(Type type, string propertyName, Func<string, T> getter)
        {
            // Results are cached per type and then per property name; the getter runs only on a
            // miss, and its result is reused for later calls with the same pair.
            return mCache.Get(type, t => new Cache<string, T>()).Get(propertyName, getter);
        }
    }
}
