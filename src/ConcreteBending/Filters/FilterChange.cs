/*
 * Describes a change to one named property on objects of a given type, always tagged with the
 * Window change type.
 */
using IXRARIX.ConcreteBending.Data;
using System;
using IXRARIX.Data.Management;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Filters
{
    public class FilterChange : Change
    {
        public readonly string ChangedProperty;
        public readonly Type ObjectType;
    
        /// <summary>
        /// Both arguments are stored without checks, so null values pass through as given.
        /// </summary>
        public FilterChange(string property, Type objectType)
            : base(ChangeType.Window)
        {
            ChangedProperty = property;
            ObjectType = objectType;
        }
    }
}
