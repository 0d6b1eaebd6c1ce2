/*
 * Turns the properties of objects into display text and metadata by reflection, reading standard
 * attributes such as DisplayName, Browsable, Description, Category and ReadOnly, plus units,
 * format and boolean-text attributes. Most name-based overloads look the property up with
 * Type.GetProperty and forward to a PropertyInfo overload, which does the work. Every attribute
 * read goes through FindAttribute: it checks the property itself first and, by default, then
 * checks the same-named property on each interface of the reflected type, in the order
 * SortInterfaces puts them. ReflectionUtility<T> only forwards to the static class with typeof(T).
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace IXRARIX.Core.Utility
{
    /// <summary>
    /// Equality by name alone, ignoring the declaring type, so a property and a same-named property
    /// from an interface or base class count as one in Distinct, Union or a HashSet.
    /// </summary>
    public class ComparePropertiesByName : IEqualityComparer<PropertyInfo>
    {
        public bool Equals(PropertyInfo x, PropertyInfo y)
        {
            return x.Name == y.Name;
        }

        public int GetHashCode(PropertyInfo myModel)
        {
            // Hashes the name only, which keeps hashing consistent with Equals.
            return myModel.Name.GetHashCode();
        }
    }

    public static class ReflectionUtility
    {
        /// <summary>
        /// Lazy, and follows the order of BrowsableProperties; each enumeration runs the reflection
        /// again.
        /// </summary>
        public static IEnumerable<string> BrowsablePropertyNames(Type type)
        {
            foreach (PropertyInfo pi in BrowsableProperties(type))
            {
                yield return pi.Name;
            }
        }

        public static IEnumerable<PropertyInfo> BrowsableProperties(Type type)
        {
            // GetProperties() with no binding flags returns public instance and static properties.
            // A property is kept unless a BrowsableAttribute on it, or on the interface property
            // FindAttribute falls back to, says false.
            foreach (PropertyInfo pi in type.GetProperties())
            {
                if (IsBrowsable(pi))
                {
                    yield return pi;
                }
            }
        }

        public static bool HasProperty(string propertyName, Type type)
        {
            // The match is exact and case-sensitive; if more than one property has the name, as
            // with a property hidden by new, GetProperty throws AmbiguousMatchException.
            return type.GetProperty(propertyName) != null;
        }

        public static string DisplayValue(string propertyName, Type type, object instance, bool showUnit)
        {
            // An unknown name gives a null PropertyInfo, for which the display path returns
            // "error" and does not throw.
            PropertyInfo info = type.GetProperty(propertyName);
            return DisplayValue(info, instance, showUnit);
        }

        public static string DisplayDoubleValue(string propertyName, Type type, object instance, bool showUnit)
        {
            PropertyInfo info = type.GetProperty(propertyName);
            return DisplayDoubleValue(info, instance, showUnit);
        }

        public static string UnitLabel(string propertyName, Type type)
        {
            // An unknown name also gives "error" here, because UnitLabel(PropertyInfo) checks for
            // null.
            PropertyInfo info = type.GetProperty(propertyName);
            return UnitLabel(info);
        }

        public static string PropertyDisplayName(string propertyName, Type type)
        {
            PropertyInfo info = type.GetProperty(propertyName);
            return PropertyDisplayName(info);
        }

        public static string PropertyDescription(string propertyName, Type type)
        {
            PropertyInfo info = type.GetProperty(propertyName);
            return PropertyDescription(info);
        }

        public static string PropertyCategory(string propertyName, Type type)
        {
            PropertyInfo info = type.GetProperty(propertyName);
            return PropertyCategory(info);
        }

        public static bool IsPropertyReadOnly(string propertyName, Type type)
        {
            PropertyInfo info = type.GetProperty(propertyName);
            return IsPropertyReadOnly(info);
        }

        public static ETUnit GetETUnit(string propertyName, Type type)
        {
            PropertyInfo info = type.GetProperty(propertyName);
            return GetETUnit(info);
        }

        public static Enum GetEnum(string propertyName, Type type, object instance)
        {
            PropertyInfo info = type.GetProperty(propertyName);
            return GetEnum(info, instance);
        }

        public static string DisplayEnumValue(string propertyName, Type type, object instance, IReadOnlyDictionary<string, Enum> map)
        {
            PropertyInfo info = type.GetProperty(propertyName);
            return DisplayEnumValue(info, instance, map);
        }

        public static string DisplayBoolean(string propertyName, Type type, object instance)
        {
            PropertyInfo info = type.GetProperty(propertyName);
            return DisplayBoolean(info, instance);
        }

        public static bool GetBool(string propertyName, Type type, object instance)
        {
            PropertyInfo info = type.GetProperty(propertyName);
            // Same lookup as the others, but the result goes to BooleanValue, which asserts that
            // the property is a bool.
            return BooleanValue(info, instance);
        }

        public static string DisplayValue(PropertyInfo pi, object instance, bool showUnit)
        {
            // The catch only logs the property name, or "null info"; the bare throw then rethrows
            // with the original stack trace.
            try
            {
                return InternalDisplayValue(pi, instance, showUnit);
            }
            catch (Exception)
            {
                Log.Error("DisplayValue Exception: " + (pi?.Name ?? "null info"));
                throw;
            }
        }

        private static string InternalDisplayValue(PropertyInfo pi, object instance, bool showUnit)
        {
            // "error" is left in place for a null PropertyInfo, and for a non-null value whose
            // runtime type is none of string, double, bool or int, unless the IPoint3D branch
            // below sets the text.
            string display = "error";
            if (pi != null)
            {
                // The getter runs here, and it runs again inside DisplayDoubleValue,
                // DisplayBoolean or the IPoint3D branch.
                var value = pi.GetValue(instance, null);

                if (value != null)
                {
                    // Compares the exact runtime type. A double? that has a value boxes as a
                    // double, so it takes the double branch; enums, floats and longs match none of
                    // the branches.
                    Type t = value.GetType();
                    if (t == typeof(string))
                    {
                        display = (string)value;
                    }
                    else if (t == typeof(double))
                    {
                        display = DisplayDoubleValue(pi, instance, showUnit);
                    }
                    else if (t == typeof(bool))
                    {
                        display = DisplayBoolean(pi, instance);
                    }
                    else if (t == typeof(int))
                    {
                        display = value.ToString();
                    }
                }
                else if (pi.PropertyType == typeof(double?))
                {
                    display = "Undefined";
                    if (showUnit)
                    {
                        string unitDisplay = Unit.showUnit(GetETUnit(pi));
                        display = display + " " + unitDisplay;
                    }
                }
                else if (pi.PropertyType == typeof(string))
                {
                    // A null string property returns empty text at once, so the IPoint3D check
                    // below is skipped.
                    return "";
                }
                
                // Runs after the value branches, so for an IPoint3D property its text replaces
                // anything set above. A null point gives "Undefined".
                if (typeof(IPoint3D).IsAssignableFrom(pi.PropertyType))
                {
                    // Formats one coordinate the way DisplayDoubleValue formats a double: same
                    // attribute-driven unit, format and decimals, and the same 0 as the third
                    // argument to Unit.report.
                    Func<double, bool, string> f = (v, u) =>
                    {
                        ETUnit unit = GetETUnit(pi);
                        ETShowUnit su = ETShowUnit.NO_UNIT;
                        if (u)
                            su = ETShowUnit.SHOW_UNIT;

                        ETUnitFormat fmt = GetUnitFormat(pi);
                        int decimals = GetDecimals(pi);

                        return Unit.report(unit, v, 0, fmt, decimals, su);
                    };

                    var p = pi.GetValue(instance, null) as IPoint3D;
                    if (p != null)
                        display = $"{f(p.X, false)}, {f(p.Y, false)}, {f(p.Z, showUnit)}";
                    else
                        display = "Undefined";
                }
            }
            return display;
        }

        public static string DisplayDoubleValue(PropertyInfo pi, object instance, bool showUnit)
        {
            // Fills in unit, format and decimals from the property's attributes; without them
            // these are UNITLESS_UNIT, NICE_UNIT and -1.
            string display = "error";
            if (pi != null)
            {
                Units.ETUnit unitType = GetETUnit(pi);
                Units.ETUnitFormat format = GetUnitFormat(pi);
                int decimals = GetDecimals(pi);
                display = DisplayDoubleValue(pi, instance, showUnit, unitType, format, decimals);
            }
            return display;
        }

        public static string DisplayDoubleValue(PropertyInfo pi, object instance, bool showUnit, ETUnit unit, ETUnitFormat format, int decimals)
        {
            string display = "error";
            if (pi != null)
            {
                // The cast below requires a non-null value, because unboxing null to double
                // throws. InternalDisplayValue deals with a null double? before it gets here; a
                // direct caller must do the same.
                Debugging.AssertCondition(pi.PropertyType == typeof(double) || pi.PropertyType == typeof(double?), "only doubles here please");
                double value = (double)pi.GetValue(instance, null);
                ETShowUnit su = ETShowUnit.NO_UNIT;
                if (showUnit)
                    su = ETShowUnit.SHOW_UNIT;
                display = Unit.report(unit, value, 0, format, decimals, su);
            }
            return display;
        }

        public static string UnitLabel(PropertyInfo pi)
        {
            // There are three results: "error" for a null PropertyInfo, empty text when the unit
            // has no display text, and otherwise the unit in parentheses.
            string label = "error";
            if (pi != null)
            {
                label = "";
                string unitDisplay = Unit.showUnit(GetETUnit(pi));
                if (unitDisplay != "")
                {
                    label = "(" + unitDisplay + ")";
                }
            }
            return label;
        }

        public static string PropertyDisplayName(PropertyInfo pi)
        {
            // Falls back to the CLR property name when no DisplayNameAttribute is found.
            string name = "error";
            if (pi != null)
            {
                name = pi.Name;
                DisplayNameAttribute dname = FindAttribute<DisplayNameAttribute>(pi);
                if (dname != null)
                {
                    name = dname.DisplayName;
                }
            }
            return name;
        }

        public static bool IsBrowsable(PropertyInfo pi)
        {
            // A missing attribute counts as browsable, so properties are shown by default.
            BrowsableAttribute attrib = FindAttribute<BrowsableAttribute>(pi);
            return ((attrib == null) || attrib.Browsable);
        }

        public static ETUnit GetETUnit(PropertyInfo pi)
        {
            // Falls back to UNITLESS_UNIT when no UnitsAttribute is found on the property or its
            // interfaces.
            Units.ETUnit unit = Units.ETUnit.UNITLESS_UNIT;
            UnitsAttribute ua = FindAttribute<UnitsAttribute>(pi);
            if (ua != null)
            {
                unit = ua.UnitType;
            }
            return unit;
        }

        public static ETUnitFormat GetUnitFormat(PropertyInfo pi)
        {
            // Falls back to NICE_UNIT when no FormatAttribute is found. GetDecimals looks the same
            // attribute up again separately.
            Units.ETUnitFormat f = Units.ETUnitFormat.NICE_UNIT;
            FormatAttribute fa = FindAttribute<FormatAttribute>(pi);
            if (fa != null)
            {
                f = fa.Format;
            }
            return f;
        }

        public static int GetDecimals(PropertyInfo pi)
        {
            // Falls back to -1, which goes to Unit.report unchanged.
            int Decimal = -1;
            FormatAttribute fa = FindAttribute<FormatAttribute>(pi);
            if (fa != null)
            {
                Decimal = fa.Decimals;
            }
            return Decimal;
        }

        public static string PropertyDescription(PropertyInfo pi)
        {
            // An absent DescriptionAttribute gives empty text, not "error" as with display names.
            string description = "";
            DescriptionAttribute dt = FindAttribute<DescriptionAttribute>(pi);
            if (dt != null)
            {
                description = dt.Description;
            }
            return description;
        }
        public static string PropertyCategory(PropertyInfo pi)
        {
            // An absent CategoryAttribute gives empty text.
            string category = "";
            CategoryAttribute ct = FindAttribute<CategoryAttribute>(pi);
            if (ct != null)
            {
                category = ct.Category;
            }
            return category;
        }

        public static bool IsPropertyReadOnly(PropertyInfo pi)
        {
            bool readOnly = false;
            ReadOnlyAttribute at = FindAttribute<ReadOnlyAttribute>(pi);
            if (at != null)
            {
                readOnly = at.IsReadOnly;
            }
            // Read-only if the attribute says so or the property has no setter, so ReadOnly(false)
            // cannot make a property without a setter writable.
            return readOnly || (!pi.CanWrite);
        }

        public static Enum GetEnum(PropertyInfo pi, object instance)
        {
            // Accepts the Enum type or any enum type, whose base type is Enum. A nullable enum
            // property fails this check, because its base type is ValueType.
            Debugging.AssertCondition((pi.PropertyType == typeof(Enum)) || (pi.PropertyType.BaseType == typeof(Enum)), "only enums here please");
            return (Enum)pi.GetValue(instance, null);
        }

        public static string DisplayEnumValue(PropertyInfo pi, object instance, IReadOnlyDictionary<string, Enum> map)
        {
            Debugging.AssertCondition((pi.PropertyType == typeof(Enum)) || (pi.PropertyType.BaseType == typeof(Enum)), "only enums here please");
            Debugging.AssertCondition(map != null, "enum map is null");
            Enum value = (Enum)pi.GetValue(instance, null);

            // A linear search of the map by value. When several keys map to equal values, the
            // first in the dictionary's enumeration order wins; when none match, FirstOrDefault
            // returns the default pair and the method returns a null key.
            KeyValuePair<string, Enum> p = map.FirstOrDefault(pair => pair.Value.Equals(value));
            Debugging.AssertCondition(!p.Equals(null), "enum not found in map");
            return p.Key;
        }

        public static string DisplayBoolean(PropertyInfo pi, object instance)
        {
            Debugging.AssertCondition((pi.PropertyType == typeof(bool)), "only bools here please");
            var value = (bool)pi.GetValue(instance, null);
            var attr = FindAttribute<BooleanTextAttribute>(pi);
            if (attr != null)
            {
                // Text from a BooleanTextAttribute, if present, replaces the default "True" and
                // "False".
                return value == false ? attr.FalseText : attr.TrueText;
            }
            else
            {
                return value == false ? "False" : "True";
            }
        }

        public static bool BooleanValue(PropertyInfo pi, object instance)
        {
            Debugging.AssertCondition((pi.PropertyType == typeof(bool)), "only bools here please");
            var value = (bool)pi.GetValue(instance, null);
            return value;
        }

        /// <summary>
        /// Find Attribute on property, optionally checking interfaces
        /// </summary>
        /// <typeparam name="Tatt"></typeparam>
        /// <param name="propInfo"></param>
        /// <param name="searchDerived"> Search Derived Attributes </param>
        /// <param name="searchInterfaces"> Search Properties for Attribute On Implemented Interfaces </param>
        /// <returns></returns>
        public static Tatt FindAttribute<Tatt>(this PropertyInfo propInfo, bool searchDerived = true, bool searchInterfaces = true) where Tatt : Attribute
        {
            // GetCustomAttributes already filters by Tatt, and searchDerived is passed as its
            // inherit flag, so inherited attributes count by default. The first match is returned.
            foreach (Object attribute in propInfo.GetCustomAttributes(typeof(Tatt), searchDerived))
            {
                if (attribute is Tatt)
                {
                    return (Tatt) attribute;
                }
            }

            // Interfaces are searched only when the property itself has no match, so an attribute
            // on the property always wins over one on an interface.
            if (searchInterfaces)
            {
                return FindAttributeOnInterface<Tatt>(propInfo);
            }

            return default(Tatt);
        }

        public static Tatt FindAttributeOnInterface<Tatt>(PropertyInfo propInfo) where Tatt : Attribute
        {
            Tatt attribute = default(Tatt);
            // Uses ReflectedType, the type the PropertyInfo was obtained from. GetInterfaces
            // includes interfaces inherited from base types and other interfaces.
            List<Type> interfaces = propInfo.ReflectedType.GetInterfaces().ToList();
            // Puts derived interfaces before their bases, so an attribute on the more specific
            // interface property is found first.
            SortInterfaces(interfaces);

            foreach (Type i in interfaces)
            {
                PropertyInfo info = i.GetProperty(propInfo.Name);
                if (info != null)
                {
                    // The recursive call passes searchInterfaces false, so the search goes one
                    // level deep and cannot loop back into the interface search.
                    attribute = FindAttribute<Tatt>(info, true, false);
                    if (attribute != null)
                    {
                        break;
                    }
                }
            }
            return attribute;
        }

        public static void SortInterfaces(List<Type> interfaces)
        {
            bool swapped = false;

            for (int i = 0; i < interfaces.Count; i++)
            {
                Type baseType = interfaces[i];
                for (int j = i+1; j < interfaces.Count; j++)
                {
                    Type derivedType = interfaces[j];
                    // A swap is needed only when the earlier entry is a base of a later one.
                    // Example: [IBase, IDerived] with IDerived : IBase becomes [IDerived, IBase].
                    if ((baseType == derivedType) || (!baseType.IsAssignableFrom(derivedType)))
                        continue;

                    Type firstElement = interfaces[i];
                    interfaces[i] = interfaces[j];
                    interfaces[j] = firstElement;
                    // Stops after the first swap and rescans from the start by recursion. This
                    // ends when no earlier entry is a base of a later one, because interface
                    // inheritance cannot form cycles.
                    swapped = true;
                    break;
                }

                if (swapped)
                    break;
            }

            if (swapped)
                SortInterfaces(interfaces);
        }


        /// <summary>
        /// If there is a DisplayName attribute, return that. Otherwise, return the Class's name
        /// </summary>
        public static string DisplayName(Type type)
        {
            // Reports a null type through Debugging and still returns "error" below.
            Debugging.CheckCondition(type != null);
            if (type == null)
            {
                return "error";
            }

            IEnumerable<DisplayNameAttribute> attributes = type.GetCustomAttributes(typeof(DisplayNameAttribute), true)
                .OfType<DisplayNameAttribute>();

            // The lambda returns the DisplayName of the first DisplayNameAttribute found on the
            // type or its bases, or the type's own Name when there is no attribute or its
            // DisplayName is null.
            return (attributes.FirstOrDefault().Map(a => a?.DisplayName ?? type.Name));
        }

        /// <summary>
        /// The same four runtime types that InternalDisplayValue formats in their own branches.
        /// </summary>
        public static readonly IEnumerable<Type> DisplayValueTypes = new[] { typeof(string), typeof(double), typeof(bool), typeof(int) };
    }

    /// <summary>
    /// A generic front end that passes typeof(T) to the matching ReflectionUtility overloads.
    /// </summary>
    public static class ReflectionUtility<T>
    {
        public static bool HasProperty(string propertyName)
        {
            return ReflectionUtility.HasProperty(propertyName, typeof(T));
        }

        public static string DisplayValue(string propertyName, T instance, bool showUnit)
        {
            return ReflectionUtility.DisplayValue(propertyName, typeof(T), instance, showUnit);
        }

        public static string DisplayDoubleValue(string propertyName, T instance, bool showUnit)
        {
            return ReflectionUtility.DisplayDoubleValue(propertyName, typeof(T), instance, showUnit);
        }

        /// <summary>
        /// Each get returns a new lazy sequence, and enumerating it runs the reflection again.
        /// </summary>
        public static IEnumerable<PropertyInfo> BrowsableProperties
        {
            get
            {
                return ReflectionUtility.BrowsableProperties(typeof(T));
            }
        }

        public static IEnumerable<string> BrowsablePropertyNames
        {
            get
            {
                return ReflectionUtility.BrowsablePropertyNames(typeof(T));
            }
        }

        public static string UnitLabel(string propertyName)
        {
            return ReflectionUtility.UnitLabel(propertyName, typeof(T));
        }

        public static string PropertyDisplayName(string propertyName)
        {
            return ReflectionUtility.PropertyDisplayName(propertyName, typeof(T));
        }

        public static string PropertyDescription(string propertyName)
        {
            return ReflectionUtility.PropertyDescription(propertyName, typeof(T));
        }

        public static bool IsBrowsable(PropertyInfo pi)
        {
            return ReflectionUtility.IsBrowsable(pi);
        }

        public static ETUnit GetETUnit(string propertyName)
        {
            return ReflectionUtility.GetETUnit(propertyName, typeof(T));
        }

        /// <summary>
        /// Searches only the assembly that defines T, so subclasses in other assemblies are not
        /// found. Interfaces and abstract types that are assignable to T are included, and T itself
        /// is excluded.
        /// </summary>
        public static IEnumerable<Type> DerivedTypes()
        {
            IEnumerable<Type> derived = null;
            Type baseType = typeof(T);
            Assembly assm = Assembly.GetAssembly(baseType);
            if (assm != null)
            {
                Type[] types = assm.GetTypes();
                if (types != null)
                {
                    derived = types.Where(t => (t != baseType) && (baseType.IsAssignableFrom(t))).ToList();
                }
            }
            // The result stays null if no assembly was found; otherwise it is a list built
            // immediately by ToList.
            return derived;
        }
    }
}
