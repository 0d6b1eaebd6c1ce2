/*
 * Edits a cold-formed steel section (a `CFSPath`, section properties, principal angle and loops of
 * arcs) and builds a `DB_CFS` from it through the base `TryBuild`, so a missing torsion constant J
 * becomes an error result instead of an exception. Binary serialization wraps the base identity
 * block in its own version markers, then writes the properties and the arc loops with count
 * prefixes. Streams with an older version go through the base legacy reader before the geometry is
 * read. XML read/write throws and text export returns only a notice.
 */
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace IXRARIX.Data.Shapes.Database.Builders
{
  public class DB_CFSBuilder : DB_BaseBuilder, IColdFormedShape, IAnalysisBlob
  {
    List<List<Arc2D>> mGeometry;

    /// <summary>
    /// Builds a placeholder section: every section property is 1, the angle is 0, and the geometry
    /// is one closed loop of three arcs joining (0,0), (1,0) and (0,1).
    /// </summary>
    public DB_CFSBuilder()
        : base( "dumb", true, "dumber still", "dumbest", "ASTM A653 Grade 33" )
    {
      CFSPath = "The CFSPath";

      J = I1 = I2 = Area = S2Plus = S2Minus = S1Plus = S1Minus = 1;
      PrincipalAngle = 0;

      mGeometry = new List<List<Arc2D>>();
      var arcs = new List<Arc2D>();
      Point3D a = new Point3D( 0, 0, 0 );
      Point3D b = new Point3D( 1, 0, 0 );
      Point3D c = new Point3D( 0, 1, 0 );
      arcs.Add( new Arc2D( a, b ) );
      arcs.Add( new Arc2D( b, c ) );
      arcs.Add( new Arc2D( c, a ) );
      mGeometry.Add( arcs );
    }

    public DB_CFSBuilder( DB_CFS shape )
        : base( shape.Name, shape.IsCustom, shape.Database, shape.DB_ShapeCategory, shape.DefaultMaterial )
    {
      CFSPath = shape.CFSPath;
      Area = shape.Area;
      I1 = shape.I1;
      I2 = shape.I2;
      J = shape.J;
      S1Plus = shape.S1Plus;
      S1Minus = shape.S1Minus;
      S2Plus = shape.S2Plus;
      S2Minus = shape.S2Minus;
      PrincipalAngle = shape.PrincipalAngle;
      // New outer and inner lists are made and each arc is built again with `new Arc2D(a)`, so
      // changing this builder's lists does not change the shape's lists.
      mGeometry = shape.TotalGeometry.Select( part => part.Select( a => new Arc2D( a ) ).ToList() ).ToList();
    }

    public Return<DB_CFS> ToCFS()
    {
      return TryBuild<DB_CFS>( BuildCFS );
    }

    public override Return<DB_Base> ToShape()
    {
      return ToBase( ToCFS() );
    }

    public override string StringFromBuilder()
    {
      return "CFS shapes do not support text import or export";
    }

    #region IColdFormedShape members
    public string CFSPath { get; set; }


    //section properties that can be provided by cfs
    public double Area { get; set; }

    public double I1 { get; set; }
    public double I2 { get; set; }
    public double? J { get; set; }


    public double S1Plus { get; set; }
    public double S1Minus { get; set; }
    public double S2Plus { get; set; }
    public double S2Minus { get; set; }

    public double PrincipalAngle { get; set; }



    /// <summary>
    /// Returns null, so validation never reports a problem for this builder.
    /// </summary>
    public string IsValid()
    {
      return null;
    }

    /// <summary>
    /// `Depth`, `Width`, `Cw` and both shear areas are fixed at 0 and hidden from the property
    /// browser.
    /// </summary>
    [Browsable( false )]
    public double Depth => 0;

    [Browsable( false )]
    public double Width => 0;

    [Browsable( false )]
    public double? Cw => 0;

    [Browsable( false )]
    public double ShearArea1 => 0;

    [Browsable( false )]
    public double ShearArea2 => 0;
    #endregion IColdFormedShape members

    #region serialization
    public override void Write( System.IO.BinaryWriter stream )
    {
      stream.Write( 20210318 );
      base.Write( stream );

      stream.Write( CFSPath );

      stream.Write( Area );
      stream.Write( I1 );
      stream.Write( I2 );
      // J is nullable, so it is written with `WriteNull` and must be read back with
      // `ReadNullDouble`.
      ReadFile.WriteNull( J, stream );
      stream.Write( S1Plus );
      stream.Write( S1Minus );
      stream.Write( S2Plus );
      stream.Write( S2Minus );
      stream.Write( PrincipalAngle );

      // Each loop is written as its arc count followed by the arcs, matching the nested loops in
      // `Read`.
      stream.Write( mGeometry.Count() );
      foreach (List<Arc2D> list in mGeometry)
      {
        stream.Write(list.Count());
        foreach(Arc2D arc in list)
        {
          arc.Write(stream);
        }
      }

      stream.Write( 20210318 );
    }

    public override void Read( BinaryReader stream )
    {
      var version = ReadFile.CheckVersion( stream, "DB_Angle", 20210318 );

      // Streams older than the current marker use the legacy layout for the properties, but both
      // layouts are followed by the same geometry block.
      if( version < 20210318 )
      {
        ReadLegacy( stream );
      }
      else
      {
        base.Read( stream );

        CFSPath = stream.ReadString();

        Area = stream.ReadDouble();
        I1 = stream.ReadDouble();
        I2 = stream.ReadDouble();
        J = ReadFile.ReadNullDouble( stream );
        S1Plus = stream.ReadDouble();
        S1Minus = stream.ReadDouble();
        S2Plus = stream.ReadDouble();
        S2Minus = stream.ReadDouble();
        PrincipalAngle = stream.ReadDouble();

      }

      // Geometry is rebuilt from scratch, replacing whatever the builder held before.
      mGeometry = new List<List<Arc2D>>();
      int loops = stream.ReadInt32();
      for( int i=0; i<loops; i++)
      {
        int arcs = stream.ReadInt32();
        List<Arc2D> list = new List<Arc2D>();
        for(int j = 0; j < arcs; j++)
        { 
          Arc2D a = new Arc2D(); 
          a.Read(stream);
          list.Add(a);
        }
        mGeometry.Add(list);
      }
      ReadFile.DoubleCheckVersion( stream, version );
    }

    /// <summary>
    /// Sa1 and Sa2 from the legacy properties are read but not kept, and `CFSPath` follows the
    /// legacy base block in the stream.
    /// </summary>
    void ReadLegacy( BinaryReader stream )
    {
      var props = ReadLegacyBase( stream );

      Area = props.Area;
      I1 = props.I1;
      I2 = props.I2;
      J = props.J;
      S1Plus = props.S1plus;
      S1Minus = props.S1minus;
      S2Plus = props.S2plus;
      S2Minus = props.S2minus;
      PrincipalAngle = props.Alpha;

      CFSPath = stream.ReadString();
    }

    public override XElement Write()
    {
      throw new IXRARIXException( "DB_CFS does not support XML read / write." );
    }

    public override void Read( XElement xAngle, bool isCustom, string dbName, string shapeCategory )
    {
      throw new IXRARIXException( "DB_CFS does not support XML read / write." );
    }

    DB_CFS BuildCFS()
    {
      // `CheckJ` throws when J is null; because this runs inside `TryBuild`, `ToCFS` then returns
      // the message "J must be defined." as its error.
      return new DB_CFS( Name, IsCustom, Database, DbCategory, CFSPath, Area, I1, I2, CheckJ( J ), S1Plus, S1Minus, S2Plus, S2Minus, PrincipalAngle, mGeometry );
    }
    #endregion serialization
  }
}
