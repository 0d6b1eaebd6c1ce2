/*
 * Exposes the project's structural editing commands, each returning a Change that carries what was
 * done or an error message. Most commands hand a model method and its arguments to ModelCommand,
 * whose generic overloads capture the arguments in a closure so the model method is called only
 * once a model and a Change are supplied. Splitting and combining members are written out in full
 * because member loads and moving load cases on the affected members must be gathered before the
 * model edit and rebuilt for the new members afterwards, all inside one Change opened by
 * StartModelChange and closed by FinishModelChange. Foundation commands instead call
 * ResetModelClone, build a Data change and close it with FinishChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.VisualAnalysis.Data.Design;
using IXRARIX.Core;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.Data.Materials;

namespace IXRARIX.VisualAnalysis.Data
{
    /// <summary>
    /// An end-to-end project for the VisualAnalysis engineering software.
    /// This class contains a structural model, project and record information,
    /// display information, analysis results, and all related classes.
    /// </summary>
    public partial class VAProject : IReadOnlyVAProject, IProjectData, IProject<Change>, IProject
    {
        public Change ModifyMemberSection(MemberSection original, MemberSection template)
        {
            // Like the other one-line commands, the lambda only picks the model method;
            // ModelCommand binds it to a model and appends the Change as its last argument.
            return ModelCommand(m => m.ModifyMemberSection, original, template);
        }

        public Change ExtendMembers(MemberExtender extender)
        {
            return ModelCommand(m => m.ExtendMembers, extender);
        }

        public Change TrimMembers()
        {
            return ModelCommand(m => m.TrimMembers);
        }

        public Change FormatPaintMembers(UIMemberPainter painter)
        {
            return ModelCommand(m => m.FormatPaintMembers, painter);
        }

        public Change ReverseLocalAxes(IEnumerable<Member> members)
        {
            return ModelCommand(m => m.ReverseLocalAxes, members);
        }

        public Change SplitMembers(MemberSplitter splitter)
        {
            // Loads are gathered after the change is opened but before the model is split, while
            // they still reference the original members.
            var change = StartModelChange();
            // Preparing loads that needs to be replicated for the new splitted members
            var loadsToSplit = LoadManager.Loads.Where((Load load) =>
            {
                // Only member loads lie along the split members; node loads stay on their nodes.
                return (load is MemberLoad && CheckLoad(load as MemberLoad, splitter.OriginalMembers));
            }).ToList();
            // Each entry pairs a moving load case with the split points of one of its members, so
            // a case running over two split members gets two entries.
            var movLoadStations = new List<Tuple<MovingLoadCase, List<Point3D>>>();
            // Also prepare moving load cases which need to be replicated for new nodes and members
            foreach (var mlc in mLoadManager.MovingLoadCases)
            {
                // Make a list of moving load members participating
                loadsToSplit.AddRange(mlc.MemberLoads.Where(load => CheckLoad(load, splitter.OriginalMembers)));
                // The index i links each original member to its own split-point list, so
                // SplitPoints must return its lists in the same order as OriginalMembers. For
                // example, with OriginalMembers [A, B] and a case running over B only, i = 1 and
                // B's points are stored for that case.
                for (int i = 0; i < splitter.OriginalMembers.Count(); i++)
                {
                    if (mlc.MovingLoadMembers.Contains(splitter.OriginalMembers.ElementAt(i)))
                    {
                        // SplitPoints is evaluated before mModel.SplitMembers runs, so the points
                        // are taken from the geometry as it stands before the split.
                        var splitPoints = splitter.SplitPoints(mModel)[i];
                        //Stations are taken at points that splits the member
                        movLoadStations.Add(new Tuple<MovingLoadCase, List<Point3D>>(mlc, splitPoints));
                    }
                }
            }
            //Performing all operations that need to take place to add new entitiex
            mModel.SplitMembers(splitter, change);
            // The model is split first, so the load manager works against the model that already
            // holds the new members, using the loads and stations gathered above, and both record
            // into the same change.
            mLoadManager.SplitMembers(splitter, mModel, loadsToSplit, movLoadStations, change);

            FinishModelChange(change);
            return change;
        }

        /// <summary>
        /// Combine members.
        /// </summary>
        public Change CombineMembers(MemberCombiner combiner)
        {
            // Preparing loads that needs to be replicated for the new combined member
            var loadsToReplicate = LoadManager.Loads.Where((Load load) => 
                (load is MemberLoad && CheckLoad(load as MemberLoad, combiner))
                || (load is NodeLoad && CheckLoad(load as NodeLoad, combiner)))
                .ToList();
            var change = StartModelChange();
            // An invalid combiner stops here: the change carries the validation message and
            // neither the model nor the loads are touched.
            change.ErrorMsg = combiner.IsValid();
            if (change.ErrorMsg != null)
            {
                return change;
            }
            Member newMember = mModel.CombineMembers(combiner, change);
            // Load replication runs only when the model combine reported no error and returned a
            // member; otherwise the change is finished with whatever the model recorded.
            if (change.ErrorMsg == null && newMember != null)
            {
                foreach (var load in loadsToReplicate)
                {
                    // Create new member for that load and add back to the model
                    if (load is MemberLoad)
                    {
                        // The old load is taken out of the change and a rebuilt load on the
                        // combined member is added under the same parent; when MakeLoad returns
                        // null no replacement is added.
                        MemberLoad newLoad = combiner.MakeLoad(load as MemberLoad, newMember);
                        if (newLoad != null)
                        {
                            change.Remove(load);
                            mLoadManager.AddLoad(newLoad, load.Parent, change);
                            // The first AddLoad error returns at once, skipping the remaining
                            // loads and the FinishModelChange call at the end.
                            if (change.ErrorMsg != null)
                            {
                                return change;
                            }
                        }
                    }
                    else if (load is NodeLoad)
                    {
                        //If the node is still on part of the overall network, then we don't need to add a new load
                        if (mModel.Nodes.FirstOrDefault(nd => nd.ID == (load as NodeLoad).Node.ID) != null)
                        {
                            continue;
                        }
                        // A node load on a node that no longer exists is rebuilt as a member load
                        // on the combined member.
                        MemberLoad newLoad = combiner.MakeLoad(load as NodeLoad, newMember);
                        if (newLoad != null)
                        {
                            change.Remove(load);
                            //Assigns new member since it was a node load before
                            newLoad.Member = newMember;
                            mLoadManager.AddLoad(newLoad, load.Parent, change);
                            if (change.ErrorMsg != null)
                            {
                                return change;
                            }
                        }
                    }
                    // Each load that reaches this point is removed from the change, including ones
                    // already removed above and ones for which MakeLoad returned null.
                    change.Remove(load);
                }
                // Create new member for moving load cases
                foreach (var mlc in mLoadManager.MovingLoadCases)
                {
                    //Replicate member series loads
                    foreach (var load in mlc.MemberLoads)
                    {
                        //Search if the load contains a combined member
                        // use combiner's IDs for this search
                        if (combiner.MemberIDs.Contains(load.Member.Name))
                        {
                            // Series loads of moving load cases are matched by member Name, as the
                            // ordinary loads were, and replaced the same way.
                            MemberLoad newLoad = combiner.MakeLoad(load, newMember);
                            if (newLoad != null)
                            {
                                change.Remove(load);
                                mLoadManager.AddLoad(newLoad, load.Parent, change);
                                if (change.ErrorMsg != null)
                                {
                                    return change;
                                }
                            }
                        }
                    }
                    //Replicate moving load members
                    bool contain = false;
                    // A copy is edited because members are removed while the case's own list is
                    // being iterated.
                    var newList = new List<Member>(mlc.MovingLoadMembers);
                    foreach (var member in mlc.MovingLoadMembers)
                    {
                        if (combiner.MemberIDs.Contains(member.Name))
                        {
                            contain = true;
                            newList.Remove(member);
                        }
                    }
                    if (contain)
                    {
                        var newCase = new MovingLoadCase(mlc);
                        newList.Add(newMember);
                        // Example: a case over M1, M2, M3 with M2 and M3 combined into N gives
                        // [M1, N]; if GetOpenChain returns null for that list, N is removed again
                        // and the case keeps only [M1].
                        if (ChainUtilities.GetOpenChain<Member>(newList) == null)
                        {
                            newList.Remove(newMember);
                        }
                        newCase.MovingLoadMembers = newList;
                        // The original case is swapped for the copy through the load manager, so
                        // the replacement is recorded in the change.
                        mLoadManager.ModifyAdvancedLoadCase(mlc, newCase, change);
                    }
                }
            }
            FinishModelChange(change);
            return change;
        }

        public Change AddCable(IPoint3D p1, IPoint3D p2)
        {
            // The two end points are passed straight to the model, which is left to create or
            // reuse the nodes.
            return ModelCommand(m => m.AddCable, p1, p2);
        }

        public Change ModifyCable(Cable original, Cable template)
        {
            return ModelCommand(m => m.ModifyCable, original, template);
        }

        public Change ModifyCables(ModificationSet<Cable> cables)
        {
            return ModelCommand(m => m.ModifyCables, cables);
        }

        public Change SplitCable(CableSplitter splitter)
        {
            return ModelCommand(m => m.SplitCable, splitter);
        }

        public Change AddPlate(IEnumerable<IPoint3D> nodes)
        {
            // Type arguments are spelled out because the null second input gives the compiler no
            // type to infer; null is passed as the Plate.
            return ModelCommand<IEnumerable<IPoint3D>, Plate>(m => m.AddPlate, nodes, null);
        }

        public Change AddPlate(Plate plate)
        {
            return ModelCommand(m => m.AddPlate, plate);
        }

        public Change AddPlates(IEnumerable<IEnumerable<IPoint3D>> plates)
        {
            // As with the single plate, the Plate input is null, so its type must be named
            // explicitly.
            return ModelCommand<IEnumerable<IEnumerable<IPoint3D>>, Plate>(m => m.AddPlates, plates, null);
        }

        public Change AddPlates(IEnumerable<IEnumerable<IPoint3D>> plates, double thickness, bool isMembraneOnly, Material mat)
        {
            // Four inputs route this call to the four-argument ModelCommand overload, and the type
            // arguments are given explicitly.
            return ModelCommand<IEnumerable<IEnumerable<IPoint3D>>, double, bool, Material>(m => m.AddPlates, plates, thickness, isMembraneOnly, mat);
        }

        public Change ModifyPlate(Plate original, Plate template)
        {
            return ModelCommand(m => m.ModifyPlate, original, template);
        }

        public Change ModifyPlates(ModificationSet<Plate> plates)
        {
            return ModelCommand(m => m.ModifyPlates, plates);
        }

        public Change ReverseLocalAxes(IEnumerable<Plate> plates)
        {
            return ModelCommand(m => m.ReverseLocalAxes, plates);
        }

        public Change AddVertex(string name, double x, double y, double z)
        {
            // Name and coordinates fill the four inputs, so this too goes through the
            // four-argument overload.
            return ModelCommand(m => m.AddVertex, name, x, y, z);
        }

        public Change AddArea(IEnumerable<IPoint3D> nodes, CancelTaskProgress progress)
        {
            return ModelCommand(m => m.AddArea, nodes, progress);
        }

        public Change GenerateAreas(GenerateArea where, CancelTaskProgress progress)
        {
            return ModelCommand(m => m.GenerateAreas, where, progress);
        }

        public Change ModifyArea(Area original, Area template)
        {
            return ModelCommand(m => m.ModifyArea, original, template);
        }

        public Change ModifyAreas(ModificationSet<Area> areas)
        {
            return ModelCommand(m => m.ModifyAreas, areas);
        }

        public Change ModifyEmbeds(ModificationSet<AreaEmbed> embeds)
        {
            return ModelCommand(m => m.ModifyEmbeds, embeds);
        }

        public Change ModifySides(ModificationSet<AreaSide> sides)
        {
            return ModelCommand(m => m.ModifySides, sides);
        }

        public Change SetAreaSideGeneration(bool shouldAutoGenerate)
        {
            return ModelCommand(m => m.SetAreaSideGeneration, shouldAutoGenerate);
        }

        public Change AddAreaSides()
        {
            return ModelCommand(m => m.AddAreaSides);
        }

        public Change ConvertAutoMeshToPlates(CancelTaskProgress progress)
        {
            // The project's current Mesh is passed as the first input, so the conversion works
            // from the mesh held by the project when the command is issued.
            return ModelCommand(m => m.ConvertAutoMeshToPlates, Mesh, progress);
        }

        public Change MergeAreas(CancelTaskProgress progress)
        {
            return ModelCommand(m => m.MergeAreas, progress);
        }

        public Change ReverseLocalAxes(IEnumerable<Area> areas)
        {
            return ModelCommand(m => m.ReverseLocalAxes, areas);
        }

        public Change ModifyBoundary(Area area, IEnumerable<Vertex> newBoundary)
        {
            return ModelCommand(m => m.ModifyBoundary, area, newBoundary);
        }

        public Change ModifyVertex(Vertex original, Vertex template)
        {
            return ModelCommand(m => m.ModifyVertex, original, template);
        }

        public Change ModifyVertices(ModificationSet<Vertex> verts)
        {
            return ModelCommand(m => m.ModifyVertices, verts);
        }

        public Change InsertVertex()
        {
            return ModelCommand(m => m.InsertVertex);
        }

        public Change AddSprings(IEnumerable<Spring> newSprings)
        {
            return ModelCommand(m => m.AddSprings, newSprings);
        }

        public Change ModifySpring(Spring original, Spring template)
        {
            return ModelCommand(m => m.ModifySpring, original, template);
        }

        public Change ModifySprings(ModificationSet<Spring> springs)
        {
            return ModelCommand(m => m.ModifySprings, springs);
        }

        public Change AdjustSpringStiffness(IEnumerable<Spring> springs, double factor, double axialIncrement, double rotationalIncrement)
        {
            return ModelCommand(m => m.AdjustSpringStiffness, springs, factor, axialIncrement, rotationalIncrement);
        }

        public Change GenerateSoilSprings(SoilSpringGenerator gen, CancelTaskProgress progress)
        {
            return ModelCommand(m => m.GenerateSoilSprings, gen, progress);
        }

        public Change AddFoundation()
        {
            // Unlike the ModelCommand path, the foundation commands reset the model clone
            // themselves and record into a Data change finished with FinishChange.
            ResetModelClone();
            var change = new Change(ChangeType.Data);
            mModel.AddFoundation(change);
            FinishChange(change);
            return change;
        }

        public Change AddFoundation(IEnumerable<IPoint3D> pts, double thickness)
        {
            ResetModelClone();
            var change = new Change(ChangeType.Data);
            mModel.AddFoundation(pts, thickness, change);
            FinishChange(change);
            return change;
        }

        public Change ModifyFoundations(ModificationSet<Foundation> foundations)
        {
            ResetModelClone();
            var change = new Change(ChangeType.Data);
            mModel.ModifyFoundations(foundations, change);
            FinishChange(change);
            return change;
        }

        public Change DesignSelectedFoundation()
        {
            ResetModelClone();
            // Execute foundation design
            Foundation f;
            // SingleOrFalse yields the foundation in f only when it returns true; otherwise
            // nothing is designed and a new error change is returned.
            if (mModel.Foundations.SingleOrFalse(fnd => fnd.IsSelected, out f))
            {
                var designResult = new Change(ChangeType.Data);
                var template = VisualFoundation.Design(this, f, designResult);
                // The design is applied only when Design returned a template and recorded no
                // error; FinishChange runs in both cases.
                if (template != null && !designResult.HasError)
                {
                    mModel.ModifyFoundation(f, template, designResult);
                }
                FinishChange(designResult);
                return designResult;
            }
            else
            {
                // This change is not passed to FinishChange, so it only carries the message back
                // to the caller.
                return new Change(ChangeType.Data) { ErrorMsg = "Please select a single foundation to design." };
            }
        }

        private static bool CheckLoad(MemberLoad load, IEnumerable<Member> members)
        {
            // Matches the load's member against the splitter's list with Contains, whereas the
            // combiner checks compare names.
            return members.Contains(load.Member);
        }

        private static bool CheckLoad(MemberLoad load, MemberCombiner combiner)
        {
            // Combiner members are identified by Name, so a load matches when its member's Name
            // appears in MemberIDs.
            return combiner.MemberIDs.Contains(load.Member.Name);
        }

        private static bool CheckLoad(NodeLoad load, MemberCombiner combiner)
        {
            // Node loads match when their node's Name appears in the combiner's NodeIDs.
            return combiner.NodeIDs.Contains(load.Node.Name);
        }

        /// <summary>
        /// Each wrapper closes over its inputs and returns a function of the model. For example,
        /// ModifyCable(a, b) passes m =&gt; m.ModifyCable and becomes model =&gt; change =&gt;
        /// model.ModifyCable(a, b, change), so the method is bound to whichever model the
        /// one-argument overload provides.
        /// </summary>
        private Change ModelCommand<T>(Func<VAModel, Action<T, Change>> operation, T input)
        {
            return ModelCommand(model => (change) =>
            {
                operation(model)(input, change);
            });
        }

        /// <summary>
        /// Same closure as the single-input form, passing both inputs ahead of the Change.
        /// </summary>
        private Change ModelCommand<T1, T2>(Func<VAModel, Action<T1, T2, Change>> operation, T1 input1, T2 input2)
        {
            return ModelCommand(model => (change) =>
            {
                operation(model)(input1, input2, change);
            });
        }

        /// <summary>
        /// Same closure again with three inputs, which keep their order ahead of the Change.
        /// </summary>
        private Change ModelCommand<T1, T2, T3>(Func<VAModel, Action<T1, T2, T3, Change>> operation, T1 input1, T2 input2, T3 input3)
        {
            return ModelCommand(model => (change) =>
            {
                operation(model)(input1, input2, input3, change);
            });
        }
    }
}
