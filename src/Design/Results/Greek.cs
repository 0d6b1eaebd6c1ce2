/*
 * Maps lowercase English letter names to lowercase Greek characters, building the dictionary once
 * on the first read of LazyGreek.
 */
using System;
using System.Collections.Generic;

namespace IXRARIX.Design.Results
{
    /// <summary>
    /// The Greek letters that detail names use, keyed by their lowercase English names.
    /// </summary>
    internal static class Greek
    {
        /// <summary>
        /// The true flag makes the Lazy thread safe, so concurrent first reads share one
        /// dictionary. Keys use the default case-sensitive comparer, so "Alpha" finds nothing.
        /// </summary>
        private static readonly Lazy<IReadOnlyDictionary<string, string>> mLetters = new(() => new Dictionary<string, string>
        {
            { "alpha", "α" }, { "beta", "β" }, { "gamma", "γ" }, { "delta", "δ" }, { "epsilon", "ε" },
            { "zeta", "ζ" }, { "eta", "η" }, { "theta", "θ" }, { "iota", "ι" }, { "kappa", "κ" },
            { "lambda", "λ" }, { "mu", "μ" }, { "nu", "ν" }, { "xi", "ξ" }, { "omicron", "ο" },
            { "pi", "π" }, { "rho", "ρ" }, { "sigma", "σ" }, { "tau", "τ" }, { "upsilon", "υ" },
            { "phi", "ϕ" }, { "chi", "χ" }, { "psi", "ψ" }, { "omega", "ω" },
        }, true);

        public static IReadOnlyDictionary<string, string> LazyGreek => mLetters.Value;
    }
}
