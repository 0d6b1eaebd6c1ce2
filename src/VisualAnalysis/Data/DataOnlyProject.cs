/*
 * Holds one structural project's data (criteria, model, load manager and design project) with no
 * mesh, results, checks or pipeline progress behind it, so every such property reports null or an
 * empty sequence. The model and load manager are built around the same criteria instance, so
 * changing the criteria through Modify affects both. Each editing method creates a Change, hands
 * it to the model or load manager that does the work, and returns the error message recorded on
 * that change. Criteria edits use a criteria-type change, while all other edits share GetChange's
 * data-type change.
 */
using IXRARIX.VisualAnalysis.Data.Design;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Core.Utility;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Data.Management;
using IXRARIX.VisualAnalysis.Data.Meshing;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data
{
    public class DataOnlyProject : IReadOnlyVAProject, IProjectData
    {

        /// <summary>
        /// The criteria must be created first because both the model and the load manager are
        /// constructed with that same instance; the load manager is also given its own data change
        /// and has naming turned off.
        /// </summary>
        public DataOnlyProject()
        {
            this.mCriteria = new VACriteria();
            this.mModel = new VAModel(this.mCriteria);
            this.mLoadManager = new LoadManager(this.mCriteria, new Change(ChangeType.Data), isNamingEnabled: false);
            this.mDesign = new VADesignProject();
        }

        public IReadonlyModel Model { get { return this.mModel; } }
        public IReadonlyLoadManager LoadManager { get { return this.mLoadManager; } }
        public IReadOnlyDesignProject Design { get { return this.mDesign; } }

        public VACriteria Criteria { get { return this.mCriteria; } }

        /// <summary>
        /// Notes are not stored here, so every enumeration is empty.
        /// </summary>
        public System.Collections.Generic.IEnumerable<StickeyNote> Notes { get { return System.Linq.Enumerable.Empty<StickeyNote>(); } }

        /// <summary>
        /// Both selection lists are computed from this project on each read rather than cached.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IXRARIX.Data.BaseData> AllSelectableObjects { get { return SelectionExtensions.GetAllSelectableObjects(this); } }
        public System.Collections.Generic.IEnumerable<IXRARIX.Data.BaseData> AllSelectableResultObjects { get { return SelectionExtensions.GetAllAllSelectableResultObjects(this); } }

        /// <summary>
        /// Mesh, member mesh results and both check summaries are never produced for this project,
        /// so callers must handle null.
        /// </summary>
        public MeshData Mesh { get { return null; } }
        public MemberMeshResult MemberMeshResults { get { return null; } }

        public ModelCheckInformation ModelCheck { get { return null; } }
        public ResultCheckInformation ResultCheck { get { return null; } }
        /// <summary>
        /// A new empty list is built on each read, so there are never any result cases.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<Results.ResultCase> Results { get { return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Empty<Results.ResultCase>()); } }

        /// <summary>
        /// No pipeline runs for this project, so progress and every task info report null.
        /// </summary>
        public Pipeline.IPipelineProgress Progress { get { return null; } }
        public IXRARIX.Core.Pipeline.TaskInfo MeshingInfo { get { return null; } }
        public IXRARIX.Core.Pipeline.TaskInfo MemberMeshInfo { get { return null; } }
        public IXRARIX.Core.Pipeline.TaskInfo LoadGenerationInfo { get { return null; } }
        public AnalysisTaskInfo AnalysisInfo { get { return null; } }
        public IXRARIX.Core.Pipeline.TaskInfo CheckModelInfo { get { return null; } }
        public IXRARIX.Core.Pipeline.TaskInfo CheckResultsInfo { get { return null; } }
        public IXRARIX.Core.Pipeline.TaskInfo AGMembersInfo { get { return null; } }
        public IXRARIX.Core.Pipeline.TaskInfo AGConnectionInfo { get { return null; } }
        public IXRARIX.Core.Pipeline.TaskInfo AGPlatesInfo { get { return null; } }
        public IXRARIX.Core.Pipeline.TaskInfo DesignInfo { get { return null; } }

        /// <summary>
        /// Export to the legacy format is never offered.
        /// </summary>
        public bool CanExportToLegacy { get { return false; } }

        // MODIFICATION

        public string Modify(VACriteria template)
        {
            // Criteria edits use their own change type rather than the data change from GetChange.
            Change change = new Change(ChangeType.Criteria);
            // IsValid returns the error text; a null message is taken to mean the template passed,
            // and only then is it applied.
            change.ErrorMsg = template.IsValid();
            if (change.ErrorMsg == null)
            {
                // The template's values are taken into the existing criteria object instead of
                // replacing it, so the model and load manager keep seeing the same instance.
                this.mCriteria.PrivateProjectAssignment(template);
                change.Modify(this.mCriteria);
            }
            return change.ErrorMsg;
        }

        /// <summary>
        /// Clears through the load manager and reports the error it left on the change.
        /// </summary>
        public string ClearServiceCases()
        {
            Change change = GetChange();
            this.mLoadManager.ClearServiceCases(change);
            return change.ErrorMsg;
        }


        public string ClearBldgCodes()
        {
            Change change = GetChange();
            this.mLoadManager.ClearBldgCodes(change);
            return change.ErrorMsg;
        }

        /// <summary>
        /// Each structure type is routed through the private generic Add with the matching model
        /// method, so they all share the same change handling.
        /// </summary>
        public string Add(Node n) { return this.Add(n, this.mModel.AddNode); }
        public string Add(Member m) { return this.Add(m, this.mModel.AddMember); }
        public string Add(Spring s) { return this.Add(s, this.mModel.AddSpring); }
        public string Add(Plate p) { return this.Add(p, this.mModel.AddPlate); }

        /// <summary>
        /// Areas take an outline plus a list of hole or embed outlines, each tagged with its embed
        /// type, and a template area, so they bypass the generic helper.
        /// </summary>
        public string Add(System.Collections.Generic.IEnumerable<IXRARIX.Core.Interfaces.IPoint3D> area, System.Collections.Generic.List<System.Tuple<System.Collections.Generic.IEnumerable<IXRARIX.Core.Interfaces.IPoint3D>, AreaEmbedType>> holesEmbeds, Area template)
        {
            Change change = GetChange();
            this.mModel.AddArea(area, holesEmbeds, template, change);
            return change.ErrorMsg;
        }

        /// <summary>
        /// Adapts the model's cable method, which also wants the cable's two end nodes, to the
        /// two-argument shape the generic helper expects.
        /// </summary>
        public string Add(Cable c) { return this.Add(c, (x, y) => 
            { this.mModel.AddCable(x.Node1, x.Node2, y, x);  } ); }
        public string Add(ServiceCase sc)
        {
            // An ID of -1 marks a service case that does not yet belong to a load manager; any
            // other ID trips the debug assertion.
            Debugging.AssertCondition(sc.ID == -1, "can't add someone else's service case");
            Change change = GetChange();
            this.mLoadManager.Add(sc, change);
            return change.ErrorMsg;

        }

        public string Add(FactoredCombination fc)
        {
            Change change = GetChange();
            this.mLoadManager.AddCustomCombination(fc, change);
            return change.ErrorMsg;
        }

        public string Add<T>(ServiceCase sc, T load) where T : Load, new()
        {
            // The load may only be attached to a service case already owned by this project's load
            // manager.
            Debugging.AssertCondition(this.mLoadManager.ServiceCases.Contains(sc), "can't add a load to someone else's service case");

            Change change = GetChange();
            this.mLoadManager.AddLoad<T>(load, sc, change);
            return change.ErrorMsg;
        }

        /// <summary>
        /// Adds a batch of loads; trouble comes back from the load manager and identifies a load
        /// that caused a problem.
        /// </summary>
        public string Add<T>(System.Collections.Generic.IEnumerable<T> loads, out T trouble) where T : Load, new()
        {
            Change change = GetChange();
            this.mLoadManager.AddLoads<T>(loads, change, out trouble);
            return change.ErrorMsg;
        }

        /// <summary>
        /// Runs the given model method with a fresh data change and returns that change's error
        /// message.
        /// </summary>
        private string Add<T>(T structureObject, System.Action<T, Change> addFunction) where T : StructureObject
        {
            Change change = GetChange();
            addFunction(structureObject, change);
            return change.ErrorMsg;
        }

        /// <summary>
        /// Every data edit gets its own new change object, so messages from one call never carry
        /// over to the next.
        /// </summary>
        private static Change GetChange()
        {
            return new Change(ChangeType.Data);
        }

        /// <summary> The model that represents the physical structure </summary>
        private readonly VAModel mModel;
        /// <summary> The load manager that represents all the load cases, combination cases, etc. </summary>
        private readonly LoadManager mLoadManager;
        /// <summary> The base object for design related operations </summary>
        private readonly VADesignProject mDesign;
        /// <summary> The criteria used for this project (Steel specificaitons, Concrete specifications) </summary>
        private readonly VACriteria mCriteria;
    }
}
