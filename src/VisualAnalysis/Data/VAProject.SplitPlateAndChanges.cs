/*
 * Splits a plate into triangles around a point, carries its plate loads over to the new pieces,
 * and runs the bookkeeping that project edits pass through. SplitPlate chooses which corner pairs
 * to fan from the point. MakeTriangle builds each child with a free name and interpolation
 * weights, and TransferLoadsToChildPlate copies each load onto that child, resampling linear
 * pressures. Edits gather in a Change: a Start method invalidates the pipeline from one stage, the
 * model or load manager fills the change, and a Finish method assigns IDs, spreads modifications
 * and deletions to observers, then restarts the pipeline at that stage. mNextID is the shared
 * counter behind the IDs handed out here.
 */
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.Data.Materials;
using IXRARIX.VisualAnalysis.Data.Design;
using IXRARIX.VisualAnalysis.Data.LoadGeneration;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Pipeline;
using IXRARIX.VisualAnalysis.Data.Reporting;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using Member = IXRARIX.VisualAnalysis.Data.Structure.Member;
using Node = IXRARIX.VisualAnalysis.Data.Structure.Node;
using Plate = IXRARIX.VisualAnalysis.Data.Structure.Plate;

namespace IXRARIX.VisualAnalysis.Data
{
    public partial class VAProject : IReadOnlyVAProject, IProjectData, IProject<Change>, IProject
    {
        /// <summary>
        /// Replaces plate p with triangles that all share the given point as one corner, adding
        /// them to change. A point inside the plate gives one triangle per side: 3 for a triangle,
        /// 4 for a quad. A point on a boundary gives one fewer, because the side holding the point
        /// is left out. Each child that the model rejects is counted in failedCount and does not
        /// stop the others.
        /// </summary>
        private void SplitPlate(Plate p, IPoint3D point, Change change, ref int failedCount)
        {
            // Each guard asserts and then returns before anything is removed, so a null plate, a
            // null point or a point off the plate leaves the change untouched.
            Debugging.AssertObject(p, "Null plate");
            if (p == null) return;
            Debugging.AssertObject(point, "Null point");
            if (point == null) return;
            Debugging.AssertCondition(p.IsPointContained(point), "point off plate)");
            if (!p.IsPointContained(point)) return;

            // On a boundary, the first side whose segment holds the point is chosen. If none
            // matches, the split is abandoned before the plate is removed.
            bool onSide = p.IsPointOnBoundary(point);
            int side = -1;
            if (onSide)
            {
                for (int i = 0; i < p.ReferencedNodes.Count(); i++)
                {
                    if (p.Side(i).IsOnSegment(point))
                    {
                        side = i;
                        break;
                    }
                }
                if (side < 0) return;
            }
            // This is a deferred query on the load manager, so it is evaluated again each time
            // TransferLoadsToChildPlate enumerates it. It selects every load whose element is the
            // parent plate.
            IEnumerable<Load> plateLoads = LoadManager.Loads.Where(l => l.DataElement == p);
            // The corner nodes are read before the plate is removed from the change, because every
            // child triangle is built from them.
            var p1 = p.ReferencedNode(0);
            var p2 = p.ReferencedNode(1);
            var p3 = p.ReferencedNode(2);
            // The parent is removed before any child exists. A child that fails is only counted,
            // so a split in which every child fails leaves the parent removed with nothing in its
            // place.
            change.Remove(p);

            if (p.IsATriangle)
            {
                if (onSide)
                {
                    // Each case leaves out one corner pair: side 0 omits p1–p2, side 1 omits p2–p3
                    // and side 2 omits p3–p1. The pair holding the point would give a zero-area
                    // triangle. The last argument is the child index that goes into the child's
                    // name.
                    switch (side)
                    {
                        case 0:
                            MakeTriangle(p, point, p2, p3, change, plateLoads, 0, ref failedCount);
                            MakeTriangle(p, point, p3, p1, change, plateLoads, 1, ref failedCount);
                            break;
                        case 1:
                            MakeTriangle(p, point, p3, p1, change, plateLoads, 0, ref failedCount);
                            MakeTriangle(p, point, p1, p2, change, plateLoads, 1, ref failedCount);
                            break;
                        case 2:
                            MakeTriangle(p, point, p1, p2, change, plateLoads, 0, ref failedCount);
                            MakeTriangle(p, point, p2, p3, change, plateLoads, 1, ref failedCount);
                            break;
                        default:
                            return;
                    }
                }
                else
                {
                    MakeTriangle(p, point, p1, p2, change, plateLoads, 0, ref failedCount);
                    MakeTriangle(p, point, p2, p3, change, plateLoads, 1, ref failedCount);
                    MakeTriangle(p, point, p3, p1, change, plateLoads, 2, ref failedCount);
                }
            }
            else
            {
                // A quad follows the same pattern with a fourth corner. For example, a point on
                // side 3 keeps the pairs p1–p2, p2–p3 and p3–p4 and drops p4–p1.
                var p4 = p.ReferencedNode(3);
                if (onSide)
                {
                    switch (side)
                    {
                        case 0:
                            MakeTriangle(p, point, p2, p3, change, plateLoads, 0, ref failedCount);
                            MakeTriangle(p, point, p3, p4, change, plateLoads, 1, ref failedCount);
                            MakeTriangle(p, point, p4, p1, change, plateLoads, 2, ref failedCount);
                            break;
                        case 1:
                            MakeTriangle(p, point, p1, p2, change, plateLoads, 0, ref failedCount);
                            MakeTriangle(p, point, p3, p4, change, plateLoads, 1, ref failedCount);
                            MakeTriangle(p, point, p4, p1, change, plateLoads, 2, ref failedCount);
                            break;
                        case 2:
                            MakeTriangle(p, point, p1, p2, change, plateLoads, 0, ref failedCount);
                            MakeTriangle(p, point, p2, p3, change, plateLoads, 1, ref failedCount);
                            MakeTriangle(p, point, p4, p1, change, plateLoads, 2, ref failedCount);
                            break;
                        case 3:
                            MakeTriangle(p, point, p1, p2, change, plateLoads, 0, ref failedCount);
                            MakeTriangle(p, point, p2, p3, change, plateLoads, 1, ref failedCount);
                            MakeTriangle(p, point, p3, p4, change, plateLoads, 2, ref failedCount);
                            break;
                        default:
                            return;
                    }
                }
                else
                {
                    MakeTriangle(p, point, p1, p2, change, plateLoads, 0, ref failedCount);
                    MakeTriangle(p, point, p2, p3, change, plateLoads, 1, ref failedCount);
                    MakeTriangle(p, point, p3, p4, change, plateLoads, 2, ref failedCount);
                    MakeTriangle(p, point, p4, p1, change, plateLoads, 3, ref failedCount);
                }
            }
        }

