/*
 * Turns the concrete bending model and its factored load combinations into a finite element
 * project, runs the analysis, and maps the FEA results back onto model beams, plates, point
 * supports and line supports. RunAnalysis drives the sequence. CreateProject builds nodes, summed
 * point-support springs, beam members, line-support springs, plates, and one static load case per
 * included, non-empty combination, and CreateResults then turns each FEA result case into a
 * ResultCase. Three dictionaries filled during CreateProject link both sides: FEA object IDs to
 * model IDs, a beam to its FEA pieces, and a line support to its springs. The result mapping reads
 * those dictionaries, so it depends on CreateProject having run first on the same instance.
 */
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.FEA;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Model;
using IXRARIX.FEA.Results.Engine;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using DOFType = IXRARIX.Core.Engineering.DOFType;
using FEACombinationCase = IXRARIX.FEA.Load.CombinationCase;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Point3D = IXRARIX.Core.Geometry.Point3D;
using Node = IXRARIX.FEA.Model.Node;
using Member = IXRARIX.ConcreteBending.Data.Structure.Member;
using ResultCase = IXRARIX.ConcreteBending.Data.Results.ResultCase;
using MemberResult = IXRARIX.ConcreteBending.Data.Results.MemberResult;
using PlateResult = IXRARIX.ConcreteBending.Data.Results.PlateResult;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using Model = IXRARIX.ConcreteBending.Data.Structure.Model;

namespace IXRARIX.ConcreteBending.Data.Analysis
{
  public class FEAController
  {
    private readonly IReadonlyModel mModel;
    private readonly IReadonlyLoadManager mLoadManager;
    private readonly Criteria mModelCriteria;
    private readonly TaskProgress mProgress;
    private readonly Action mCheckForCancel;

    /// <summary>
    /// Holds one entry per FEA node, point-support spring, plate and load case, keyed by FEA ID and
    /// giving the model ID. Since Add throws on a repeated key, IDs must be distinct across all
    /// these kinds.
    /// </summary>
    private readonly Dictionary<int, int> mFEAMap;
    /// <summary>
    /// Maps a model beam ID to the IDs of the FEA members it was split into, in creation order;
    /// result mapping rebuilds each beam from these pieces.
    /// </summary>
    private readonly Dictionary<int, int[]> mBeamFEAMap;

    /// <summary>
    /// Maps each wall-model line ID to the spring results corresponding to that line
    /// </summary>
    private readonly Dictionary<int, HashSet<int>> mLineFEAMap;
    /// <summary>
    /// Sentinel grouping key for point supports that sit at no FEA node within tolerance;
    /// CreateProject stops the analysis if this key appears.
    /// </summary>
    private static readonly Node MISSING = new Node("Missing", Point3D.Origin, false);

    public FEAController(IReadonlyModel model, IReadonlyLoadManager loadManager, Criteria modelCriteria, TaskProgress progress, Action checkForCancel)
    {
      Debugging.AssertObject(model, "model sent to FEAController");
      Debugging.AssertObject(loadManager, "loadManager sent to FEAController");
      Debugging.AssertObject(modelCriteria, "modelCriteria sent to FEAController");
      Debugging.AssertObject(progress, "progress sent to FEAController");
      Debugging.AssertObject(checkForCancel, "checkForCancel sent to FEAController");

      mModel = model;
      mLoadManager = loadManager;
      mModelCriteria = modelCriteria;
      mProgress = progress;
      mCheckForCancel = checkForCancel;

      mFEAMap = new Dictionary<int, int>();
      mBeamFEAMap = new Dictionary<int, int[]>();
      mLineFEAMap = new Dictionary<int, HashSet<int>>();
    }

