/*
 * Holds the common identity of a database shape (name, custom flag, database, category, default
 * material) and supplies shared helpers for concrete builders that turn edited values into a
 * `DB_Base` shape. Helpers either return a value or an error message inside `Return<T>`: the
 * `Check*` helpers throw on missing values, and `TryBuild`/`TryParse` turn any exception into an
 * error message. Text import splits tab-separated lines into a name and unit-parsed numbers.
 * Binary `Write` and `Read` must stay in the same field order and are framed by a version marker
 * at both ends, while `ReadLegacyBase` reads an older layout that also carried section properties.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Shapes.Database.Builders
{
  /// <summary>
  /// Concrete builders fill in the shape-specific values and implement `ToShape`, text export and
  /// XML export on top of the identity fields kept here.
  /// </summary>
  public abstract class DB_BaseBuilder : UIObject
  {
    public const string UICATEGORY = "Database Path";

    string mName;
    string mDefaultMaterial;
    bool mIsCustom;
    string mDatabase;
    string mCategory;

    public abstract Return<DB_Base> ToShape();
    public abstract string StringFromBuilder();
    public abstract XElement Write();

    protected DB_BaseBuilder( string name, bool isCustom, string database, string dbCategory, string defaultMaterial )
    {
      Name = name;
      IsCustom = isCustom;
      Database = database;
      DbCategory = dbCategory;
      DefaultMaterial = defaultMaterial;
    }
    /// <summary>
    /// `CheckJ`, `CheckCw`, `CheckShearCenterX` and `CheckRo` unwrap an optional property and throw
    /// when it is null, e.g. `CheckJ(null)` throws "J must be defined.".
    /// </summary>
    protected static double CheckJ( double? j)
    {
      return Check( j, "J" );
    }

    protected static double CheckCw( double? cw )
    {
      return Check( cw, "Cw" );
    }

    protected static double CheckShearCenterX( double? shearCenterX )
    {
      return Check( shearCenterX, "ShearCenterX" );
    }

    protected static double CheckRo( double? ro )
    {
      return Check( ro, "Ro" );
    }

    static double Check(double? x, string name )
    {
      if( x.HasValue )
      {
        return x.Value;
      }

      // Throwing rather than returning lets callers pass the result straight into a shape
      // constructor; inside `TryBuild` the exception message becomes the returned error.
      throw new IXRARIXException( name + " must be defined." );
    }

    /// <summary>
    /// Any exception thrown while building, including the `Check*` failures, is caught and its
    /// message returned as the error of the `Return`.
    /// </summary>
    protected static Return<T> TryBuild<T>(Func<T> builder)
    {
      try
      {
        return builder();
      }
      catch(Exception e)
      {
        return e.Message;
      }
    }

    /// <summary>
    /// Same as `TryBuild`, but for parsers that already return a `Return&lt;T&gt;`, so errors they
    /// report themselves pass through unchanged and thrown ones are converted to messages.
    /// </summary>
    protected static Return<T> TryParse<T>(Func<Return<T>> parse)
    {
      try
      {
        return parse();
      }
      catch( Exception e )
      {
        return e.Message;
      }
    }

    /// <summary>
    /// Rewraps a typed result as a `Return&lt;DB_Base&gt;`: the item on success (Error is null),
    /// otherwise the same error message.
    /// </summary>
    protected static Return<DB_Base> ToBase<T>(Return<T> result) where T : DB_Base
    {
      if( result.Error == null )
      {
        return result.Item;
      }
      return result.Error;
    }


    /// <summary>
    /// For "W1\t8\t4" with paramCount 2 the parts are {"W1","8","4"}; the count check passes (3 ==
    /// 2+1) and 8 and 4 are parsed in `LENGTH_SMALL_UNIT` unless `parameterUnits` gives a unit per
    /// parameter.
    /// </summary>
    protected static Return<List<double>> ParametersFromText( string line, int paramCount, out string name, ETUnit[] parameterUnits = null )
    {
      // Empty entries are removed, so repeated tabs between values count as a single separator.
      string[] parts = line.Split( new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries );

      // The name is set before any check, so it is available to the caller even when an error is
      // returned.
      name = parts[0];

      string parcheck = ParameterCountCheck( paramCount, parts.Length );

      if( parcheck != null )
      {
        return (Return<List<double>>) parcheck;
      }

      List < double > parameters = new List<double>();

      for( int i = 0; i < paramCount; i++ )
      {
        ETUnitError error = ETUnitError.NO_UNIT_ERROR;

        // Parameter i comes from `parts[i + 1]` because `parts[0]` is the name; parsing stops at
        // the first value with a unit error and returns that parse message.
        parameters.Add( Unit.parse( parameterUnits == null ? ETUnit.LENGTH_SMALL_UNIT : parameterUnits[i], parts[i + 1], ref error, ETUnitRange.ANY_VALUE ) );

        if( error != ETUnitError.NO_UNIT_ERROR )
        {
          return Unit.LastParseMessage;
        }
      }

      return parameters;
    }

    /// <summary>
    /// Returns null when the count fits; e.g. 3 required but 3 parts found (name plus 2) gives
    /// "Shape requires 3 parameters and 2 were detected."
    /// </summary>
    protected static string ParameterCountCheck( int parameterCount, int arrayLength )
    {
      if( arrayLength == parameterCount + 1 )
      {
        return null;
      }

      return $"Invalid number of parameters. Shape requires {parameterCount} parameters and {arrayLength - 1} were detected.";
    }

    /// <summary>
    /// Each reported value starts with a tab, so the values appended after a name line up with the
    /// tab-joined columns from `BuildTextHeader`; the unit label is left out.
    /// </summary>
    protected string Report( double item, ETUnit unit = ETUnit.LENGTH_SMALL_UNIT )
    {
      return "\t" + Unit.report( unit, item, 0, ETUnitFormat.FIXED_UNIT, 4, ETShowUnit.NO_UNIT );
    }

    protected static string BuildTextHeader( params string[] headerParameters )
    {
      return string.Join( "\t", headerParameters );
    }

    string ExceptionMsg( string sender )
    {
      return $"Forgot to override {sender} in {ToShape()?.Item.Path ?? Name}?";
    }

    #region serialization
    [DisplayName( "Name" )]
    [Category( UICATEGORY )]
    public string Name
    {
      get { return mName; }
      set { mName = value; }
    }

    [DisplayName( "Default Material" )]
    [Category( UICATEGORY )]
    public string DefaultMaterial
    {
      get { return mDefaultMaterial; }
      set { mDefaultMaterial = value; }
    }

    [DisplayName( "Custom?" )]
    [BooleanText( "Yes", "No" )]
    [Category( UICATEGORY )]
    public bool IsCustom
    {
      get { return mIsCustom; }
      set { mIsCustom = value; }
    }

    [Category( UICATEGORY )]
    public string Database
    {
      get { return mDatabase; }
      set { mDatabase = value; }
    }

    [Category( UICATEGORY )]
    [DisplayName( "Category" )]
    public string DbCategory
    {
      get { return mCategory; }
      set { mCategory = value; }
    }

    public virtual void Write( System.IO.BinaryWriter stream )
    {
      // The same marker is written before and after the fields so `Read` can check both ends of
      // the block.
      stream.Write( 20210318 );

      stream.Write( Name );
      stream.Write( IsCustom );
      stream.Write( Database );
      stream.Write( DbCategory );
      stream.Write( DefaultMaterial );

      stream.Write( 20210318 );
    }

    public virtual void Read( System.IO.BinaryReader stream )
    {
      // Checks the leading marker against the expected value; the returned version is then used to
      // check the trailing marker.
      int version = ReadFile.CheckVersion( stream, "DB_BaseBuilder", 20210318 );  //update again if this class is moved.

      // Fields must be read in exactly the order `Write` stores them.
      Name = stream.ReadString();
      IsCustom = stream.ReadBoolean();
      Database = stream.ReadString();
      DbCategory = stream.ReadString();
      DefaultMaterial = stream.ReadString();

      ReadFile.DoubleCheckVersion( stream, version );
    }

    /// <summary>
    /// Older files stored identity fields in a different order (custom flag, database, category,
    /// name, material) followed by eleven doubles; only those eleven members of `BaseProps` are
    /// filled here, and the rest keep their default of 0.
    /// </summary>
    protected virtual BaseProps ReadLegacyBase( System.IO.BinaryReader stream )
    {
      int version = ReadFile.CheckVersion( stream, "DB_Base", 20210318 );
      IsCustom = stream.ReadBoolean();

      Database = stream.ReadString();

      DbCategory = stream.ReadString();
      Name = stream.ReadString();

      DefaultMaterial = stream.ReadString();

      BaseProps props = new BaseProps();
      props.Area = stream.ReadDouble();
      props.I1 = stream.ReadDouble();
      props.I2 = stream.ReadDouble();
      props.J = stream.ReadDouble();

      props.S1plus = stream.ReadDouble();
      props.S1minus = stream.ReadDouble();
      props.S2plus = stream.ReadDouble();
      props.S2minus = stream.ReadDouble();

      props.Sa1 = stream.ReadDouble();
      props.Sa2 = stream.ReadDouble();
      props.Alpha = stream.ReadDouble();

      ReadFile.DoubleCheckVersion( stream, version );

      return props;
    }

    /// <summary>
    /// The database, category and custom flag come from the caller rather than from the element, so
    /// only Name and DefaultMaterial are read from the XML.
    /// </summary>
    public virtual void Read( XElement xShape, bool isCustom, string database, string shapeCategory )
    {
      Debugging.AssertObject( xShape, "xShape sent to DB_Base" );
      Debugging.AssertString( database, "database sent to DB_Base" );
      Debugging.AssertString( shapeCategory, "shapeCategory sent to DB_Base" );

      Name = XML.ParseString( xShape, "Name", false );
      Database = database;
      DbCategory = shapeCategory;
      IsCustom = isCustom;

      DefaultMaterial = XML.ParseString( xShape, "DefaultMaterial", false );
    }

    /// <summary>
    /// Carries section properties between legacy reading and the derived builders that copy the
    /// ones they need.
    /// </summary>
    protected class BaseProps
    {
      public double Area { get; set; }       //  Area of Cross Section, clipped by rolled radii      
      public double I1 { get; set; }        //  Moment of Inertia about the principal axes 1
      public double I2 { get; set; }        //  Moment of Inertia about the principal axes 2
      public double J { get; set; }

      public double S1plus { get; set; }    //  Section Modulus about the principal axes 1, +1
      public double S1minus { get; set; }   //  Section Modulus about the principal axes 1, -1
      public double S2plus { get; set; }    //  Section Modulus about the principal axes 2, +2
      public double S2minus { get; set; }   //  Section Modulus about the principal axes 2, -2

      public double Sa1 { get; set; }       //  PlasticMomentX 
      public double Sa2 { get; set; }       //  PlasticMomentY 
      public double Alpha { get; set; }     //  acute angle in degrees from positive X to positive 1, measured counterclockwise                      

      public double Ix { get; set; }        //  MomentOfInertiaX
      public double Iy { get; set; }        //  MomentOfInertiaY
      public double ShearCenterX { get; set; }        //  ShearCenterX
      public double Width { get; set; }        //  Width (  maximum horizontal dim )
      public double Depth { get; set; }        //  Depth (  maximum vertical dim )
      public double CentroidX { get; set; }        //  CentroidX
      public double CentroidY { get; set; }        //  CentroidY
      public double Ro { get; set; }        //  RadiusOfGyration      
      public double Zx { get; set; }        //  SectionModulusX
      public double Zy { get; set; }        //  SectionModulusY
      public double? Cw { get; set; }       //  Torsion constants; null = not available
    }
    #endregion serialization

    #region UIObject Overrides
    /// <summary>
    /// `IsCustom`, `Database` and `DbCategory` are always shown read-only in the property grid;
    /// other properties defer to the base rule.
    /// </summary>
    public override bool IsPropertyReadOnly( string propertyName )
    {
      if( propertyName == nameof( IsCustom ) || propertyName == nameof( Database ) || propertyName == nameof( DbCategory ) )
      {
        return true;
      }

      return base.IsPropertyReadOnly( propertyName );
    }
    #endregion UIObject Overrides
  }
}
