/*
 * Represents the parent of results for an envelope of factored cases. It adds only an
 * IncludeInAnalysis flag to the base data. Both constructors and Clone set the flag,
 * PrivateProjectAssignment copies it from another parent, and the binary I/O places it after the
 * base data, between matching version markers.
 */
using System.Windows.Media.Media3D;

using System.IO;


using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.VisualAnalysis.Data.Loads;

using IXRARIX.Data;
using IXRARIX.Core.Units;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
  /// <summary>
  /// parent of results representing an envelope of factored cases.
  /// </summary>
  public class EnvelopeParent : BaseData, IResultParent, IID
  {
    #region Fields
    private bool mIncludeInAnalysis;
    #endregion

    #region Constructors
    public EnvelopeParent(string name)
      : base(name)
    {
      // New envelopes start as included in analysis.
      mIncludeInAnalysis = true;
    }

    public EnvelopeParent(EnvelopeParent toCopy)
      : base(toCopy)
    {
      mIncludeInAnalysis = toCopy.mIncludeInAnalysis;
    }

    /// <summary>
    /// Returns an independent EnvelopeParent built by the copy constructor, typed as IResultParent.
    /// </summary>
    public IResultParent Clone()
    {
      return new EnvelopeParent(this);
    }

    /// <summary>
    /// There are no conditions to check, so every envelope counts as valid.
    /// </summary>
    public override string IsValid()
    {
      return null; //no problems
    }

    public override void PrivateProjectAssignment(IBaseData idata)
    {
      // idata must be an EnvelopeParent; the as-cast gives null otherwise, and reading its flag
      // then throws.
      EnvelopeParent parent = (idata as EnvelopeParent);
      base.PrivateProjectAssignment(parent);

      mIncludeInAnalysis = parent.mIncludeInAnalysis;
    }
    #endregion

    public override void Write(BinaryWriter stream)
    {
      // The order marker, base data, flag, marker must match Read exactly.
      stream.Write(20150319);
      base.Write(stream);
      stream.Write(mIncludeInAnalysis);

      stream.Write(20150319);
    }

    public override void Read(BinaryReader stream, IReadReference project)
    {
      int doubleVersion = ReadFile.CheckVersion(stream, "EnvelopeParent", 20150319);
      base.Read(stream, project);

      mIncludeInAnalysis = stream.ReadBoolean();
      ReadFile.DoubleCheckVersion(stream, doubleVersion);
    }   

    public bool IncludeInAnalysis
    {
      set { mIncludeInAnalysis = value; }
      get { return mIncludeInAnalysis; }
    }

    /// <summary>
    /// Information and TypeName return the same fixed text.
    /// </summary>
    public string Information { get { return TypeName; } }
    public string TypeName { get { return "Factored Case Envelope"; } }
  }
}