    /// <summary>
    /// Clears all ID maps first, so the same controller can be run again without duplicate-key
    /// failures. Every exit path resets progress and returns either the result cases or a
    /// PipelineError.
    /// </summary>
    public AnalysisResult RunAnalysis(ETProjectType projectType)
    {
      mProgress.StartNew("Finite Element Analysis");
      mFEAMap.Clear();
      mBeamFEAMap.Clear();
      mLineFEAMap.Clear();
      try
      {
        var feaProject = CreateProject(projectType);

        feaProject.PerformTheAnalysis();

        var cases = CreateResults(feaProject);

        mProgress.Reset();
        return new AnalysisResult(cases);
      }
      catch (FEAStopException exception)
      {
        // An FEAStopException carries a message meant for the user, so it is passed through; any
        // other exception is reported with a generic message plus the collected exception
        // messages.
        mProgress.Reset();
        return new AnalysisResult(new PipelineError(exception.Message, exception.ErrorDetails, null));
      }
      catch (Exception exception)
      {
        mProgress.Reset();
        return new AnalysisResult(new PipelineError("Analysis failed unexpectedly.", IXRARIXException.GetExceptionMessages(exception), null));
      }
    }

    /// <summary>
    /// The order matters: nodes go first so that supports, members and plates can find them, and
    /// load cases go last because they look up members and plates by ID.
    /// </summary>
    public StructuralProject CreateProject(ETProjectType projectType)
    {
      mProgress.ReportProgress("Creating FEA Model", 0);
      var feaProject = new StructuralProject(CreateCriteria(), StructureType.SpaceFrame, mProgress, mCheckForCancel, false, OneWayAction.CompressionOnly);
      var counter = new Counter(mProgress, mCheckForCancel);

      // Restarts the progress counter for each phase, with its label and item count.
      Action<string, IEnumerable<IXRARIX.Data.BaseData>> update = (n, c) => counter.Reset($"Creating FEA Model - Adding {n}", c.Count());
      
      update("Node", mModel.AllNodes);
      // Lets plates find the FEA node created for each model corner node directly, without a
      // tolerance search.
      var feaLookup = new Dictionary<Structure.Node, FEA.Model.Node>();
      foreach (var node in mModel.AllNodes)
      {
        counter.CheckIn();
        var feaNode = node.ToFEA();
        feaProject.theModel.Add(feaNode);
        mFEAMap.Add(feaNode.ID, node.ID);

        feaLookup.Add(node, feaNode);
      }

      var feaSupportLookup = GroupSupports(feaProject);
      update("Point Support", mModel.PointSupports);
      foreach (var kvp in feaSupportLookup)
      {
        counter.CheckIn();
        // Raised for every support that matched no node within NodalTolerance, listing all of them
        // at once.
        if (kvp.Key == MISSING) { throw new FEAStopException($"Unable to create FEA point support(s) for: {string.Join(", ", kvp.Value.Select(p => p.Name))}.\nLook for misaligned objects (e.g. supports, walls, or beams) near these locations.", ETTaskError.BAD_MODEL); }

        // Several supports at one node become a single set of springs. Each spring maps to the
        // first support's ID, so only that support later receives results, and the others yield
        // null and are dropped.
        var summed = SumSupports(kvp.Value);
        foreach (var spring in summed.ToFEA(kvp.Key))
        {
          feaProject.theModel.Add(spring);
          mFEAMap.Add(spring.ID, kvp.Value[0].ID);
        }
      }

      update("Member", mModel.AllMembers);
      foreach (var member in mModel.AllMembers)
      {
        counter.CheckIn();
        // Reuses any node within NodalTolerance of the point, or creates and adds a new "fea_"
        // node. Nodes created here get no mFEAMap entry.
        Func<IPoint3D, Node> lookup = p =>
        {
          var found = feaProject.theModel.Nodes.FirstAt(p, mModelCriteria.NodalTolerance);
          if (found == null)
          {
            found = new FEA.Model.Node($"fea_{p}", p, false);
            feaProject.theModel.Add(found);
          }
          return found;
        };

        // The mesh ratios stay empty when there are no mesh results or no entry for this member. A
        // line support then gets points only at ratios 0 and 1.
        var ratios = Enumerable.Empty<double>();
        if (mModel.MemberMeshResults != null)
        {
          if (mModel.MemberMeshResults.Results(member.ID) != null)
          {
            ratios = mModel.MemberMeshResults.Results(member.ID);
          }
        }

        if (member.Source == MemberSource.Beam)
        {
          var feaMembers = member.ToFEA(lookup, ratios, mModel.Thickness(member), mModel.Concrete, mModelCriteria.ConcreteEFactor);
          // Gives each piece of a split beam a distinct ProductID, for example "B1" cut in three
          // becomes "B1_0", "B1_1", "B1_2". A single piece keeps its name.
          if (feaMembers.Count() > 1)
          {
          var i = 0;
            foreach (var item in feaMembers)
            {
              item.ProductID = item.ProductID + "_" + i.ToString();
              i++;
            }
          }
          foreach (var feaMember in feaMembers)
          {
            feaProject.theModel.Add(feaMember);
            
          }

          mBeamFEAMap.Add(member.ID, feaMembers.Select(m => m.ID).ToArray());
        }
        else if (member.Source == MemberSource.LineSupport)
        {
          // oldPos carries the previous point's half-segment width, so that each point's spring
          // covers half of the segment on each side.
          var oldPos = 0.0;
          // Example: ratios {0.25, 0.5} give positions [0, 0.25, 0.5, 1].
          var posses = MoreLinq.cons(0.0, ratios).Append(1.0).Distinct().ToList();
          var feaIDs = new HashSet<int>();
          foreach (var pos in posses)
          {
            var tribWidth = 0.0;

            if (pos != posses.Last())
            {
              var currIdx = posses.IndexOf(pos) + 1;
              var nextIdx = posses[currIdx];
              // Half the length to the next position. With Length 8 and positions [0, 0.25, 0.5,
              // 1], the widths are 1, 1, 2 and 0.
              tribWidth = (nextIdx - pos) * 0.5 * member.Length;
            }

            var mPoint = member.PointAtRatio(pos);
            // Find may return null. AddWallSpringAt then returns at once, so that point gets no
            // springs.
            var mNode = feaProject.theModel.Find(mPoint);

            // Every point gets a rigid vertical translation spring and a rigid rotation spring
            // about LocalZ. Only the axial rotation depends on LineSupportType.
            AddWallSpringAt(mNode, ImmutableVector.MinusGlobalZ, null, feaProject, DOFType.Translation, feaIDs);
            AddWallSpringAt(mNode, member.LocalZ, null, feaProject, DOFType.Rotation, feaIDs);

            var axialDir = member.LocalX;
            switch (member.LineSupportType)
            {
              case LineSupportType.Fixed:
                AddWallSpringAt(mNode, axialDir, null, feaProject, DOFType.Rotation, feaIDs);
                break;
              case LineSupportType.Spring:
                // Continuing the example, a spring stiffness k gives (0+1)k, (1+1)k, (1+2)k and
                // (2+0)k, which total 8k, the length times k.
                var newK = (oldPos + tribWidth) * member.LineSupportSpringStiffness;
                AddWallSpringAt(mNode, axialDir, newK, feaProject, DOFType.Rotation, feaIDs);
                break;
              case LineSupportType.Pinned:
                break;
            }

            oldPos = tribWidth;
          }

          // Records every spring this line touched, including springs shared with other lines at
          // the same node. LineSupportResult sums these.
          mLineFEAMap.Add(member.ID, feaIDs);
        }
      }

      update("Plate", mModel.Plates);
      var modelPlatesToFEAPlates = new Dictionary<int, FEA.Model.Plate>();
      foreach (var modelPlate in mModel.Plates)
      {
        counter.CheckIn();
        FEA.Model.Plate feaPlate;
        var numNodes = modelPlate.IsATriangle ? 3 : 4;
        var feaNodes = new Node[numNodes];
        
        for (int nIdx = 0; nIdx < numNodes; nIdx++)
        {
          // Corner nodes must be model nodes; a node absent from feaLookup throws, and RunAnalysis
          // reports that as an unexpected failure.
          feaNodes[nIdx] = feaLookup[modelPlate.ReferencedNode(nIdx)];
        }

        feaPlate = modelPlate.ToFEA(feaNodes, mModelCriteria.ConcreteEFactor);
        feaProject.theModel.Add(feaPlate);
        mFEAMap.Add(feaPlate.ID, modelPlate.ID);
        modelPlatesToFEAPlates.Add(modelPlate.ID, feaPlate);
      }
      var feaModel = feaProject.theModel;
      // Collects every node used by a plate, a member end or a spring.
      var supportedNodes = feaModel.Plates.SelectMany(p => p.Nodes).Concat(feaModel.Members.SelectMany(m => MoreLinq.Enumerate(new[] { m.Node1, m.Node2 }))).Concat(feaModel.Springs.Select(s => s.Node));
      foreach (var node in feaProject.theModel.Nodes.Except(supportedNodes))
      {
        // Nodes attached to nothing would have no stiffness in any direction, so they are fully
        // fixed.
        node.AddSupport(SupportDOFs.Fixed);
      }

      update("Load Combination", mLoadManager.FactoredCombinations);
      foreach (var combo in mLoadManager.FactoredCombinations)
      {
        if (combo.IncludeInAnalysis && !IsEmpty(combo))
        {
          // Self-weight factors are only computed when the project type is UseSelfWeight.
          var loadCase = CreateLoadCase(feaProject, combo, modelPlatesToFEAPlates, mBeamFEAMap, projectType == ETProjectType.UseSelfWeight);
          counter.CheckIn();
          feaProject.Add(loadCase);
          mFEAMap.Add(loadCase.ID, combo.ID);
        }
      }

      return feaProject;
    }

