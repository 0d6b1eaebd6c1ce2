/*
 * Supplies descriptors that a property grid reads and writes through the IXRARIXPropertyInfo
 * interface. DoubleProp and EnumProp<T> hold a standalone value with its label, category and
 * display form. ChildPropertyInfo wraps another descriptor shown under a property of a parent
 * UIObject and forwards to it, adding the parent's visibility. IXRARIXDynamicPropertyInfo turns
 * one entry of a dictionary-valued property into its own row, found by position. EqualProperties
 * lets hash-based collections treat two descriptors as equal when IsSameProperty says so, using ID
 * as the hash.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data
{
    public class ChildPropertyInfo : IXRARIXPropertyInfo
    {
        /// <summary>
        /// Used only for visibility; values are read and written through mChildProp, never through
        /// the parent.
        /// </summary>
        private UIObject mParent;
        /// <summary>
        /// Part of identity in IsSameProperty and, together with mParentCategory, the key for the
        /// parent's visibility check.
        /// </summary>
        private string mParentPropertyID;
        private string mParentCategory;
        private IXRARIXPropertyInfo mChildProp;

        public ChildPropertyInfo(UIObject parent,string parentPropID, string parentCategory, IXRARIXPropertyInfo childProp)
        {
            mParent = parent;
            mChildProp = childProp;
            mParentPropertyID = parentPropID;
            mParentCategory = parentCategory;
            
        }

        public bool IsDialogControl { get { return mChildProp.IsDialogControl; } }
        public bool IsStringComboBox { get { return mChildProp.IsStringComboBox; } }
        public bool HasUnits { get { return mChildProp.HasUnits; } }

        public double Parse(string var, out string error)
        {
            return mChildProp.Parse(var, out error);
        }

        public string UnitLabel { get { return mChildProp.UnitLabel; } }

        public IntValueRange IntRange { get { return mChildProp.IntRange; } }

        public Type PropertyType { get { return mChildProp.PropertyType; } }
        
        /// <summary>
        /// The child's own ID is exposed unchanged, so two wrappers of the same child under
        /// different parent properties share an ID while IsSameProperty still tells them apart.
        /// </summary>
        public string ID { get { return mChildProp.ID; } }

        public bool IsSameProperty(IXRARIXPropertyInfo otherProp)
        {
            ChildPropertyInfo castedProp = otherProp as ChildPropertyInfo;
            
            if (castedProp == null)
            {
                return false;
            }
            if (castedProp.mChildProp == null)
            {
                return false;
            }
            // Matches only another wrapper whose wrapped property is the same and whose parent
            // property ID is equal; the parent object and category are not compared.
            return castedProp.mChildProp.IsSameProperty(mChildProp) && castedProp.mParentPropertyID == mParentPropertyID;
        }
        
        public string DisplayName { get { return mChildProp.DisplayName; } }
       
        public string Description { get { return mChildProp.Description; } }
       
        public string Category { get { return mChildProp.Category; } }
       
        public bool IsPropertyReadOnly { get { return mChildProp.IsPropertyReadOnly; } }
       
        public IReadOnlyDictionary<string, Enum> DropDownOptions { get { return mChildProp.DropDownOptions; } }

        public IReadOnlyList<string> StringDropDownOptions { get { return mChildProp.StringDropDownOptions; } }

        /// <summary>
        /// A child row shows only when the parent property is visible in its category and the child
        /// itself is visible, so hiding that parent property hides the row.
        /// </summary>
        public bool IsVisible { get { return mParent.Visible(mParentPropertyID, mParentCategory) && mChildProp.IsVisible; } }
        public void ShowDialog()
        {
           mChildProp.ShowDialog();
        }

        public string DisplayBoolean()
        {
          return mChildProp.DisplayBoolean();
        }

        public object GetValue()
        {
            return mChildProp.GetValue();
        }

        public object GetRawValue()
        {
            return mChildProp.GetRawValue();
        }
        
        public void SetValue(object value)
        {
            mChildProp.SetValue(value);
        }
    }

    /// <summary>
    /// Represents a double value that has a unit and that can be edited through the property grid.
    /// </summary>
    public class DoubleProp : IXRARIXPropertyInfo
    {
        private readonly UnitsAttribute mUnits;
        private double mValue;
        private readonly string mID;
        private readonly string mDisplayName;
        private readonly string mDescription;
        private readonly string mCategory;
        private bool mIsPropertyReadOnly = false;
        private readonly bool mIsVisible = true;

        public UnitsAttribute Units { get { return mUnits; } }

        public double Value { get { return mValue; } private set { mValue = value; } }

        public string ID { get { return mID; } }

        public string DisplayName { get { return mDisplayName; } }

        public string Description { get { return mDescription; } }

        public string Category { get { return mCategory; } }
        
        public bool IsPropertyReadOnly { get { return mIsPropertyReadOnly; } set { mIsPropertyReadOnly = value; } }

        public virtual bool IsVisible { get { return mIsVisible; } }

        public DoubleProp(UnitsAttribute units, double value, string id, string displayName,
           string description, string category)
        {
           mUnits = units;
           Value = value;
           mID = id;
           mDisplayName = displayName;
           mDescription = description;
           mCategory = category;
           IsPropertyReadOnly = false;
           mIsVisible = true;
        }

        public object GetRawValue()
        {
            return Value;
        }

        public object GetValue()
        {
            // The grid gets a string formatted through Unit.report with the unit shown, while
            // GetRawValue returns the plain double.
            return Unit.report(Units.UnitType, Value, 0, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
        }

        public string UnitLabel
        {
            get { return Unit.showUnit(Units.UnitType); }
        }

        public double Parse(string var, out string error)
        {
            return Units.Parse(var, out error);
        }

        public virtual void SetValue(object value)
        {
            // Unboxing needs a boxed double exactly; a boxed int or a string throws
            // InvalidCastException, so text must go through Parse first.
            Value = (double)value;
        }

        public Type PropertyType { get { return typeof(double); } }

        public bool HasUnits { get { return true; } }

        public bool IsDialogControl { get { return false; } }
        public bool IsStringComboBox { get { return false; } }
        public IReadOnlyDictionary<string, Enum> DropDownOptions { get { return null; } }
        public IReadOnlyList<string> StringDropDownOptions { get { return null; } }
        public string DisplayBoolean() { return null; }
        public void ShowDialog() { return; }
        public IntValueRange IntRange { get { return null; } }

        public bool IsSameProperty(IXRARIXPropertyInfo otherProp)
        {
            // Identity is type plus ID only; the current values are not compared.
            return (otherProp as DoubleProp != null) && otherProp.ID == ID;
        }
    }

    /// <summary>
    /// Represents an editable enum value that can be viewed / edited through the property grid.
    /// </summary>
    /// <typeparam name="T">the enum type</typeparam>
    public class EnumProp<T> : IXRARIXPropertyInfo
    {
        private T mValue;
        private readonly string mID;
        private readonly string mDisplayName;
        private readonly string mDescription;
        private readonly string mCategory;
        private readonly bool mIsPropertyReadOnly;
        private readonly IReadOnlyDictionary<string, Enum> mDropDownOptions;
        private readonly bool mIsVisible;

        public EnumProp(T value, string iD, string displayName, string description, string category,
                         IReadOnlyDictionary<string, Enum> dropDownOptions)
        {
            Value = value;
            mID = iD;
            mDisplayName = displayName;
            mDescription = description;
            mCategory = category;
            mDropDownOptions = dropDownOptions;
            mIsVisible = true;
            mIsPropertyReadOnly = false;
        }
     
        public T Value { get { return mValue; } private set { mValue = value; } }

        public string ID { get { return mID; } }

        public string DisplayName { get { return mDisplayName; } }

        public string Description { get { return mDescription; } }

        public string Category { get { return mCategory; } }

        public bool IsPropertyReadOnly { get { return mIsPropertyReadOnly; } }

        public virtual IReadOnlyDictionary<string, Enum> DropDownOptions { get { return mDropDownOptions; } }

        public virtual bool IsVisible { get { return mIsVisible; } }

        public object GetRawValue()
        {
            return Value;
        }

        public object GetValue()
        {
            // Both sides are unboxed as int, so T must be an enum whose underlying type is int, or
            // this cast throws. Example: with options mapping "Low" to a member whose value is 0
            // and "High" to one whose value is 1, a value of 1 returns "High".
            string val = DropDownOptions.FirstOrDefault(pair => (int)(object)pair.Value == (int)(object)mValue).Key;
            if (val == null)
            {
                // A value missing from the options falls back to the first key the dictionary
                // enumerates; this needs DropDownOptions to be non-null and non-empty.
                val = DropDownOptions.First().Key;
            }
            return val;
        }
      
        public virtual void SetValue(object value)
        {
            Value = (T) value;
        }

        public bool IsDialogControl { get { return false; } }
        public bool IsStringComboBox { get { return false; } }
        public bool HasUnits { get { return false; } }
        public string UnitLabel { get { return null; } }
        public IntValueRange IntRange { get { return null; } }
        public Type PropertyType { get { return typeof(T); } }
        public IReadOnlyList<string> StringDropDownOptions { get { return null; } }
        public string DisplayBoolean() { return null; }

        public bool IsSameProperty(IXRARIXPropertyInfo otherProp)
        {
            EnumProp<T> castedProp = otherProp as EnumProp<T>;
            // Requires the same closed generic type, so EnumProp<A> and EnumProp<B> with equal IDs
            // are not the same property.
            return castedProp != null && castedProp.ID == ID;
        }
        public double Parse(string var, out string error)
        {
            // Enum values carry no units, so no text is parsed here; callers get 0 together with
            // the error text.
            error = "no units";
            return 0;
        }
        public void ShowDialog() { return; }
    }

    public class IXRARIXDynamicPropertyInfo : IXRARIXReflectionPropertyInfo
    {
        private readonly int mIndex;
        private readonly Type mDisplayType;
        private readonly string mDisplayName;
        
        public IXRARIXDynamicPropertyInfo( PropertyInfo parent, UIObject obj, int index) : base(parent, obj)
                                                                                      
        {   
            mIndex = index;
            // The property's type must be generic with at least two type arguments; the second,
            // the value type of a dictionary such as Dictionary<string, double>, becomes the type
            // shown in the grid.
            var gargs = mPropertyInfo.PropertyType.GetGenericArguments();
            mDisplayType = gargs[1];
            // The key at this position is read once and cached, and SetValue writes through it;
            // the index must be less than the entry count, since GetDictionaryPair returns null
            // otherwise and Item1 is then read from it.
            mDisplayName = GetDictionaryPair().Item1;
        }

        /// <summary>
        /// Appending the index gives each entry of the same dictionary property its own ID; index 2
        /// adds "2" to the base ID.
        /// </summary>
        public override string ID { get { return base.ID + mIndex.ToString(); } }

        public override Type PropertyType { get { return mDisplayType; } }

        public override string DisplayName { get { return mDisplayName; } }

        public override string Category { get { return mObject.Category(mBaseName, mIndex); } }

        public override object GetValue()
        {
            object rawValue = GetRawValue();
            return DisplayValue(rawValue);
        }

        public override void SetValue(object value)
        {
            // Writes go through the owning object's SetDynamicValue with the property name and the
            // cached key, rather than into the dictionary directly.
            mObject.SetDynamicValue(mPropertyInfo.Name, DisplayName, value);
        }

        public override object GetRawValue()
        {   
            // The pair is looked up again on every read, so the value reflects whatever entry sits
            // at this position now; null when the position is past the end.
            var pair = GetDictionaryPair();
            if (pair != null)
            {
                return pair.Item2;
            }
            return null;
        }

        public override IReadOnlyList<string> StringDropDownOptions { get { return mObject.StringDropDownOptions(mBaseName, mIndex); } }

        
        private string DisplayValue(object value)
        {
            
            if (PropertyType.IsEnum)
            {
                return DisplayEnumValue(value);
            }
            
            // "error" remains for a null value of any type but double?, and for any non-null type
            // other than string, double, int and bool.
            string val = "error";
            if (value != null)
            {
               var type = value.GetType();
               if (type == typeof(string))
               {
                   val = (string)value;                
               }
               else if (type == typeof(double))
               {
                   ETUnit unitType = GetUnitsAttribute().UnitType;
                   ETUnitFormat unitFormat = GetUnitFormat();
                   int decimals = GetDecimals();
                   
                   // The units come per entry from the owner, and the format and decimals come
                   // from the property's FormatAttribute, with defaults when it is absent.
                   val = Unit.report(unitType, (double) value, 0, unitFormat, decimals, ETShowUnit.SHOW_UNIT);                
               }
               else if (type == typeof(int))
               {
                   val = value.ToString();                
               }
               else if (type == typeof(bool))
               {
                   val = value.ToString();                
               }               
             }
            
            else if (PropertyType == typeof(double?)) 
            {
                // A set double? boxes as double and is handled above, so this branch sees only an
                // unset value and shows "Undefined" followed by the unit label.
                val = "Undefined";
                string units = Unit.showUnit(GetUnitsAttribute().UnitType);
                val = val + " " + units;
            }
            return val;
        }

        private string DisplayEnumValue(object v)
        {
            if (v != null)
            {
               Debugging.AssertCondition(DropDownOptions != null, "enum map is null");

               Enum value = (Enum) v;
               // If no option matches, FirstOrDefault gives the default pair, whose Key is null.
               var pair = DropDownOptions.FirstOrDefault(pair1 => pair1.Value.Equals(value));

               Debugging.AssertCondition(!pair.Equals(null), "enum not found in map");
               return pair.Key;
            }
            return "error";
        }

        protected override UnitsAttribute GetUnitsAttribute()
        {
            return mObject.UnitsAttribute(mBaseName, mIndex);
        }
       
        private ETUnitFormat GetUnitFormat()
        {
            FormatAttribute fa = mObject.FormatAttribute(mPropertyInfo.Name);
            if (fa != null)
            {
                return fa.Format;
            }
            return ETUnitFormat.NICE_UNIT;
            
        }

        private int GetDecimals()
        {
            FormatAttribute fa = mObject.FormatAttribute(mPropertyInfo.Name);
            if (fa != null)
            {
                return fa.Decimals;
            }
            return -1;
            
        }
        
        private Tuple<string, object> GetDictionaryPair()
        {
            // The property must hold a non-generic IDictionary with string keys; position follows
            // the dictionary's enumeration order, so mIndex refers to whichever entry is
            // enumerated at that position.
            var dict = mPropertyInfo.GetValue(mObject, null) as System.Collections.IDictionary;
            int setIndex = 0;
            foreach (string key in dict.Keys)
            {
                if (setIndex == mIndex)
                {   
                    var name = key;
                    var value = dict[key]; 
                    return new Tuple<string, object>(name, value);
                }
                ++setIndex;
            }
            return null;
        }
    }
    
    public class EqualProperties:EqualityComparer<IXRARIXPropertyInfo>
    {
        public override bool Equals(IXRARIXPropertyInfo x, IXRARIXPropertyInfo y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            // Reached only when exactly one side is null, since two nulls are reference-equal.
            if (x == null || y == null)
            {
                return false;
            }
            
           // Only x's IsSameProperty is asked, so the result follows x's type.
           return x.IsSameProperty(y);                
        }
	
        public override int GetHashCode(IXRARIXPropertyInfo obj)
        {
            // Descriptors that are equal must share an ID for this hash to hold; the
            // IsSameProperty methods in DoubleProp and EnumProp<T> both require equal IDs.
            return obj.ID.GetHashCode();
        }
    }
}