        /// <summary>
        /// Returns the point at fraction dist of the way from pPt1 to pPt2, which is pPt1 +
        /// dist·(pPt2 − pPt1). The unit direction is multiplied back by length, so the normalising
        /// cancels out. For example, (0,0,0) to (10,0,0) with dist 0.25 gives (2.5,0,0). Coincident
        /// points leave the direction at zero and return pPt1.
        /// </summary>
        private Point3D PointLocation(IPoint3D pPt1, IPoint3D pPt2, double dist)
        {

            Debugging.AssertCondition(dist >= 0.0 && dist <= 1.0, "location distance problems");
            double length = Math.Sqrt(Math.Pow(pPt1.X - pPt2.X, 2) + Math.Pow(pPt1.Y - pPt2.Y, 2) + Math.Pow(pPt1.Z - pPt2.Z, 2));
            double lx = 0;
            double ly = 0;
            double lz = 0;

            if (DoubleUtility.NotZero(length))
            {
                lx = (pPt2.X - pPt1.X) / length;
                ly = (pPt2.Y - pPt1.Y) / length;
                lz = (pPt2.Z - pPt1.Z) / length;
            }

            return new Point3D(pPt1.X + dist * lx * length, pPt1.Y + dist * ly * length, pPt1.Z + dist * lz * length);
        }