    /// <summary>
    /// All returns true on an empty collection, so a combination with no service cases counts as
    /// empty and is skipped.
    /// </summary>
    private bool IsEmpty(FactoredCombination combo) => combo.CasesAndFactors.All(c => c.Key.Empty(mModelCriteria.ProjectType));

    private Dictionary<Node, List<PointSupport>> GroupSupports(StructuralProject feaProject)
    {
      // Groups supports by the FEA node found within NodalTolerance. Supports with no node all
      // land under MISSING.
      return mModel.PointSupports.GroupBy(support => feaProject.theModel.Nodes.FirstAt(support, mModelCriteria.NodalTolerance) ?? MISSING).ToDictionary(group => group.Key, group => group.ToList());
    }

    /// <summary>
    /// Combines each component (DZ, RX, RY) separately, and passes the first support of the group
    /// along with the summed components. The group is never empty, because GroupBy yields only
    /// non-empty groups.
    /// </summary>
    private static PointSupport SumSupports(List<PointSupport> supports)
    {
      return new PointSupport(supports[0],
                              SumSupports(supports.Select(s => s.DZ)),
                              SumSupports(supports.Select(s => s.RX)),
                              SumSupports(supports.Select(s => s.RY)));
    }

    /// <summary>
    /// Example: Free K 0, SpecifiedK K 50 and SpecifiedK K 30 give SpecifiedK with K 80. Any Fixed
    /// member makes the type Fixed, though K is still summed.
    /// </summary>
    private static PointSupport.Support SumSupports(IEnumerable<PointSupport.Support> supports) => new PointSupport.Support(supports.Aggregate(PointSupportType.Free, (a, b) => Add(a, b.Type)), supports.Sum(s => s.K));

