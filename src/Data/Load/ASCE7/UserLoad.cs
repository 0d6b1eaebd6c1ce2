/*
 * Models a named user load from one LoadSource as a list of named, non-negative component loads
 * whose magnitudes add up to the total. It reads and writes a versioned binary format, still
 * accepting older records that held a single magnitude, and reads XML in both the legacy and the
 * component form. Equality compares source, case-insensitive name and components in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;
using System.Linq;

namespace IXRARIX.Data.Load.ASCE7
{
  public class UserLoad
  {
    /// <summary>
    /// Shared placeholder, a single component named "None" with a tiny positive magnitude.
    /// </summary>
    private static readonly UserLoad mNone = new UserLoad(LoadSource.Dead_Loads, "None", 1e-4);

    private readonly LoadSource mSource;
    private readonly string mName;
    private readonly IReadOnlyList<ComponentLoad> mComponents;

    public static UserLoad None
    {
      get { return mNone; }
    }

    public UserLoad(LoadSource source, string name, IEnumerable<ComponentLoad> components)
    {
      mSource = source;
      mName = name;
      // ToArray takes a snapshot, so later changes to the caller's sequence do not reach this
      // load. The assert requires at least one component.
      mComponents = components.ToArray();
      Debugging.AssertCondition(Components.Any(), "User load must have at least one component");
    }

    /// <summary>
    /// A load of one total becomes a single component named after the load.
    /// </summary>
    public UserLoad(LoadSource source, string name, double magnitude)
      : this(source, name, new[] { new ComponentLoad(name, magnitude) })
    {
    }

    public LoadSource Source { get { return mSource; } }
    public String Name { get { return mName; } }
    public IReadOnlyList<ComponentLoad> Components { get { return mComponents; } }

    public double Magnitude
    {
      get
      {
        // Sums the components: for example, components of 10 and 5 give 15.
        return Components.Sum(i => i.Magnitude);
      }
    }

    public string DisplayText
    {
      get
      {
        return Name + " (" + Unit.show(ETUnit.PRESSURE_UNIT, Magnitude, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + ")";
      }
    }


    /// <summary>
    /// Layout: version, name, source as Int16, component count, each component as its own versioned
    /// record, then the version again. The binary constructor reads it back in the same order.
    /// </summary>
    public void Write(BinaryWriter stream)
    {
      const int latestVersion = 20201105;
      stream.Write(latestVersion);
      stream.Write(Name);
      stream.Write((Int16)Source);

      stream.Write(Components.Count);
      foreach (var c in Components) c.Write(stream);

      stream.Write(latestVersion);
    }

    public UserLoad(BinaryReader stream)
    {
      var v = stream.CheckVersion("UserLoad", 20201105);
      mName = stream.ReadString();
      // Records before 20201105 stored one total magnitude right after the name; it becomes a
      // single component below.
      var oldMag = v < 20201105 ? stream.ReadDouble() : 0;

      // Records before 20161020 held an extra Int16 here. It is read and dropped so that the
      // following fields line up.
      if (v < 20161020)
        stream.ReadInt16();

      mSource = (LoadSource)stream.ReadInt16();

      if (v < 20201105)
      {
        mComponents = new[] { new ComponentLoad(Name, oldMag) };
      }
      else
      {
        var num = stream.ReadInt32();
        // ToArray forces all num component reads to happen now, in order, before
        // DoubleCheckVersion. A lazy Select would leave the stream in the wrong place.
        mComponents = Enumerable.Range(0, num).Select(i => new ComponentLoad(stream)).ToArray();
      }

      stream.DoubleCheckVersion(v);
    }

    /// <summary>
    /// XML counts as legacy when it has no Version element or a version below 20201105.
    /// </summary>
    public static bool IsLegacyFormat(XElement xParent)
    {
      if (xParent.Element("Version") == null)
        return true;
      if (XML.ParseInt(xParent, "Version") < 20201105)
        return true;
      return false;
    }

    public UserLoad(XElement xElement, bool legacyFormat)
    {
      mName = XML.ParseString(xElement, "Name");
      mSource = EnumHelpers.Parse<LoadSource>(XML.ParseString(xElement, "Source"));

      if (legacyFormat)
      {
        var xMag = XML.ParseDouble(xElement, "Magnitude");
        // Legacy XML with Load elements makes one component per element, named with a "-Legacy"
        // suffix. Only the first gets the stored magnitude, so the total is kept: Magnitude 50
        // with loads A and B gives A-Legacy 50 and B-Legacy 0.
        if(xElement.Descendants("Load").Any())
          mComponents = xElement.Descendants("Load").Select((x, i)=>new ComponentLoad(x.Value + "-Legacy", i == 0 ? xMag : 0)).ToArray();
        else
          mComponents = new[] { new ComponentLoad(Name, xMag) };          
      }
      else
      {
        // Descendants matches Load elements at any depth, not just direct children.
        mComponents = xElement.Descendants("Load").Select(x => new ComponentLoad(x)).ToArray();
      }
    }

    #region Equality
    public override bool Equals(object obj)
    {
      return Equals(obj as UserLoad);
    }

    public override int GetHashCode()
    {
      // Hashes only Source, which stays consistent with Equals because equal loads must share it.
      return (int)Source;
    }
    /// <summary>
    /// SequenceEqual uses ComponentLoad equality and is order-sensitive, so the same components in
    /// a different order are not equal.
    /// </summary>
    public bool Equals(UserLoad other)
    {
      return other != null &&
        Source == other.Source &&
        string.Equals(Name, other.Name, StringComparison.CurrentCultureIgnoreCase) &&
        Components.SequenceEqual(other.Components);
    }

    public static bool operator ==(UserLoad a, UserLoad b)
    {
      if (ReferenceEquals(a, b)) return true;
      if (a is null || b is null) return false;
      return a.Equals(b);
    }

    public static bool operator !=(UserLoad a, UserLoad b)
    {
      return !(a == b);
    }
    #endregion
  }

  /// <summary>
  /// Immutable name and magnitude pair. It raises PropertyChanged only for DisplayText, when
  /// UnitsChanged is called.
  /// </summary>
  public class ComponentLoad : System.ComponentModel.INotifyPropertyChanged
  {
    private readonly string mName;
    private readonly double mMagnitude;

    public ComponentLoad(string name, double magnitude)
    {
      Debugging.AssertCondition(magnitude >= 0, "magnitude cannot be negative");
      mName = name;
      mMagnitude = magnitude;
    }

    public string Name { get { return mName; } }
    public double Magnitude { get { return mMagnitude; } }

    public string DisplayText
    {
      get
      {
        return Name + " (" + Unit.show(ETUnit.PRESSURE_UNIT, Magnitude, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + ")";
      }
    }

    /// <summary>
    /// DisplayText is rebuilt on every get, so raising this event makes bound views read it again
    /// with the current unit formatting.
    /// </summary>
    public void UnitsChanged()
    {
      OnPropertyChanged("DisplayText");
    }

    /// <summary>
    /// Writes its own version before and after, so each component is a self-checking record inside
    /// a UserLoad record.
    /// </summary>
    public void Write(BinaryWriter stream)
    {
      const int latestVersion = 20201105;
      stream.Write(latestVersion);
      stream.Write(Name);
      stream.Write(Magnitude);
      stream.Write(latestVersion);
    }

    public ComponentLoad(BinaryReader stream)
    {
      var v = stream.CheckVersion("ComponentLoad", 20201105);
      mName = stream.ReadString();
      mMagnitude = stream.ReadDouble();
      stream.DoubleCheckVersion(v);
    }

    public ComponentLoad(XElement xElement)
    {
      mName = XML.ParseString(xElement, "Name");
      mMagnitude = XML.ParseDouble(xElement, "Magnitude");
      // This constructor does not go through the (name, magnitude) one, so it repeats the
      // non-negative check.
      Debugging.AssertCondition(Magnitude >= 0, "magnitude cannot be negative");
    }

    #region Equality
    public override bool Equals(object obj)
    {
      return Equals(obj as ComponentLoad);
    }

    public override int GetHashCode()
    {
      // Depends only on the name's length, so components that differ only in magnitude share a
      // hash.
      return Name.Length;
    }
    public bool Equals(ComponentLoad other)
    {
      return other != null &&
        string.Equals(Name, other.Name, StringComparison.CurrentCultureIgnoreCase) &&
        DoubleUtility.Equals(Magnitude, other.Magnitude);
    }

    public static bool operator ==(ComponentLoad a, ComponentLoad b)
    {
      if (ReferenceEquals(a, b)) return true;
      if (a is null || b is null) return false;
      return a.Equals(b);
    }

    public static bool operator !=(ComponentLoad a, ComponentLoad b)
    {
      return !(a == b);
    }
    #endregion

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
  }

}