        /// <summary>
        /// Moves each load of the parent onto the child plate named newPlate. The load is copied
        /// against the child, the old load is removed from change, and the copy is added both to
        /// the load manager under the old load's parent and to the change. If no plate has that
        /// name, nothing is transferred.
        /// </summary>
        private void TransferLoadsToChildPlate(string newPlate, IEnumerable<Load> loads, double[,] coeff, Change change)
        {
            Plate nPlate = mModel.Plates.FirstOrDefault(p => p.Name == newPlate);
            Debugging.AssertCondition(nPlate != null, "Bad new plate");
            if (nPlate == null)
                return;

            // The foreach casts each element to PlateLoad, so every load attached to the plate is
            // expected to be a plate load.
            foreach (PlateLoad oldLoad in loads)
            {
                PlateLoad newLoad = new PlateLoad(oldLoad, nPlate);
                change.Remove(oldLoad);
                switch (newLoad.LoadType)
                {
                    // A linear pressure is re-sampled at each child corner j as the sum over
                    // parent corners k of pressure[k]·coeff[k, j]. For example, with parent
                    // pressures 10, 20 and 30 and weights of 1/3 each at a child corner, that
                    // corner gets 20. A parent corner itself has weights 1, 0, 0 and keeps its own
                    // pressure.
                    case FEA.Load.PlateLoadType.Linear:
                        {
                            double[] pressure = new double[4];
                            // pressure has four slots, and only the parent's own corner count of
                            // them is filled. A triangle parent therefore sums three terms and
                            // never reads the fourth row of coeff.
                            int parentNodeCount = oldLoad.Plate.NodeCount;
                            for (int i = 0; i < parentNodeCount; i++)
                                pressure[i] = oldLoad.GetNodePressure(i);

                            for (int i = 1; i <= nPlate.NodeCount; i++)
                                if (parentNodeCount == 4)
                                    newLoad.SetNodePressure(i - 1, pressure[0] * coeff[0, i - 1]
                                                            + pressure[1] * coeff[1, i - 1]
                                                            + pressure[2] * coeff[2, i - 1]
                                                            + pressure[3] * coeff[3, i - 1]);
                                else
                                    newLoad.SetNodePressure(i - 1, pressure[0] * coeff[0, i - 1]
                                                            + pressure[1] * coeff[1, i - 1]
                                                            + pressure[2] * coeff[2, i - 1]);
                            break;
                        }
                    // The other load types are copied as they are, because their values do not
                    // depend on where the corners sit.
                    case FEA.Load.PlateLoadType.Uniform:
                    case FEA.Load.PlateLoadType.Hydrostatic:
                    case FEA.Load.PlateLoadType.LinearMesh:
                    case FEA.Load.PlateLoadType.TemperatureChange:
                    case FEA.Load.PlateLoadType.ThermalGradient:
                        break;
                    default:
                        Debugging.AssertCondition(false, "bad plate load type");
                        break;
                }
                mLoadManager.AddLoad(newLoad, oldLoad.Parent, change);
                change.Add(newLoad);
            }
        }