    /// <summary>
    /// Precedence is Fixed over SpecifiedK over Free.
    /// </summary>
    private static PointSupportType Add(PointSupportType a, PointSupportType b)
    {
      if (a == PointSupportType.Fixed || b == PointSupportType.Fixed) { return PointSupportType.Fixed; }
      if (a == PointSupportType.SpecifiedK || b == PointSupportType.SpecifiedK) { return PointSupportType.SpecifiedK; }
      return PointSupportType.Free;
    }

    /// <summary>
    /// A null stiffness means an infinitely stiff spring. Finite stiffness at or below 0.00001, or
    /// a null node, adds nothing.
    /// </summary>
    private void AddWallSpringAt(FEA.Model.Node pN, IVector3D dir, double? stiffness, StructuralProject feaProject, DOFType springType, HashSet<int> tracker)
    {
      if (pN == null || (stiffness is double newStiffness && newStiffness <= 0.00001)) { return; }
      
      FEA.Model.Spring pSpring = feaProject.theModel.Springs.FirstOrDefault(spring =>
      {
        if (spring.Node != pN || spring.Type != springType) { return false; }
        var angle = spring.Direction.Angle(dir);

        
        // Matches an existing spring on the same node and DOF whose direction is parallel or
        // antiparallel to dir, within 0.0872665 radians. Coincident line supports therefore share
        // one spring instead of stacking duplicates.
        return angle.IsZeroWithTolerance(0.0872665) || (Math.Abs(angle) - Math.PI).IsZeroWithTolerance(0.0872665);
      });

      if (pSpring != null)
      {
        // Once infinite, a shared spring stays infinite. Otherwise a finite request adds to its
        // stiffness, and an infinite request upgrades it.
        if (!pSpring.InfinitelyStiff)
        {
          if (stiffness != null)
          {
            pSpring.UpdateStiffness((pSpring.Stiffness + stiffness.Value));
          }
          else
          {
            pSpring.MakeInfinite();
          }
        }
        tracker.Add(pSpring.ID);
        return;
      }

      var nodeIdentifier = pN != null ? $"@{pN.ID}" : string.Empty;
      // The name ends as "P" for translation or "M" for rotation, then "@" and the node ID, for
      // example "Line supportM@12".
      var sprType = "P";
      if (springType == DOFType.Rotation)
        sprType = "M";

      FEA.Model.Spring spring;
      if (stiffness != null)
      {
        spring = FEA.Model.Spring.Build($"Line support{sprType}{nodeIdentifier}", pN, dir, springType, OneWayAction.Normal, stiffness.Value);
      }
      else
      {
        spring = FEA.Model.Spring.BuildInfinite($"Line support{sprType}{nodeIdentifier}", pN, dir, springType, OneWayAction.Normal);
      }
      
      feaProject.theModel.Add(spring);
      tracker.Add(spring.ID);
    }

