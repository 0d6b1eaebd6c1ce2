/*
 * Defines an abstract load at a node that holds a magnitude and a NodeLoadType. The type sorts the
 * load into one of four groups: force, moment, support settlement or support rotation. It also
 * maps the load to a global degree of freedom and a unit. Validation needs a loaded element, a
 * non-zero magnitude and, for settlements and rotations, a support fixed in the matching
 * direction. Binary I/O places the fields between matching version markers, while the XML reader
 * turns a type flag and a power-of-two direction code into a NodeLoadType. Static helpers give
 * display names, units and per-type sums of several loads.
 */
namespace IXRARIX.VisualAnalysis.Data.Loads
{
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using System.IO;

using Core.Interfaces;
using Core.Units;
using Core.Utility;
using Core.Engineering;
using IXRARIX.Data;

using Structure;
using Data.Structure;

/// <summary>
/// virtual base class defining a load at a node
/// </summary>
public abstract class BaseNodeLoad<ModelObject> : Load<ModelObject>, INodeLoad
  where ModelObject : StructureObject, ISupportProvider
{
  #region Fields
  /// <summary>
  /// Its meaning (force, moment, displacement or angle) follows mType; Scale, the Magnitude setter,
  /// both readers and the copy paths change it.
  /// </summary>
  private double mMagnitude;
  private NodeLoadType mType;  
  /// <summary>
  /// Holds one entry for each of the twelve types handled by the switches below, so
  /// NodeLoadTypeDisplay fails only for a value outside these twelve.
  /// </summary>
  private static readonly System.Collections.Generic.Dictionary<NodeLoadType, String> mNodeLoadTypeDisplay = new System.Collections.Generic.Dictionary<NodeLoadType, string>()
  {
     { NodeLoadType.ForceX, "Force X"},
     { NodeLoadType.ForceY, "Force Y"},
     { NodeLoadType.ForceZ, "Force Z"},
     { NodeLoadType.MomentX, "Moment X"},
     { NodeLoadType.MomentY, "Moment Y"},
     { NodeLoadType.MomentZ, "Moment Z"},
     { NodeLoadType.SettlementX, "Settlement X"},
     { NodeLoadType.SettlementY, "Settlement Y"},
     { NodeLoadType.SettlementZ, "Settlement Z"},
     { NodeLoadType.RotationX, "Rotation X"},
     { NodeLoadType.RotationY, "Rotation Y"},
     { NodeLoadType.RotationZ, "Rotation Z" }
  };
  #endregion

  #region Constructors
  /// <summary>
  /// Starts with magnitude zero, so IsValid rejects the load until Magnitude is set to a non-zero
  /// value.
  /// </summary>
  protected BaseNodeLoad()
  {      
    mMagnitude = 0;
    mType = NodeLoadType.ForceX;
  }

  /// <summary>
  /// Starts at magnitude 1 rather than 0, so a load created on an element passes the non-zero
  /// magnitude check in IsValid at once.
  /// </summary>
  protected BaseNodeLoad(ModelObject obj) : base(obj)
  {
    Debugging.AssertObject(obj, "obj sent to BaseNodeLoad");      
    Subscribe(obj);

    mMagnitude = 1;
    mType = NodeLoadType.ForceX;
  }

  /// <summary>
  /// Copies magnitude and type after the base constructor has copied the shared load data.
  /// </summary>
  protected BaseNodeLoad(BaseNodeLoad<ModelObject> load)
    : base(load)
  {
    Debugging.AssertObject(load, "load sent to BaseNodeLoad");

    mMagnitude = load.mMagnitude;
    mType = load.mType;
  }

  /// <summary>
  /// Copies magnitude and type from load, while the base constructor attaches the copy to newObj.
  /// </summary>
  protected BaseNodeLoad(BaseNodeLoad<ModelObject> load, ModelObject newObj) : base(load, newObj)
  {
    mMagnitude = load.mMagnitude;
    mType = load.mType;
  }
  #endregion           

  #region Utilities   
  /// <summary>
  /// Multiply the load by a factor (e.g. as part of a load case), and add the specified increment.
  /// </summary>
  /// <param name="factor">load is mulitplied by this factor</param>
  public override void Scale(double factor, double increment)
  {
    // CheckID runs before any change, as in the Magnitude and Type setters. Multiplying comes
    // before adding: magnitude 10 with Scale(1.5, 2) gives 10*1.5+2 = 17, whereas swapping the two
    // lines would give (10+2)*1.5 = 18.
    CheckID();
    mMagnitude *= factor;
    mMagnitude += increment;
  }

  public override String IsValid()
  {
    // Returns null when the load is valid, otherwise the first failing message. Element is checked
    // first because the switch below reads Element.Support.
    if (Element == null) return "Loaded object must be defined";
    // Zero is judged by DoubleUtility.IsZero, so this test does not compare with the literal 0.
    if (DoubleUtility.IsZero(mMagnitude)) return "Load magnitude should be non-zero";

    // Forces and moments need no support check. Each settlement or rotation needs the support
    // fixed in the same degree of freedom: SettlementY needs FixDY, and RotationZ on a support
    // free in RZ fails.
    switch (mType)
    {
      case NodeLoadType.SettlementX:
        if (!Element.Support.FixDX) return "Settlements and rotations may act only in the direction of a fixed support.";
        break;

      case NodeLoadType.SettlementY:
        if (!Element.Support.FixDY) return "Settlements and rotations may act only in the direction of a fixed support.";
        break;

      case NodeLoadType.SettlementZ:
        if (!Element.Support.FixDZ) return "Settlements and rotations may act only in the direction of a fixed support.";
        break;

      case NodeLoadType.RotationX:
        if (!Element.Support.FixRX) return "Settlements and rotations may act only in the direction of a fixed support.";
        break;

      case NodeLoadType.RotationY:
        if (!Element.Support.FixRY) return "Settlements and rotations may act only in the direction of a fixed support.";
        break;

      case NodeLoadType.RotationZ:
        if (!Element.Support.FixRZ) return "Settlements and rotations may act only in the direction of a fixed support.";
        break;
    }

    return null; //no problems
  }

  public override void PrivateProjectAssignment(IBaseData idata)
  {
    // idata must be a BaseNodeLoad of the same model object type. The as-cast gives null for any
    // other type, and reading its fields then throws.
    BaseNodeLoad<ModelObject> load = (idata as BaseNodeLoad<ModelObject>);
    base.PrivateProjectAssignment(load);

    mMagnitude = load.mMagnitude;
    mType = load.mType;
  }
  #endregion

  #region Properties
  public double Magnitude
  {
    get { return mMagnitude; }
    // Only the setter calls CheckID; reading the value does not.
    set { CheckID(); mMagnitude = value; }
  }

  /// <summary>
  /// Returns a value from the NodeLoadType enum.
  /// </summary>
  public NodeLoadType Type
  {
    get { return mType; }
    set { CheckID(); mType = value; }
  }

  /// <summary>
  /// returns true iff the load is a force (not a moment) but NOT settlement
  /// </summary>
  public bool IsForce
  {
    get
    {
      bool bIsForce = false;
      // IsForce, IsMoment, IsSettlement and IsRotation each return true for exactly three of the
      // twelve types and never overlap. A value outside the twelve, such as one cast from an
      // unknown stored short, throws NotImplementedException.
      switch (mType)
      {
        case NodeLoadType.ForceX:
        case NodeLoadType.ForceY:
        case NodeLoadType.ForceZ:
          bIsForce = true;
          break;

        case NodeLoadType.MomentX:
        case NodeLoadType.MomentY:
        case NodeLoadType.MomentZ:
        case NodeLoadType.SettlementX:
        case NodeLoadType.SettlementY:
        case NodeLoadType.SettlementZ:
        case NodeLoadType.RotationX:
        case NodeLoadType.RotationY:
        case NodeLoadType.RotationZ:
          bIsForce = false;
          break;

        default:
          throw new NotImplementedException("Add new NodeLoadDirection?");
      }

      return bIsForce;
    }
  }

  /// <summary>
  /// returns true iff the load is a moment around an axis (and NOT a rotation!).
  /// </summary>
  public bool IsMoment
  {
    get
    {
      bool bIsMoment = false;
      // Rotations are support movements, so they count as moments here even though both act on
      // rotational degrees of freedom.
      switch (mType)
      {
        case NodeLoadType.MomentX:
        case NodeLoadType.MomentY:
        case NodeLoadType.MomentZ:
          bIsMoment = true;
          break;

        case NodeLoadType.ForceX:
        case NodeLoadType.ForceY:
        case NodeLoadType.ForceZ:
        case NodeLoadType.SettlementX:
        case NodeLoadType.SettlementY:
        case NodeLoadType.SettlementZ:
        case NodeLoadType.RotationX:
        case NodeLoadType.RotationY:
        case NodeLoadType.RotationZ:
          bIsMoment = false;
          break;   

        default:
          throw new NotImplementedException("Add new NodeLoadDirection?");
      }

      return bIsMoment;
    }
  }

  /// <summary>
  /// returns true iff the load is a support movement (and NOT a rotation!)
  /// </summary>
  public bool IsSettlement
  {
    get
    {
      bool bIsSettlement = false;
      // True only for translational support movements; rotations have their own property.
      switch (mType)
      {
        case NodeLoadType.ForceX:
        case NodeLoadType.ForceY:
        case NodeLoadType.ForceZ:
        case NodeLoadType.MomentX:
        case NodeLoadType.MomentY:
        case NodeLoadType.MomentZ:
        case NodeLoadType.RotationX:
        case NodeLoadType.RotationY:
        case NodeLoadType.RotationZ:
          bIsSettlement = false;
          break;

        case NodeLoadType.SettlementX:
        case NodeLoadType.SettlementY:
        case NodeLoadType.SettlementZ:
          bIsSettlement = true;
          break;

        default:
          throw new NotImplementedException("Add new NodeLoadDirection?");
      }

      return bIsSettlement;
    }
  }

  /// <summary>
  /// returns true iff the load is a support rotation
  /// </summary>
  public bool IsRotation
  {
    get
    {
      bool bIsRotation = false;
      switch (mType)
      {
        case NodeLoadType.ForceX:
        case NodeLoadType.ForceY:
        case NodeLoadType.ForceZ:
        case NodeLoadType.MomentX:
        case NodeLoadType.MomentY:
        case NodeLoadType.MomentZ:
        case NodeLoadType.SettlementX:
        case NodeLoadType.SettlementY:
        case NodeLoadType.SettlementZ:
          bIsRotation = false;
          break;

        case NodeLoadType.RotationX:
        case NodeLoadType.RotationY:
        case NodeLoadType.RotationZ:
          bIsRotation = true;
          break;
        
        default:
          throw new NotImplementedException("Add new NodeLoadDirection?");
      }

      return bIsRotation;
    }
  }
  #endregion

  #region Input and Output
  public override void Write(BinaryWriter stream)
  {
    // The marker 20141009 is written before and after the fields. Read must take them in the same
    // order: marker, base data, magnitude as a double, type as a short, marker. Changing one side
    // breaks files for the other.
    stream.Write(20141009);
    base.Write(stream);

    stream.Write(mMagnitude);
    // Written as a 16-bit value, matching ReadInt16 in Read.
    stream.Write((short)mType);

    stream.Write(20141009);
  }

  public override void Read(BinaryReader stream, IReadReference project)
  {
    // The value returned by CheckVersion goes to DoubleCheckVersion after the fields are read,
    // which pairs the leading marker with the trailing one.
    int doubleVers = ReadFile.CheckVersion(stream, "BaseNodeLoad", 20141009);
    base.Read(stream, project);

    mMagnitude = stream.ReadDouble();
    // Casting from short does no range check. An unknown value shows up only when a classification
    // property or Direction throws.
    mType = (NodeLoadType)stream.ReadInt16();

    ReadFile.DoubleCheckVersion(stream, doubleVers);
  }

  public override void Read(XElement xData, IReadReference project)
  {
    base.Read(xData, project);

    // A Type of 0 means a nodal load; any other value means a support movement. Direction codes 1,
    // 2, 4, 8 and 16 select X, Y and Z translations, then X and Y rotations. Any other code,
    // including 0 or 32, falls to the Z moment or Z rotation. For example, Type 1 with Direction 8
    // gives RotationX.
    int type = XML.ParseInt(xData, "Type");
    int direction = XML.ParseInt(xData, "Direction");
    double magnitude = XML.ParseDouble(xData, "Magnitude");

    if(type == 0) //Nodal Load
    {
      if (direction == 1) mType = NodeLoadType.ForceX;
      else if (direction == 2) mType = NodeLoadType.ForceY;
      else if (direction == 4) mType = NodeLoadType.ForceZ;
      else if (direction == 8) mType = NodeLoadType.MomentX;
      else if (direction == 16) mType = NodeLoadType.MomentY;
      else mType = NodeLoadType.MomentZ;
    }
    else //support
    {
      if (direction == 1) mType = NodeLoadType.SettlementX;
      else if (direction == 2) mType = NodeLoadType.SettlementY;
      else if (direction == 4) mType = NodeLoadType.SettlementZ;
      else if (direction == 8) mType = NodeLoadType.RotationX;
      else if (direction == 16) mType = NodeLoadType.RotationY;
      else mType = NodeLoadType.RotationZ;
    }

    // Unlike the binary reader, this path reads no version markers and copies the magnitude
    // unchanged.
    mMagnitude = magnitude;      
  }
  #endregion

  #region Methods
  /// <summary>
  /// returns the global direction, which may be different from the load direction for settlements
  /// </summary>
  public GlobalDOF Direction
  {
    get
    {
      // Forces share translational degrees of freedom with settlements, and moments share
      // rotational ones with rotations; ForceY and SettlementY both give DY. Every listed case
      // overwrites the initial DX, and unknown types throw.
      GlobalDOF direction = GlobalDOF.DX;
      switch (mType)
      {
        case NodeLoadType.ForceX: direction = GlobalDOF.DX; break;
        case NodeLoadType.ForceY: direction = GlobalDOF.DY; break;
        case NodeLoadType.ForceZ: direction = GlobalDOF.DZ; break;
        case NodeLoadType.MomentX: direction = GlobalDOF.RX; break;
        case NodeLoadType.MomentY: direction = GlobalDOF.RY; break;
        case NodeLoadType.MomentZ: direction = GlobalDOF.RZ; break;

        case NodeLoadType.SettlementX: direction = GlobalDOF.DX; break;
        case NodeLoadType.SettlementY: direction = GlobalDOF.DY; break;
        case NodeLoadType.SettlementZ: direction = GlobalDOF.DZ; break;
        case NodeLoadType.RotationX: direction = GlobalDOF.RX; break;
        case NodeLoadType.RotationY: direction = GlobalDOF.RY; break;
        case NodeLoadType.RotationZ: direction = GlobalDOF.RZ; break;

        default:
          throw new NotImplementedException("Add new NodeLoadDirection?");
      }

      return direction;
    }
  }

  /// <summary>
  /// gets the unit for the particular load type
  /// </summary>
  public static ETUnit Unit(NodeLoadType loadType)
  {
    // FORCE_UNIT is the starting value. For an unknown type the assertion is called, and if
    // execution goes on, FORCE_UNIT is returned.
    ETUnit unit = ETUnit.FORCE_UNIT;
    switch (loadType)
    {
      case NodeLoadType.ForceX:
      case NodeLoadType.ForceY:
      case NodeLoadType.ForceZ:
        unit = ETUnit.FORCE_UNIT; break;

      case NodeLoadType.MomentX:
      case NodeLoadType.MomentY:
      case NodeLoadType.MomentZ:
        unit = ETUnit.MOMENT_UNIT; break;

      case NodeLoadType.SettlementX:
      case NodeLoadType.SettlementY:
      case NodeLoadType.SettlementZ:
        unit = ETUnit.LENGTH_SMALL_UNIT; break;

      case NodeLoadType.RotationX:
      case NodeLoadType.RotationY:
      case NodeLoadType.RotationZ:
        unit = ETUnit.ANGLE_UNIT; break;

      default:
        Debugging.AssertCondition(false, "add new NodeLoadType?"); break;
    }

    return unit;
  }

  /// <summary>
  /// cache string representing node load type, so they don't have to displayed just to find out how it is displayed on the UI
  /// </summary>
  public static string NodeLoadTypeDisplay(NodeLoadType type)
  {
    // The dictionary indexer throws KeyNotFoundException for a type with no entry.
    return mNodeLoadTypeDisplay[type];
  }

  /// <summary>
  /// Adds each load's magnitude into result under its exact type and keeps any existing entries, so
  /// repeated calls add up. Null loads are skipped. ForceX 5, ForceX -2 and MomentZ 3 into an empty
  /// result give ForceX 3 and MomentZ 3. ForceX and SettlementX stay separate even though both act
  /// on DX.
  /// </summary>
  public static void Superimpose(IEnumerable<INodeLoad> loads, Dictionary<NodeLoadType, double> result)
  {
    Debugging.AssertObject(result, "result sent to BaseNodeLoad.Superimpose");

    foreach (INodeLoad load in loads)
    {
      if (load != null)
      {
        if (result.ContainsKey(load.Type)) result[load.Type] += load.Magnitude;
        else result.Add(load.Type, load.Magnitude);
      }
    }
  }
  #endregion

}
}