        /// <summary>
        /// Builds one child triangle (p1, p2, p3) of plate p, names it, adds it to the model
        /// through change, and then moves the parent's loads onto it. The coeff matrix links parent
        /// corners (rows) to child corners (columns) for TransferLoadsToChildPlate. ix is this
        /// child's index within the split.
        /// </summary>
        private void MakeTriangle(Plate p, IPoint3D p1, IPoint3D p2, IPoint3D p3, Change change, IEnumerable<Load> plateLoads, int ix, ref int failedCount)
        {
            int count = 0;
            // The ten characters are tried one after another as a separator between the parent
            // name and ix, until a name not already used by a plate is found.
            string suffix = ".-:_;*,#%+";
            string newName = "";
            string name = p.Name;
            List<IPoint3D> nodes = new List<IPoint3D>();
            nodes.Add(p1);
            nodes.Add(p2);
            nodes.Add(p3);

            // coeff is sized 4×4 so that it can hold a quad parent's four rows. Column 3 stays
            // zero because the child is always a triangle.
            double[,] coeff = new double[4, 4];

            double[] shapes;
            PlanarLocation[] locations;

            // Weights of the parent plate's nodes at a corner of the new triangle, so a linear
            // pressure can be resampled there; each of the three weights goes to the row of the
            // parent node that it belongs to (on a quad, nodes 0-1-2 or 0-2-3).
            p.SetupPlateInterpolation(p1.X, p1.Y, p1.Z, out shapes, out locations);

            for (int i = 0; i < 3; i++)
            {
                coeff[(int)locations[i], 0] = shapes[i];
            }

            p.SetupPlateInterpolation(p2.X, p2.Y, p2.Z, out shapes, out locations);
            for (int i = 0; i < 3; i++)
            {
                coeff[(int)locations[i], 1] = shapes[i];
            }

            p.SetupPlateInterpolation(p3.X, p3.Y, p3.Z, out shapes, out locations);
            for (int i = 0; i < 3; i++)
            {
                coeff[(int)locations[i], 2] = shapes[i];
                coeff[i, 3] = 0;
            }

            bool found = false;
            // Tries the name parent-name + suffix[count] + ix for count 0 to 9 and stops at the
            // first name that no plate already uses.
            do
            {
                newName = string.Format("{0}{1}{2}", name, suffix[count], ix);
                Plate phold = mModel.Plates.FirstOrDefault(plate => plate.Name == newName);
                if (phold == null)
                {
                    found = true;
                    break;
                }
                count++;
            } while (count < 10);

            // The child is copied from the parent, so it inherits the parent's other plate
            // properties. Only the name is replaced, and only when a free name was found.
            Plate pNew = new Plate(p);
            if (found)
                pNew.Name = newName;
            mModel.AddPlate(nodes, pNew.Name, pNew, change);
            // A rejected child is counted, and the error is cleared so that the remaining children
            // and the rest of the change can still go through. No loads are moved to a child that
            // was not added.
            if (change.HasError)
            {
                change.ErrorMsg = null;
                failedCount++;
                return;
            }

            TransferLoadsToChildPlate(newName, plateLoads, coeff, change);
        }

        /// <summary>
        /// Creates an empty project. The criteria come first because both the model and the load
        /// manager are built from them. Everything the load manager adds to initChange, together
        /// with the criteria, receives an ID through RegisterNewObjects. The result, report, note
        /// and pipeline helpers are created here, and the various info fields start out null.
        /// </summary>
        public VAProject(Action<Change> analysisDoneMessenger, Func<bool> selectGroup)
        {
            // IDs are pre-incremented from this counter, so the first object registered gets ID 1.
            mNextID = 0;

            mResults = new List<ResultCase>();

            Change initChange = new Change(ChangeType.Data);

            mCriteria = new VACriteria();

            mModel = new VAModel(mCriteria);
            ResetModelClone();
            initChange.Add(mCriteria);
            mLoadManager = new LoadManager(mCriteria, initChange);
            RegisterNewObjects(initChange);


            mTaskDoneMessenger = analysisDoneMessenger;
            mSelectGroup = selectGroup;
            mDesignProject = new VADesignProject();

            mAllSelectableObjectCache = null;
            mClipBoard = new List<BaseData>();


            mPipeLine = new TriplePipeline(this);
            mModelCheck = null;
            mResultChecks = null;

            mReportManager = new VAReportManager(this);

            mStickeyNotes = new NoteCollection();

            mMeshingInfo = null;
            mMemberMeshInfo = null;
            mLoadGenerationInfo = null;
            mAnalysisInfo = null;
            mCheckModelInfo = null;
            mCheckResultsInfo = null;
            mAGMembersInfo = null;
            mAGPlatesInfo = null;
            mAGConnectionInfo = null;
            mDesignInfo = null;
        }