    private static StaticLoadCase CreateLoadCase(StructuralProject feaProject, FactoredCombination combo, Dictionary<int, FEA.Model.Plate> plateMap, Dictionary<int, int[]> memberFeaMap, bool needGravityLoads)
    {
      // Accumulates factored self-weight per axis, indexed by the Cartesian value 0 to 2. It stays
      // all zero when gravity is not wanted.
      var gravity = new double[3];
      var loadCase = new StaticLoadCase(combo.Name, feaProject.theModel);
      foreach (var kvp in combo.CasesAndFactors)
      {
        var factor = kvp.Value;
        // A zero factor skips the service case entirely: no loads, no combo info and no gravity
        // contribution.
        if (factor.IsZero()) { continue; }
        var sc = kvp.Key;

        var feaInfo = GetCombinationInfo(factor, sc, feaProject.Criteria.VerticalDirection, needGravityLoads);
        loadCase.AddComboInfo(feaInfo);

        foreach (var a in sc.NodeLoads)
        {
          var feaNode = feaProject.theModel.Find(a.Element);
          // Falls back to the nearest node when no node sits exactly at the load point.
          if (feaNode == null) { feaNode = feaProject.theModel.NearestNode(a.Element); }

          var ingredients = a.ToFEA(a.Name, feaNode, factor);

          foreach (var ing in ingredients)
          {
            ing.CaseInfo = feaInfo;
            loadCase.AddNodalLoad(ing);
          }
        }

        foreach (var ml in sc.AreaLoads)
        {
          CheckForMissingLoad(sc, ml);

          foreach (var l in ml.GeneratePlateLoads)
          {
            // Throws if the generated plate load refers to a plate that was not added to the FEA
            // model.
            var feaPlate = plateMap[l.Plate.ID];
            var ingredient = l.Core.ToFEA("PL-" + sc.Name + "-" + feaPlate.ProductID, feaPlate, factor);
            ingredient.CaseInfo = feaInfo;
            loadCase.AddPlateLoad(ingredient);
          }
        }

        foreach (var ml in sc.MemberLoads)
        {
          // A beam load is given all FEA pieces of that beam in creation order. The element must
          // be a beam present in mBeamFEAMap.
          var feaMembers = memberFeaMap[ml.Element.ID].Select(i =>
          {
            return feaProject.theModel.FindMember(i);
          }).ToList();

          var ingredients = ml.ToFEA(ml.Name, feaMembers, factor);

          foreach (var ing in ingredients)
          {
            ing.CaseInfo = feaInfo;
            loadCase.AddMemberLoad(ing);
          }
        }
        
        if (needGravityLoads)
        {
          for (int i = 0; i < 3; i++)
          {
            // Example: two service cases with factors 1.2 and 1.6, each returning 1.0 for Z, leave
            // the Z entry at 2.8.
            gravity[i] += factor * sc.SelfWeightFactor((Cartesian)i, feaProject.Criteria.VerticalDirection);
          }
        }
      }

      loadCase.GravityFactors(gravity);

      return loadCase;
    }
    /// <summary>
    /// Compares the area load's own resultant with the sum of the vertical resultants of its
    /// generated plate loads, and stops the analysis when too much is lost in meshing.
    /// </summary>
    private static void CheckForMissingLoad(ServiceCase sc, AreaLoad al)
    {
      var tribResultant = al.CalculateResultant();
      var finalResultant = al.GeneratePlateLoads.Sum(x => x.Resultant(IXRARIX.Core.Engineering.GlobalDOF.DZ));
      var resultantError = tribResultant - finalResultant;
      var ratio = Math.Abs(resultantError / tribResultant);
      // Both limits must be exceeded. With 10 expected and 7 generated, the error is 3 and the
      // ratio 0.3, so it throws. With 1 expected and 0.6 generated, the error of 0.4 passes. A
      // zero expected value never throws, because NotZero guards the ratio.
      if ((tribResultant.NotZero() && Math.Abs(resultantError) > 0.5) && ratio > 0.25)
      {
        throw new FEAStopException($"A significant amount of generated load is missing from your {sc.Name} service case. Try a finer mesh or editing the load definition.", ETTaskError.BAD_MODEL);

      }
    }

