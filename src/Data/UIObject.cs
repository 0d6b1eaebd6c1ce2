/*
 * Supplies the metadata an inspector needs to show and edit an object's properties: category,
 * display name, description, units, format, yes/no text, integer range and read-only state. The
 * properties are read by reflection, either from the derived class itself or from a separate
 * wrapped object. Attribute lookups go through static caches keyed by the reflected type and
 * property name, so each lookup runs once per type and property. BrowsableProperties flattens
 * nested UIObject properties and dictionary-like properties into one list, which BuildReport then
 * groups by category. A category-invalidation callback assigned to a parent is pushed down to its
 * UIObject-valued children.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using System.Reflection;
using System.Collections;

using R = IXRARIX.Core.Utility.ReflectionUtility;
using D = IXRARIX.Core.Utility.Debugging;
using ReportCategory = IXRARIX.Core.Utility.Reporting.ReportCategory;
using ReportResult = IXRARIX.Core.Utility.Reporting.ReportResult;
using IXRARIX.Data.Preferences;

namespace IXRARIX.Data
{
    public abstract class UIObject : INotifyPropertyChanged
    {
        /// <summary>
        /// The type whose properties every lookup reads; set once by the constructor and never
        /// changed afterwards.
        /// </summary>
        protected Type mDerivedType;
        /// <summary>
        /// The instance whose property values are read and written; it is either this object or the
        /// wrapped object.
        /// </summary>
        protected object mReflectionObject;
        /// <summary>
        /// Backing field for CategoriesInvalid, shared with children when the property is assigned.
        /// </summary>
        private Action mCategoriesInvalid;

        static readonly Cache<Type, string> mHeadingCache = new Cache<Type, string>();
        /// <summary>
        /// These caches are static, so every UIObject that reflects over the same type shares its
        /// entries, whatever UIObject subclass does the wrapping.
        /// </summary>
        static readonly ReflectionCache<bool> mDialogCache = new ReflectionCache<bool>();
        static readonly ReflectionCache<bool> mStringComboCache = new ReflectionCache<bool>();
        static readonly ReflectionCache<string> mCategoryCache = new ReflectionCache<string>();
        static readonly ReflectionCache<string> mDisplayNameCache = new ReflectionCache<string>();
        static readonly ReflectionCache<string> mDescriptionCache = new ReflectionCache<string>();
        static readonly ReflectionCache<UnitsAttribute> mUnitCache = new ReflectionCache<UnitsAttribute>();
        static readonly ReflectionCache<FormatAttribute> mFormatCache = new ReflectionCache<FormatAttribute>();
        static readonly ReflectionCache<BooleanTextAttribute> mBoolCache = new ReflectionCache<BooleanTextAttribute>();
        static readonly ReflectionCache<IntValueRange> mIntCache = new ReflectionCache<IntValueRange>();
        static readonly ReflectionCache<bool> mReadOnlyCache = new ReflectionCache<bool>();

        protected UIObject()
        {
            // With no wrapped object, reflection runs over the derived class's own runtime type
            // and instance.
            mDerivedType = GetType();
            mReflectionObject = this;
        }

        protected UIObject( object reflectionObject )
        {
            D.AssertObject( reflectionObject, "shape sent to UIObject" );

            // Lookups use the wrapped object's runtime type, not its declared type, so properties
            // of a subclass are seen.
            mDerivedType = reflectionObject.GetType();
            mReflectionObject = reflectionObject;
        }

        public virtual string Heading( bool plural )
        {
            // The display name is cached per reflected type; the plural form is not cached,
            // because it is built on each call.
            var heading = mHeadingCache.Get( mDerivedType, t => IXRARIX.Core.Utility.ReflectionUtility.DisplayName( t ) );

            if ( !plural )
                return heading;

            // The plural is made by appending "s", so a heading "Wall" becomes "Walls"; irregular
            // plurals need an override.
            return heading + "s";
        }

        public virtual string Category( string propertyName )
        {
            return Get( mCategoryCache, propertyName, GetCategory );
        }

        public virtual string Category( string propertyName, int index )
        {
            // The index is ignored here, so every entry of an indexed property gets the same
            // category unless an override uses the index.
            return Category( propertyName );
        }

        public virtual string DisplayName( string propertyName )
        {
            return Get( mDisplayNameCache, propertyName, GetDisplayName );
        }

        public virtual string Description( string propertyName )
        {
            return Get( mDescriptionCache, propertyName, GetDescription );
        }

        public virtual bool IsDialogControl( string propertyName )
        {
            return Get( mDialogCache, propertyName, HasAttribute<DialogControl> );
        }

        public virtual bool IsStringComboBox( string propertyName )
        {
            return Get( mStringComboCache, propertyName, HasAttribute<StringComboBox> );
        }

        public virtual UnitsAttribute UnitsAttribute( string propertyName )
        {
            return Get( mUnitCache, propertyName, GetUnits );
        }

        public virtual UnitsAttribute UnitsAttribute( string propertyName, int index )
        {
            return UnitsAttribute( propertyName );
        }

        public virtual FormatAttribute FormatAttribute( string propertyName )
        {
            return Get( mFormatCache, propertyName, GetFormat );
        }

        public virtual IntValueRange IntRange( string propertyName )
        {
            return Get( mIntCache, propertyName, GetIntRange );
        }

        public virtual bool IsPropertyReadOnly( string propertyName )
        {
            return Get( mReadOnlyCache, propertyName, GetIsReadOnly );
        }

        public virtual IReadOnlyDictionary<string, Enum> EnumConverter( string propertyName )
        {
            // Null means no custom display-name map, and DisplayEnum passes this value straight to
            // ReflectionUtility.DisplayEnumValue.
            return null;
        }

        public virtual IReadOnlyList<string> StringDropDownOptions( string propertyName )
        {
            // Null by default, meaning no option list is supplied for the property.
            return null;
        }

        public virtual IReadOnlyList<string> StringDropDownOptions( string propertyName, int index )
        {
            return StringDropDownOptions( propertyName );
        }

        /// <summary>
        /// Controls auto-hiding of a given property
        /// </summary>
        public virtual bool Visible( string propertyName, string categoryName )
        {
            return true;
        }

        /// <summary>
        /// Controls whether a given category starts out expanded or collapsed
        /// </summary>
        public virtual bool CategoryStartsExpanded( string categoryName )
        {
            return true;
        }

        public virtual void ShowDialog( string propertyName )
        { }

        /// <summary>
        /// Derived classes that have properties that contain key-value pairs should override this so that their inspectors
        /// can modify the values of those properties
        /// </summary>
        public virtual void SetDynamicValue( string propertyName, string key, object value )
        { }

        public virtual string DisplayValue( string propertyName, bool showUnit )
        {
            // This string is returned when the name does not match a public property of the
            // reflected type.
            string sValue = "error";

            PropertyInfo property = GetProperty( propertyName );
            if ( property != null )
            {
                if ( property.PropertyType.IsEnum )
                {
                    sValue = DisplayEnum( propertyName );
                }
                else if ( property.PropertyType == typeof( double ) )
                {
                    // Doubles get their unit from UnitsAttribute and fall back to UNITLESS_UNIT;
                    // their format comes from FormatAttribute and falls back to NICE_UNIT with
                    // decimals -1.
                    var unit = GetETUnit( propertyName, property );
                    GetFormat( propertyName, property, out var format, out int decimals );

                    sValue = IXRARIX.Core.Utility.ReflectionUtility.DisplayDoubleValue( property, mReflectionObject, showUnit, unit, format, decimals );
                }
                else
                {
                    // All other types are handed to ReflectionUtility by name rather than through
                    // the PropertyInfo already found.
                    sValue = IXRARIX.Core.Utility.ReflectionUtility.DisplayValue( propertyName, mDerivedType, mReflectionObject, showUnit );
                }
            }
            return sValue;
        }

        protected void GetFormat( string propertyName, PropertyInfo property, out ETUnitFormat format, out int decimals )
        {
            // This goes through the virtual FormatAttribute, so an override there also changes
            // what DisplayValue uses.
            var attribute = FormatAttribute( propertyName );
            if ( attribute != null )
            {
                format = attribute.Format;
                decimals = attribute.Decimals;
            }
            else
            {
                format = ETUnitFormat.NICE_UNIT;
                // -1 is passed unchanged to DisplayDoubleValue whenever the property has no
                // FormatAttribute.
                decimals = -1;
            }
        }

        protected ETUnit GetETUnit( string propertyName, PropertyInfo property )
        {
            // This goes through the virtual UnitsAttribute, so a derived class can supply units
            // without an attribute.
            var unitsAttribute = UnitsAttribute( propertyName );
            if ( unitsAttribute != null )
            {
                return unitsAttribute.UnitType;
            }
            return ETUnit.UNITLESS_UNIT;
        }

        public virtual void BooleanDisplayText( string propertyName, out string trueText, out string falseText )
        {
            // GetBool substitutes BooleanTextAttribute.Default when the attribute is absent, so a
            // property without it still yields both texts.
            var result = mBoolCache.Get( mDerivedType, propertyName, GetBool );
            trueText = result.TrueText;
            falseText = result.FalseText;
        }

        public virtual string DisplayEnum( string propertyName )
        {
            return IXRARIX.Core.Utility.ReflectionUtility.DisplayEnumValue( propertyName, mDerivedType, mReflectionObject, EnumConverter( propertyName ) );
        }

        public virtual IEnumerable<IXRARIXPropertyInfo> BrowsableProperties()
        {
            var result = new List<IXRARIXPropertyInfo>();

            // Each property takes one of three paths: dictionary-like properties expand into one
            // entry per item, UIObject-valued properties are recursed into, and every other
            // property becomes a single entry.
            foreach ( var prop in ReflectionProperties() )
            {
                if ( IsDynamicPropertyType( prop ) )
                {
                    var dict = prop.GetValue( mReflectionObject ) as IDictionary;
                    // Items are numbered 0, 1, 2 … in the dictionary's enumeration order, so a
                    // dictionary of three items yields indices 0 to 2.
                    int i = 0;
                    foreach ( object kvp in dict )
                    {
                        result.Add( new IXRARIXDynamicPropertyInfo( prop, this, i++ ) );
                    }
                } 
                else if ( typeof( UIObject ).IsAssignableFrom( prop.PropertyType ) )
                {
                    string propName = prop.Name;
                    // The parent property's category is captured once and attached to every child
                    // entry built below.
                    string cat = Category( propName );

                    var obj = prop.GetValue( mReflectionObject ) as UIObject;
                    // A UIObject property that is currently null contributes no entries at all.
                    if ( obj != null )
                    {
                        foreach ( IXRARIXPropertyInfo p in obj.BrowsableProperties() )
                        {
                            var child = new ChildPropertyInfo( this, propName, cat, p );
                            result.Add( child );
                        }
                    }
                }
                else
                {
                    result.Add( new IXRARIXReflectionPropertyInfo( prop, this ) );
                }
            }

            return result;
        }

        private IEnumerable<PropertyInfo> ReflectionProperties()
        {
            // The list is built once per type and shared; VisibleProperties and CategoriesInvalid
            // read the same cached list.
            return mBrowsableCache.Get( mDerivedType, type => ReflectionUtility.BrowsableProperties( type ).ToList() );
        }

        public virtual IEnumerable<PropertyInfo> VisibleProperties()
        {
            // Unlike ReflectionProperties this is not cached, and each property is filtered
            // through the virtual Visible together with its category.
            return IXRARIX.Core.Utility.ReflectionUtility.BrowsableProperties( mDerivedType ).Where( s => Visible( s.Name, IXRARIX.Core.Utility.ReflectionUtility.PropertyCategory( s ) ) ).ToList();
        }

        public virtual void SetValue( String name, object value )
        {
            PropertyInfo propertyInfo = GetProperty( name );
            // The value is written straight to the reflected object; no PropertyChanged
            // notification is raised here.
            propertyInfo.SetValue( mReflectionObject, value, null );
        }

        public virtual object GetRawValue( String name )
        {
            PropertyInfo propertyInfo = GetProperty( name );
            try
            {
                return propertyInfo.GetValue( mReflectionObject );
            }
            catch ( Exception ex )
            {
                // The message names the wrapped object's runtime type, and the original exception
                // is kept as the inner exception.
                string msg = string.Format( "GetRawValue Failed for {0} in {1}", name, mReflectionObject.GetType() );
                Log.Error( msg );
                throw new IXRARIXException( msg, ex );
            }
        }

        protected PropertyInfo GetProperty( String propertyName )
        {
            // Type.GetProperty(string) finds only public properties and returns null when there is
            // no match.
            return mDerivedType.GetProperty( propertyName );
        }

        static bool IsDynamicPropertyType( PropertyInfo pi )
        {
            // A property is dynamic when its declared type implements IDynamicProperties; the
            // runtime value is not checked.
            return typeof( IDynamicProperties ).IsAssignableFrom( pi.PropertyType );
        }

        #region View APIs
        /// <summary>
        /// These getters fill the caches, so each one runs only on the first request for a given
        /// type and property.
        /// </summary>
        string GetCategory( string propertyName ) => R.PropertyCategory( propertyName, mDerivedType );
        string GetDisplayName( string propertyName ) => R.PropertyDisplayName( propertyName, mDerivedType );
        string GetDescription( string propertyName ) => R.PropertyDescription( propertyName, mDerivedType );
        UnitsAttribute GetUnits( string propertyName ) => GetAttribute<UnitsAttribute>( propertyName );
        FormatAttribute GetFormat( string propertyName ) => GetAttribute<FormatAttribute>( propertyName );
        BooleanTextAttribute GetBool( string propertyName ) => GetAttribute<BooleanTextAttribute>( propertyName ) ?? BooleanTextAttribute.Default;
        IntValueRange GetIntRange( string propertyName ) => GetAttribute<IntValueRange>( propertyName ) ?? IntValueRange.Default;
        
        bool GetIsReadOnly( string propertyName )
        {
            var info = GetProperty( propertyName );
            bool attrib = info.FindAttribute<ReadOnlyAttribute>( true, true )?.IsReadOnly ?? false;
            // A property without a setter counts as read-only unless it is dynamic. For example, a
            // getter-only double is read-only, while a getter-only IDynamicProperties property is
            // not.
            bool notDynamic = !IsDynamicPropertyType( info ) && !info.CanWrite;

            return attrib || notDynamic;
        }

        bool HasAttribute<T>( string propertyName ) where T : Attribute => GetAttribute<T>( propertyName ) != null;

        T GetAttribute<T>( string propertyName ) where T : Attribute
        {
            var propInfo = GetProperty( propertyName );
            // An unknown name yields null, so UnitsAttribute and FormatAttribute return null and
            // HasAttribute returns false.
            if ( propInfo == null ) return default( T );

            return propInfo.Map( info => info.FindAttribute<T>( true, true ) );
        }
        #endregion

        #region Cache
        /// <summary>
        /// The cache key is the reflected type plus the property name, not the UIObject subclass.
        /// </summary>
        T Get<T>( ReflectionCache<T> cache, string propertyName, Func<string, T> getter ) => cache.Get( mDerivedType, propertyName, getter );
        #endregion

        /// <summary>
        /// The #region directive between them does not matter, so this attribute applies to the
        /// CategoriesInvalid property.
        /// </summary>
        [Browsable( false )]
        #region Commands
        public Action CategoriesInvalid
        {
            get
            {
                return mCategoriesInvalid;
            }
            set
            {
                // The field is stored before children are visited, so each child receives the same
                // delegate.
                mCategoriesInvalid = value;
                foreach ( var child in ReflectionProperties().Where( prop => typeof( UIObject ).IsAssignableFrom( prop.PropertyType ) ).Select( prop =>
                {
                    // Children are read at assignment time; a child UIObject set on a property
                    // later does not receive the callback until this setter runs again.
                    var obj = prop.GetValue( mReflectionObject );
                    return obj as UIObject;
                } ) )
                {
                    // Assigning through the child's own property recurses, so grandchildren
                    // receive the callback too.
                    if ( child != null ) child.CategoriesInvalid = mCategoriesInvalid;
                }
            }
        }

        protected void InvalidateCategories()
        {
            // Does nothing when no callback has been assigned.
            CategoriesInvalid?.Invoke();
        }
        #endregion

        #region INotifyPropertyChanged
        private PropertyChangedEventHandler mPropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { mPropertyChanged += value; }
            remove { mPropertyChanged -= value; }
        }

        protected virtual void OnPropertyChanged( string propertyName )
        {
            // The sender is this UIObject even when it wraps another object, and the argument
            // carries only the property name.
            mPropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }
        #endregion

        #region Report Helpers
        /// <summary>
        /// Static initializers complete before any instance exists, so this field is ready before
        /// ReflectionProperties reads it.
        /// </summary>
        private static readonly Cache<Type, IEnumerable<PropertyInfo>> mBrowsableCache = new Cache<Type, IEnumerable<PropertyInfo>>();

        public ReportCategory BuildReport()
        {
            // The top category is headed by the singular heading and has no direct properties; all
            // properties sit in its subcategories.
            return BuildCategory( Heading( false ), ReportCategories(), Enumerable.Empty<IXRARIXPropertyInfo>() );
        }

        IEnumerable<ReportCategory> ReportCategories()
        {
            // Hidden properties and dialog-control properties are left out. GroupBy keeps
            // first-seen order, so categories appear in the order their first property appears,
            // and nested child entries are grouped by their own Category value.
            return from props in BrowsableProperties().Where( p => p.IsVisible && !p.IsDialogControl ).GroupBy( p => p.Category )
                   select BuildCategory( props.Key, Enumerable.Empty<ReportCategory>(), props );
        }

        ReportCategory BuildCategory( string heading, IEnumerable<ReportCategory> subCategories, IEnumerable<IXRARIXPropertyInfo> properties )
        {
            return new ReportCategory( heading, subCategories, properties.Select( prop => ReportResult( prop ) ) );
        }

        ReportResult ReportResult( IXRARIXPropertyInfo property )
        {
            // Each result pairs the property's display name and description with its display
            // value.
            return new ReportResult( property.DisplayName, ReportDisplayValue( property ), property.Description );
        }

        string ReportDisplayValue( IXRARIXPropertyInfo property )
        {
            // Uses the raw value's ToString, so units, number formats and yes/no text are not
            // applied. A null value is shown as an empty string.
            return property.GetValue()?.ToString() ?? string.Empty;
        }
        #endregion

        public static Lazy<IReadOnlyDictionary<string, Enum>> MakeLazyMap<T>( IEnumerable<T> items, Func<T, string> displayName )
        {
            // Neither the items nor displayName are touched until Value is first read, and the map
            // is then built once; an EnumConverter override can return Value from a static
            // instance.
            return new Lazy<IReadOnlyDictionary<string, Enum>>( () => MakeMap( items, displayName ) );
        }

        private static IReadOnlyDictionary<string, Enum> MakeMap<T>( IEnumerable<T> items, Func<T, string> displayName )
        {
            // Each item is stored under its displayName text as a boxed Enum, in the order the
            // items are enumerated.
            return items.Aggregate( new Dictionary<string, Enum>(), ( map, item ) => map.AddExpression( displayName( item ), ToEnum( item ) ) );
        }

        private static Enum ToEnum<T>( T item )
        {
            // The cast goes through object because a generic T cannot be cast to Enum directly; a
            // T that is not an enum throws InvalidCastException when the map is built.
            return ( Enum ) ( object ) item;
        }

        /// <summary>
        /// This is a single static preference shared by every inspector; it defaults to false and
        /// is shown with yes/no text.
        /// </summary>
        private static readonly BoolPreference _TreatEnterAsTab = new BoolPreference( "Next Inspector Field On Enter", false, BoolPreference.Display.YesNo );
        public static BoolPreference TreatEnterAsTab => _TreatEnterAsTab;
    }
}