        /// <summary>
        /// Commits a change only when it carries no error. New objects get IDs first. Modifications
        /// are then passed to observers, which can add or remove more objects. Deletions are passed
        /// on last, and then the change is cleaned and the report manager is told. A change that
        /// already has an error is left as it is.
        /// </summary>
        private void FinishChange(Change change)
        {
            if (change.ErrorMsg == null)
            {
                RegisterNewObjects(change);
                RegisterModifications(change);
                UnRegisterObjects(change);
                change.Clean();
                mReportManager.OnChange(change);
            }
        }

        /// <summary>
        /// Always gives obj a fresh ID, even if it already had one, and clears the
        /// selectable-object cache so that it is rebuilt with the new object.
        /// </summary>
        public void RegisterNewObject(BaseData obj, Change change = null)
        {
            obj.PrivateProjectSetID(++mNextID);
            mAllSelectableObjectCache = null;

            if (change != null)
                change.Add(obj);
        }

        private void RegisterNewObjects(Change change)
        {
            // Only objects still holding ID −1 are numbered. Objects already registered through
            // RegisterNewObject keep their IDs.
            foreach (BaseData obj in change.Added)
                if (obj.ID == -1)
                    obj.PrivateProjectSetID(++mNextID);

            mAllSelectableObjectCache = null;
        }

        /// <summary>
        /// Carries the deletions out to observers. Each removed object reports which observers must
        /// also be deleted, which are modified and which are broken, and these are gathered in sets
        /// so that duplicates collapse. Only one level of observers is asked.
        /// </summary>
        private void UnRegisterObjects(Change change)
        {
            HashSet<BaseData> toDelete = new HashSet<BaseData>();
            HashSet<BaseData> toModify = new HashSet<BaseData>();
            HashSet<BaseData> toBreak = new HashSet<BaseData>();
            foreach (BaseData obj in change.Removed)
            {
                toDelete.Add(obj);
                DataChangeEventArgs eventArgs = obj.NotifyDelete();
                toDelete.AddRange(eventArgs.ObserversToRemove);
                toModify.AddRange(eventArgs.ModifiedObservers);
                toBreak.AddRange(eventArgs.BrokenObservers);
            }

            // An object being deleted is taken out of the modify and break sets, so it is never
            // both deleted and modified, and it never raises a broken error.
            foreach (BaseData item in toDelete)
            {
                item.PrivateProjectDelete();
                change.Remove(item);
                toModify.Remove(item);
                toBreak.Remove(item);
            }

            foreach (BaseData item in toModify)
            {
                // A modified observer without an ID yet is treated as new: it gets an ID and is
                // added to the change rather than modified.
                if (item.ID < 0)
                {
                    item.PrivateProjectSetID(++mNextID);
                    change.Add(item);
                }
                else
                    change.Modify(item);
            }

            // The first broken observer's validation message becomes the error, unless an error is
            // already set. The generic text covers the case where IsValid returns null.
            if (toBreak.Any())
            {
                if (change.ErrorMsg == null)
                {
                    change.ErrorMsg = toBreak.First().IsValid();
                    Debugging.CheckCondition(change.ErrorMsg != null);
                    if (change.ErrorMsg == null)
                        change.ErrorMsg = "Unable to perform operation";
                }
            }

            change.ElimiateDuplicates();
            mAllSelectableObjectCache = null;

            // Deleted objects are also dropped from the clipboard, so a later paste cannot bring
            // them back.
            foreach (BaseData item in change.Removed)
                mClipBoard.Remove(item);
        }