    /// <summary>
    /// Records the case name, factor and load source short name, plus the per-axis self-weight
    /// factors only when gravity is wanted.
    /// </summary>
    private static FEACombinationCase GetCombinationInfo(double factor, ServiceCase sc, Cartesian verticalDirection, bool wantGravity)
    {
      return new FEACombinationCase(sc.Name,
          factor,
          LoadUtilities.LoadSourceNameShort(sc.LoadSource),
          wantGravity ? new ImmutableVector(sc.SelfWeightFactor(Cartesian.X, verticalDirection), sc.SelfWeightFactor(Cartesian.Y, verticalDirection), sc.SelfWeightFactor(Cartesian.Z, verticalDirection)) : ImmutableVector.Zero);
    }

    private IXRARIX.FEA.AnalysisCriteria CreateCriteria()
    {
      // First-order static settings use the model's nodal tolerance and vertical direction; the
      // other numeric arguments are fixed.
      return new AnalysisCriteria(StaticAnalysisMethod.FirstOrder,
                                  PerformanceOption.Auto,
                                  AnalysisPerformance.Default,
                                  mModelCriteria.NodalTolerance,
                                  0.1, 0.01, 0.5,
                                  15, mModelCriteria.VerticalDirection,
                                  31);
    }

    private List<ResultCase> CreateResults(IXRARIX.FEA.StructuralProject feaProject)
    {
      var cases = new List<ResultCase>();
      // Tags run from 1 in the order of feaProject.Results. An empty result case aborts the whole
      // analysis.
      var tag = 0;
      foreach (var result in feaProject.Results)
      {
        if (result.IsEmpty) { throw new IXRARIXException($"{result.FullName} contained no results."); }
        cases.Add(BuildStaticCase(result, ++tag));
      }
      return cases;
    }

