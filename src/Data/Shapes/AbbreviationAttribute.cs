/*
 * Marks a property with a short abbreviation string, set once through the constructor and read
 * back through Abbreviation.
 */
using System;

namespace IXRARIX.Data.Shapes
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple=false)]
    public sealed class AbbreviationAttribute : Attribute
    {
        private readonly string abbr;

        public AbbreviationAttribute(string abbrev)
        {
            abbr = abbrev;
        }

        public string Abbreviation => abbr;
    }
}