        /// <summary>
        /// Passes each modified object on to its observers. Observers that must be rebuilt are
        /// removed, modified observers with IDs are marked modified, and those without IDs are
        /// added with new IDs. Any broken observer sets the change's error from its own validation
        /// message, replacing whatever message was there before.
        /// </summary>
        private void RegisterModifications(Change change)
        {
            List<BaseData> cloneNeeded = new List<BaseData>();
            List<BaseData> modified = new List<BaseData>();
            List<BaseData> broken = new List<BaseData>();
            foreach (BaseData obj in change.Modified)
            {
                DataChangeEventArgs eventArgs = obj.NotifyModify();
                cloneNeeded.AddRange(eventArgs.ObserversToRemove);
                modified.AddRange(eventArgs.ModifiedObservers);
                broken.AddRange(eventArgs.BrokenObservers);
            }

            change.ModifyRange(modified.Where(o => o.ID >= 0));

            foreach (BaseData obj in modified.Where(o => o.ID < 0))
            {
                obj.PrivateProjectSetID(++mNextID);
                change.Add(obj);
            }

            change.RemoveRange(cloneNeeded);
            change.ElimiateDuplicates();

            if (broken.Count > 0)
            {
                change.ErrorMsg = broken[0].IsValid();
                Debugging.CheckCondition(change.ErrorMsg != null);
                if (change.ErrorMsg == null)
                    change.ErrorMsg = "Unable to perform operation";
            }

            mAllSelectableObjectCache = null;
        }


        // Pipeline Operations
        // ============================================================================================================
        private Change StartModelChange()
        {
            // Each Start method opens a data change and invalidates the pipeline from its own
            // stage onward (mesh, loads or design). The matching Finish method restarts the
            // pipeline from that same stage.
            Change change = new Change(ChangeType.Data);
            InvalidateMesh(change);
            return change;
        }

        private Change StartLoadChange()
        {
            Change change = new Change(ChangeType.Data);
            InvalidateLoads(change);
            return change;
        }

        private Change StartDesignChange()
        {
            Change change = new Change(ChangeType.Data);
            InvalidateDesign(change);
            return change;
        }

        /// <summary>
        /// The criteria comparison decides the lowest pipeline stage that the edit touches, and
        /// only that stage and later ones are invalidated. The Nothing level invalidates nothing.
        /// </summary>
        private CriteriaChange StartCriteriaChange(VACriteria original, VACriteria template)
        {
            ResetModelClone();
            CriteriaChange change = new CriteriaChange(original, template);
            switch (change.Level)
            {
                case CriteriaChange.PipelineLevel.Model:
                    InvalidateMesh(change);
                    break;
                case CriteriaChange.PipelineLevel.Loads:
                    InvalidateLoads(change);
                    break;
                case CriteriaChange.PipelineLevel.Design:
                    InvalidateDesign(change);
                    break;
                case CriteriaChange.PipelineLevel.Nothing:
                    break;

            }
            return change;
        }

        /// <summary>
        /// Design data objects are added before FinishChange, so that they are registered within
        /// the same change. The wind is updated and the mesh is restarted only when the change is
        /// still free of errors after committing.
        /// </summary>
        private void FinishModelChange(Change change)
        {
            if (!change.HasError)
                mDesignProject.AddDesignDataObjects(mModel, mCriteria.EnableConnectionDesign, change);

            FinishChange(change);
            if (!change.HasError)
            {
                mLoadManager.UpdateWind(change);
                StartAtMesh(change);
            }
        }

        private void FinishLoadChange(Change change)
        {
            FinishChange(change);
            if (!change.HasError)
            {
                mLoadManager.UpdateWind(change);
                StartAtLoads(change);
            }
        }

        private void FinishDesignChange(Change change)
        {
            FinishChange(change);
            if (!change.HasError)
            {
                StartAtDesign(change);
            }
        }

        private Change FinishCriteriaChange(CriteriaChange change)
        {
            // The load manager sees the criteria change before it is committed, so any load edits
            // it makes are registered in the same pass.
            mLoadManager.OnCriteriaModified(change);
            FinishChange(change);

            if (!change.HasError)
            {
                switch (change.Level)
                {
                    case CriteriaChange.PipelineLevel.Nothing:
                        break;
                    case CriteriaChange.PipelineLevel.Model:
                        StartAtMesh(change);
                        break;
                    case CriteriaChange.PipelineLevel.Loads:
                        StartAtLoads(change);
                        break;
                    case CriteriaChange.PipelineLevel.Design:
                        StartAtDesign(change);
                        break;
                }
            }
            return change;

        }