    private ResultCase BuildStaticCase(IXRARIX.FEA.Results.Engine.ResultCase result, int tag)
    {
      FEA.Results.Engine.LinearStaticResultCase r = result as LinearStaticResultCase;
      Debugging.AssertCondition(r != null, "results should be linear and static");
      Debugging.AssertCondition(DoubleUtility.Equals(result.Scale, 1.0), "results should converge at full scale");

      // The result's owner is looked up in mFEAMap to get the combination ID. The combination is
      // then found by that ID, and is null if none matches.
      var owningCombo = mLoadManager.FactoredCombinations.FirstOrDefault(c => c.ID == mFEAMap[result.Owner.ID]);

      return new ResultCase(tag,
                            owningCombo,
                            MapWallResults(result.SpringResults, result.FullName),
                            MapResults(result.MemberResults, result.FullName),
                            MapPointSupportResults(result.SpringResults, result.FullName),
                            MapResults(result.PlateResults, result.FullName),
                            result.StaticsCheck,
                            r.SelfWeight,
                            r.SelfWeightLocation);
    }

    private ImmutableArray<PointSupportResult> MapPointSupportResults(IEnumerable<IXRARIX.FEA.Results.Engine.SpringResult> feaResults, string caseName)
    {
      return mModel.PointSupports.Select(p => PointSupportResult(p, caseName, feaResults)).Where(r => r != null).ToImmutableArray();
    }

    private PointSupportResult PointSupportResult(PointSupport p, string caseName, IEnumerable<IXRARIX.FEA.Results.Engine.SpringResult> feaResults)
    {
      // Only the first support of each merged group has map entries; every other support returns
      // null and is filtered out by the caller.
      if (mFEAMap.Values.Contains(p.ID))
      {
        var resIDs = mFEAMap.Where(map => map.Value == p.ID).Select(m => m.Key).ToHashSet();
        var myResults = feaResults.Where(r => resIDs.Contains(r.Spring.ID)).ToList();

        if (myResults.Count > 0)
        {
          // Components are told apart by a substring of the spring's ProductID. The first match is
          // used for each, and an absent component stays null.
          var fx = myResults.FirstOrDefault(sr => sr.Spring.ProductID.Contains("FzAxialName"));
          var mx = myResults.FirstOrDefault(sr => sr.Spring.ProductID.Contains("RxMomentXName"));
          var my = myResults.FirstOrDefault(sr => sr.Spring.ProductID.Contains("RyMomentYName"));

          // A result is produced when at least one of the three components exists.
          if ((fx ?? mx ?? my) is IXRARIX.FEA.Results.Engine.SpringResult springResults)
          {
            return new PointSupportResult(MakeName(p, caseName), p, fx?.Core, mx?.Core, my?.Core);
          }
        }
      }
      return default;
    }

    private ImmutableArray<LineSupportResult> MapWallResults(IEnumerable<IXRARIX.FEA.Results.Engine.SpringResult> feaSpringResults, string caseName)
    {
      return mModel.LineSupports.Select(l => LineSupportResult(l, caseName, feaSpringResults)).ToImmutableArray();
    }

