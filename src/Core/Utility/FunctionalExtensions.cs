using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace IXRARIX.Core.Utility
{
    /// <summary>
    /// Functional extension methods that allow chaining with the '.' operator
    /// </summary>
    public static class FunctionalExtensions
    {
        /// <summary>
        /// Apply the function to the first argument (Pipe Forward the value to the next function)
        /// </summary>
        /// <typeparam name="TSource">Input Type</typeparam>
        /// <typeparam name="TResult">Result Type</typeparam>
        /// <param name="input">Input value</param>
        /// <param name="fn">Function to apply to the input</param>
        /// <returns>The result of the function</returns>
        public static TResult Map<TSource, TResult>(this TSource input, Func<TSource, TResult> fn)
            => fn(input);

        /// <summary>
        /// TEE pipe-forward function. This behavior is consistent with the Linux/Unix TEE command.
        /// </summary>
        /// <typeparam name="T">Type of the input and the output for the fn action</typeparam>
        /// <param name="input">input passed to the action and returned</param>
        /// <param name="action">action applied to the input</param>
        /// <returns>T</returns>
        public static T Tee<T>(this T input, Action<T> action)
        {
            action(input);
            return input;
        }

        /// <summary>
        /// TEE pipe-forward function. This behavior is consistent with the Linux/Unix TEE command.
        /// </summary>
        /// <typeparam name="T">Type of the input and the output for the fn action</typeparam>
        /// <param name="input">input returned unchanged</param>
        /// <param name="action">action to invoke</param>
        /// <returns>T</returns>
        public static T Tee<T>(this T input, Action action)
        {
            action();
            return input;
        }

        /// <summary>
        /// TEE pipe-forward function apply to a sequence of values to the function
        /// </summary>
        /// <typeparam name="T">Type of the input and the output for the fn action</typeparam>
        /// <param name="input">input sequence</param>
        /// <param name="action">action applied to each element</param>
        /// <returns>T</returns>
        public static IEnumerable<T> TeeSequence<T>(this IEnumerable<T> input, Action<T> action)
        {
            // Execution is deferred, so the action runs only as each element is enumerated. It
            // runs again on every enumeration, and never runs if the sequence is never enumerated.
            foreach (var i in input)
            {
                action(i);
                yield return i;
            }
        }
        /// <summary>
        /// TEE pipe-forward function apply to a sequence of values to the function
        /// </summary>
        /// <typeparam name="T">Type of the input and the output for the fn action</typeparam>
        /// <param name="input">input sequence</param>
        /// <param name="action">action invoked for each element</param>
        /// <returns>T</returns>
        public static IEnumerable<T> TeeSequence<T>(this IEnumerable<T> input, Action action)
        {
            // The action runs before each element is yielded, even for the element on which
            // enumeration stops.
            foreach (var i in input)
            {
                action();
                yield return i;
            }
        }

        /// <summary>
        /// Zip two input sequences apply the actions (pipe-forward) to the resulting zipped value
        /// </summary>
        /// <typeparam name="T1">Sequence 1</typeparam>
        /// <typeparam name="T2">Sequence 2</typeparam>
        /// <param name="input">Input Sequence 1</param>
        /// <param name="second">Input Sequence 2</param>
        /// <param name="action">function to pipe-forward to the zipped output</param>
        public static void ZipVoid<T1, T2>(this IEnumerable<T1> input, IEnumerable<T2> second, Action<T1, T2> action)
        {
            // Zip stops at the end of the shorter sequence, so extra elements in the longer one
            // are ignored.
            foreach (var (first, second_) in input.Zip(second, (T1 a, T2 b) => (a, b)))
            {
                action(first, second_);
            }
        }

        /// <summary>
        /// Evaluate the sequence while checking for cancel
        /// </summary>
        public static IEnumerable<T> CheckCancel<T>(this IEnumerable<T> input, CancellationToken token)
            => input.TeeSequence(new Action(token.ThrowIfCancellationRequested));

        /// <summary>
        /// Throw an IXRARIXException with the given string
        /// </summary>
        /// <typeparam name="T">Any type - yields a generic method to bypass switch statement return rules</typeparam>
        /// <param name="msg">The exception message</param>
        /// <returns>N/A</returns>
        public static T FailWith<T>(string msg)
        {
            // No value is ever returned. The generic return type only lets a call be used as an
            // expression, for example in a switch arm.
            throw new IXRARIXException(msg);
        }

        /// <summary>
        /// Pipe-forward assert applied to an object
        /// </summary>
        /// <typeparam name="T">Any object type</typeparam>
        /// <param name="input">The input object</param>
        /// <param name="failMsg">The string to pass to the Debugging.AssertObject method</param>
        /// <returns>The input object</returns>
        public static T TeeAssertObject<T>(this T input, string failMsg)
        {
            Debugging.AssertObject(input, failMsg);
            return input;
        }
        /// <summary>
        /// Pipe-forward assert applied to an object for a predicate that returns a booleans
        /// </summary>
        /// <typeparam name="T">Any object type</typeparam>
        /// <param name="input">The input object</param>
        /// <param name="condition">A function that tests a condition (return a boolean)</param>
        /// <param name="failMsg">The string to pass to the Debugging.AssertCondition method</param>
        /// <returns>The input object</returns>
        public static T TeeAssertCondition<T>(this T input, Func<T, bool> condition, string failMsg)
        {
            // The condition is always evaluated, whatever Debugging.AssertCondition then does with
            // the result.
            Debugging.AssertCondition(condition(input), failMsg);
            return input;
        }

        /// <summary>
        /// Simple Map Operator that allows a conditional execution to be part of a chained method
        /// execution.
        /// </summary>
        public static T MapIf<T>(this T item, bool predicate, Func<T, T> fn)
        {
            if (!predicate)
                return item;
            return fn(item);
        }

        public static TResult ZipSingle<TSource, TSource2, TResult>(this TSource a, TSource2 b, Func<TSource, TSource2, TResult> fn)
           => fn(a, b);

        /// <summary>
        /// Expressional method to add a key value pair to a dictionary without breaking a chain
        /// </summary>
        /// <typeparam name="TKey">Key type</typeparam>
        /// <typeparam name="TValue">Value type</typeparam>
        /// <param name="dictionary">The input dictionary</param>
        /// <param name="key">key to add</param>
        /// <param name="value">value to add</param>
        /// <returns>the input dictionary</returns>
        public static Dictionary<TKey, TValue> AddExpression<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            // Dictionary.Add throws ArgumentException if the key is already present, so repeated
            // keys are not overwritten.
            dictionary.Add(key, value);
            return dictionary;
        }

        /// <summary>
        /// Expressional method to attempt to get a value from a dictionary 
        /// </summary>
        /// <typeparam name="TKey">Key type</typeparam>
        /// <typeparam name="TValue">Value type</typeparam>
        /// <param name="dictionary">The input dictionary</param>
        /// <param name="key">Key to get from dictionary</param>
        /// <returns>value from dictionary or null</returns>
        public static TValue TryGetExpression<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key)
            where TValue : class
        {
            // Returns null both when the key is missing and when the stored value is null, so the
            // two cases cannot be told apart.
            if (dictionary.TryGetValue(key, out var value))
                return value;
            return null;
        }

       /// <summary>
       /// Expressional extension method that returns a value if the key exists, otherwise
       /// it adds the key to the dictionary with the valueFactory func invoked.
       /// </summary>
       /// <typeparam name="TKey">Key Type</typeparam>
       /// <typeparam name="TValue">Value Type</typeparam>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> valueFactory)
        {
            // This is not atomic. Two callers can both miss the key, and the second Add then
            // throws.
            if (dictionary.TryGetValue(key, out var value))
                return value;
            // The factory runs only when the key is absent.
            value = valueFactory(key);
            dictionary.Add(key, value);
            return value;
        }
        /// <summary>
        /// Creates a new dictionary that is the combination of two dictionaries.
        /// </summary>
        public static Dictionary<TKey, TValue> Append<TKey, TValue>(this Dictionary<TKey, TValue> a,
            Dictionary<TKey, TValue> b) => a.Concat(b).ToDictionary(p => p.Key, p => p.Value);
    }

}