        // ============================================================================================================
        // Interface Implementation
        // ============================================================================================================

        public IReadonlyModel Model
        {
            get { return mModel; }
        }

        /// <summary>
        /// These commands hand a model method and its arguments to ModelCommand, which runs them
        /// against mModel and returns the resulting Change.
        /// </summary>
        public Change AddModel(VAModel model, CancelTaskProgress progress) => this.ModelCommand(m => m.AddModel, model, progress);

        public Change ImportDxf(string filePath, IDXFImportControl control, CancelTaskProgress progress) => ModelCommand(m => m.ImportDxf, filePath, control, progress);
        
        public bool ExportDxf(string filePath, IDXFExportControl control)
        {
            return mModel.ExportDxf(filePath, control);
        }

        /// <summary>
        /// Material edits call the model directly, outside the Change pipeline. They reset the
        /// model clone first and return the model's result string.
        /// </summary>
        public string AddMaterial(Material material)
        {
            ResetModelClone();
            return mModel.AddMaterial(material);
        }

        public string RemoveMaterial(Material material)
        {
            ResetModelClone();
            return mModel.RemoveMaterial(material);
        }

        public Change ReplaceMaterial(Material remove, Material add) => ModelCommand(m => m.ReplaceMaterial, remove, add);

        public Change RenameModel(RenameData renamer) => ModelCommand(m => m.RenameModel, renamer);

        public Change MoveModel(double x, double y, double z, StructureObject.MoveMethod method, CancelTaskProgress progress)
        {
            // The extra arguments do not fit a method-group form, so a lambda binds them and
            // leaves only the change to be supplied.
            return ModelCommand(model => change => model.MoveModel(x, y, z, method, progress, change));
        }

        public Change RotateModel(IPoint3D aboutPoint, Vector3D aboutAxis, double angle, bool onlySelection, CancelTaskProgress progress)
        {
            return ModelCommand(model => change => model.RotateModel(aboutPoint, aboutAxis, angle, onlySelection, progress, change));
        }

        public Change AddNode(double x, double y, double z) => ModelCommand(m => m.AddNode, x,y,z);

        public Change AddNode(Node node) => ModelCommand(m => m.AddNode, node);

        public Change AddNodes(IEnumerable<IPoint3D> locations) => ModelCommand(m => m.AddNodes, locations);

        public Change AddNodes(IEnumerable<Tuple<IPoint3D,string>> nodes) => ModelCommand(m => m.AddNodes, nodes);

        public Change ModifyNode(Node original, Node template) => ModelCommand(m => m.ModifyNode, original, template);

        public Change ModifyNodes(ModificationSet<Node> nodes) => ModelCommand(m => m.ModifyNodes, nodes);
        
        public Change SnapNodes(double maxDistance) => ModelCommand(m => m.SnapNodes, maxDistance);

        public Change AddMember(IPoint3D p1, IPoint3D p2, bool connectCrossing) => ModelCommand(m => m.AddMember, p1, p2, connectCrossing);

        public Change AddMember(IPoint3D p1, IPoint3D p2, Member template) => ModelCommand(m => m.AddMember, p1, p2, template);

        /// <summary>
        /// The cast gives the null template a type, so that the call resolves to the overload that
        /// takes a Member template.
        /// </summary>
        public Change AddMembers(IEnumerable<IPoint3D> members) => ModelCommand(m => m.AddMembers, members, (Member)null); 

        public Change ModifyMember(Member original, Member template) => ModelCommand(m => m.ModifyMember, original, template);

        public Change ModifyMembers(ModificationSet<Member> members) => ModelCommand(m => m.ModifyMembers, members);

        public Change ModifyMembers(IEnumerable<Member> members, IXRARIX.Data.Shapes.ISection newSection) => ModelCommand(m => m.ModifyMembers, members, newSection); 
    }
}
