/*
 * Runs the concrete beam check for one or more beams. A private instance holds the model, criteria
 * and a snapshot of the analysis result cases. For each beam it builds a design member from the
 * model-adjusted rectangle shape, unbraced over the beam length, with one fixed K-factor pair and
 * beam framing. That member is given one demand set per result case, each reading its forces
 * through RotatedResult. The beam's own concrete parameters are overlaid with criteria-wide
 * settings before the check process is built and its unity calculated.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Members.KFactors;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Members.Results;


namespace IXRARIX.ConcreteBending.Data.Design.Beams
{
  /// <summary>
  /// Does all of the actual design.
  /// </summary>
  public class BeamDesigner
  {
    private readonly IReadonlyModel mModel;
    private readonly Criteria mCriteria;
    private readonly IReadOnlyList<ResultCase> mAnalysisResults;
    /// <summary>
    /// One static K-factor pair is shared by every member built here.
    /// </summary>
    private static readonly KPair KFactors = new KPair(1, false, 1, false, 1);

    /// <summary>
    /// Maps analysis forces into the frame the beam check reads. The mapping depends on whether the
    /// section's principal angle is nonzero.
    /// </summary>
    private class RotatedResult : IMemberResult
    {
      private IMemberResult mCore;
      private bool mIsWonky;

      public RotatedResult(IMemberResult core, bool isWonky)
      {
        mCore = core;
        mIsWonky = isWonky;
      }

      public double this[MemberForce type, int location]
      {
        get
        {
          // Fx and Mx pass through unchanged. Non-wonky: Vy and Mz are negated while Vz and My
          // read 0. Wonky: the core's Vy is reported as Vz and its Mz as My, with Vy and Mz
          // reading 0. For example, a core Mz of 50 reads as Mz −50 when not wonky, and as My 50
          // when wonky.
          switch (type)
          {
            case MemberForce.Fx:
            case MemberForce.Mx:
              return mCore[type, location];

            case MemberForce.Vy:
              return mIsWonky ? 0 : -mCore[type, location];

            case MemberForce.Vz:
              return mIsWonky ? mCore[MemberForce.Vy, location] : 0;

            case MemberForce.My:
              return mIsWonky ? mCore[MemberForce.Mz, location] : 0;

            case MemberForce.Mz:
              return mIsWonky ? 0 : -mCore[MemberForce.Mz, location];

            default:
              throw new IXRARIXException("add a new member force?");
          }
        }
      }

      public double Length => mCore.Length;
      public int Locations => mCore.Locations;
      public string MemberName => mCore.MemberName;
      public ILine3D UndisplacedLocation => mCore.UndisplacedLocation;

      public double Offset(int location)
      {
        return mCore.Offset(location);
      }

      public IWhen When(MemberForce type, int location)
      {
        return mCore.When(type, location);
      }

      /// <summary>
      /// Only the force indexer and force timing are supported; stress and displacement access
      /// throws.
      /// </summary>
      public double this[MemberStress type, int location] => throw new NotImplementedException();

      public double this[MemberDisplacement type, int location] => throw new NotImplementedException();

      public IWhen When(MemberStress type, int location)
      {
        throw new NotImplementedException();
      }

      public IWhen When(MemberDisplacement type, int location)
      {
        throw new NotImplementedException();
      }
    }

    /// <summary>
    /// Designs a member, and returns the result
    /// </summary>
    public static MemberCheck Design(DesignMember beam, IReadonlyModel model, Criteria criteria,
                                     IEnumerable<ResultCase> analysisResults)
    {
      // Unlike DesignMany, this entry point designs the beam even when DisableChecks is set.
      beam.AssertObject("beam sent to BeamDesign.Design");
      var instance = new BeamDesigner(model, criteria, analysisResults);

      return instance.InternalDesign(beam);
    }

    public static IReadOnlyList<MemberCheck> DesignMany(IEnumerable<DesignMember> beams, IReadonlyModel model,
                                                        Criteria criteria,
                                                        IEnumerable<ResultCase> analysisResults)
    {
      beams.AssertObject("beams sent to BeamDesign.DesignMany");
      Debugging.AssertCondition(beams.All(b => b != null), "null beam sent to BeamDesign.DesignMany");

      BeamDesigner instance = new BeamDesigner(model, criteria, analysisResults);

      // Beams with DisableChecks are dropped rather than given a check, so the output can be
      // shorter than the input. ToImmutableList runs every design before returning, all on the one
      // shared instance.
      return beams.Where(beam => !beam.DisableChecks).Select(beam => instance.InternalDesign(beam)).ToImmutableList();
    }

    private BeamDesigner(IReadonlyModel model, Criteria criteria, IEnumerable<ResultCase> analysisResults)
    {
      model.AssertObject("model sent to BeamDesigner");
      criteria.AssertObject("criteria sent to BeamDesigner");
      analysisResults.AssertObject("analysisResults sent to BeamDesigner");
      // At least one result case is required; each case later becomes one demand set on the
      // member.
      Debugging.AssertCondition(analysisResults.Any(), "empty analysisResults sent to BeamDesigner");

      this.mModel = model;
      mCriteria = criteria;
      // Copying to an immutable list lets every beam reuse the cases without enumerating the
      // caller's sequence again.
      mAnalysisResults = analysisResults.ToImmutableList();
    }

    private MemberCheck InternalDesign(DesignMember beam)
    {
      IXRARIX.Design.Members.Model.DesignMember member = BuildMember(beam);
      ConcreteBeamParameters parameters = BuildFinalParameters(beam);
      string reason;

      var process = ConcreteBeamCheckProcess.TryConstruct(member, parameters, default, out reason);
      // A non-null reason means the process could not be built, so a check carrying only the
      // member ID and that reason is returned.
      if(reason != null)
      {
        return new MemberCheck(member.ID, reason);
      }
      // If construction fails without giving a reason, the null-conditional yields null instead of
      // a check.
      return process?.CalculateUnity();
    }

    private IXRARIX.Design.Members.Model.DesignMember BuildMember(DesignMember beam)
    {
      return new IXRARIX.Design.Members.Model.DesignMember(beam.Member.ID, mModel.Concrete, MakeShape(beam), beam.Length, null,
                              Bracing.MakeUnbraced(beam.Length), KFactors, Framing.Beam, MakeResults(beam));
    }

    private ConcreteBeamParameters BuildFinalParameters(DesignMember beam)
    {
      ConcreteBeamParameterBuilder builder = beam.ConcreteBeamParams.ToBuilder();

      // These three criteria values override whatever the beam's own parameters held.
      builder.UnitySuccessLimit = mCriteria.ConcreteCriteria.UnitySuccessLimit;

      builder.UseSeismicOverstrength = mCriteria.ConcreteCriteria.UseSeismicOverstrength;

      builder.HighSeismic = mCriteria.ConcreteCriteria.HighSeismic;

      return builder.ToImmutable();
    }

    private RectangleShape MakeShape(DesignMember beam)
    {
      // The shape is adjusted by the thickness the model reports for this member.
      return beam.Member.AdjustedShape(mModel.Thickness(beam.Member));
    }

    private bool IsWonky(DesignMember beam)
    {
      var shape = MakeShape(beam);
      // Any nonzero principal angle switches RotatedResult to its remapped axes. The shape is
      // rebuilt on every call, once per result case.
      return shape.PrincipalAngle.NotZero();
    }

    private IReadOnlyList<MemberDemands> MakeResults(DesignMember beam)
    {
      // One MemberDemands is made per analysis result case, in the cases' order.
      return mAnalysisResults.Select(result => new MemberDemands(false, false, false,
                                                                 DesignController.MakeDesignParent(result.Parent,
                                                                                                   result.Tag),
                                                                 MakeAnalysisResult(result, beam), beam.ID, 1,
                                                                 1)).ToList();
    }

    private RotatedResult MakeAnalysisResult(ResultCase result, DesignMember member)
    {
      // Single requires exactly one member result with this member's ID in each case; it throws
      // when there are none or more than one.
      return result.MemberResults.Single(r => member.Member.ID == r.ModelObject.ID).Core
                   .Map(core => new RotatedResult(core, IsWonky(member)));
    }
  }
}
