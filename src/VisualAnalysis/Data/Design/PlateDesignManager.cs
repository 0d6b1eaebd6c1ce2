/*
 * Keeps the design layer over a structural model. DesignPlate wraps a Plate and relays its name,
 * material, selection and change notices. PlateDesignManager holds the list of these wrappers and
 * the design meshes that group them. Most edits take a Change and record every touched mesh and
 * plate in it, and several finish by clearing auto-grouping on all meshes. The binary Write stores
 * only plates that are not MeshedPlate, so DeepClone rebuilds the meshed ones by ID from the
 * target project. Meshes sit in a collection whose Validate reports any two meshes that share a
 * plate.
 */
namespace IXRARIX.VisualAnalysis.Data.Design
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    using IXRARIX.Core.Interfaces;
    using IXRARIX.Core.Utility;
    using IXRARIX.Data;
    using IXRARIX.Data.Management;
    using IXRARIX.VisualAnalysis.Data.Structure;
    using IXRARIX.Design.Plates.Concrete;
    using IXRARIX.Design.Plates.Results;
    using IXRARIX.VisualAnalysis.Data.Meshing;

    public class PlateDesignManager
    {
        public PlateDesignManager()
        {
            mDesignMeshes = new DesignMeshCollection();
            mDesignPlates = new DataCollection<DesignPlate>();
        }

        /// <summary>
        /// Copies the manager by writing it to memory and reading it back against the given
        /// project, so the clone refers to that project's objects. Write skips MeshedPlate
        /// wrappers, so each one is recreated here from the project's MeshedPlate with the same ID.
        /// It keeps the original wrapper's ID and goes back into the clone's mesh that has the
        /// matching mesh ID.
        /// </summary>
        public PlateDesignManager DeepClone(IReadReference project)
        {
            PlateDesignManager answer = null;

            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(stream);
                this.Write(bw);

                // Rewinds so the reader starts at the version number that Write put first.
                stream.Seek(0, SeekOrigin.Begin);
                BinaryReader br = new BinaryReader(stream);
                answer = new PlateDesignManager();
                answer.Read(br, project);

                foreach (DesignPlate plate in from p in mDesignPlates where p.Plate is MeshedPlate select p)
                {
                    DesignPlate test = new DesignPlate(project.FindObjectByID<MeshedPlate>(plate.Plate.ID));
                    test.PrivateProjectSetID(plate.ID);
                    answer.mDesignPlates.Add(test);

                    DesignMesh myMesh = this.FindMesh(plate);
                    if (myMesh != null)
                    {
                        DesignMesh aMesh = answer.DesignMeshes.FirstOrDefault(m => m.ID == myMesh.ID);
                        if (aMesh != null)
                        {
                            // The mesh's ID check is switched off only around this add and then
                            // switched back on; the wrapper added here already carries the ID
                            // copied from the original.
                            aMesh.PrivateProjectSuppressIDCheck(true);
                            aMesh.Add(test);
                            aMesh.PrivateProjectSuppressIDCheck(false);
                        }
                    }
                }
            }

            return answer;
        }

        /// <summary>
        /// Layout is the version number, the count of non-meshed design plates, each of those
        /// plates, the mesh collection, and then the version number again. MeshedPlate wrappers are
        /// left out, and DeepClone recreates them.
        /// </summary>
        internal void Write(BinaryWriter stream)
        {
            //Write a version number
            stream.Write(20170201);

            //Write Design Plates
            List<DesignPlate> plates = (from p in mDesignPlates where !(p.Plate is MeshedPlate) select p).ToList();
            stream.Write(plates.Count);
            foreach (DesignPlate plate in plates)
            {
                plate.Write(stream);
            }

            //Write Design Meshes
            mDesignMeshes.Write(stream);

            //Write a second copy of version number
            stream.Write(20170201);
        }

        /// <summary>
        /// Reads back what Write produced. Each plate read is also registered with project through
        /// SetObject before any mesh is read.
        /// </summary>
        internal void Read(BinaryReader stream, IReadReference project)
        {
            int version = ReadFile.CheckVersion(stream, "MeshManager", 20170201);

            //Read the design plates
            mDesignPlates.Clear();
            int nObjects = stream.ReadInt32();
            for (int objIndex = 0; objIndex < nObjects; ++objIndex)
            {
                DesignPlate designPlate = new DesignPlate();
                designPlate.Read(stream, project);
                mDesignPlates.Add(designPlate);
                project.SetObject(designPlate);
            }

            // Streams older than the current version store the meshes as a count followed by each
            // mesh. Newer streams hand the whole block to the collection's own Read.
            if (version < 20170201)
            {
                mDesignMeshes.Clear();
                //Read the design meshes, ticking off the design plate assignments
                nObjects = stream.ReadInt32();
                for (int objIndex = 0; objIndex < nObjects; ++objIndex)
                {
                    DesignMesh designMesh = new DesignMesh();
                    designMesh.Read(stream, project);
                    mDesignMeshes.Add(designMesh);
                }
            }
            else
            {
                //Read the design meshes, ticking off the design plate assignments
                mDesignMeshes.Read(stream, project);
            }

            ReadFile.DoubleCheckVersion(stream, version);
        }

        /// <summary>
        /// Builds a mesh from every DesignMesh element anywhere under xData and appends it to the
        /// existing collection, which is not cleared first. A mesh with no AreaParent and no plates
        /// is dropped, and a warning is raised on project for each one dropped.
        /// </summary>
        internal void Read(XElement xData, IReadReference project)
        {
            xData.Descendants("DesignMesh")
                    .Select(e =>
                    {
                        DesignMesh m = new DesignMesh();
                        m.Read(e, project);
                        if (!m.AreaParent.HasValue && !m.Any())
                        {
                            project.SetWarning("Empty legacy design meshes were removed.");
                            return null;
                        }

                        return m;
                    })
                    .Where(dm => dm != null).ToList().ForEach(mDesignMeshes.Add);
        }

        /// <summary>
        /// Wraps each plate in allPlates that has no DesignPlate yet, so plates already wrapped are
        /// skipped and a repeated call adds no duplicates. A MeshedPlate also goes into the mesh
        /// whose AreaParent equals its AreaID. For example, a meshed plate with AreaID 7 joins the
        /// mesh with AreaParent 7, and that mesh is recorded as modified. With no match, the plate
        /// stays ungrouped.
        /// </summary>
        public void AddDesignPlates(IEnumerable<Plate> allPlates, Change change)
        {
            foreach (Plate plate in allPlates.Except(from dp in mDesignPlates select dp.Plate))
            {
                DesignPlate newPlate = new DesignPlate(plate);
                newPlate.ChangeEvent += this.OnDesignPlateChanged;
                mDesignPlates.Add(newPlate);
                change.Add(newPlate);

                MeshedPlate meshed = plate as MeshedPlate;
                if (null != meshed)
                {
                    DesignMesh dm = mDesignMeshes.FirstOrDefault(m => m.AreaParent == meshed.AreaID);

                    if (dm != null)
                    {
                        DataUtilities.ModifyData(dm, m => m.Add(newPlate));
                        change.Modify(dm);
                    }
                }
            }
        }

        /// <summary>
        /// Detaches this handler once the plate reports NeedsDelete; every other state is ignored.
        /// </summary>
        private void OnDesignPlateChanged(object sender, DataChangeEventArgs e)
        {
            DesignPlate myPlate = sender as DesignPlate;
            if (myPlate != null && e.State == DataState.NeedsDelete)
            {
                myPlate.ChangeEvent -= this.OnDesignPlateChanged;
            }
        }

        /// <summary>
        /// Applies the modifications. If that raised no error, it checks every plate of each mesh
        /// in toModify.Originals against that mesh's parameters. The first failing plate ends the
        /// method with its message left in change.ErrorMsg, and the plates after it are not
        /// recorded as modified.
        /// </summary>
        public void ModifyDesignMeshes(ModificationSet<DesignMesh> toModify, Change change)
        {
            mDesignMeshes.Modify(toModify, change);
            if (!change.HasError)
            {
                foreach (DesignMesh mesh in toModify.Originals)
                {
                    foreach (DesignPlate plate in mesh)
                    {
                        change.ErrorMsg = DesignController.ValidWithPlate(mesh.Parameters, plate);
                        if (change.ErrorMsg != null)
                        {
                            return;
                        }

                        change.Modify(plate);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the selected plates from the meshes that hold them, and ignores selected plates
        /// that are in no mesh. If any affected mesh contains a MeshedPlate, even an unselected
        /// one, nothing changes and an error is set. Example: selecting P1 and P2 of DM1 and P3 of
        /// DM2 gives two groups, so DM1 loses P1 and P2 and DM2 loses P3.
        /// </summary>
        public void UnGroupSelected(Change change)
        {
            var candidates = (from p in mDesignPlates where p.IsSelected select p);
            if (!candidates.Any())
            {
                return;
            }

            var sets = from g in (from p in candidates group p by this.FindMesh(p)) where g.Key != null select g;
            if ((from s in sets from p in s.Key where p.Plate is MeshedPlate select p).Any())
            {
                change.ErrorMsg = "Auto-generated plates cannot be removed from a Design Mesh. Try deleting the Design Mesh rather than removing the plates.";
                return;
            }

            foreach (var set in sets)
            {
                DataUtilities.ModifyData(set.Key, g => g.RemoveRange(set), change);
                change.ModifyRange(set);
            }
            // Scans the whole collection, so any empty mesh, including one this call did not
            // touch, is recorded for removal.
            change.RemoveRange(from g in mDesignMeshes where !g.Any() select g);

            this.SwitchToManualGroups(change);
        }

        /// <summary>
        /// True when at least one design plate belongs to no mesh; false when there are no design
        /// plates.
        /// </summary>
        public bool HaveUngroupedPlates
        {
            get
            {
                return mDesignPlates.Any(m => FindMesh(m) == null);
            }
        }

        public void AddMesh(DesignMesh mesh)
        {
            Debugging.AssertObject(mesh, "mesh sent to MeshManager.AddMesh");
            mDesignMeshes.Add(mesh);
        }

        /// <summary>
        /// Creates a mesh with a fresh parameter builder and the given area ID, and fills it with
        /// the plates. It then adds the mesh through the collection so the add is recorded in
        /// change.
        /// </summary>
        public void AddMesh(string name, IEnumerable<DesignPlate> plates, int? areaID, Change change)
        {
            DesignMesh aDesignMesh = new DesignMesh(name, new ConcreteSlabParameterBuilder(), areaID, false);
            foreach (DesignPlate p in plates)
            {
                aDesignMesh.Add(p);
                change.Modify(p);
            }

            mDesignMeshes.Add(aDesignMesh, change);

            this.SwitchToManualGroups(change);
        }

        /// <summary>
        /// Adds the plates to a copy of mesh rather than to mesh itself, then passes the original
        /// and the copy to the collection's Modify. Afterwards the copy is emptied so it no longer
        /// holds the plates.
        /// </summary>
        public void AddToMesh(DesignMesh mesh, IEnumerable<DesignPlate> toAdd, Change change)
        {
            DesignMesh newMesh = new DesignMesh(mesh);
            foreach (DesignPlate plate in toAdd)
            {
                newMesh.Add(plate);
                change.Modify(plate);
            }

            mDesignMeshes.Modify(mesh, newMesh, change);
            newMesh.Clear();

            this.SwitchToManualGroups(change);
        }

        public void RemoveMesh(DesignMesh mesh)
        {
            mDesignMeshes.Remove(mesh);
        }

        /// <summary>
        /// Records only the meshes that were actually present and removed; for each, it records the
        /// mesh's removal and every plate it held.
        /// </summary>
        internal void DeleteMeshes(IEnumerable<DesignMesh> meshes, Change change)
        {
            foreach (DesignMesh mesh in meshes)
            {
                if (mDesignMeshes.Remove(mesh))
                {
                    change.Remove(mesh);
                    change.ModifyRange(mesh);
                }
            }

            this.SwitchToManualGroups(change);
        }

        /// <summary>This is designed to be called after all modification operations that would return the unmeshed plates to manual meshing.</summary>
        /// <param name="change"></param>
        private void SwitchToManualGroups(Change change)
        {
            // Clears IsAutoGroup on every mesh, not only the meshes just edited.
            DataUtilities.ModifyData(mDesignMeshes, g => g.IsAutoGroup = false, change);
            change.ToManualPlates = true;
        }

        /// <summary>
        /// Builds new parameters from the mesh's current ones plus the result's reinforcement. The
        /// result's optimization settings are taken only when their Error() returns null. The edit
        /// goes through ModifyDesignMeshes, so every plate in the mesh is rechecked against the new
        /// parameters.
        /// </summary>
        public void ApplyMeshOptimization(MeshOptimization result, Change change)
        {
            var settings = new ConcreteSlabParameterBuilder(result.Mesh.Parameters);
            settings.Reinforcement = result.Reinforcement;
            if (result.Settings.Error() == null)
            {
                settings.OptimizationSettings = result.Settings;
            }

            DesignMesh n = new DesignMesh(result.Mesh);
            n.AssignParameterValues(settings);
            this.ModifyDesignMeshes(ModificationSet.Create(result.Mesh, n), change);
            // Empties the temporary copy once the modification has been applied.
            n.Clear();
        }

        public IReadOnlyList<DesignMesh> DesignMeshes
        {
            get { return mDesignMeshes; }
        }
        public IEnumerable<DesignPlate> DesignPlates
        {
            get { return mDesignPlates; }
        }

        private readonly DesignMeshCollection mDesignMeshes;
        private readonly DataCollection<DesignPlate> mDesignPlates;

        /// <summary>
        /// Returns the first mesh that contains plate, or null when the plate is in no mesh.
        /// </summary>
        public DesignMesh FindMesh(DesignPlate plate)
        {
            return mDesignMeshes.FirstOrDefault(m => m.Contains(plate));
        }

        /// <summary>
        /// False when there are no design plates; otherwise true only if every plate has a check.
        /// </summary>
        public bool HavePlateChecks
        {
            get { return mDesignPlates.Any() && mDesignPlates.All(p => p.Check != null); }
        }

        public string NextMeshName()
        {
            return mDesignMeshes.NextName();
        }

        /// <summary>
        /// Rejects null, empty and whitespace names, and any name NameComparer reports as
        /// duplicating an existing mesh name.
        /// </summary>
        public bool ValidateMeshName(string suggestedName)
        {
            return !string.IsNullOrWhiteSpace(suggestedName)
            && !NameComparer.WouldDuplicate(mDesignMeshes, suggestedName);
        }

        /// <summary>
        /// Mesh collection labelled "Design Mesh", using the DM prefix for the names it generates.
        /// </summary>
        class DesignMeshCollection : ManagingCollection<DesignMesh>
        {
            public DesignMeshCollection() : base("Design Mesh") { }

            protected override string DefaultPrefix
            {
                get { return "DM"; }
            }

            /// <summary>
            /// Reports two meshes that share plates. Example: if P1 and P2 are in both DM1 and DM2,
            /// it returns "P1, P2 cannot be in both DM1 and DM2." With no shared plate it returns
            /// null.
            /// </summary>
            protected override string Validate(DesignMesh group1, DesignMesh group2)
            {
                var intersection = group1.Intersect(group2);
                if (intersection.Any())
                {
                    var overlapMsg = String.Join(", ", intersection.Select(m => m.Name));
                    return overlapMsg + " cannot be in both " + group1.Name + " and " + group2.Name + ".";
                }
                return null;
            }
        }
    }


    /// <summary>
    /// Design wrapper around one structural Plate. It reads its name, material, thickness and
    /// selection from the plate and relays the plate's change events as its own delete or modify
    /// notices. It also holds an optional PlateCheck with the design results.
    /// </summary>
    public class DesignPlate : BaseData
    {

        /// <summary>
        /// Detachable allows us to use this class with a Plate-Like Graphics Visual.
        /// </summary>
        public static Action<DesignPlate> GraphicsFactory;
        public DesignPlate() : this(null) { }
        public DesignPlate(Plate plate) : this(plate, null) { }
        /// <summary>
        /// Subscribes to the plate's change events when a plate is given. The parameterless form
        /// leaves mPlate null for Read to fill.
        /// </summary>
        public DesignPlate(Plate plate, PlateCheck check) : base("DesignPlate")
        {
            mPlate = plate;
            if (mPlate != null)
            {
                mPlate.ChangeEvent += this.OnReferenceNotification; //This has to be post-construction
            }

            mCheck = check;
        }

        /// <summary>
        /// The name always comes from the plate, and setting it throws.
        /// </summary>
        public override string Name
        {
            get { return mPlate.Name; }
            set { throw new IXRARIXException("DesignPlate use their plate's name."); }
        }

        //Inherits from BaseData
        public override string IsValid()
        {
            return null;
        }

        protected override void CreateVisual() { if (GraphicsFactory != null) GraphicsFactory(this); }

        public Plate Plate { get { return mPlate; } }

        public IXRARIX.Data.Materials.Material Material { get { return mPlate.Material; } }
        public double Thickness { get { return mPlate.Thickness; } }

        public PlateCheck Check
        {
            get { return mCheck; }
            set
            {
                CheckID();
                mCheck = value;
            }
        }
        /// <summary>
        /// Null when no check is assigned; otherwise the check's worst unity.
        /// </summary>
        public double? Unity { get { return Check?.WorstUnity; } }

        public override void PrivateProjectSelect(SelectAction action)
        {
            mPlate.PrivateProjectSelect(action);
        }

        public override bool IsSelected
        {
            get { return mPlate.IsSelected; }
        }

        public override bool DefersSelection { get { return true; } }

        /// <summary>
        /// Relays only events whose sender is this object's own plate, and only once this object's
        /// ID is above -1. A NeedsDelete state becomes a delete notice, and every other state
        /// becomes a modify notice.
        /// </summary>
        protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
        {
            if (ID > -1 && sender == mPlate)
            {
                if (args.State == DataState.NeedsDelete)
                {
                    this.NotifyDelete(args);
                }
                else
                {
                    this.NotifyModify(args);
                }
            }
        }

        /// <summary>
        /// Stores the base data and the plate's ID between two copies of the version number; the
        /// check is not written.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20160321);

            base.Write(stream);
            stream.Write(this.Plate.ID);

            stream.Write(20160321);
        }

        /// <summary>
        /// Resolves the plate from its stored ID through project, so that plate must already be
        /// findable there. It then subscribes to the plate just as the constructor does.
        /// </summary>
        public override void Read(BinaryReader stream, IReadReference project)
        {
            int version = ReadFile.CheckVersion(stream, "DesignPlate", 20160321);

            base.Read(stream, project);
            mPlate = project.ReadProjectID<Plate>(stream);
            mPlate.ChangeEvent += this.OnReferenceNotification; //post-construction

            ReadFile.DoubleCheckVersion(stream, version);
        }
        IXRARIX.VisualAnalysis.Data.Structure.Plate mPlate;
        PlateCheck mCheck;
    }
}
