/*
 * Builds two lookups once, in the static constructor, from every type that reflection reports as
 * derived from BaseParametricShape: display name to type, and category to the alphabetically
 * sorted display names in it. Each type's category comes from its first CategoryAttribute and its
 * name from the shared display-name helper. The public methods only read these two dictionaries.
 * Callers list categories, list the names in one, then pass a name to NewParametricShape or Image.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Geometry;

namespace IXRARIX.Data.Shapes.Parametric
{
    public static class ParametricShapeManager
    {
        static ParametricShapeManager()
        {
            IEnumerable<Type> types = ReflectionUtility<BaseParametricShape>.DerivedTypes();
            Debugging.AssertObject(types, "couldn't find the derived parametric shapes");
            mParametricTypes = new Dictionary<string, Type>();
            Dictionary<string, List<string>> byCategory = new Dictionary<string, List<string>>();
            foreach (Type type in types)
            {
                string category = Category(type);
                if (!byCategory.ContainsKey(category))
                    byCategory.Add(category, new List<string>());
                string displayName = DisplayName(type);
                byCategory[category].Add(displayName);
                // Dictionary.Add throws on a repeated key, so two derived types with the same
                // display name would make the static constructor fail and leave the class
                // unusable.
                mParametricTypes.Add(displayName, type);
            }
            mShapesByCategory = new Dictionary<string, IEnumerable<string>>();
            foreach (KeyValuePair<string, List<string>> kv in byCategory)
            {
                // Each list is sorted in place before being stored, so DisplayNames returns names
                // in ordinal-culture sorted order rather than reflection order.
                kv.Value.Sort();
                mShapesByCategory.Add(kv.Key, kv.Value);
            }
        }

        public static string DisplayName(Type derivedType)
        {
            return IXRARIX.Core.Utility.ReflectionUtility.DisplayName(derivedType);
        }

        public static IEnumerable<string> CategoryNames
        {
            get { return mShapesByCategory.Keys; }
        }

        public static IEnumerable<string> DisplayNames(string category)
        {
            Debugging.CheckCondition(category != null);
            // A null or unknown category gives null, not an empty sequence, so callers must check
            // before enumerating.
            IEnumerable<string> names = null;
            if ((category != null) && mShapesByCategory.ContainsKey(category))
                names = mShapesByCategory[category];
            return names;
        }

        public static string Image(string displayName, bool simple)
        {
            Debugging.AssertCondition(displayName != null, "displayName sent to ShapeImage");
            string imageName = null;
            // An unknown display name leaves imageName null. Otherwise the image lookup is done on
            // the mapped type, with simple passed through.
            if (mParametricTypes.ContainsKey(displayName))
            {
                Type type = mParametricTypes[displayName];
                if (type != null)
                    imageName = ShapeImage.Image(type, simple);
            }
            return imageName;
        }

        public static BaseParametricShape NewParametricShape(string displayName)
        {
            Type type = ParametricType(displayName);
            // Null means the name is not registered.
            if (type == null)
                return null;
            return NewParametricShape(type);
        }

        public static Type ParametricType(string displayName)
        {
            Debugging.CheckCondition(displayName != null);
            if ((displayName != null) && mParametricTypes.ContainsKey(displayName))
                return mParametricTypes[displayName];
            return null;
        }

        public static BaseParametricShape NewParametricShape(Type type)
        {
            // Activator.CreateInstance needs a public parameterless constructor, such as
            // PipeSectionShape's default one. The as cast yields null for a type that is not a
            // BaseParametricShape.
            return Activator.CreateInstance(type) as BaseParametricShape;
        }

        public static string Category(Type derivedType)
        {
            Debugging.CheckCondition(derivedType != null);
            string category = "error";
            if (derivedType != null)
            {
                // Passing true makes a CategoryAttribute on a base class count too. The loop takes
                // only the first attribute returned. With none, or a null type, the category stays
                // "error".
                object[] defs = derivedType.GetCustomAttributes(typeof(CategoryAttribute), true);
                foreach (var att in defs)
                {
                    category = ((CategoryAttribute)att).Category;
                    break;
                }
            }
            return category;
        }

        private static readonly Dictionary<string, Type> mParametricTypes;
        private static readonly Dictionary<string, IEnumerable<string>> mShapesByCategory;
    }
}
