/*
 * Converts an FEA structural project into a VisualAnalysis project and writes it to a binary file.
 * The static Save entry point builds a converter. The converter copies the analysis criteria, then
 * converts nodes, springs, plates, cables and members in that order. Each pass returns a map from
 * FEA ID to the new object, so later passes can look up nodes, materials and sections. Loads
 * become service cases, either one per static load case or one per combination-entry name with
 * rebuilt factored combinations. The result is merged into a fresh VAProject and written out, with
 * progress and cancellation reported through the shared CancelTaskProgress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.FEA;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Model;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Data.Management;
using Load = IXRARIX.VisualAnalysis.Data.Loads.Load;
using FEAPlate = IXRARIX.FEA.Model.Plate;
using Cable = IXRARIX.VisualAnalysis.Data.Structure.Cable;
using Material = IXRARIX.Data.Materials.Material;
using Member = IXRARIX.VisualAnalysis.Data.Structure.Member;
using MemberLoad = IXRARIX.VisualAnalysis.Data.Loads.MemberLoad;
using Node = IXRARIX.VisualAnalysis.Data.Structure.Node;
using Plate = IXRARIX.VisualAnalysis.Data.Structure.Plate;
using PlateLoad = IXRARIX.VisualAnalysis.Data.Loads.PlateLoad;
using Spring = IXRARIX.VisualAnalysis.Data.Structure.Spring;

namespace IXRARIX.VisualAnalysis.Data.Analysis
{
   // MoreLinq's MaxBy, MinBy and DistinctBy rather than System.Linq's
   using IXRARIX.Core.Utility;
   /// <summary>
   /// Holds one conversion's inputs so the private build steps can share them; instances are only
   /// created through the static Save.
   /// </summary>
   public class SaveAsVAP
   {
      private readonly string mFilePath;
      private readonly StructuralProject mFEAProject;
      private readonly CancelTaskProgress mProgress;
      private readonly bool mUseCombinedLoads;

      /// <summary>
      /// Returns null on success or a readable error message on failure. Cancellation is rethrown
      /// so the caller can tell it apart from an error. Any other exception, including missing map
      /// keys or unsupported tapered members, becomes the returned message.
      /// </summary>
      public static string Save(string filePath, StructuralProject feaProject, CancelTaskProgress progress, bool useCombinedLoads = false)
      {
         try
         {
            SaveAsVAP saver = new SaveAsVAP(filePath, feaProject, progress, useCombinedLoads);
            return saver.Save();
         }
         catch (OperationCanceledException cancel)
         {
            throw cancel;
         }
         catch (Exception e)
         {
            return $"Saving as a VisualAnalysis project failed unexpectedly.\nDetails: {e.Message}";
         }
      }

      private SaveAsVAP(string path, StructuralProject fea, CancelTaskProgress progress, bool useCombinedLoads)
      {
         Debugging.AssertString(path, "path sent to SaveAsVAP");
         Debugging.AssertObject(fea, "fea project sent to SaveAsVAP");
         Debugging.AssertObject(progress, "progress sent to SaveAsVAP");

         mFilePath = path;
         mFEAProject = fea;
         mProgress = progress;
         mUseCombinedLoads = useCombinedLoads;
      }

      /// <summary>
      /// Order matters: springs, plates, cables and members all look up converted nodes in nodeMap,
      /// and plates, cables and members need the material map. nextSetID is shared across every
      /// pass, so set IDs are unique across types; with three nodes, they get 1 to 3 and the first
      /// spring gets 4.
      /// </summary>
      private string Save()
      {
         DataOnlyProject project = new DataOnlyProject();
         ModifyCriteria(project);

         int nextSetID = 0;

         IReadOnlyDictionary<int, Node> nodeMap = Add(FEAModel.Nodes, BuildNode, project.Add, "Node", ref nextSetID);
         Add(FEAModel.Springs, s => BuildSpring(s, nodeMap), project.Add, "Spring", ref nextSetID);

         IReadOnlyDictionary<int, Material> materials = BuildMaterialMap();
         IReadOnlyDictionary<int, Plate> plateMap = Add(FEAModel.Plates, p => BuildPlate(p, nodeMap, materials), project.Add, "Plate", ref nextSetID);
         Add(FEAModel.Cables, c => BuildCable(c, nodeMap, materials), project.Add, "Cable", ref nextSetID);

         IReadOnlyDictionary<int, MemberSection> sections = BuildSectionMap();
         IReadOnlyDictionary<int, Member> memberMap = Add(FEAModel.Members, m => BuildMember(m, nodeMap, materials, sections), project.Add, "Member", ref nextSetID);

         mProgress.Cycle = true;
         mProgress.ProgressMessage = "Creating VisualAnalysis Loads";
         // A true flag makes one service case per static load case; otherwise loads are split back
         // into unfactored service cases plus factored combinations.
         if (mUseCombinedLoads)
         {
            AddCombinedLoads(project, nodeMap, plateMap, memberMap);
         }
         else
         {
            AddServiceCaseLoads(project, nodeMap, plateMap, memberMap);
         }

         VAProject main = new VAProject(c => { }, () => false);
         main.DisableAutomaticAnalysis();
         // The converted criteria are copied and the main project's service cases and building
         // codes are cleared before merging, so the merged result carries the cases built here.
         main.ModifyCriteria(project.Criteria);
         main.ClearBldgCodes();
         main.ClearServiceCases();
         // AddProject reports failure through ErrorMsg; the exception thrown here is turned into
         // the returned message by the static Save.
         string added = main.AddProject(project, mProgress).ErrorMsg;
         if (added != null)
         {
            throw new IXRARIXException(added);
         }


         mProgress.Cycle = true;
         mProgress.ProgressMessage = "Writing VisualAnalysis File";
         mProgress.ThrowIfCanceled();

         // FileMode.Create overwrites any existing file. The output is written as the header, the
         // project data and then a trailing false.
         using (FileStream outStream = new FileStream(mFilePath, FileMode.Create))
         using (BinaryWriter writer = new BinaryWriter(outStream))
         {
            VAProject.WriteHeader(writer);
            main.Write(writer);
            writer.Write(false);
         }

         return null;
      }

      /// <summary>
      /// Copies each FEA analysis setting onto a VACriteria wrapper of the project's criteria, then
      /// applies it; Modify returns an error text, or null when accepted.
      /// </summary>
      private void ModifyCriteria(DataOnlyProject project)
      {
         AnalysisCriteria modified = mFEAProject.Criteria;
         VACriteria criteria = new VACriteria(project.Criteria);

         criteria.StaticAnalysisMethod = modified.AnalysisType;
         criteria.NodalTolerance = modified.NodeTolerance;
         criteria.ForceTolerance = modified.ForceTolerance;
         criteria.AbsoluteForceTolerance = modified.AbsoluteForceTolerance;
         criteria.DisplacementTolerance = modified.DisplacementTolerance;
         criteria.NonlinearIterationLimit = modified.IterationLimit;
         criteria.VerticalDirection = modified.VerticalDirection;
         criteria.LoadSteppingPoints = modified.InfluencePointsPerMember;
         criteria.Performance = modified.PerformanceType;
         criteria.CustomPerformance = modified.CustomPerformance;

         string msg = project.Modify(criteria);
         if (msg != null)
         {
            throw new IXRARIXException(msg);
         }
      }

      private StructuralModel FEAModel => mFEAProject.theModel;

      /// <summary>
      /// Converts each FEA item and adds it through the add callback, which returns an error text
      /// or null. It then gives the item the next set ID, pre-incremented so a counter starting at
      /// 0 yields 1 first. The returned map is keyed by FEA ID, so a duplicate FEA ID makes
      /// Dictionary.Add throw.
      /// </summary>
      private IReadOnlyDictionary<int, TResult> Add<TInput, TResult>(
         IReadOnlyList<TInput> feaData,
         Func<TInput, TResult> convert,
         Func<TResult, string> add,
         string typeName,
         ref int id)
         where TInput : FEAData
         where TResult : BaseData
      {
         Counter counter = new Counter(mProgress, $"Creating VisualAnalysis {typeName}", feaData.Count);
         Dictionary<int, TResult> ret = new Dictionary<int, TResult>();
         foreach (TInput feaInput in feaData)
         {
            counter.CheckIn();
            TResult converted = convert(feaInput);

            string msg = add(converted);
            if (msg != null)
            {
               throw new IXRARIXException(msg);
            }

            ((BaseData) (object) converted).PrivateProjectSetID(++id);

            ret.Add(feaInput.ID, converted);
         }

         return ret;
      }

      /// <summary>
      /// Copies support DOFs, translational mass and the scissor flag onto a new node built from
      /// the FEA node and its ProductID.
      /// </summary>
      private Node BuildNode(FEA.Model.Node feaNode)
      {
         return new Node(feaNode, feaNode.ProductID)
         {
            Support = {DOFs = feaNode.Support},
            TranslationalMass = feaNode.TranslationalMass,
            IsScissor = feaNode.IsScissor
         };
      }

      /// <summary>
      /// The spring's node must already be in nodeMap, which is why nodes are converted first.
      /// </summary>
      private Spring BuildSpring(FEA.Model.Spring feaSpring, IReadOnlyDictionary<int, Node> nodeMap)
      {
         return new Spring(feaSpring.ProductID,
            nodeMap[feaSpring.Node.ID],
            feaSpring.Direction,
            feaSpring.Stiffness,
            feaSpring.Type,
            feaSpring.InfinitelyStiff,
            feaSpring.OneWayAction);
      }

      /// <summary>
      /// The material is looked up by the plate's own ID, because BuildMaterialMap keys materials
      /// by element ID.
      /// </summary>
      private static Plate BuildPlate(FEAPlate feaPlate, IReadOnlyDictionary<int, Node> nodeMap, IReadOnlyDictionary<int, Material> materials)
      {
         Plate visPlate = new Plate(feaPlate.ProductID, feaPlate.Nodes.Select(n => nodeMap[n.ID]), feaPlate.Thickness, feaPlate.IsMembraneOnly,
            materials[feaPlate.ID], 1.0);

         // Copies the release state of every DOF at every plate node.
         for (int node = 0; node < visPlate.NodeCount; node++)
         {
            foreach (GlobalDOF dof in DegreesOfFreedom.DOFs)
            {
               visPlate.Release(node, dof, feaPlate.IsReleased(node, dof));
            }
         }

         return visPlate;
      }

      private Cable BuildCable(FEA.Model.Cable fea, IReadOnlyDictionary<int, Node> nodes, IReadOnlyDictionary<int, Material> materials)
      {
         // The FEA cable stores an area, but the VisualAnalysis cable takes a diameter, so d =
         // sqrt(4A/π); an area of π gives a diameter of 2.
         return new Cable(fea.ProductID, nodes[fea.Node1.ID], nodes[fea.Node2.ID], Math.Sqrt(4 * fea.Area / Math.PI), materials[fea.ID],
            fea.CatenaryLength);
      }

      private static Member BuildMember(
         FEA.Model.Member feaMember,
         IReadOnlyDictionary<int, Node> nodeMap,
         IReadOnlyDictionary<int, Material> materials,
         IReadOnlyDictionary<int, MemberSection> sections)
      {
         if (feaMember.IsTapered)
         {
            throw new NotImplementedException("Tapered members have not been implemented");
         }

         // Sections and materials are keyed by the member's ID, matching BuildSectionMap and
         // BuildMaterialMap.
         Member visMember = new Member(feaMember.ProductID, nodeMap[feaMember.Node1.ID], nodeMap[feaMember.Node2.ID], sections[feaMember.ID]);

         visMember.Material = materials[feaMember.ID];
         visMember.Beta = AdjustedBeta(feaMember);
         visMember.OffsetY = feaMember.LocalOffsetY;
         visMember.OffsetZ = feaMember.LocalOffsetZ;
         visMember.Releases = feaMember.EndReleases;
         visMember.Action = feaMember.OneWayAction;

         // Copies the stiffness factor for every direction listed in MemberEnums.Directions.
         foreach (MemberStiffness direction in MemberEnums.Directions)
         {
            visMember.SetStiffnessFactor(direction, feaMember.StiffnessFactor(direction));
         }

         visMember.SemiRigidEnds = feaMember.SemiRigidEnds;
         visMember.ConnectCrossings = false;

         return visMember;
      }

      /// <summary>
      /// Adds a quarter turn when Iy exceeds Iz, the same test CreateBlob uses to take I1 from Iy.
      /// For a rotation of 0.3 rad with Iy=200 and Iz=100, beta is 0.3+π/2 ≈ 1.871. Equal inertias
      /// leave the angle unchanged.
      /// </summary>
      private static double AdjustedBeta(FEA.Model.Member fea)
      {
         return fea.Shape.Iy > fea.Shape.Iz ? fea.RotationAngle + Math.PI / 2 : fea.RotationAngle;
      }

      /// <summary>
      /// Groups non-rigid members by shape so members with equal shapes share one section object.
      /// Each new section's name is recorded so later custom blobs get unique names. All rigid
      /// links share a single default rigid-link section.
      /// </summary>
      private IReadOnlyDictionary<int, MemberSection> BuildSectionMap()
      {
         Dictionary<int, MemberSection> ret = new Dictionary<int, MemberSection>();
         HashSet<string> usedNames = new HashSet<string>();

         var distinctShapes = from mem in FEAModel.Members where !mem.IsARigidLink group mem by mem.Shape;
         foreach (var g in distinctShapes)
         {
            MemberSection visShape = BuildSection(g.Key, usedNames);
            usedNames.Add(visShape.SectionName);
            foreach (FEA.Model.Member mem in g)
            {
               ret.Add(mem.ID, visShape);
            }
         }

         MemberSection rigidShape = MemberSection.CreateDefault(ShapeSource.RigidLink);
         foreach (FEA.Model.Member rigidLink in FEAModel.Members.Where(m => m.IsARigidLink))
         {
            ret.Add(rigidLink.ID, rigidShape);
         }

         return ret;
      }

      private static MemberSection BuildSection(MemberShape shape, HashSet<string> usedNames)
      {
         // Tries a database section first, then a solid rectangle, and falls back to a custom
         // blob, which always succeeds.
         return FindDBSection(shape) ?? CreateRectangle(shape) ?? CreateBlob(shape, usedNames);
      }

      /// <summary>
      /// A database entry is used only if its name matches and converting it back to FEA gives an
      /// equal shape, so a shape whose properties differ from the catalog entry falls through.
      /// </summary>
      private static MemberSection FindDBSection(MemberShape shape)
      {
         if (shape.DBName == null)
         {
            return null;
         }

         return ShapeDatabase.DB.GetAllShapes<ISection>()
            .Where(dbShape => dbShape.SectionName == shape.DBName)
            .Select(dbShape => new MemberSection(dbShape))
            .FirstOrDefault(section => section.ToFEA() == shape);
      }

      /// <summary>
      /// Accepts only shapes whose top and bottom section moduli agree within 1e-05 on both axes.
      /// For a rectangle S = I/(h/2), so each dimension is 2I/S; with b=2 and h=4, Iz=10.667 and
      /// SZ=5.333, giving 4. The trial rectangle is rejected unless its inertias and area match the
      /// FEA values.
      /// </summary>
      private static MemberSection CreateRectangle(MemberShape fea)
      {
         Func<double, double, bool> same = (a, b) => DoubleUtility.EqualsWithTolerance(a, b, 1e-05);
         if (!same(fea.SYTop, fea.SYBot) || !same(fea.SZTop, fea.SZBot))
         {
            return null;
         }

         RectangleShape test = new RectangleShape(2 * fea.Iz / fea.SZTop, 2 * fea.Iy / fea.SYTop);
         if (!same(test.Ix, fea.Iz) || !same(test.Iy, fea.Iy) || !same(test.Area, fea.A))
         {
            return null;
         }

         return new MemberSection(test);
      }

      /// <summary>
      /// The blob's name is made unique against names already used. The larger inertia becomes I1
      /// together with that axis's shear area and moduli. When Iz is larger or equal, SZBot is used
      /// as S1Plus and SZTop as S1Minus.
      /// </summary>
      private static MemberSection CreateBlob(MemberShape shape, HashSet<string> usedNames)
      {
         ProjectBlob blob = new ProjectBlob(NameGenerator.Generate("Custom Blob", usedNames, false, true));
         blob.Area = shape.A;
         blob.J = shape.J;
         blob.Cw = shape.Cw;
         blob.PrincipalAngle = 0;
         if (shape.Iy > shape.Iz)
         {
            blob.I1 = shape.Iy;
            blob.I2 = shape.Iz;
            blob.ShearArea1 = shape.Vay;
            blob.ShearArea2 = shape.Vaz;
            blob.S1Plus = shape.SYTop;
            blob.S1Minus = shape.SYBot;
            blob.S2Plus = shape.SZTop;
            blob.S2Minus = shape.SZBot;
         }
         else
         {
            blob.I1 = shape.Iz;
            blob.I2 = shape.Iy;
            blob.ShearArea1 = shape.Vaz;
            blob.ShearArea2 = shape.Vay;
            blob.S1Plus = shape.SZBot;
            blob.S1Minus = shape.SZTop;
            blob.S2Plus = shape.SYTop;
            blob.S2Minus = shape.SYBot;
         }

         return new MemberSection(blob);
      }

      /// <summary>
      /// Collects an (element ID, material) pair from every plate, member and cable, with member
      /// materials scaled by their multiplier. Equal materials are grouped so each group gets one
      /// VisualAnalysis material. All three element kinds share one dictionary, so an ID repeated
      /// across kinds makes Dictionary.Add throw.
      /// </summary>
      private IReadOnlyDictionary<int, Material> BuildMaterialMap()
      {
         IEnumerable<(int ID, FEA.Model.Material Mat)> plates = FEAModel.Plates.Select(p => (p.ID, p.Material));
         IEnumerable<(int ID, FEA.Model.Material Mat)> members = FEAModel.Members.Select(m => (m.ID, Scale(m.Material, m.MaterialMultiplier)));
         IEnumerable<(int ID, FEA.Model.Material Mat)> cables = FEAModel.Cables.Select(c => (c.ID, c.Material));

         var distinctMaterials = from pair in plates.Concat(members).Concat(cables) group pair by pair.Mat into g select g;

         HashSet<string> usedNames = new HashSet<string>();

         Dictionary<int, Material> ret = new Dictionary<int, Material>();
         foreach (var g in distinctMaterials)
         {
            Material visMaterial = BuildMaterial(g.Key, usedNames);
            usedNames.Add(visMaterial.ShortName);
            foreach (var mem in g)
            {
               ret.Add(mem.ID, visMaterial);
            }
         }

         return ret;
      }

      /// <summary>
      /// For a multiplier of 0.8 and E=29000, this gives E=23200 and a name ending in
      /// "(8.000e-001E)". A multiplier of 1 returns the material as is.
      /// </summary>
      private static FEA.Model.Material Scale(FEA.Model.Material material, double eFactor)
      {
         if (!DoubleUtility.Equals(eFactor, 1.0))
         {
            return material.WithName($"{material.ProductID} ({eFactor:e3}E)").WithE(material.E * eFactor);
         }

         return material;
      }

      /// <summary>
      /// Prefers a database material whose FEA mapping equals this one. Next it tries a concrete
      /// whose name gives an f'c, and otherwise builds a general material under a new name.
      /// </summary>
      private static Material BuildMaterial(FEA.Model.Material fea, IEnumerable<string> usedNames)
      {
         return MaterialDatabase.DB.AllMaterials.FirstOrDefault(mat => MaterialFEAMapper.Map(mat, false) == fea)
                ?? CustomConcrete(fea, usedNames)
                ?? new General(NewMaterialName<General>(fea.ProductID, usedNames), fea.E, fea.Nu, fea.ThermalCoefficient, fea.Gamma, true);
      }

      private static Material CustomConcrete(FEA.Model.Material fea, IEnumerable<string> usedNames)
      {
         if (GetFc(fea.ProductID) is { } fc)
         {
            return new Concrete(fea.E, fea.Nu, fea.ThermalCoefficient, fea.Gamma,
               NewMaterialName<Concrete>(fea.ProductID, usedNames), fc, true);
         }

         return null;
      }

      /// <summary>
      /// Matches names ending in "f'c = &lt;number...&gt;)" and captures the text from the first
      /// digit up to the final ")". For "Concrete (f'c = 4 ksi)", the text "4 ksi" is parsed as a
      /// stress within 0.01 to 15. A unit error or any exception yields null.
      /// </summary>
      private static double? GetFc(string name)
      {
         try
         {
            Match match = Regex.Match(name, @"f'c = ([0-9]+.*)\)$", RegexOptions.IgnoreCase);
            if (match.Success)
            {
               Group fc = match.Groups[1];
               ETUnitError error = ETUnitError.NO_UNIT_ERROR;
               double value = Unit.parseRange(ETUnit.STRESS_UNIT, fc.Value, 0.01, 15, ref error);
               return error == ETUnitError.NO_UNIT_ERROR ? value : null;
            }
         }
         catch
         {
            return null;
         }

         return null;
      }

      /// <summary>
      /// The generated name avoids both the short names of database materials of type T and the
      /// names already used in this conversion.
      /// </summary>
      private static string NewMaterialName<T>(string suggested, IEnumerable<string> usedNames)
      {
         var materials = from m in MaterialDatabase.DB.AllMaterials
            where m is T
            select m.ShortName;
         var taken = materials.Concat(usedNames);
         return NameGenerator.Generate($"Custom {suggested}", taken, false, false);
      }


      /// <summary>
      /// Each static load case becomes a service case named by its ProductID. When self weight is
      /// included, each direction's gravity factor is copied as a custom self-weight factor.
      /// </summary>
      private void AddCombinedLoads(
         DataOnlyProject project,
         IReadOnlyDictionary<int, Node> nodeMap,
         IReadOnlyDictionary<int, Plate> plateMap,
         IReadOnlyDictionary<int, Member> memberMap)
      {
         project.ClearServiceCases();
         project.ClearBldgCodes();
         foreach (StaticLoadCase feaCase in mFEAProject.StaticLoadCases)
         {
            ServiceCase visCase = new ServiceCase(feaCase.ProductID, LoadSource.Other_Loads, true, false, true);
            if (feaCase.IncludesSelfWeight)
            {
               visCase.SelfWeightType = ServiceCase.SelfWeight.CustomFactors;
               foreach (Cartesian direction in CartesianHelpers.Cartesians)
               {
                  visCase.SelfWeightFactor(feaCase.GravityFactor(direction), direction);
               }
            }

            Add(visCase, BuildNodeLoads(feaCase.NodalLoads, nodeMap));
            Add(visCase, BuildPlateLoads(feaCase.PlateLoads, plateMap));
            Add(visCase, BuildMemberLoads(feaCase.MemberLoads, memberMap));

            string msg = project.Add(visCase);
            if (msg != null)
            {
               throw new IXRARIXException(msg);
            }
         }
      }

      /// <summary>
      /// Pairs each combination entry with its static case and groups the pairs by entry name. Only
      /// the first pair per name is kept, so each name becomes one service case built from the
      /// first static case that lists it.
      /// </summary>
      private void AddServiceCaseLoads(
         DataOnlyProject project,
         IReadOnlyDictionary<int, Node> nodeMap,
         IReadOnlyDictionary<int, Plate> plateMap,
         IReadOnlyDictionary<int, Member> memberMap)
      {
         project.ClearServiceCases();
         project.ClearBldgCodes();
         var consistentFactors = from fea in mFEAProject.StaticLoadCases
            where fea.CombinationInfo != null
            from info in fea.CombinationInfo
            select (Info: info, StaticCase: fea) into pair
            group pair by pair.Info.Name
            into name
            select name.DistinctBy(pair => pair.StaticCase.ProductID).First();

         foreach ((CombinationCase info, StaticLoadCase feaCase) in consistentFactors)
         {
            ServiceCase visCase = new ServiceCase(info.Name, LoadUtilities.FindLoadSourceFromName(info.Source).Value, false, false, true);
            if (info.Gravity.Length > 0)
            {
               visCase.SelfWeightType = ServiceCase.SelfWeight.CustomFactors;
               foreach (Cartesian direction in CartesianHelpers.Cartesians)
               {
                  visCase.SelfWeightFactor(info.Gravity.Component(direction), direction);
               }
            }

            // Only loads whose CaseInfo is this exact entry object are taken, so loads tagged by
            // another static case's entry of the same name are not included.
            Add(visCase, BuildNodeLoads(feaCase.NodalLoads.Where(l => ReferenceEquals(l.CaseInfo, info)), nodeMap));
            Add(visCase, BuildPlateLoads(feaCase.PlateLoads.Where(l => ReferenceEquals(l.CaseInfo, info)), plateMap));
            Add(visCase, BuildMemberLoads(feaCase.MemberLoads.Where(l => ReferenceEquals(l.CaseInfo, info)), memberMap));

            // Dividing by the entry's factor restores service-level values; a factored load of 16
            // with factor 1.6 becomes 10.
            foreach (Load load in visCase.Loads)
            {
               load.Scale(1 / info.Factor, 0);
            }

            string msg = project.Add(visCase);
            if (msg != null)
            {
               throw new IXRARIXException(msg);
            }
         }

         // Each static case with combination info becomes a custom combination that re-applies
         // each entry's factor to the service case of the same name.
         foreach (StaticLoadCase feaCase in mFEAProject.StaticLoadCases)
         {
            if (feaCase.CombinationInfo != null)
            {
               FactoredCombination custom = BuildCustomCombo(project.LoadManager.ServiceCases, feaCase);
               project.Add(custom);
            }
         }
      }

      /// <summary>
      /// Every entry name has a service case, because AddServiceCaseLoads built one for every name
      /// before this runs.
      /// </summary>
      private static FactoredCombination BuildCustomCombo(IEnumerable<ServiceCase> serviceCases, StaticLoadCase fea)
      {
         FactoredCombination combo = new FactoredCombination(fea.ProductID, "Custom", CombinationType.NoDesign, false, true);
         foreach (CombinationCase info in fea.CombinationInfo)
         {
            ServiceCase serviceCase = serviceCases.First(s => s.Name == info.Name);
            combo.AddServiceCase(serviceCase, info.Factor);
         }

         return combo;
      }
      
      /// <summary>
      /// Checks for cancellation before each batch of loads; AddLoads reports failure through the
      /// Change object, which is turned into an exception.
      /// </summary>
      private void Add<T>(ServiceCase sc, IEnumerable<T> loads) where T : Load, new()
      {
         mProgress.ThrowIfCanceled();
         Change change = new Change(ChangeType.Data);
         sc.AddLoads(loads, change, false);
         if (change.ErrorMsg != null)
         {
            throw new IXRARIXException(change.ErrorMsg);
         }
      }

      /// <summary>
      /// These three builders delegate to VACombineLoads; this one is public so it can be used
      /// outside this class.
      /// </summary>
      public static IEnumerable<NodeLoad> BuildNodeLoads(IEnumerable<NodalLoad> feaLoads, IReadOnlyDictionary<int, Node> nodeMap)
      {
         return VACombineLoads.BuildNodeLoads(feaLoads, nodeMap);
      }

      private static IEnumerable<PlateLoad> BuildPlateLoads(IEnumerable<FEA.Load.PlateLoad> fea, IReadOnlyDictionary<int, Plate> plates)
      {
         return VACombineLoads.BuildPlateLoads(fea, plates);
      }

      private static IEnumerable<MemberLoad> BuildMemberLoads(IEnumerable<FEA.Load.MemberLoad> fea, IReadOnlyDictionary<int, Member> members)
      {
         return VACombineLoads.BuildMemberLoads(fea, members);
      }
   }
}
