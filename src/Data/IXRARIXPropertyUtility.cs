/*
 * Provides three implementations of IXRARIXPropertyInfo: one reads and writes a named property of
 * a UIObject, one holds a fixed string for display only, and one merges several infos for the same
 * property into one. The merged collection takes its metadata from its first member. It reports a
 * value only when all members agree, and writes a new value to every member before running one
 * modification callback. Drop-down choices that differ between members are reduced to the choices
 * they share.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
namespace IXRARIX.Data
{
    /// <summary>
    /// Presents several infos for the same property as one, so a single edit applies to all of
    /// them. Callers are expected to pass infos for which IsSameProperty holds, because every
    /// metadata member is read from the first one only.
    /// </summary>
    public class IXRARIXPropertyInfoCollection : IXRARIXPropertyInfo
    {
        private readonly Action<string> mShowDialog;
        private readonly Action mOnObjectsModified;
        private readonly List<IXRARIXPropertyInfo> mProperties;
        /// <summary>
        /// Indexes element zero, so the collection needs at least one property. With an empty list,
        /// every member that delegates here throws ArgumentOutOfRangeException.
        /// </summary>
        private IXRARIXPropertyInfo mCommonProperty => mProperties[0];
        public IXRARIXPropertyInfoCollection(
            Action<string> showDialog, 
            Action onObjectsModified,
            IEnumerable<IXRARIXPropertyInfo> props)
        {
            mShowDialog = showDialog;
            mOnObjectsModified = onObjectsModified;
            // Copies the sequence once, so later changes to the caller's source do not affect this
            // collection.
            mProperties = props.ToList();
        }
        public bool IsDialogControl => mCommonProperty.IsDialogControl;
        public bool IsStringComboBox => mCommonProperty.IsStringComboBox;
        public bool HasUnits => mCommonProperty.HasUnits;
        public double Parse(string text, out string error) => mCommonProperty.Parse(text, out error);
        public string UnitLabel => mCommonProperty.UnitLabel;
        public IntValueRange IntRange => mCommonProperty.IntRange;
        public Type PropertyType => mCommonProperty.PropertyType;
        public string ID => mCommonProperty.ID;
        public bool IsSameProperty(IXRARIXPropertyInfo otherProp) => mCommonProperty.IsSameProperty(otherProp);
        public string DisplayName => mCommonProperty.DisplayName;
        public string Description => mCommonProperty.Description;
        public string Category => mCommonProperty.Category;
        public bool IsPropertyReadOnly => mCommonProperty.IsPropertyReadOnly;
        /// <summary>
        /// Visible only if every member is visible; one hidden member hides the merged entry.
        /// </summary>
        public bool IsVisible => mProperties.All(o => o.IsVisible);
        public void ShowDialog() => mShowDialog(mCommonProperty.ID);
        /// <summary>
        /// Returns the shared options object unchanged when it already implements
        /// IReadOnlyDictionary. An intersected result arrives as a list of pairs and is rebuilt
        /// here into a dictionary.
        /// </summary>
        public IReadOnlyDictionary<string, Enum> DropDownOptions => Common(
            mProperties.Select(p => p.DropDownOptions),
            ImmutableDictionary<string, Enum>.Empty,
            x => x.ToDictionary(i => i.Key, i => i.Value));
        /// <summary>
        /// An intersected result is already a List&lt;string&gt;, which is an IReadOnlyList, so the
        /// finish step runs only when the common result is some other sequence.
        /// </summary>
        public IReadOnlyList<string> StringDropDownOptions => Common(
            mProperties.Select(p => p.StringDropDownOptions),
            ImmutableList<string>.Empty,
            x => x.ToList());
        public string DisplayBoolean()
        {
            // Compares the display strings, not the raw booleans, and returns null when members
            // show different text.
            if (!mProperties.Select(p => p.DisplayBoolean()).Varies())
                return mCommonProperty.DisplayBoolean();
            return null;
        }
        public object GetValue()
        {
            // Null means the members hold differing values, so callers get no single value to
            // show.
            if(!ValuesVary())
                return mCommonProperty.GetValue();
            return null;
        }

        public object GetRawValue()
        {
            if(!ValuesVary())
                return mCommonProperty.GetRawValue();
            return null;
        }

        /// <summary>
        /// Treats two infos as equal when their raw values are equal, so ValuesVary compares values
        /// rather than info objects.
        /// </summary>
        class Compare : IEqualityComparer<IXRARIXPropertyInfo>
        {
            private Compare()
            {
            }
            static Compare() => Instance = new Compare();
            public static Compare Instance { get; } 

            public bool Equals(IXRARIXPropertyInfo x, IXRARIXPropertyInfo y)
            {
                var xval = x?.GetRawValue();
                var yval = y?.GetRawValue();
                // Catches the same reference and the both-null case. Distinct boxed values fall
                // through to Equals, so two separately boxed 3s compare equal.
                if (xval == yval)
                    return true;
                if (xval == null || yval == null)
                    return false;
                return xval.Equals(yval);
            }

            /// <summary>
            /// A constant hash puts every item in one bucket, so any hash-based grouping falls back
            /// entirely on Equals.
            /// </summary>
            public int GetHashCode(IXRARIXPropertyInfo obj) => 0;
        }

        /// <summary>
        /// Compares option lists by reference only. Members that hand back the same list instance
        /// need no intersection.
        /// </summary>
        class EqualRef : IEqualityComparer<System.Collections.IEnumerable>
        {
            public static EqualRef Instance = new EqualRef();
            public bool Equals(System.Collections.IEnumerable x, System.Collections.IEnumerable y) => x == y;

            public int GetHashCode(System.Collections.IEnumerable obj) => 0;
        }

        private bool ValuesVary()=>
            mProperties.Varies(Compare.Instance);

        /// <summary>
        /// Writes the value to every member first and fires the callback once afterwards, so it
        /// reports one change for the whole edit.
        /// </summary>
        public void SetValue(object value)
        {
            foreach (var p in mProperties)
                p.SetValue(value);
            mOnObjectsModified();
        }

        /// <summary>
        /// Reuses the common sequence when it already has the requested collection type and
        /// otherwise materialises it with finish.
        /// </summary>
        private static TCollection Common<TCollection, T>(
            IEnumerable<IEnumerable<T>> _options,
            IEnumerable<T> ifEmpty,
            Func<IEnumerable<T>, TCollection> finish)
            where TCollection : class, IEnumerable<T>
        {
            var common = Common(_options, ifEmpty);
            var casted = common as TCollection;
            if (casted == null)
                casted = finish(common);
            return casted;
        }

        /// <summary>
        /// When no member has options, the result is ifEmpty. When every list is the same instance,
        /// that shared list is returned as it is.
        /// </summary>
        private static IEnumerable<T> Common<T>(IEnumerable<IEnumerable<T>> _options, IEnumerable<T> ifEmpty)
        {
            var options = _options.ToList();
            if (options.Any(o => o != null))
            {
                // A member with null options takes part in the intersection as ifEmpty, so when
                // lists differ the result comes out empty.
                if (options.Varies(EqualRef.Instance))
                    return Intersect(options.Select(o => o ?? ifEmpty));
                else
                    return options[0];
            }
            else
            {
                return ifEmpty;
            }
        }

        /// <summary>
        /// Reduces the lists pairwise, so {A,B,C}, then {B,C,D}, then {C,D} gives {B,C} and then
        /// {C}. Each step calls ToList, so the working set is built eagerly and not as a chain of
        /// deferred queries.
        /// </summary>
        private static IEnumerable<T> Intersect<T>(IEnumerable<IEnumerable<T>> options) =>
            options.Aggregate((workingSet, nextList) => workingSet.Intersect(nextList).ToList());
    }

    /// <summary>
    /// Answers every query by passing the reflected property's name to the UIObject, which holds
    /// the metadata and the value.
    /// </summary>
    public class IXRARIXReflectionPropertyInfo : IXRARIXPropertyInfo
    {
        protected readonly PropertyInfo mPropertyInfo;
        protected readonly UIObject mObject;
        /// <summary>
        /// Lookups use the reflected name, while ID is virtual, so a subclass can change ID without
        /// changing which property is read.
        /// </summary>
        protected string mBaseName => mPropertyInfo.Name;
        public IXRARIXReflectionPropertyInfo(PropertyInfo prop, UIObject obj)
        {
            mPropertyInfo = prop;
            mObject = obj;
        }
        public bool IsDialogControl => mObject.IsDialogControl(mBaseName);
        public bool IsStringComboBox => mObject.IsStringComboBox(mBaseName);
        public bool HasUnits => this.GetUnitsAttribute() != null;
        /// <summary>
        /// Callers must check HasUnits first; without a units attribute, ua is null after the
        /// assertion.
        /// </summary>
        public double Parse(string var, out string error)
        {
            var ua = this.GetUnitsAttribute();
            Debugging.AssertObject(ua, "check hasunits before calling");
            return ua.Parse(var, out error);
        }
        public string UnitLabel
        {
            get
            {
                var ua = this.GetUnitsAttribute();
                Debugging.AssertObject(ua, "check hasunits before calling");
                return Unit.showUnit(ua.UnitType);
            }
        }
        protected virtual UnitsAttribute GetUnitsAttribute() =>
            mObject.UnitsAttribute(mBaseName);
        public virtual string DisplayName => mObject.DisplayName(mBaseName);
        public virtual string Description => mObject.Description(mBaseName);
        public virtual string Category => mObject.Category(mBaseName);
        public IntValueRange IntRange => mObject.IntRange(mBaseName);
        public void ShowDialog() => mObject.ShowDialog(ID);
        public virtual bool IsPropertyReadOnly => mObject.IsPropertyReadOnly(mBaseName);
        public IReadOnlyDictionary<string, Enum> DropDownOptions => mObject.EnumConverter(mBaseName);
        public virtual IReadOnlyList<string> StringDropDownOptions => mObject.StringDropDownOptions(mBaseName);
        public bool IsVisible => mObject.Visible(mBaseName, Category);
        public virtual string ID => mPropertyInfo.Name;
        /// <summary>
        /// Matches only reflection infos, and subclasses of them, that have an equal ID, so a
        /// ReadOnlyPropertyInfo with the same ID is not the same property.
        /// </summary>
        public bool IsSameProperty(IXRARIXPropertyInfo otherProp)
        {
            var casted = otherProp as IXRARIXReflectionPropertyInfo;
            if (casted == null)
                return false;
            return casted.ID == ID;
        }

        public virtual Type PropertyType => mPropertyInfo.PropertyType;

        /// <summary>
        /// Chooses the first label for true and the second for false.
        /// </summary>
        public virtual string DisplayBoolean()
        {
            Debugging.AssertCondition(PropertyType == typeof(bool), "only bools here please");
            bool b = false;
            mObject.BooleanDisplayText(mBaseName, out string first, out string second);
            // The cast unboxes the raw value, so a null or non-bool raw value throws here.
            if ((bool) GetRawValue())
                b = true;
            if (b)
                return first;
            return second;
        }
        public virtual object GetValue()
        {
            string val = mObject.DisplayValue(mBaseName, true);
            // For bools, the display text is replaced by the raw value's ToString, giving "True"
            // or "False".
            if(PropertyType == typeof(bool))
                val = GetRawValue().ToString();
            return val;
        }
        /// <summary>
        /// Reads and writes go by the reflected name rather than by ID.
        /// </summary>
        public virtual void SetValue(object value) => mObject.SetValue(mPropertyInfo.Name, value);
        public virtual object GetRawValue() => mObject.GetRawValue(mPropertyInfo.Name);
    }

    /// <summary>
    /// A display-only property whose value is a string set at construction or through UpdateValue.
    /// Members that only make sense for editable properties call Debugging.CheckCondition(false)
    /// and then return a fixed fallback.
    /// </summary>
    public class ReadOnlyPropertyInfo : IXRARIXPropertyInfo
    {
        private readonly string mID;
        private readonly string mDisplayName;
        private readonly string mDescription;
        private readonly string mCategory;
        private string mValue;
        private bool mIsVisible;

        public ReadOnlyPropertyInfo(string id, string displayName, string description, string category, string value)
        {
            Debugging.AssertString(id, "id sent to ReadOnlyPropertyInfo");
            Debugging.AssertString(displayName, "id sent to ReadOnlyPropertyInfo");
            Debugging.AssertString(description, "id sent to ReadOnlyPropertyInfo");
            Debugging.AssertString(category, "id sent to ReadOnlyPropertyInfo");
            Debugging.AssertString(value, "id sent to ReadOnlyPropertyInfo");
            mID = id;
            mDisplayName = displayName;
            mDescription = description;
            mCategory = category;
            mValue = value;
            mIsVisible = true;
        }
        public string ID => mID;
        public string DisplayName => mDisplayName;
        public string Description => mDescription;
        public string Category => mCategory;

        /// <summary>
        /// The display value and the raw value are the same string, so the collection's value
        /// comparison treats two instances as equal when their strings are equal.
        /// </summary>
        public object GetValue() => mValue;

        public object GetRawValue() => mValue;

        /// <summary>
        /// Replaces the shown value in place. Unlike SetValue, this is the intended way to change
        /// it.
        /// </summary>
        public void UpdateValue(string newValue) => mValue = newValue;

        public bool IsVisible
        {
            get { return mIsVisible; }
            set { mIsVisible = value; }
        }

        public bool IsSameProperty(IXRARIXPropertyInfo otherProp)
        {
            var casted = otherProp as ReadOnlyPropertyInfo;
            if (casted == null)
                return false;
            return casted.ID == mID;
        }

        public bool IsDialogControl => false;
        public bool IsStringComboBox => false;
        public bool HasUnits => false;

        public string UnitLabel => null;
        public Type PropertyType => typeof(Double);

        public bool IsPropertyReadOnly => true;

        /// <summary>
        /// IsDialogControl is false, so callers are not expected to reach this.
        /// </summary>
        public void ShowDialog() => Debugging.CheckCondition(false);

        public IReadOnlyList<string> StringDropDownOptions
        {
            get
            {
                Debugging.CheckCondition(false);
                return new List<string>();
            }
        }

        public IReadOnlyDictionary<string, Enum> DropDownOptions
        {
            get
            {
                Debugging.CheckCondition(false);
                return new Dictionary<string, Enum>();
            }
        }

        /// <summary>
        /// Callers are expected to check HasUnits, which is false here. If they don't, they get
        /// double.MaxValue and the error text "ERROR".
        /// </summary>
        public double Parse(string var, out string error)
        {
            Debugging.CheckCondition(false);
            error = "ERROR";
            return Double.MaxValue;
        }

        public string DisplayBoolean()
        {
            Debugging.CheckCondition(false);
            return "ERROR";
        }

        public void SetValue(object value)
        {
            Debugging.CheckCondition(false);
        }

        public IntValueRange IntRange
        {
            get
            {
                Debugging.CheckCondition(false);
                return IntValueRange.Default;
            }
        }
    }
}
