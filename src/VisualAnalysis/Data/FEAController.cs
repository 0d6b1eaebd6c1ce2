/*
 * Builds a finite-element project from the analysis input's model, load manager and criteria, runs
 * it, and maps the engine's results back onto model objects. RunAnalysis calls CreateProject,
 * which checks licensing and load coverage, then adds nodes, springs, members, cables, areas,
 * plates, soil springs and each kind of load case, in an order where later steps look up FEA
 * objects made by earlier ones. Two dictionaries filled during that build are the only link back
 * from engine objects to model objects. CreateResults uses them to turn each engine result case
 * into a model result case, and RunAnalysis reports failures inside the AnalysisResult it returns.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.Data.Shapes;
using IXRARIX.FEA;
using IXRARIX.FEA.LoadGeneration;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Load.Combined;
using IXRARIX.FEA.Model;
using IXRARIX.FEA.Results.Engine;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Meshing;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using EnvelopeResultCase = IXRARIX.VisualAnalysis.Data.Results.EnvelopeResultCase;
using LinearStaticResultCase = IXRARIX.VisualAnalysis.Data.Results.LinearStaticResultCase;
using AreaSideLoad = IXRARIX.VisualAnalysis.Data.Loads.AreaSideLoad;
using ResultCase = IXRARIX.FEA.Results.Engine.ResultCase;
using VACase = IXRARIX.VisualAnalysis.Data.Results.ResultCase;
using Node = IXRARIX.VisualAnalysis.Data.Structure.Node;
using Spring = IXRARIX.VisualAnalysis.Data.Structure.Spring;
using Member = IXRARIX.VisualAnalysis.Data.Structure.Member;
using Cable = IXRARIX.VisualAnalysis.Data.Structure.Cable;
using AreaSide = IXRARIX.VisualAnalysis.Data.Structure.AreaSide;
using ModeShapeCase = IXRARIX.VisualAnalysis.Data.Loads.ModeShapeCase;
using ModeShapeResultCase = IXRARIX.VisualAnalysis.Data.Results.ModeShapeResultCase;
using TimeHistoryResultCase = IXRARIX.VisualAnalysis.Data.Results.TimeHistoryResultCase;
using InfluenceLineResultCase = IXRARIX.VisualAnalysis.Data.Results.InfluenceLineResultCase;
using SpringResult = IXRARIX.VisualAnalysis.Data.Results.SpringResult;
using CableResult = IXRARIX.VisualAnalysis.Data.Results.CableResult;
using PlateResult = IXRARIX.VisualAnalysis.Data.Results.PlateResult;
using MemberResult = IXRARIX.VisualAnalysis.Data.Results.MemberResult;

namespace IXRARIX.VisualAnalysis.Data
{
    /// <summary>
    /// Holds one analysis input and turns it into engine objects and back. RunAnalysis clears both
    /// ID maps before each run, so one instance can run again, but it keeps no other state between
    /// runs.
    /// </summary>
    public class FEAController
    {
        /// <summary>
        /// Supplies the model, the load manager and the criteria through the three private
        /// properties below.
        /// </summary>
        private readonly AnalysisInput mInput;
        private readonly TaskProgress mProgress;
        /// <summary>
        /// Invoked between build steps and between result mappings so that a caller can stop a long
        /// run; whatever it throws goes to RunAnalysis's handlers.
        /// </summary>
        private readonly Action mCheckForCancel;
        /// <summary>
        /// Maps an FEA object ID to the model ID of the object it came from: nodes, springs,
        /// cables, plates and every load or result case. Several FEA cases can map to one model ID,
        /// such as a combination and its notional cases or each envelope and the envelope parent.
        /// Engine objects created only for meshing, such as intermediate member nodes and area soil
        /// springs, get no entry, so result mapping filters them out.
        /// </summary>
        private readonly Dictionary<int, int> mFEAMap;
        /// <summary>
        /// Maps a model member ID to the IDs of the FEA members it was split into, kept in the
        /// order MemberFEAMapper returned them. Influence line offsets and combined member results
        /// both rely on that order running from the member's start to its end.
        /// </summary>
        private readonly Dictionary<int, int[]> mMemberFeaMap;

        /// <summary>
        /// Converts the model's structure type to the engine's enum and asks the engine whether
        /// nodes can move in the given degree of freedom for that type.
        /// </summary>
        public static bool CanNodesDisplace(GlobalDOF dof, StructureType type)
        {
            IXRARIX.FEA.Model.StructureType feaType = ToEngineStructure(type);
            return StructuralModel.CanNodesDisplace(dof, feaType);
        }

        /// <summary>
        /// Same conversion as CanNodesDisplace, but asks about member support degrees of freedom.
        /// </summary>
        public static bool CanMembersDisplace(SupportDOFs dof, StructureType type)
        {
            IXRARIX.FEA.Model.StructureType feaType = ToEngineStructure(type);
            return StructuralModel.CanMembersDisplace(dof, feaType);
        }

        /// <summary>
        /// The Debugging asserts check that all three arguments are present; the maps start empty
        /// and are refilled by each RunAnalysis call.
        /// </summary>
        public FEAController(AnalysisInput input, TaskProgress progress, Action checkForCancel)
        {
            Debugging.AssertObject(input, "input sent to FEAController");
            Debugging.AssertObject(progress, "progress sent to FEAController");
            Debugging.AssertObject(checkForCancel, "checkForCancel sent to FEAController");

            mInput = input;
            mProgress = progress;
            mCheckForCancel = checkForCancel;
            mFEAMap = new Dictionary<int, int>();
            mMemberFeaMap = new Dictionary<int, int[]>();
        }

        private IReadonlyModel mModel
        {
            get { return mInput.Model; }
        }

        private IReadonlyLoadManager mLoadManager
        {
            get { return mInput.LoadManager; }
        }

        private VACriteria mModelCriteria
        {
            get { return mInput.Criteria; }
        }

        /// <summary>
        /// Runs the whole pipeline and returns either mapped results or an error, so callers check
        /// the AnalysisResult instead of catching exceptions. The project is cleaned up in the
        /// finally block on every path once it exists.
        /// </summary>
        public AnalysisResult RunAnalysis()
        {
            // Both maps are rebuilt from scratch by CreateProject; stale entries from an earlier
            // run would make Add throw on duplicate keys.
            mFEAMap.Clear();
            mMemberFeaMap.Clear();

            StructuralProject feaProject = null;
            try
            {
                // CreateProject reports expected problems, such as licensing, missing loads or
                // plate errors, as an error message rather than throwing.
                Return<StructuralProject> buildReturn = CreateProject();
                feaProject = buildReturn.Item;
                if (buildReturn.Error != null)
                    return new AnalysisResult(buildReturn.Error, null);

                feaProject.PerformTheAnalysis();

                // Warnings and analysis information come from the engine results when present;
                // CreateResults may itself throw an FEAStopException when second-order cases only
                // partly converged.
                return new AnalysisResult(CreateResults(feaProject), feaProject.Results?.Warnings, feaProject.Results?.AnalysisInformation);
            }
            catch (FEAStopException ex)
            {
                // A stiffness matrix that is not positive definite means the structure is a
                // mechanism. If the engine still produced mode shape results, those modes are
                // returned under the load manager's mechanism parent so they can be shown, with
                // the engine message as a single warning.
                if(ex.TaskError == ETTaskError.NONPOSITIVE_DEFINITE_STIFFNESS)
                {
                    List<ModeShapeResultCase> modes = feaProject.Results.OfType<IXRARIX.FEA.Results.Engine.ModeShapeResultCase>().Select(mode => new ModeShapeResultCase(GetResultSet(mode), mLoadManager.MechanismParent, mode.ModeShape, mode)).ToList();
                    if(modes.Any())
                    {
                        return new AnalysisResult(modes, ex.Message.SequenceOne(), feaProject.Results.AnalysisInformation);
                    }
                }

                // Stays -1 when the engine names no failing item, or names one with no model
                // counterpart, such as a node made only for member meshing; otherwise it points
                // the error at the model object.
                int dataID = -1;
                if (ex.ErrorItem != null && mFEAMap.ContainsKey(ex.ErrorItem.ID))
                    dataID = mFEAMap[ex.ErrorItem.ID];
                return new AnalysisResult(new PipelineError(ex.Message, ex.ErrorDetails, dataID), feaProject?.Results?.AnalysisInformation);
            }
            catch(Exception ex)
            {
                // Any other exception is wrapped with a generic message plus every nested
                // exception message from IXRARIXException.GetExceptionMessages.
                return new AnalysisResult(new PipelineError("Analysis failed unexpectedly.", IXRARIXException.GetExceptionMessages(ex), null), null);
            }
            finally
            {
                feaProject?.CleanUp();
            }
        }

        /// <summary>
        /// Builds the engine project without running it. Order matters: nodes come first because
        /// springs, cables, members and plates look nodes up by location; areas come before plates
        /// so meshed plates can find their area; plates come before soil springs and before load
        /// cases that look plates up in plateMap; load combinations come before envelopes, which
        /// sort the static cases already added.
        /// </summary>
        public Return<StructuralProject> CreateProject()
        {
            // MaxMissingLoad is compared as a fraction, so more than a quarter of area load left
            // unapplied stops the build before any engine object is made.
            if(mInput.MaxMissingLoad > 0.25)
            {
                return "A significant amount of area loads were not successfully applied to members or plates. " +
                    "See load generation warnings for more information.";
            }

            // ValidateLevel returns null when the license allows every feature this model uses,
            // otherwise a message that becomes the build error.
            string levelMsg = ValidateLevel();
            if (levelMsg != null)
                return levelMsg;

            mProgress.ReportProgress("Creating FEA Model", 0);

            string task = null;
            int count = 0, total = 0;
            // Called once per item added; it checks for cancellation, then pre-increments count,
            // so with total 10 the messages run "Adding Node 1 of 10" through "Adding Node 10 of
            // 10".
            Action check = () =>
            {
                mCheckForCancel();
                mProgress.ProgressMessage = string.Format("Creating FEA Model - Adding {0} {1} of {2}", task, ++count, total);
            };
            // Resets the counter for each new group; Math.Max keeps the total at least 1, so an
            // empty group reports "of 1".
            Action<string, int> setTask = (name, max) => { count = 0; task = name; total = Math.Max(max, 1); };

            AnalysisCriteria criteria = CreateCriteria();
            // The engine project is always created as a space frame; plane structures are
            // restrained afterwards by HandlePlaneFrame rather than by this structure type.
            StructuralProject feaProject = new StructuralProject(criteria, IXRARIX.FEA.Model.StructureType.SpaceFrame, mProgress, mCheckForCancel,
                mModelCriteria.LockZeroStiffness, OneWayAction.CompressionOnly);
            mProgress.Cycle = true;

            #region Nodes
            setTask("Node", mModel.AllNodes.Count());
            foreach (Node node in mModel.AllNodes)
            {
                check();
                IXRARIX.FEA.Model.Node feaNode = node.ToFEA();
                feaProject.theModel.Add(feaNode);
                // Each node is recorded so node results and engine error items can be traced back
                // to the model node.
                mFEAMap.Add(feaNode.ID, node.ID);
            }
            #endregion Nodes

            #region Springs
            setTask("Spring", mModel.Springs.Count());
            foreach (Spring spring in mModel.Springs)
            {
                check();
                // Springs are attached to engine nodes already added above, found by the model
                // node the spring references.
                IXRARIX.FEA.Model.Node node = feaProject.theModel.Find(spring.Node);

                // With NeglectNonLinear set, ToFEA receives that flag so the spring can be built
                // without its nonlinear behavior.
                IXRARIX.FEA.Model.Spring newSpring = spring.ToFEA(node, mModelCriteria.NeglectNonLinear);
                feaProject.theModel.Add(newSpring);
                mFEAMap.Add(newSpring.ID, spring.ID);
            }
            #endregion Springs

            #region Members
            setTask("Member", mModel.Members.Count());
            foreach (Member member in mModel.Members)
            {
                check();
                // Finds an existing engine node within the node tolerance of the point, or creates
                // and adds a new one named "fea_" plus the point text. Such new nodes are never
                // put in mFEAMap, so their results are dropped when mapping node results.
                Func<IPoint3D, IXRARIX.FEA.Model.Node> getNode = pt =>
                {
                    IXRARIX.FEA.Model.Node found = feaProject.theModel.Nodes.FirstAt(pt, criteria.NodeTolerance);
                    if (found == null)
                    {
                        found = new IXRARIX.FEA.Model.Node("fea_" + pt.ToString(), pt, false);
                        feaProject.theModel.Add(found);
                    }
                    return found;
                };
                // With no member mesh results, the mapper gets an empty position list.
                IEnumerable<double> meshPositions = Enumerable.Empty<double>();
                if (mModel.MemberMeshResults != null)
                    meshPositions = mModel.MemberMeshResults.Results(member.ID);
                IEnumerable<FEA.Model.Member> feaMembers = MemberFEAMapper.Map(member, getNode, mModelCriteria.NeglectNonLinear, mModelCriteria.BeamTopAtNodes,
                    mModelCriteria.IgnoreOffsets, mModelCriteria.OffsetsAddStiffness, mModelCriteria.VerticalDirection, meshPositions);

                // When a member is split, each segment's ProductID gets "ξ" and its index, so a
                // member split in three ends with ξ0, ξ1 and ξ2 and the segments stay
                // distinguishable in engine messages. A single segment keeps its name unchanged.
                if(feaMembers.Count() > 1)
                {
                    int index = 0;
                    foreach (FEA.Model.Member feaMember in feaMembers)
                    {
                        feaMember.ProductID += "ξ" + index;
                        ++index;
                    }
                }

                foreach (FEA.Model.Member feaMember in feaMembers)
                {
                    feaProject.theModel.Add(feaMember);
                }
                // Members go in mMemberFeaMap rather than mFEAMap because one model member can
                // become several FEA members.
                mMemberFeaMap.Add(member.ID, feaMembers.Select(m => m.ID).ToArray());
            }
            #endregion Members

            #region Cables
            // Cables are left out of the engine model entirely when nonlinear behavior is
            // neglected.
            if (!mModelCriteria.NeglectNonLinear)
            {
                setTask("Cable", mModel.Cables.Count());
                foreach (Cable cable in mModel.Cables)
                {
                    // Checked inside the loop, so the Y-vertical requirement only stops the build
                    // when at least one cable exists. The exception goes to RunAnalysis's
                    // FEAStopException handler.
                    if(mModelCriteria.VerticalDirection != Cartesian.Y)
                        throw new FEAStopException("Cable elments require Y to be the vertical axis.", ETTaskError.BAD_MODEL);

                    check();
                    IXRARIX.FEA.Model.Node node1 = feaProject.theModel.Find(cable.Node1);
                    IXRARIX.FEA.Model.Node node2 = feaProject.theModel.Find(cable.Node2);

                    IXRARIX.FEA.Model.Cable feaCable = cable.ToFEA(node1, node2);
                    feaProject.theModel.Add(feaCable);
                    mFEAMap.Add(feaCable.ID, cable.ID);
                }
            }
            #endregion Cables

            #region Areas
            setTask("Area", mModel.Areas.Count());
            foreach (Area area in mModel.Areas)
            {
                check();
                List<IXRARIX.FEA.Model.AreaSide> feaSides = new List<IXRARIX.FEA.Model.AreaSide>();
                // MaximumElementArea is passed so the mesh area is built with the user's element
                // size limit.
                MeshArea meshArea = area.ToMeshArea(mModelCriteria.MaximumElementArea);
                // The outer boundary, each hole and each embedded area all add their edges to one
                // side list, in that order.
                FillInSides(meshArea.Boundary, feaSides);
                foreach(IPolygon3D hole in meshArea.Holes)
                    FillInSides(hole, feaSides);
                foreach(ISubMeshArea embedded in meshArea.EmbeddedAreas)
                    FillInSides(embedded, feaSides);

                var mat = area.Mesh.Material;
                // Only the short name, E, Nu, Alpha and Gamma are copied to the engine material.
                IXRARIX.FEA.Model.Material feaMat = new FEA.Model.Material(mat.ShortName, 
                    mat.E, mat.Nu, mat.Alpha, mat.Gamma);
                ModelArea feaArea = new IXRARIX.FEA.Model.ModelArea(meshArea, feaSides.ToArray(), feaMat);
                feaProject.theModel.Add(feaArea);
            }
            #endregion Areas

            #region Check plates
            // Runs before any plate is added so invalid or duplicate plates stop the build with a
            // readable message instead of an engine failure.
            string plateError = ValidatePlates();
            if (plateError != null)
                return plateError;
            #endregion Check plates

            #region Plates
            setTask("Plate", mModel.AllPlates.Count());
            // Keyed by model plate ID, so CreateLoadCase can attach plate loads to engine plates
            // without going through mFEAMap.
            Dictionary<int, IXRARIX.FEA.Model.Plate> plateMap = new Dictionary<int, FEA.Model.Plate>();
            foreach (Structure.Plate plate in mModel.AllPlates)
            {
                check();
                // Triangles reference three nodes and all other plates four; each corner's engine
                // node must already exist from the node step.
                int cornerCount = plate.IsATriangle ? 3 : 4;
                IXRARIX.FEA.Model.Node[] nodes = new IXRARIX.FEA.Model.Node[cornerCount];
                for (int i = 0; i < cornerCount; i++)
                    nodes[i] = feaProject.theModel.Find(plate.ReferencedNode(i));
                IXRARIX.FEA.Model.Plate feaPlate = plate.ToFEA(nodes);

                // Meshed plates take their side information from the engine area built from the
                // same model area, which is why areas are added before plates.
                if(plate is MeshedPlate feaMeshedPlate)
                {
                    var feaArea = feaProject.theModel.FindArea(feaMeshedPlate.AreaID);
                    feaPlate.SetupAreaSideInformation(feaArea);
                }

                feaProject.theModel.Add(feaPlate);
                mFEAMap.Add(feaPlate.ID, plate.ID);

                plateMap.Add(plate.ID, feaPlate);
            }
            #endregion Plates

            #region Springs from soil springs - done after plates created so all soil springs are known
            // Runs after all plates exist because one corner node can be shared by several meshed
            // plates, and their stiffness contributions are summed onto one spring.
            setTask("Soil Springs", mModel.MeshedPlates.Count());
            foreach (var plate in mModel.MeshedPlates)
            {
                check();
                // Plates whose area is missing or has soil springs turned off add nothing.
                Area area = mModel.Areas.FirstOrDefault(a => a.ID == plate.AreaID);
                if (area == null || !area.Mesh.CreateSoilSprings)
                    continue;

                IVector3D dir = area.NormalDirection;
                // Springs act along the area normal by default; the bottom-face option reverses
                // the normal.
                if (area.Mesh.SoilSpringBottomFace)
                    dir = new Vector3D(-dir.X, -dir.Y, -dir.Z);
                // The subgrade stiffness over the plate area is split evenly among its corners.
                // For example, a 4-corner plate of area 2 with subgrade 100 gives 2 × 100 / 4 = 50
                // at each corner.
                double stiffness = plate.Area * area.Mesh.SoilSubgrade / plate.CornerCount;

                foreach (IPoint3D pt in plate.CornerPoints)
                    AddAreaSoilSpring(pt, dir, stiffness, feaProject);
            }
            #endregion Springs from soil springs - done after plates created so all soil springs are known

            #region Load Cases
            setTask("Load Combination", mLoadManager.FactoredCombinations.Count());
            // Each included, non-empty factored combination becomes one static engine case, plus
            // notional cases below when the direct analysis method applies.
            foreach (FactoredCombination combo in mLoadManager.FactoredCombinations)
            {
                if (!combo.IncludeInAnalysis || combo.IsEmpty)
                    continue;
                IXRARIX.FEA.Load.StaticLoadCase loadCase = CreateLoadCase(feaProject, combo, plateMap, mMemberFeaMap, criteria, combo.Name);
                check();
                feaProject.Add(loadCase);
                mFEAMap.Add(loadCase.ID, combo.ID);

                // For the direct analysis method, each strength combination also gets one notional
                // load case per horizontal axis, meaning the two axes other than the vertical one.
                // Each is a separate engine case named with a "; nl" suffix and mapped back to the
                // same combination ID.
                if (criteria.AnalysisType == StaticAnalysisMethod.AISCDirect && combo.CombinationType == CombinationType.Strength)
                {
                    switch (criteria.VerticalDirection)
                    {
                        case Cartesian.X:
                            {
                                StaticLoadCase notionalLC = CreateLoadCase(feaProject, combo, plateMap, mMemberFeaMap, criteria, combo.Name + "; nlY");
                                notionalLC.NotionalLoadType = FEA.Load.ETNotionalLoad.NY_NOTIONAL;
                                check();
                                feaProject.Add(notionalLC);
                                mFEAMap.Add(notionalLC.ID, combo.ID);
                            }
                            // A plane structure has no out-of-plane direction, so the Z notional
                            // case is skipped and the loop goes on to the next combination;
                            // nothing follows the switch, so no other step is skipped.
                            if (mModelCriteria.IsPlaneStructure)
                                continue;
                            {
                                StaticLoadCase notionalLC = CreateLoadCase(feaProject, combo, plateMap, mMemberFeaMap, criteria, combo.Name + "; nlZ");
                                notionalLC.NotionalLoadType = FEA.Load.ETNotionalLoad.NZ_NOTIONAL;
                                check();
                                feaProject.Add(notionalLC);
                                mFEAMap.Add(notionalLC.ID, combo.ID);
                            }
                            break;
                        case Cartesian.Y:
                            {
                                StaticLoadCase notionalLC = CreateLoadCase(feaProject, combo, plateMap, mMemberFeaMap, criteria, combo.Name + "; nlX");
                                notionalLC.NotionalLoadType = FEA.Load.ETNotionalLoad.NX_NOTIONAL;
                                check();
                                feaProject.Add(notionalLC);
                                mFEAMap.Add(notionalLC.ID, combo.ID);
                            }
                            if (mModelCriteria.IsPlaneStructure)
                                continue;
                            {
                                StaticLoadCase notionalLC = CreateLoadCase(feaProject, combo, plateMap, mMemberFeaMap, criteria, combo.Name + "; nlZ");
                                notionalLC.NotionalLoadType = FEA.Load.ETNotionalLoad.NZ_NOTIONAL;
                                check();
                                feaProject.Add(notionalLC);
                                mFEAMap.Add(notionalLC.ID, combo.ID);
                            }
                            break;
                        // With Z vertical both horizontal axes lie in the XY plane, so X and Y
                        // notional cases are added without the plane check.
                        case Cartesian.Z:
                            {
                                StaticLoadCase notionalLC = CreateLoadCase(feaProject, combo, plateMap, mMemberFeaMap, criteria, combo.Name + "; nlX");
                                notionalLC.NotionalLoadType = FEA.Load.ETNotionalLoad.NX_NOTIONAL;
                                check();
                                feaProject.Add(notionalLC);
                                mFEAMap.Add(notionalLC.ID, combo.ID);
                            }
                            {
                                StaticLoadCase notionalLC = CreateLoadCase(feaProject, combo, plateMap, mMemberFeaMap, criteria, combo.Name + "; nlY");
                                notionalLC.NotionalLoadType = FEA.Load.ETNotionalLoad.NY_NOTIONAL;
                                check();
                                feaProject.Add(notionalLC);
                                mFEAMap.Add(notionalLC.ID, combo.ID);
                            }
                            break;
                    }
                }
            }
            #endregion Load Cases

            #region Mode Shape Cases
            setTask("Mode Shape Cases", mLoadManager.ModeShapeCases.Count());
            foreach (ModeShapeCase msCase in mLoadManager.ModeShapeCases)
            {
                if (!msCase.IncludeInAnalysis)
                    continue;

                // Mode shape cases are added before response cases because each response case must
                // find its engine mode shape case.
                var modeShapeCase = new IXRARIX.FEA.Load.ModeShapeCase(msCase.Name, msCase.Modes, msCase.MassCombination,
                    msCase.MassLoadDirection, msCase.StartingFrequency);
                feaProject.Add(modeShapeCase);
                mFEAMap.Add(modeShapeCase.ID, msCase.ID);
            }
            #endregion Mode Shape Cases

            #region Response Cases
            setTask("Response Cases", mLoadManager.ResponseCases.Count());
            foreach (ResponseCase respCase in mLoadManager.ResponseCases)
            {
                if (!respCase.IncludeInAnalysis)
                    continue;
                // The response spectrum curve is passed to the engine as gravity spectra.
                respCase.Spectrum.GetCurvePoints(out double[] x, out double[] y);
                var spectra = new ResponseSpectra(ETSpectra.GRAVITY_SPECTRA, x, y);
                // Reverse lookup in mFEAMap: Single requires exactly one entry whose model ID
                // equals the referenced mode shape case's ID, and throws otherwise.
                var mscID = mFEAMap.Single(c => c.Value == respCase.ModeShapeCase.ID).Key;
                IXRARIX.FEA.Load.ModeShapeCase modeCase = feaProject.ModeShapeCases.FirstOrDefault(c => c.ID == mscID);
                // Any method other than CQC maps to the engine's original method.
                ETResponseMethod method = ETResponseMethod.ORIGINAL_METHOD;
                if (respCase.ResponseMethod == ResponseAnalysisMethod.CQC_Method)
                    method = ETResponseMethod.CQC_METHOD;
                // The scale factors are in X, Y, Z order.
                double[] scales = { respCase.XScale, respCase.YScale, respCase.ZScale };
                ResponseLoadCase responseCase = new ResponseLoadCase(respCase.Name, spectra, modeCase, scales, method, respCase.CQCPercentDamping, respCase.CreateSignedResults);
                check();
                feaProject.Add(responseCase);
                mFEAMap.Add(responseCase.ID, respCase.ID);
            }
            #endregion Response Cases

            #region Time History Cases
            setTask("Time History Cases", mLoadManager.TimeHistoryCases.Count());
            foreach (TimeHistoryCase timeCase in mLoadManager.TimeHistoryCases)
            {
                if (!timeCase.IncludeInAnalysis)
                    continue;

                // Harmonic forcing is the default; user data picks the file-driven variant that
                // matches the forcing type, and any other user data type keeps harmonic.
                var analysisType = TimeHistoryAnalysisType.DIRECT_INTEGRATION_HARMONIC;
                if (timeCase.LoadSource == TimeHistoryCase.ForcingFunctionSource.UserData)
                {
                    if(timeCase.LoadType == TimeHistoryCase.ForcingFunctionType.AppliedForces)
                        analysisType = TimeHistoryAnalysisType.DIRECT_INTEGRATION_AMPLITUDE_FILE;
                    else if(timeCase.LoadType == TimeHistoryCase.ForcingFunctionType.SupportAccelerations)
                        analysisType = TimeHistoryAnalysisType.DIRECT_INTEGRATION_ACCELERATION_FILE;
                    else if(timeCase.LoadType == TimeHistoryCase.ForcingFunctionType.SupportDisplacements)
                        analysisType = TimeHistoryAnalysisType.DIRECT_INTEGRATION_DISPlACEMENT_FILE;
                }

                var timeHistoryCase = new TimeHistoryLoadCase(timeCase.Name, feaProject.theModel, analysisType,
                    timeCase.TimeSteps, timeCase.TimeStepSize, timeCase.NewmarkBeta, timeCase.NewmarkGamma, timeCase.NewmarkDelta,
                    timeCase.HarmonicFrequency, timeCase.HarmonicAmplitude, timeCase.UserTimeData, timeCase.UserXFactorData, timeCase.UserYFactorData, timeCase.UserZFactorData, 
                    timeCase.MassCombination, timeCase.MassDirection);

                // Time history loads go in unfactored; scaling comes from the case's own factor
                // data.
                double factor = 1;
                foreach (var load in timeCase.NodeLoads)
                {
                    var newLoad = load.ToFEA(load.Name, feaProject.theModel.Find(load.Node), factor);
                    timeHistoryCase.AddNodalLoad(newLoad);
                }

                foreach (var load in timeCase.PlateLoads)
                {
                    // The engine plate is found by reverse lookup in mFEAMap, which requires
                    // exactly one entry for the model plate ID.
                    var pair = mFEAMap.Single(p => p.Value == load.Plate.ID);
                    int plateID = pair.Key;
                    var plate = feaProject.theModel.FindPlate(plateID);
                    var newLoad = load.ToFEA(load.Name, plate, factor);
                    timeHistoryCase.AddPlateLoad(newLoad);
                }

                // Area loads reach the engine only as the plate loads and member loads already
                // generated from them.
                foreach (AreaPlateLoad load in timeCase.AreaLoads.SelectMany(a => a.GeneratedPlateLoads))
                {
                    var pair = mFEAMap.Single(p => p.Value == load.PlateID);
                    int plateID = pair.Key;
                    var plate = feaProject.theModel.FindPlate(plateID);
                    var newLoad = load.ToFEA(PlateLoadName(timeCase, plate), plate, factor);
                    timeHistoryCase.AddPlateLoad(newLoad);
                }

                foreach (var load in timeCase.MemberLoads)
                {
                    // A member load is handed to MemberLoadFEAMapper along with every FEA segment
                    // of the member, in segment order, so the load can be placed along the split
                    // member.
                    int[] memberIDs = mMemberFeaMap[load.Member.ID];
                    var modelMembers = new List<IXRARIX.FEA.Model.Member>();
                    foreach (int id in memberIDs)
                    {
                        var modelMember = feaProject.theModel.FindMember(id);
                        modelMembers.Add(modelMember);
                    }

                    var newLoads = MemberLoadFEAMapper.Map(load, modelMembers, factor, timeCase.Name);
                    foreach(var newLoad in newLoads)
                        timeHistoryCase.AddMemberLoad(newLoad);
                }

                foreach (AreaMemberLoad load in timeCase.AreaLoads.SelectMany(a => a.GeneratedMemberLoads))
                {
                    var memberIDs = mMemberFeaMap[load.MemberID];
                    var modelMembers = new List<IXRARIX.FEA.Model.Member>();
                    foreach (int id in memberIDs)
                    {
                        var modelMember = feaProject.theModel.FindMember(id);
                        modelMembers.Add(modelMember);
                    }

                    var newLoads = MemberLoadFEAMapper.Map(load, modelMembers, factor, timeCase.Name);
                    foreach(var newLoad in newLoads)
                        timeHistoryCase.AddMemberLoad(newLoad);
                }

                // Side loads get no combination info because time history cases are not
                // combinations.
                foreach (var load in timeCase.AreaSideLoads)
                    AddSideLoad(load, timeHistoryCase, factor, null);
                // Self weight is switched off in time history cases by setting all three gravity
                // factors to zero.
                timeHistoryCase.GravityFactors(new double[3]);

                check();
                feaProject.Add(timeHistoryCase);
                mFEAMap.Add(timeHistoryCase.ID, timeCase.ID);
            }
            #endregion Time History Cases

            #region Moving Loads
            setTask("Moving Load Cases", mLoadManager.MovingLoadCases.Count());
            foreach (MovingLoadCase mlCase in mLoadManager.MovingLoadCases)
            {
                if (!mlCase.IncludeInAnalysis)
                    continue;

                // Each moving load case is a static engine case that carries moving loads instead
                // of ordinary loads.
                var feaLoadCase = new IXRARIX.FEA.Load.StaticLoadCase(mlCase.Name, feaProject.theModel);
                foreach (IXRARIX.VisualAnalysis.Data.Structure.Member member in mlCase.MovingLoadMembers)
                {
                    // One moving load is placed on every FEA segment of each selected member,
                    // acting in global DY and named after the segment.
                    foreach (int i in mMemberFeaMap[member.ID])
                    {
                        var feaMember = feaProject.theModel.FindMember(i);
                        var ml = new MovingLoad(feaMember.ProductID + " load", feaMember, GlobalDOF.DY, 
                            mlCase.IsReversible, new FEATruck(mlCase.Truck.Type, mlCase.Truck.LaneLoad, mlCase.Truck.AxleLoads,
                            mlCase.Truck.Name));
                        feaLoadCase.AddMovingLoad(ml);
                    }
                }

                check();
                feaProject.Add(feaLoadCase);
                mFEAMap.Add(feaLoadCase.ID, mlCase.ID);
            }
            #endregion Moving Loads

            #region Superpositions
            setTask("Superposition Load Cases", mLoadManager.ResultSuperpositionCases.Count());
            foreach (ResultSuperpositionCase suCase in mLoadManager.ResultSuperpositionCases)
            {
                if (!suCase.IncludeInAnalysis)
                    continue;

                // IsValid returns an error message, so any non-null result means the case is
                // quietly left out of the analysis.
                if (suCase.IsValid() != null)
                    continue;

                FEA.Load.SuperpositionLoadCase load = new SuperpositionLoadCase(suCase.Name, suCase.DependentCases);
                feaProject.Add(load);
                check();
                mFEAMap.Add(load.ID, suCase.ID);
            }
            #endregion Superpositions

            #region Envelopes
            if(mLoadManager.EnvelopeParent.IncludeInAnalysis)
            {
                // Every envelope case maps to the single envelope parent's ID, so
                // BuildEnvelopeCase finds that parent for any of them.
                Action<IXRARIX.FEA.Load.EnvelopeParent> addCase = (eCase) =>
                {
                    feaProject.Add(eCase);
                    mFEAMap.Add(eCase.ID, mLoadManager.EnvelopeParent.ID);
                };
                var pmmCases = new List<IXRARIX.FEA.Load.StaticLoadCase>();
                var strengthCases = new List<IXRARIX.FEA.Load.StaticLoadCase>();
                var seismicOsCases = new List<IXRARIX.FEA.Load.StaticLoadCase>();
                var deflectionCases = new List<IXRARIX.FEA.Load.StaticLoadCase>();
                // Envelopes are built only from static cases already added above, which include
                // the notional cases, since those map to their combination's ID as well.
                foreach (IXRARIX.FEA.Load.StaticLoadCase loadCase in feaProject.StaticLoadCases)
                {
                    // Moving load cases are skipped here because their IDs map to moving load
                    // cases, not combinations, and the Single lookup below would find no match.
                    if (loadCase.HaveMovingLoads)
                        continue;

                    int dataID = mFEAMap[loadCase.ID];
                    FactoredCombination combo = mLoadManager.FactoredCombinations.Single(c => c.ID == dataID);
                    // NoDesign combinations join no envelope; allowable combinations go to the ASD
                    // envelope, strength to LRFD or to the overstrength envelope when seismic
                    // overstrength applies, deflection types to serviceability, and the mixed type
                    // to both ASD and serviceability.
                    switch (combo.CombinationType)
                    {
                        case CombinationType.NoDesign:
                            continue;
                        case CombinationType.Strength:
                            if (combo.IsSeismicOS) seismicOsCases.Add(loadCase);
                            else strengthCases.Add(loadCase);
                            continue;
                        case CombinationType.Allowable:
                            pmmCases.Add(loadCase);
                            continue;
                        case CombinationType.Deflections:
                            deflectionCases.Add(loadCase);
                            continue;
                        case CombinationType.AllowableAndDeflections:
                            pmmCases.Add(loadCase);
                            deflectionCases.Add(loadCase);
                            continue;
                    }
                }

                // The envelope over all load cases is added whenever envelopes are included, with
                // a null case list; the named envelopes below are added only when they have at
                // least one case.
                addCase(new IXRARIX.FEA.Load.EnvelopeParent("All Load Cases", null));
                if (pmmCases.Any())
                    addCase(new IXRARIX.FEA.Load.EnvelopeParent("ASD Envelope", pmmCases));
                if (strengthCases.Any() && seismicOsCases.Any())
                {
                    addCase(new IXRARIX.FEA.Load.EnvelopeParent("LRFD Envelope", strengthCases));
                    addCase(new IXRARIX.FEA.Load.EnvelopeParent("LRFD Overstrength Envelope", seismicOsCases));
                }
                else if (strengthCases.Any())
                {
                    addCase(new IXRARIX.FEA.Load.EnvelopeParent("LRFD Envelope", strengthCases));
                }
                else if (seismicOsCases.Any())
                {
                    addCase(new IXRARIX.FEA.Load.EnvelopeParent("LRFD Overstrength Envelope", seismicOsCases));
                }
                if (deflectionCases.Any())
                    addCase(new IXRARIX.FEA.Load.EnvelopeParent("Serviceability Envelope", deflectionCases));
            }
            #endregion Envelopes

            // Plane checks run on the finished engine model so that loads from every case type can
            // be inspected together.
            if (mModelCriteria.IsPlaneStructure)
                HandlePlaneFrame(feaProject);

            // Scissor nodes are validated last, after all members, plates and supports are in
            // place.
            string error = feaProject.theModel.ValidateScissorNodes();
            if (error != null)
                return error;
            return feaProject;
        }

        /// <summary>
        /// Rejects anything with an out-of-plane component by throwing an FEAStopException whose
        /// message lists the offending items, then restrains every node against DZ, RX and RY so
        /// the space frame engine model behaves as a frame in the XY plane.
        /// </summary>
        private void HandlePlaneFrame(StructuralProject feaProject)
        {
            #region Check plane
            // Node Z coordinates and the vector components below are compared with
            // DoubleUtility.IsZero rather than exact equality.
            CheckForNonPlaneItem(feaProject.theModel.Nodes, n => IsZero(n.Z), "Plane frames require all nodes to have Z = 0.");
            CheckForNonPlaneItem(feaProject.theModel.Members, member => {
                IXRARIX.FEA.Model.MemberTransform xForm = member.Transform;
                IVector3D globalZ = Vector3D.GlobalZ;
                // A member passes when either local axis y or z is parallel to global Z, which
                // keeps its bending in or normal to the XY plane.
                return xForm.LocalZ.IsParallel(globalZ) || xForm.LocalY.IsParallel(globalZ);
            }, "Plane frames require members to have local y or z parallel to the global Z axis.");
            CheckForNonPlaneItem(feaProject.theModel.Springs, spring =>
            {
                IVector3D dir = spring.Direction;
                // Translational springs must have no Z component; rotational springs must have
                // only a Z component, since rotation about Z is the in-plane rotation.
                if(spring.Type == DOFType.Translation)
                    return IsZero(dir.Z);
                else
                    return IsZero(dir.Y) && IsZero(dir.X);
            }, "Plane frames require springs supports to be in the XY plane.");
            var cases = feaProject.StaticLoadCases.Concat(feaProject.TimeHistoryLoadCases);
            // Self weight is checked per case through the Z gravity factor; cases get no names in
            // the message because getName returns null for each.
            CheckForNonPlaneItem(cases, c => IsZero(c.GravityFactor(Cartesian.Z)), "Plane frames require self weight to be in XY plane.", c => null);
            // Runs the plane check over one kind of load from every static and time history case,
            // naming each failing load by its owner and, when known, its combination case.
            void checkAllLoads<TLoad>(Func<IXRARIX.FEA.Load.StaticLoadCase, IEnumerable<TLoad>> getLoads, Func<TLoad, bool> loadInPlane) where TLoad:IXRARIX.FEA.Load.Load
            {
                CheckForNonPlaneItem(cases.SelectMany(getLoads), loadInPlane, "Plane frames require loads to be in the XY plane.", load =>
                {
                    string loadName = TryGetLoadName(load);
                    if (loadName == null)
                        return null;
                    string ret = "load on " + loadName;
                    string name = load.CaseInfo?.Name;
                    if (name != null)
                        ret += " in load case " + name;
                    return ret;
                });
            }
            // Node and plate loads name their engine object; member loads are traced back through
            // mMemberFeaMap to the model member's name, because the engine segment name carries a
            // ξ suffix. A null result leaves the load out of the listed names.
            string TryGetLoadName(IXRARIX.FEA.Load.Load load)
            {
                if (load is NodalLoad nodal)
                    return nodal.Node.ProductID;
                if (load is IXRARIX.FEA.Load.PlateLoad plate)
                    return plate.Plate.ProductID;
                if (load is IXRARIX.FEA.Load.MemberLoad member)
                {
                    var parentID = mMemberFeaMap.FirstOrDefault(pair => pair.Value.Contains(member.Member.ID));
                    var modelMember = mModel.Members.FirstOrDefault(x => x.ID == parentID.Key);
                    if(modelMember != null)
                        return modelMember.Name;
                }
                return null;
            }
            // Nodal and notional loads pass unless they act in DZ, RX or RY.
            checkAllLoads(c => c.NodalLoads.Concat(c.NotionalLoads), load => !IsOutOfPlane(load.Direction));
            // Only temperature change plate loads pass here; any other plate load type fails the
            // plane check.
            checkAllLoads(c => c.PlateLoads, load => load.LoadType == IXRARIX.FEA.Load.PlateLoadType.TemperatureChange);
            checkAllLoads(c => c.MemberLoads, load =>
            {
                FEA.Model.Member member = load.Member;
                // The load direction is resolved through MemberLoadLocation so that loads given in
                // member local axes are tested in global terms: moments must be about Z only,
                // forces must have no Z component.
                IVector3D direction = new FEA.Load.Combined.MemberLoadLocation(member.ID, member.Length, member.Transform,
                    load.StartOffset, load.EndOffset, load.Direction, load.IsLocal).Direction;
                if (DegreesOfFreedom.IsRotation(load.Direction))
                    return IsZero(direction.X) && IsZero(direction.Y);
                else
                    return IsZero(direction.Z);
            });
            #endregion Check plane

            // Fix up node supports so plane is D2
            foreach(var node in feaProject.theModel.Nodes)
            {
                node.AddSupport(SupportDOFs.DZ | SupportDOFs.RX | SupportDOFs.RY);
            }
        }

        /// <summary>
        /// Uses each engine object's ProductID as its name in the error message.
        /// </summary>
        private static void CheckForNonPlaneItem<T>(IEnumerable<T> items, Func<T, bool> inPlane, string msg) where T : IXRARIX.FEA.FEAData
        {
            CheckForNonPlaneItem(items, inPlane, msg, i => i.ProductID);
        }

        /// <summary>
        /// Throws only when at least one item fails. Null names are dropped and duplicates merged,
        /// and the "Check:" list is appended only if some name is left, so a failure can produce a
        /// message with no list.
        /// </summary>
        private static void CheckForNonPlaneItem<T>(IEnumerable<T> items, Func<T, bool> inPlane, string msg, Func<T, string> getName)
        {
            List<T> outOfPlane = items.Where(i => !inPlane(i)).ToList();
            if (outOfPlane.Any())
            {
                List<string> names = outOfPlane.Select(getName).Where(n => n != null).Distinct().ToList();
                if (names.Any())
                    msg = msg + "\nCheck: " + string.Join(", ", names);
                throw PlaneError(msg);
            }
        }

        /// <summary>
        /// The three degrees of freedom that leave the XY plane: Z translation and rotation about X
        /// or Y.
        /// </summary>
        private static bool IsOutOfPlane(GlobalDOF dof)
        {
            return dof == GlobalDOF.DZ || dof == GlobalDOF.RX || dof == GlobalDOF.RY;
        }

        /// <summary>
        /// BAD_MODEL stop exceptions are reported by RunAnalysis as a pipeline error, not as an
        /// unexpected failure.
        /// </summary>
        private static Exception PlaneError(string msg)
        {
            return new FEAStopException(msg, ETTaskError.BAD_MODEL);
        }

        private static bool IsZero(double x)
        {
            return DoubleUtility.IsZero(x);
        }

        /// <summary>
        /// Returns null when all plates are usable, otherwise the first kind of problem found: the
        /// per-plate IsValid messages, one per line, or one message about two plates in the same
        /// place.
        /// </summary>
        private string ValidatePlates()
        {
            string[] skews = mModel.AllPlates.Select(p => 
            {
                var ret = p.IsValid();
                if(ret == null)
                    return ret;
                return "Plate " + p.Name + " is invalid: " + ret + ".";
            }).Where(e => e != null).ToArray();
            if (skews.Any())
                return string.Join(Environment.NewLine, skews);

            // Plates are sorted by minimum X and compared through IterateSerial with the nodal
            // tolerance, so only plates that reach close together along X are paired. Each pair is
            // tested both ways and the first message found is returned.
            return mModel.Plates.SortByMinimum(Cartesian.X).IterateSerial(Cartesian.X, mModelCriteria.NodalTolerance, 
                (a, b) => ValidationMsg(a, b) ?? ValidationMsg(b, a)).FirstOrDefault(e => e != null);
        }

        /// <summary>
        /// Plate i duplicates plate j when every node i references is also referenced by j; for
        /// example, nodes {1,2,3} against {1,2,3,4} count as a duplicate. Each comparison first
        /// checks for cancellation, since the pair count can be large.
        /// </summary>
        string ValidationMsg(Structure.Plate i, Structure.Plate j)
        {
            mCheckForCancel.Invoke();
            if (i.ReferencedNodes.Except(j.ReferencedNodes).Any())
                return null;
            return "Plate locations must be unique (" + i.Name + ").";
        }

        /// <summary>
        /// Builds one engine static case from a combination: each service case with a non-zero
        /// factor adds its node, plate, area-generated, member and side loads scaled by that factor
        /// and tagged with the case's combination info, and self weight becomes a factored gravity
        /// vector.
        /// </summary>
        private static IXRARIX.FEA.Load.StaticLoadCase CreateLoadCase(IXRARIX.FEA.StructuralProject feaProject, FactoredCombination combo, Dictionary<int, IXRARIX.FEA.Model.Plate> plateMap,
            Dictionary<int, int[]> memberFeaMap, IXRARIX.FEA.AnalysisCriteria criteria, string name)
        {
            double[] gravityFactors = new double[3];
            // An empty name falls back to the combination's name; notional cases always pass a
            // suffixed name.
            if (name == "")
                name = combo.Name;

            var feaLoadCase = new IXRARIX.FEA.Load.StaticLoadCase(name, feaProject.theModel);
            foreach (var pair in combo.CasesAndFactors)
            {
                double factor = pair.Value;
                // Service cases with a zero factor add neither loads nor combination info.
                if (factor.IsZero())
                    continue;

                ServiceCase loadCase = pair.Key;
                CombinationCase info = GetCombinationInfo(factor, loadCase, criteria.VerticalDirection);
                feaLoadCase.AddComboInfo(info);

                foreach (var load in loadCase.NodeLoads)
                {
                    var newLoad = load.ToFEA(load.Name, feaProject.theModel.Find(load.Node), factor);
                    newLoad.CaseInfo = info;
                    feaLoadCase.AddNodalLoad(newLoad);
                }

                foreach (var load in loadCase.PlateLoads)
                {
                    // Plate loads look up engine plates by model plate ID in plateMap, which
                    // CreateProject fills before any load case is made.
                    var plate = plateMap[load.Plate.ID];
                    var newLoad = load.ToFEA(load.Name, plate, factor);
                    newLoad.CaseInfo = info;
                    feaLoadCase.AddPlateLoad(newLoad);
                }

                foreach (var load in loadCase.AreaLoads.SelectMany(a => a.GeneratedPlateLoads))
                {
                    var plate = plateMap[load.PlateID];
                    var newLoad = load.ToFEA(PlateLoadName(loadCase, plate), plate, factor);
                    newLoad.CaseInfo = info;
                    feaLoadCase.AddPlateLoad(newLoad);
                }

                foreach (var load in loadCase.MemberLoads)
                {
                    int[] memberIDs = memberFeaMap[load.Member.ID];
                    var modelMembers = new List<IXRARIX.FEA.Model.Member>();
                    foreach (int id in memberIDs)
                    {
                        var modelMember = feaProject.theModel.FindMember(id);
                        modelMembers.Add(modelMember);
                    }

                    var newLoads = MemberLoadFEAMapper.Map(load, modelMembers, factor, loadCase.Name);
                    foreach(var newLoad in newLoads)
                    {
                        newLoad.CaseInfo = info;
                        feaLoadCase.AddMemberLoad(newLoad);
                    }
                }

                foreach (var load in loadCase.AreaLoads.SelectMany(a => a.GeneratedMemberLoads))
                {
                    int[] memberIDs = memberFeaMap[load.MemberID];
                    var modelMembers = new List<IXRARIX.FEA.Model.Member>();
                    foreach (int id in memberIDs)
                    {
                        var modelMember = feaProject.theModel.FindMember(id);
                        modelMembers.Add(modelMember);
                    }

                    var newLoads = MemberLoadFEAMapper.Map(load, modelMembers, factor, loadCase.Name);
                    foreach(var aload in newLoads)
                    {
                        aload.CaseInfo = info;
                        feaLoadCase.AddMemberLoad(aload);
                    }
                }

                foreach (var load in loadCase.AreaSideLoads)
                    AddSideLoad(load, feaLoadCase, factor, info);

                // Gravity factors add up over service cases. For example, factors 1.2 and 1.6 on
                // cases with self-weight factors (0, -1, 0) and (0, 0, 0) give (0, -1.2, 0).
                for (int i = 0; i < 3; i++)
                    gravityFactors[i] += factor * loadCase.SelfWeightFactor((Cartesian)i, criteria.VerticalDirection);
            }
            feaLoadCase.GravityFactors(gravityFactors);
            return feaLoadCase;
        }

        /// <summary>
        /// Settlement and rotation side loads share one flag; the parent area's normal is passed
        /// only when MatchOneOrDefault returns an area, otherwise null.
        /// </summary>
        private static void AddSideLoad(AreaSideLoad load, IXRARIX.FEA.Load.StaticLoadCase loadCase, double factor, CombinationCase info)
        {
            Area parent = load.Side.Areas.MatchOneOrDefault();

            loadCase.AddSideLoad(load.Magnitude * factor, load.Direction, 
                load.IsSettlement || load.IsRotation, parent?.NormalDirection, load.SideName, load.Side, info);
        }

        /// <summary>
        /// Names generated plate loads like "PL-Dead-P12" for case "Dead" and plate "P12", so each
        /// load shows which case and plate it belongs to.
        /// </summary>
        private static string PlateLoadName(Loads.LoadCase lc, IXRARIX.FEA.Model.Plate plate)
        {
            return "PL-" + lc.Name + "-" + plate.ProductID;
        }

        /// <summary>
        /// Adds a compression-only translational spring at the engine node at pt, or adds the
        /// stiffness to an existing translational spring whose node and direction match within
        /// 0.001. Two plates sharing a corner, each giving 50, leave one spring of 100. Points
        /// without an engine node are skipped.
        /// </summary>
        private void AddAreaSoilSpring(IPoint3D pt, IVector3D dir, double stiffness, IXRARIX.FEA.StructuralProject feaProject)
        {
            var node = feaProject.theModel.Find(pt);
            if (node == null)
                return;

            var existingSpring = feaProject.theModel.Springs.FirstOrDefault(sp => sp.Type == DOFType.Translation &&
                sp.Node.IsClose(pt, 0.001) && sp.Direction.IsSameDirection(dir, 0.001));
            if (existingSpring != null)
            {
                existingSpring.UpdateStiffness(existingSpring.Stiffness + stiffness);
                return;
            }

            // These springs are not added to mFEAMap, so their results are dropped during result
            // mapping.
            var spring = FEA.Model.Spring.Build("ArSoilSp@" + pt.ToString(), node, dir, DOFType.Translation, OneWayAction.CompressionOnly, stiffness);
            feaProject.theModel.Add(spring);
        }

        /// <summary>
        /// Records the case name, factor, short load source name and the case's self-weight factor
        /// on each axis for the given vertical direction.
        /// </summary>
        private static CombinationCase GetCombinationInfo(double factor, ServiceCase sc, Cartesian verticalDirection)
        {
            return new CombinationCase(sc.Name, factor, IXRARIX.Data.Load.LoadUtilities.LoadSourceNameShort(sc.LoadSource),
                new ImmutableVector(sc.SelfWeightFactor(Cartesian.X, verticalDirection), sc.SelfWeightFactor(Cartesian.Y, verticalDirection), sc.SelfWeightFactor(Cartesian.Z, verticalDirection)));
        }

        /// <summary>
        /// Turns a closed polygon into sides by pairing each corner with the next and the last with
        /// the first: corners A, B, C, D give AB, BC, CD and DA. Each edge whose ends match model
        /// vertices and a model area side takes that side's geometry, support DOFs and ID; any
        /// other edge is unsupported and gets ID -2.
        /// </summary>
        private void FillInSides(IPolygon3D boundary, List<IXRARIX.FEA.Model.AreaSide> feaSides)
        {
            var corners = boundary.CornerPoints;
            var nextCorners = corners.Skip(1).Concat(corners.Take(1));
            var lines = corners.Zip(nextCorners, (x, y) => new Line3D(x, y)).ToList();
            foreach (var line in lines)
            {
                IXRARIX.FEA.Model.AreaSide side;
                var vert0 = mModel.Vertices.FirstOrDefault(v => v.IsSameLocation(line.StartPoint));
                var vert1 = mModel.Vertices.FirstOrDefault(v => v.IsSameLocation(line.EndPoint));
                var ourSide = mModel.FindAreaSide(vert0, vert1);
                if (ourSide != null)
                {
                    side = new IXRARIX.FEA.Model.AreaSide(new Line3D(ourSide), ourSide.Support.DOFs, ourSide.ID);
                }
                else
                {
                    side = new IXRARIX.FEA.Model.AreaSide(line, SupportDOFs.None, -2);
                }

                feaSides.Add(side);
            }
        }

        /// <summary>
        /// Enum values are matched by name; an unknown value trips a debug assertion and falls back
        /// to SpaceFrame.
        /// </summary>
        static IXRARIX.FEA.Model.StructureType ToEngineStructure(StructureType modelType)
        {
            IXRARIX.FEA.Model.StructureType structure = IXRARIX.FEA.Model.StructureType.SpaceFrame;
            switch (modelType)
            {
                case StructureType.PlaneTruss:
                    structure = IXRARIX.FEA.Model.StructureType.PlaneTruss;
                    break;
                case StructureType.PlaneFrame:
                    structure = IXRARIX.FEA.Model.StructureType.PlaneFrame;
                    break;
                case StructureType.SpaceTruss:
                    structure = IXRARIX.FEA.Model.StructureType.SpaceTruss;
                    break;
                case StructureType.SpaceFrame:
                    structure = IXRARIX.FEA.Model.StructureType.SpaceFrame;
                    break;
                default:
                    Debugging.AssertCondition(false, "Add a new StructureType");
                    break;
            }
            return structure;
        }

        /// <summary>
        /// Copies the model criteria fields one by one into the engine's criteria.
        /// </summary>
        private AnalysisCriteria CreateCriteria()
        {
            AnalysisCriteria criteria = new AnalysisCriteria(mModelCriteria.StaticAnalysisMethod, mModelCriteria.Performance, mModelCriteria.CustomPerformance, mModelCriteria.NodalTolerance, mModelCriteria.ForceTolerance, mModelCriteria.DisplacementTolerance,
                mModelCriteria.AbsoluteForceTolerance, mModelCriteria.NonlinearIterationLimit, mModelCriteria.VerticalDirection, mModelCriteria.LoadSteppingPoints);
            return criteria;
        }

        /// <summary>
        /// Lists advanced features, ones a simple design level forbids, and education-level counts
        /// with limits, such as 15000 nodes or 40 load combinations, then lets the licensing code
        /// decide. A null result means every feature is allowed.
        /// </summary>
        private string ValidateLevel()
        {
            Feature[] features = new Feature[]
            {
                new AdvancedFeature("rigid links", HaveRigidLinks), new AdvancedFeature("scissor-joints", HaveScissors), 
                new AdvancedFeature("custom blobs", HaveBlobs), new AdvancedFeature("cables", HaveCables),
                new AdvancedFeature("semi-rigid member connections", HaveSemiRigidEnds), 
                new AdvancedFeature("time history cases", HaveTimeHistory), new AdvancedFeature("moving load cases", HaveMovingLoads),
                new AdvancedFeature("enveloped results", HaveEnvelopResults), new AdvancedFeature("result superposition cases", HaveResultSuperposition),
                new SimpleDesignProhibits("space frame", !HavePlaneFrame), new SimpleDesignProhibits("plates", HavePlates), 
                new SimpleDesignProhibits("areas", HaveAreas), new SimpleDesignProhibits("springs", HaveSprings), 
                new SimpleDesignProhibits("mode shape cases", HaveModeShapes), new SimpleDesignProhibits("response cases", HaveResponseCases),
                new EducationFeature("node", mModel.AllNodes.Count(), 15000), new EducationFeature("member", mModel.Members.Count(), 2000),
                new EducationFeature("plate", mModel.AllPlates.Count(), 15000), new EducationFeature("load combination", mLoadManager.FactoredCombinations.Count(), 40),
                new EducationFeature("area loads on members", mLoadManager.Loads.Any(l => l is AreaLoad a && !a.LoadPlates))
            };
            return LicenseeInformation.ValidateFeatures("Analysis", features.Enumerate());
        }

        /// <summary>
        /// The properties below report which features the model uses; for cases, only those
        /// included in the analysis count.
        /// </summary>
        bool HavePlaneFrame
        {
            // Passed negated to ValidateLevel, so anything other than a plane frame counts as a
            // space frame.
            get { return mModelCriteria.StructureType == StructureType.PlaneFrame; }
        }

        bool HavePlates
        {
            get { return mModel.AllPlates.Any(); }
        }

        bool HaveAreas
        {
            get { return mModel.Areas.Any(); }
        }

        bool HaveRigidLinks
        {
            get { return mModel.Members.Any(m => m.Section.Source == ShapeSource.RigidLink); }
        }

        bool HaveScissors
        {
            get { return mModel.Nodes.Any(n => n.IsScissor); }
        }

        bool HaveBlobs
        {
            // Legacy custom blob sections do not count as using the feature.
            get { return mModel.UsedMemberSections.Any(s => s.Source == ShapeSource.CustomBlob && !s.FromLegacy); }
        }

        bool HaveCables
        {
            get { return mModel.Cables.Any(); }
        }

        bool HaveSemiRigidEnds
        {
            get { return mModel.Members.Any(m => m.SemiRigidEnds.Any); }
        }

        bool HaveSprings
        {
            get { return mModel.Springs.Any(); }
        }

        bool HaveModeShapes
        {
            get { return mLoadManager.ModeShapeCases.Any(c => c.IncludeInAnalysis); }
        }

        bool HaveResponseCases
        {
            get { return mLoadManager.ResponseCases.Any(c => c.IncludeInAnalysis); }
        }

        bool HaveTimeHistory
        {
            get { return mLoadManager.TimeHistoryCases.Any(c => c.IncludeInAnalysis); }
        }

        bool HaveMovingLoads
        {
            get { return mLoadManager.MovingLoadCases.Any(c => c.IncludeInAnalysis); }
        }

        bool HaveEnvelopResults
        {
            get { return mLoadManager.CalculateEnvelopes; }
        }

        bool HaveResultSuperposition
        {
            get { return mLoadManager.ResultSuperpositionCases.Any(c => c.IncludeInAnalysis); }
        }

        /// <summary>
        /// Fully converged results are mapped directly. Partly converged second-order results are
        /// mapped only if the criteria allow it, with a warning that reduced loads were used;
        /// otherwise a CONVERGENCE_FAILED stop exception is thrown, which RunAnalysis catches.
        /// </summary>
        List<VACase> CreateResults(StructuralProject feaProject)
        {
            if(!feaProject.Results.HavePartiallyConverged)
                return CreateResults(feaProject, feaProject.Results);

            if(mModelCriteria.ReportPartiallyConverged)
            {
                feaProject.Results.AddWarning("Second order result cases required reduced loads to converged." + 
                    "  Only use these cases to investigate the instability.");
                return CreateResults(feaProject, feaProject.Results);
            }

            throw new FEAStopException("Second order analysis results were unable to converge. " + 
                "To report any potential partially converged (i.e. reduced loads) results, " +
                "change the Advanced Analysis settings in the Project Manager.", ETTaskError.CONVERGENCE_FAILED);
        }

        /// <summary>
        /// Maps each engine result case in order, advancing progress by one step out of the case
        /// count and checking for cancellation each time. An empty result case stops the whole
        /// mapping with an exception.
        /// </summary>
        List<VACase> CreateResults(StructuralProject feaProject, IEnumerable<ResultCase> _feaResultCases)
        {
            var retval = new List<VACase>();
            // Shared by all influence line cases in this run, so cases on the same member reuse
            // one parent instead of each making their own.
            var parentsToBuild = new List<InfluenceLineParent>();

            mProgress.ProgressFraction = 0;
            ResultCase[] feaResultCases = _feaResultCases.ToArray();
            foreach (var result in feaResultCases)
            {
                mProgress.ProgressMessage = "Mapping FEA Results: " + result.FullName;
                mProgress.IncrementProgress(feaResultCases.Length);
                mCheckForCancel();
                if (result.IsEmpty)
                    throw new IXRARIXException(string.Format("{0} contained no results.", result.FullName));

                retval.Add(BuildResultCase(result, feaProject.theModel, parentsToBuild));
            }
            return retval;
        }

        /// <summary>
        /// Picks the builder for the engine case type; an unhandled type throws.
        /// </summary>
        VACase BuildResultCase(IXRARIX.FEA.Results.Engine.ResultCase result, IXRARIX.FEA.Model.StructuralModel model, List<InfluenceLineParent> movingLoadParents)
        {
            switch (result.ResultsType)
            {
                case ResultCaseType.Static:
                    return BuildStaticCase(result, model);
                case ResultCaseType.InfluenceLine:
                    return BuildInfluenceCase(result, model.Members, movingLoadParents);
                case ResultCaseType.DynamicResponse:
                    return BuildResponseCase(result);
                case ResultCaseType.ModeShape:
                    return BuildModeCase(result);
                case ResultCaseType.TimeStep:
                    return BuildTimeHistoryCase(result);
                case ResultCaseType.Envelope:
                    return BuildEnvelopeCase(result);
                default:
                    throw new IXRARIXException("Add a new ResultCaseType");
            }
        }

        /// <summary>
        /// The combination is found by the case's model ID, so notional cases resolve to their base
        /// combination. Nonlinear cases become direct analysis cases, carrying their notional type,
        /// or general nonlinear cases, and both carry the engine's load scale.
        /// </summary>
        VACase BuildStaticCase(IXRARIX.FEA.Results.Engine.ResultCase result, IXRARIX.FEA.Model.StructuralModel model)
        {
            FactoredCombination comb = mLoadManager.FactoredCombinations.FirstOrDefault(c => c.ID == GetCaseID(result));
            if (result.IsNonlinear)
            {
                var nonlinear = result as IXRARIX.FEA.Results.Engine.NonlinearStaticResultCase;
                if (nonlinear.IsAISCDirect)
                    return new DAMResultCase(GetResultSet(result), result.StaticsCheck, result.SelfWeight, result.SelfWeightLocation, comb, GetLoads(result, model), nonlinear.Scale, GetNotion(result), result.HasNonlinearElements);
                else
                    return new NonLinearStaticResultCase(GetResultSet(result), result.StaticsCheck, result.SelfWeight, result.SelfWeightLocation, comb, GetLoads(result, model), result.HasNonlinearElements, result.IncludesGeometricK, nonlinear.Scale);
            }
            return new LinearStaticResultCase(GetResultSet(result), result.StaticsCheck, result.SelfWeight, result.SelfWeightLocation, comb, GetLoads(result, model));
        }

        /// <summary>
        /// Rebuilds the applied loads of a static case in model terms for display. It returns null
        /// for other case owners, and also when any conversion step throws, so a display problem
        /// never fails the analysis.
        /// </summary>
        FactoredLoads.Builder GetLoads(ResultCase result, IXRARIX.FEA.Model.StructuralModel model)
        {
            if (!(result.Owner is IXRARIX.FEA.Load.StaticLoadCase lc))
                return null;

            try
            {
                // Node and plate maps are keyed by engine ID; member loads use mMemberFeaMap
                // instead because of member splitting.
                var nodes = Map(model.Nodes, mModel.AllNodes);
                var nLoads = VACombineLoads.Convert(lc.NodalLoads.Concat(lc.NotionalLoads), nodes);

                var plates = Map(model.Plates, mModel.AllPlates);
                var pLoads = VACombineLoads.Convert(lc.PlateLoads, plates);

                var mLoads = VACombineLoads.Convert(lc.MemberLoads, mModel.Members, model.Members, mMemberFeaMap);

                return new FactoredLoads.Builder(lc.ProductID, mModel, nLoads, pLoads, mLoads);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Joins engine objects to model objects through mFEAMap, giving a dictionary from engine
        /// ID to model object. Engine objects with no map entry, or whose model ID matches no data
        /// object, are left out.
        /// </summary>
        private IReadOnlyDictionary<int, TData> Map<TData, TFEA>(IEnumerable<TFEA> fea, IEnumerable<TData> data)
            where TData : BaseData
            where TFEA : IXRARIX.FEA.FEAData
        {
            bool contains(TFEA r) => mFEAMap.ContainsKey(r.ID);
            int key(TFEA r) => mFEAMap[r.ID];
            var map = fea.Where(contains).Join(data, key, n => n.ID, (r,node) => new { ID = r.ID, node })
                .ToDictionary(pair => pair.ID, pair => pair.node);
            return map;
        }

        /// <summary>
        /// Cases not owned by a static load case are treated as not notional.
        /// </summary>
        static ETNotionalLoad GetNotion(ResultCase result)
        {
            if (!(result.Owner is IXRARIX.FEA.Load.StaticLoadCase lc))
                return ETNotionalLoad.NOT_NOTIONAL;

            return lc.NotionalLoadType;
        }

        /// <summary>
        /// Influence lines are computed on engine segments but reported on model members, so the
        /// segment and its offset are converted to the model member and its distance from the
        /// member start.
        /// </summary>
        VACase BuildInfluenceCase(ResultCase result, IEnumerable<IXRARIX.FEA.Model.Member> allFeaMembers, List<InfluenceLineParent> movingLoadParents)
        {
            Member member;
            double offset;
            InfluenceMemberAndOffset(result, mMemberFeaMap, mModel.Members, allFeaMembers, mModelCriteria.NodalTolerance, out member, out offset);

            var parent = InfluenceLineParent.GetOrAddParent(member, mLoadManager.MovingLoadCases, movingLoadParents);
            return new InfluenceLineResultCase(GetResultSet(result), member, offset, parent);
        }

        static void InfluenceMemberAndOffset(ResultCase result, Dictionary<int, int[]> memberMap, IEnumerable<Member> allModelMembers, IEnumerable<IXRARIX.FEA.Model.Member> allFeaMembers,
            double nodeTolerance, out Member modelMember, out double modelOffset)
        {
            IXRARIX.FEA.Results.Engine.InfluenceLineResultCase infCase = result as IXRARIX.FEA.Results.Engine.InfluenceLineResultCase;
            Debugging.AssertObject(infCase, "wrong type of fea result case sent to InfluenceMemberAndOffset");
            IXRARIX.FEA.Model.Member feaMember = infCase.Member;
            double feaOffset = infCase.Offset;

            // Single requires the engine segment to belong to exactly one model member's segment
            // list.
            KeyValuePair<int, int[]> pair = memberMap.Single(p => p.Value.Contains(feaMember.ID));

            modelMember = allModelMembers.FirstOrDefault(s => s.ID == pair.Key);
            var chain = pair.Value.Select(id => allFeaMembers.Single(m => m.ID == id));
            // Checks that the segments start at the member start, end at the member end and join
            // end to end, so that summing their lengths gives a true distance along the member.
            string err = CheckChain(modelMember, chain, nodeTolerance);
            if (err != null)
                throw new IXRARIXException(err);

            // Offsets add up along the chain. For segments of length 3, 4 and 5 with the influence
            // point 2 along the third, the offset is 3 + 4 + 2 = 9.
            var preceeding = chain.TakeWhile(m => m != feaMember);
            modelOffset = preceeding.Sum(m => m.Length) + feaOffset;

            return;
        }

        /// <summary>
        /// The model response case is found by the engine case's mapped model ID.
        /// </summary>
        VACase BuildResponseCase(ResultCase result)
        {
            var responseResult = result as IXRARIX.FEA.Results.Engine.ResponseResultCase;
            ResponseCase resultParent = mLoadManager.ResponseCases.FirstOrDefault(c => c.ID == GetCaseID(result));
            return new ResponseSpectrumResultCase(GetResultSet(result), resultParent, result.BaseShear, responseResult.ResponseFactors);
        }

        VACase BuildModeCase(ResultCase result)
        {
            var mode = result as IXRARIX.FEA.Results.Engine.ModeShapeResultCase;
            ModeShapeCase msData = mLoadManager.ModeShapeCases.FirstOrDefault(c => c.ID == GetCaseID(result));
            return new ModeShapeResultCase(GetResultSet(result), msData, mode.ModeShape, mode);
        }

        VACase BuildTimeHistoryCase(ResultCase result)
        {
            var timeStep = result as IXRARIX.FEA.Results.Engine.TimeHistoryResultCase;
            TimeHistoryCase dataParent = mLoadManager.TimeHistoryCases.FirstOrDefault(c => c.ID == GetCaseID(result));
            return new TimeHistoryResultCase(GetResultSet(result), dataParent, timeStep.Time, result.HasNonlinearElements);
        }

        /// <summary>
        /// Single requires exactly one possible envelope parent with the mapped ID.
        /// </summary>
        VACase BuildEnvelopeCase(ResultCase result)
        {
            IResultParent parent = mLoadManager.PossibleEnvelopeParents.Single(c => c.ID == GetCaseID(result));
            return new EnvelopeResultCase(GetResultSet(result), result.FullName, parent, result.HasNonlinearElements, result.IncludesGeometricK);
        }

        /// <summary>
        /// Influence line cases return -2 because they are not looked up through a case owner in
        /// mFEAMap; every other case's owner must have a map entry or the lookup throws.
        /// </summary>
        int GetCaseID(IXRARIX.FEA.Results.Engine.ResultCase result)
        {
            if (result.ResultsType == ResultCaseType.InfluenceLine)
                return -2;
            return mFEAMap[result.Owner.ID];
        }

        /// <summary>
        /// Node results are turned into a list because they are used twice: in the result set and
        /// again to read side point displacements.
        /// </summary>
        VACase.ResultSet GetResultSet(IXRARIX.FEA.Results.Engine.ResultCase result)
        {
            var nodeResults = MapResults(result, result.FullName).ToList();

            return new VACase.ResultSet(nodeResults, MapResults(result.SpringResults, result.FullName), 
                MapResults(result.MemberResults, result.FullName), MapResults(result.CableResults, result.FullName), 
                MapResults(result.PlateResults, result.FullName), MakeSideResults(result.AreaResults, nodeResults, result.FullName));
        }

        /// <summary>
        /// Only engine nodes with a model counterpart are kept, so meshing nodes are dropped.
        /// Dynamic data is attached only for time history cases and is null otherwise.
        /// </summary>
        IEnumerable<NodeResult> MapResults(IXRARIX.FEA.Results.Engine.ResultCase result, string caseName)
        {
            return result.NodalResults.Where(r => mFEAMap.ContainsKey(r.Node.ID)).Join(mModel.AllNodes, r => mFEAMap[r.Node.ID], n => n.ID, 
                (r, n) => new NodeResult(MakeName(n, caseName), n, r.Core, Dynamic(r.Node, result)));
        }

        IXRARIX.Core.Engineering.Results.ImmutableDynamicNodeResult Dynamic(IXRARIX.FEA.Model.Node node, IXRARIX.FEA.Results.Engine.ResultCase resultCase)
        {
            return (resultCase as IXRARIX.FEA.Results.Engine.TimeHistoryResultCase)?.DynamicResult(node)?.DynamicCore;
        }

        IEnumerable<SpringResult> MapResults(IEnumerable<IXRARIX.FEA.Results.Engine.SpringResult> feaResults, string caseName)
        {
            // Springs the engine removed are dropped, as are springs with no model counterpart,
            // such as area soil springs.
            return feaResults.Where(r => !r.IsRemoved && mFEAMap.ContainsKey(r.Spring.ID)).Join(mModel.Springs, r => mFEAMap[r.Spring.ID], s => s.ID,
                (r, s) => new SpringResult(MakeName(s, caseName), r.Core, s));
        }

        IEnumerable<CableResult> MapResults(IEnumerable<IXRARIX.FEA.Results.Engine.CableResult> feaResults, string caseName)
        {
            // Each cable result's cable must have an mFEAMap entry; there is no filtering here.
            return feaResults.Join(mModel.Cables, r => mFEAMap[r.Cable.ID], c => c.ID,
                (r, c) => new CableResult(MakeName(c, caseName), c, r.Core));
        }

        IEnumerable<PlateResult> MapResults(IEnumerable<IXRARIX.FEA.Results.Engine.PlateResult> feaResults, string caseName)
        {
            // Plate results look up their model plate through mFEAMap and this dictionary; the
            // result name uses the engine plate's ProductID.
            var modelPlates = mModel.AllPlates.ToDictionary(p => p.ID);
            return feaResults.Select(r =>
                new PlateResult(MakeName(r.Plate.ProductID, caseName), modelPlates[mFEAMap[r.Plate.ID]], r.Core));
        }

        IEnumerable<MemberResult> MapResults(IEnumerable<IXRARIX.FEA.Results.Engine.MemberResult> feaResults, string caseName)
        {
            // feaLookup requires one result per engine member; each model member's list then
            // follows its segment order from mMemberFeaMap.
            var feaLookup = feaResults.ToDictionary(r => r.Member.ID);
            var feaSections = mMemberFeaMap.ToDictionary(m => m.Key, m => m.Value.Select(i => feaLookup[i]).ToList());
            var retval = new List<MemberResult>();
            foreach (Member member in mModel.Members)
            {
                List<IXRARIX.FEA.Results.Engine.MemberResult> feaMembers;
                if (feaSections.TryGetValue(member.ID, out feaMembers))
                {
                    // If the engine removed any segment, the whole member gets no result in this
                    // case.
                    if(feaMembers.Any(r => r.IsRemoved))
                        continue;

                    // Split members have their segment results joined into one combined result for
                    // the whole member; a single segment is wrapped directly.
                    MemberResult result = feaMembers.Count > 1 ? Combine(MakeName(member, caseName), feaMembers, member) :
                        new MemberResult(MakeName(member, caseName), member, feaMembers[0].Core);
                    retval.Add(result);
                }
            }
            return retval;
        }

        private static MemberResult Combine(string resultName, IEnumerable<IXRARIX.FEA.Results.Engine.MemberResult> feaResults, Member member)
        {
            return new MemberResult(resultName, member,
                new IXRARIX.Core.Engineering.Results.CombinedMemberResult(feaResults.Select(r => r.Core), member, member.Name));
        }

        /// <summary>
        /// Returns null when the chain is usable, otherwise the first failed check: the first
        /// line's start must match the combined line's start, the last line's end its end, and the
        /// lines must form an open chain.
        /// </summary>
        private static string CheckChain(ILine3D combinedLine, IEnumerable<ILine3D> resultLines, double nodeTolerance)
        {
            if (!resultLines.First().StartPoint.IsSameLocation(combinedLine.StartPoint))
                return "Final Result start point does not match result start point";
            if (!resultLines.Last().EndPoint.IsSameLocation(combinedLine.EndPoint))
                return "Final Result end point does not match result end point";

            if (!resultLines.IsOpenChain())
                return "Lines must follow chain";

            return null;
        }

        /// <summary>
        /// For each engine area result, every model side belonging to that area is matched to one
        /// side of the engine area by identical segment. Sides that find no match, or have fewer
        /// than two result points, are skipped.
        /// </summary>
        IEnumerable<AreaSideResult> MakeSideResults(IEnumerable<IXRARIX.FEA.Results.Engine.AreaResult> feaResults, IEnumerable<NodeResult> nodeResults, string caseName)
        {
            var retval = new List<AreaSideResult>();
            foreach (IXRARIX.FEA.Results.Engine.AreaResult feaResult in feaResults)
            {
                if (feaResult != null)
                {
                    var modelArea = mModel.Areas.Single(a => a.ID == feaResult.Area.ID);
                    foreach (AreaSide modelSide in mModel.AreaSides.Where(s => s.Areas.Contains(modelArea)))
                    {
                        int index = GetSideIndex(modelSide, feaResult);
                        Debugging.CheckCondition(index > -1);
                        if (index > -1)
                        {
                            var sideResult = MakeSideResult(modelSide.Name, feaResult, nodeResults, index);
                            if (sideResult != null)
                            {
                                var result = new AreaSideResult(MakeName(modelSide, caseName), modelSide, modelArea, sideResult);
                                retval.Add(result);
                            }
                        }
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns the index of the first engine area side whose segment is identical to the model
        /// side, or -1 when none is.
        /// </summary>
        static int GetSideIndex(AreaSide modelSide, IXRARIX.FEA.Results.Engine.AreaResult areaResult)
        {
            var sideCore = Enumerable.Range(0, areaResult.Area.AreaSides()).Select(i => new { Index = i, Side = areaResult.Area.AreaSide(i) }).FirstOrDefault(s => s.Side.IsIdenticalSegment(modelSide));
            if (sideCore == null)
                return -1;
            return sideCore.Index;
        }

        /// <summary>
        /// Builds per-point unit forces for one side plus its resultants and averages. Each point's
        /// displacement is read from the node result with the matching name; a missing node gives
        /// the origin and zero displacement, and a node with no result gives zero displacement.
        /// </summary>
        static IXRARIX.Core.Engineering.Results.ImmutableSideResult MakeSideResult(string sideName, IXRARIX.FEA.Results.Engine.AreaResult areaResult, IEnumerable<NodeResult> nodeResults, int sideIndex)
        {
            int pointCount = areaResult.AreaSideInternalPointCount(sideIndex);
            Debugging.CheckCondition(pointCount > 1);
            if (pointCount < 2)
                return null;

            var retval = new IXRARIX.Core.Engineering.Results.AllValuesImmutableSideResult.Builder(sideName);
            for (int i = 0; i < pointCount; i++)
            {                
                var n = areaResult.AreaSidePointNode(sideIndex, i);
                var pt = new ImmutablePoint3D((IPoint3D)n ?? Point3D.Origin);
                var vec = ImmutableVector.Zero;
                if (n != null)
                {
                    NodeResult found = nodeResults.FirstOrDefault(r => r.NodeName == n.ProductID);
                    if(found != null)
                        vec = new ImmutableVector(IXRARIX.Core.Engineering.Results.NodeResultExtensions.DX(found), IXRARIX.Core.Engineering.Results.NodeResultExtensions.DY(found), IXRARIX.Core.Engineering.Results.NodeResultExtensions.DZ(found));
                }
                retval.Locations.Add(new IXRARIX.Core.Engineering.Results.SideResultLocation(pt, vec, 
                    areaResult.AreaSideUnitForce(IXRARIX.FEA.Results.Engine.ETAreaForce.AREA_INPLANE_SHEAR, sideIndex, i), 
                    areaResult.AreaSideUnitForce(IXRARIX.FEA.Results.Engine.ETAreaForce.AREA_INPLANE_AXIAL, sideIndex, i), 
                    areaResult.AreaSideUnitForce(IXRARIX.FEA.Results.Engine.ETAreaForce.AREA_FLEXURAL_SHEAR, sideIndex, i), 
                    areaResult.AreaSideUnitForce(IXRARIX.FEA.Results.Engine.ETAreaForce.AREA_FLEXURAL_MOMENT, sideIndex, i)));
            }
            // Overturning moment is stored only as a resultant; the four force kinds get both a
            // resultant and an average.
            retval.OverturningMoment = areaResult.AreaSideResultant(IXRARIX.FEA.Results.Engine.ETAreaForce.AREA_OVERTURNING_MOMENT, sideIndex);
            retval.Resultants[IXRARIX.Core.Engineering.Results.SideUnitResult.InplaneShear] = areaResult.AreaSideResultant(IXRARIX.FEA.Results.Engine.ETAreaForce.AREA_INPLANE_SHEAR, sideIndex);
            retval.Resultants[IXRARIX.Core.Engineering.Results.SideUnitResult.Axial] = areaResult.AreaSideResultant(IXRARIX.FEA.Results.Engine.ETAreaForce.AREA_INPLANE_AXIAL, sideIndex);
            retval.Resultants[IXRARIX.Core.Engineering.Results.SideUnitResult.FlexuralShear] = areaResult.AreaSideResultant(IXRARIX.FEA.Results.Engine.ETAreaForce.AREA_FLEXURAL_SHEAR, sideIndex);
            retval.Resultants[IXRARIX.Core.Engineering.Results.SideUnitResult.FlexuralMoment] = areaResult.AreaSideResultant(IXRARIX.FEA.Results.Engine.ETAreaForce.AREA_FLEXURAL_MOMENT, sideIndex);

            retval.Averages[IXRARIX.Core.Engineering.Results.SideUnitResult.InplaneShear] = areaResult.AreaSideAverageSideUnitForce(IXRARIX.FEA.Results.Engine.ETAreaForce.AREA_INPLANE_SHEAR, sideIndex);
            retval.Averages[IXRARIX.Core.Engineering.Results.SideUnitResult.Axial] = areaResult.AreaSideAverageSideUnitForce(IXRARIX.FEA.Results.Engine.ETAreaForce.AREA_INPLANE_AXIAL, sideIndex);
            retval.Averages[IXRARIX.Core.Engineering.Results.SideUnitResult.FlexuralShear] = areaResult.AreaSideAverageSideUnitForce(IXRARIX.FEA.Results.Engine.ETAreaForce.AREA_FLEXURAL_SHEAR, sideIndex);
            retval.Averages[IXRARIX.Core.Engineering.Results.SideUnitResult.FlexuralMoment] = areaResult.AreaSideAverageSideUnitForce(IXRARIX.FEA.Results.Engine.ETAreaForce.AREA_FLEXURAL_MOMENT, sideIndex);
            return retval.ToImmutable();
        }

        string MakeName(BaseData obj, string caseName)
        {
            return MakeName(obj.Name, caseName);
        }

        /// <summary>
        /// Produces names like "N1 Result: 1.2D+1.6L" from an object name and a case name.
        /// </summary>
        string MakeName(string objName, string caseName)
        {
            return objName + " Result: " + caseName;
        }
    }
}