    private LineSupportResult LineSupportResult(Member line, string caseName, IEnumerable<IXRARIX.FEA.Results.Engine.SpringResult> feaSpringResults)
    {
      // Takes only the FEA springs recorded for this line in CreateProject.
      var springResults = feaSpringResults.Where(r => mLineFEAMap[line.ID].Contains(r.Spring.ID)).ToList();
      Func<DOFType, double> sumResults = type => springResults.Where(r => r.Spring.Type == type).Sum(r =>
      {
        var unitVector = type == DOFType.Translation ? ImmutableVector.MinusGlobalZ : line.LocalX;
        // A shared spring may point against this line's reference direction. The sign of the dot
        // product flips its force so that all contributions add in one sense.
        var sign = Math.Sign(r.Spring.Direction.Dot(unitVector));
        return r.LocalForce * sign;
      });

      // The translation sum is negated, and the rotation sum is kept as is.
      return new LineSupportResult(MakeName(line, caseName), line, -sumResults(DOFType.Translation), sumResults(DOFType.Rotation));
    }

    private ImmutableArray<PlateResult> MapResults(IEnumerable<IXRARIX.FEA.Results.Engine.PlateResult> feaResults, string caseName)
    {
      var modelPlates = mModel.Plates.ToDictionary(p => p.ID);
      // Each FEA plate is traced back through mFEAMap to its model plate. The result is named
      // after the FEA plate's ProductID.
      return feaResults.Select(r => new PlateResult(MakeName(r.Plate.ProductID, caseName), modelPlates[mFEAMap[r.Plate.ID]], r.Core)).ToImmutableArray();
    }

    private ImmutableArray<MemberResult> MapResults(IEnumerable<IXRARIX.FEA.Results.Engine.MemberResult> feaResults, string caseName)
    {
      var feaLookup = feaResults.ToDictionary(r => r.Member.ID);
      // Orders each beam's FEA results to match the piece order stored in mBeamFEAMap. A missing
      // member result throws here.
      var groups = mBeamFEAMap.ToDictionary(m => m.Key, m => m.Value.Select(i => feaLookup[i]).ToList());
      return mModel.Beams.Select(beam => MemberResult(beam, caseName, groups)).Where(r => r != null).ToImmutableArray();
    }

    private MemberResult MemberResult(Member modelMember, string caseName, Dictionary<int, List<IXRARIX.FEA.Results.Engine.MemberResult>> groups)
    {
      if (groups.TryGetValue(modelMember.ID, out var memberResults))
      {
        // If any piece of the beam was removed from the analysis, the beam gets no result and the
        // caller drops it.
        if (!memberResults.Any(r => r.IsRemoved))
        {
          // A single piece keeps its core result. Several pieces are merged through Combine into
          // one result along the beam.
          return memberResults.Count > 1 ? Combine(MakeName(modelMember, caseName), memberResults, modelMember)
                                         : new MemberResult(MakeName(modelMember, caseName), modelMember, memberResults[0].Core);
        }
      }
      return default;
    }

    /// <summary>
    /// Creates a member result that combines the member results given within the given member
    /// </summary>
    /// <param name="resultName">The resulting name of the member</param>
    /// <param name="feaResults">Member results</param>
    /// <param name="member">Member that would contain the combined member results</param>
    /// <returns>A member result that contains all the combined member results (Usually a beam)</returns>
    private static MemberResult Combine(string resultName, IEnumerable<IXRARIX.FEA.Results.Engine.MemberResult> feaResults, Member member)
    {
      return new MemberResult(resultName, member, new CombinedMemberResult(feaResults.Select(r => r.Core), member, member.Name));
    }
    private string MakeName(IXRARIX.Data.BaseData obj, string caseName) => MakeName(obj.Name, caseName);
    /// <summary>
    /// Example: object "B1" and case "Combo1" give "B1 Result: Combo1".
    /// </summary>
    private string MakeName(string objName, string caseName) => $"{objName} Result: {caseName}";
  }
}
