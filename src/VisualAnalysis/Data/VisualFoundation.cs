using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Extensions;
using IXRARIX.Data.Load;
using IXRARIX.Data.Shapes;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Data.Management;

namespace IXRARIX.VisualAnalysis.Data
{
	public static class VisualFoundation
	{
		#region Variables

		static string mVFExecutable;

		#endregion

		public static bool IsInstalled()
		{
			// Check to see if we need to find the VF executable
			mVFExecutable = FileAssociation.GetExecFileAssociatedToExtension(".vfp");
			// The file association must exist, its path must contain the program name in any
			// letter case, and the file must exist. The found path is kept in mVFExecutable for
			// Design to launch.
			return mVFExecutable != null && mVFExecutable.ToLower().Contains("visualfoundation") && File.Exists(mVFExecutable);
		}

		public static Foundation Design(IReadOnlyVAProject project, Foundation foundation, Change change)
		{
			Debugging.AssertObject(project, "project");
			Debugging.AssertObject(foundation, "foundation");
			Debugging.AssertObject(change, "change");

			if (!IsInstalled())
			{
				change.ErrorMsg =
				 "We are unable to locate the VisualFoundation program. Please make sure you have VisualFoundation installed before using this feature.";
				return null;
			}

			bool hasNodes = false;
			foreach (ServiceCase sc in project.LoadManager.ServiceCases)
			{
				if (sc.IsEmpty)
					continue;

				// Result cases are matched to service cases by name. A non-empty service case with
				// no result means the analysis is incomplete, so design stops here.
				ResultCase resultCase = project.Results.FirstOrDefault(r => r.Parent.Name == sc.Name);
				if (resultCase == null)
				{
					change.ErrorMsg =
					 "Foundation design is not available because the analysis is not complete or there are no service cases set to 'Include in analysis'.  Wait for the analysis to complete or use the load case manager and turn on the 'Include in analysis' option for the service cases.";
					return null;
				}

				foreach (NodeResult result in resultCase.NodeResults)
				{
					// At least one node result must fall inside the foundation area. Edge hits do
					// not count here, though the writer does include them.
					if (foundation.HitTest(result.ModelObject) == ETAreaHit.AREA_HIT)
					{
						hasNodes = true;
					}
				}
			}

			if (!hasNodes)
			{
				change.ErrorMsg =
				 "There are no nodal reactions for " + foundation.Name +
				 ".  Please make sure that a supported node lies on this foundation.";
				return null;
			}

			// Create a temporary file that VisualFoundation can use as input
			string file = DataFolders.GetTempFile(".vfp");

			try
			{
				// Write out the VisualFoundation readable temp file
				if (!CreateVisualFoundationData(file, foundation, project, change))
					return null;

				// Start VisualFoundation
				Process visualFoundation = new()
				{
					StartInfo =
					{
						FileName = mVFExecutable,
						Arguments = "\"-VA\" " + file.Quote()
					}
				};
				visualFoundation.Start();
				// This blocks until the external program closes. It reads its results back from
				// the same temp file it was given as input.
				visualFoundation.WaitForExit();

				int exitCode = visualFoundation.ExitCode;
				if (exitCode != 0)
				{
					change.ErrorMsg = $"VisualFoundation exited with an error code of {exitCode}. Please contact IXRARIX technical support for help.";
					return null;
				}

				// Read the newly written temporary file
				if (File.Exists(file) && ReadVisualFoundationData(file, foundation, change, out List<IPoint3D> boundary, out double thickness))
				{
					// The new foundation takes the original's name and extra settings, with the
					// designed outline and thickness.
					return new Foundation(foundation.Name, boundary, foundation)
					{
						Thickness = thickness
					};
				}
			}
			catch (Exception ex)
			{
				change.ErrorMsg = "Design Foundation Error: " + ex.Message;
				Log.Error(change.ErrorMsg);
			}

			return null;
		}

		static bool CreateVisualFoundationData(string file, Foundation foundation,
		 IReadOnlyVAProject theProject, Change change)
		{
			// Open the temporary file that will be used to communicate with VisualFoundation
			FileStream fs = File.Open(file, FileMode.OpenOrCreate, FileAccess.Write);
			if (!fs.CanWrite)
			{
				change.ErrorMsg = "Cannot open temp file to store foundation information.";
				return false;
			}

			using (BinaryWriter fileWriter = new BinaryWriter(fs))
			{
				// Write the unchanging version number so we know what file version we are working with
				fileWriter.Write(8);

				// Write out data for the outside boundary
				int boundaryCount = foundation.OutsideBoundary.CornerCount;
				fileWriter.Write(boundaryCount);
				foreach (var p in foundation.OutsideBoundary.CornerPoints)
				{
					// Boundary corners are written in the foundation's local 2D coordinates, as x
					// then y pairs.
					foundation.GetLocal(p, out double x, out double y);
					fileWriter.Write(x);
					fileWriter.Write(y);
				}

				// Write the footing thickness
				double thickness = foundation.Thickness;
				fileWriter.Write(thickness);

				// Write the name of the building so we have some easy way to reference it later
				fileWriter.Write(!string.IsNullOrEmpty(theProject.Criteria.ProjectTitle) ? theProject.Criteria.ProjectTitle : "Untitled VisualAnalysis Project");

				// Now for the hard part, we have to figure out
				// which members and nodes intersect with the foundation.
				List<IPoint3D> outsideNodes = new List<IPoint3D>();
				foreach (Node n in theProject.Model.AllNodes)
				{
					if (foundation.HitTest(n) != ETAreaHit.NO_HIT)
						outsideNodes.Add(n);
				}

				List<Member> memberList = new List<Member>();    // List of coplanar members
				List<Node> listToInclude = new List<Node>();     // All nodes that we want to tell VisualFoundation about
				List<Node> onceIncluded = new List<Node>();

				foreach (Member m in theProject.Model.Members)
				{
					//If the members are coplanar and part of the boundary
					//Must add them since they have a load on us

					// Check Node1
					if (m.LocalX.IsParallel(foundation.NormalDirection) && foundation.HitTest(m.Node1) != ETAreaHit.NO_HIT)
					{
						memberList.Add(m);
						onceIncluded.Add(m.Node1);
					}
					else if (m.LocalX.IsParallel(foundation.NormalDirection) && foundation.HitTest(m.Node2) != ETAreaHit.NO_HIT)
					{
						// Check Node2
						memberList.Add(m);
						onceIncluded.Add(m.Node2);
					}
				}

				foreach (Member m in theProject.Model.Members)
				{
					// If the members are not coplanar with our foundation
					// Must add the endpoints as nodal reactions on the edge
					if (foundation.HitTest(m.Node1) != ETAreaHit.NO_HIT && !listToInclude.Contains(m.Node1) && !onceIncluded.Contains(m.Node1))
					{
						listToInclude.Add(m.Node1);
						onceIncluded.Add(m.Node1);
					}
					else if (foundation.HitTest(m.Node2) != ETAreaHit.NO_HIT && !listToInclude.Contains(m.Node2) && !onceIncluded.Contains(m.Node2))
					{
						listToInclude.Add(m.Node2);
						onceIncluded.Add(m.Node2);
					}
				}

				// This count covers columns and nodal reactions together. The reader expects all
				// column records first, then all node records, in that order.
				int elementsCount = memberList.Count + listToInclude.Count;

				fileWriter.Write(elementsCount);

				// Write out info for the members first
				foreach (Member m in memberList)
				{
					if (foundation.HitTest(m.Node1) != ETAreaHit.NO_HIT)
					{
						fileWriter.Write(m.Name);

						Node n = m.Node1;
						foundation.GetLocal(n, out double x_mbr, out double y_mbr);
						fileWriter.Write(x_mbr);
						fileWriter.Write(y_mbr);
					}
					else
					{
						fileWriter.Write(m.Name);

						Node n = m.Node2;
						foundation.GetLocal(n, out double x_mbr, out double y_mbr);
						fileWriter.Write(x_mbr);
						fileWriter.Write(y_mbr);
					}

					fileWriter.Write(m.Beta);

					// Round sections write a flag and a radius, taken as half the outline's Y
					// extent. Other sections write a flag, the X extent as width and the Y extent
					// as depth. For example, a 10 by 20 rectangle writes false, 10, 20.
					if (m.Section.BaseShape is ICircle || m.Section.BaseShape is IPipe)
					{
						bool round = true;
						fileWriter.Write(round);

						double radius = m.Section.BaseShape.OutlinePolygon(0).MaximumLengthY / 2;
						fileWriter.Write(radius);
					}
					else
					{
						bool round = false;

						IPolygon3D poly = m.Section.BaseShape.OutlinePolygon(0);
						double width = poly.MaximumLengthX, depth = poly.MaximumLengthY;

						fileWriter.Write(round);
						fileWriter.Write(width);
						fileWriter.Write(depth);
					}
				}

				// Write out nodal reactions next
				foreach (Node n in listToInclude)
				{
					fileWriter.Write(n.Name);

					foundation.GetLocal(n, out double x_node, out double y_node);
					fileWriter.Write(x_node);
					fileWriter.Write(y_node);

					//Initial triangular thickness of this point
					double tt = 0.0;
					fileWriter.Write(tt);

					// VF doesn't use these currently
					bool bHasElevation = false;
					fileWriter.Write(bHasElevation); // Not used by VF

					// Not used by VF
					double cwidth = 12, cdepth = 12;
					fileWriter.Write(cwidth);
					fileWriter.Write(cdepth);
				}

				// Now write out any plates that share exactly two edges with the foundation
				// These can be thought of as attached pedestal walls
				List<Plate> plateList = new List<Plate>();
				foreach (Plate p in theProject.Model.AllPlates)
				{
					double tol = foundation.OutsideBoundary.CloseTolerance;
					// Plates lying in the foundation plane are skipped. Only plates with exactly
					// two corners touching the foundation are kept, and those are treated as
					// pedestal walls.
					if (foundation.OutsideBoundary.Plane.AllInPlane(p.CornerPoints, tol))
						continue;

					IPoint3D point1 = null;
					IPoint3D point2 = null;
					int intersections = 0;
					foreach (IPoint3D corner in p.CornerPoints)
					{
						if (foundation.HitTest(corner) != ETAreaHit.NO_HIT)
						{
							if (point1 == null)
								point1 = corner;
							else if (point2 == null)
								point2 = corner;

							++intersections;
						}
					}

					if (point1 != null && point2 != null && intersections == 2)
						plateList.Add(p);
				}

				elementsCount = plateList.Count;
				fileWriter.Write(elementsCount);

				foreach (Plate p in plateList)
				{
					fileWriter.Write(p.Name);
					thickness = p.Thickness;
					fileWriter.Write(thickness);

					// We default to point one of the plate since this is the first point we attach on.
					IPoint3D point1 = null;
					IPoint3D point2 = null;
					// The corner search repeats the filter above, so both points are always found.
					// Their order follows CornerPoints.
					foreach (var corner in p.CornerPoints)
					{
						if (foundation.HitTest(corner) != ETAreaHit.NO_HIT)
						{
							if (point1 == null)
								point1 = corner;
							else if (point2 == null)
								point2 = corner;
						}
					}

					if (point1 == null || point2 == null)
						return false; // Should not happen. Checked above

					foundation.GetLocal(point1, out double x, out double y);
					fileWriter.Write(x);
					fileWriter.Write(y);

					foundation.GetLocal(point2, out x, out y);
					fileWriter.Write(x);
					fileWriter.Write(y);
				}

				// Write out the number of service cases we are writing out
				// VF doesn't like it if we send it a service case that doesn't have any loads
				int ssCount = 0;
				foreach (ServiceCase sc in theProject.LoadManager.ServiceCases)
				{
					if (!sc.IncludeInBuildingCodes)
						continue;

					// This count must use the same filter as the loop that writes cases,
					// IncludeInBuildingCodes plus an existing result. Otherwise the stated count
					// and the number of written blocks will differ. Empty cases are not filtered
					// here, unlike the check in Design.
					if (theProject.Results.FirstOrDefault(rc => rc.Parent.Name == sc.Name) != null)
					{
						++ssCount;
					}
				}

				fileWriter.Write(ssCount);

				// VA does not save the total node count, so we must figure it out
				int totalNodeCount = outsideNodes.Count;

				fileWriter.Write(totalNodeCount);

				foreach (ServiceCase sc in theProject.LoadManager.ServiceCases)
				{
					if (!sc.IncludeInBuildingCodes)
						continue;

					ResultCase rc = theProject.Results.FirstOrDefault(r => r.Parent.Name == sc.Name);

					if (rc != null)
					{
						LoadSource source = foundation.GetServiceCaseLoadSource(sc);
						string name = sc.IsUserDefined ? sc.Name : LoadUtilities.LoadSourceNameShort(source);
						fileWriter.Write(name); // Name
						uint stype = (uint)source;
						fileWriter.Write(stype);
						int patternIndex = sc.LoadPattern;
						fileWriter.Write(patternIndex);

						//Get the local axes of us (foundation)
						foundation.GetLocalAxes(out IVector3D localX, out IVector3D localY, out IVector3D localZ);

						// Every node in outsideNodes is written for each service case, and
						// totalNodeCount has already been written. A node that cannot be matched
						// therefore aborts the whole write, because skipping it would leave the
						// count wrong.
						for (int node = 0; node < totalNodeCount; node++)
						{
							IPoint3D c = outsideNodes[node];

							//Theoretically should only be one, but possibility of multiple nodes in same place
							Node n = theProject.Model.Nodes.FirstOrDefault(n => DoubleUtility.IsZero(n.DistanceSquaredTo(c))) ??
									 theProject.Mesh.DataNodes.FirstOrDefault(n => DoubleUtility.IsZero(n.DistanceSquaredTo(c)));

							if (n != null)
							{
								foundation.GetLocal(n, out double nodeX, out double nodeY);
								fileWriter.Write(nodeX);
								fileWriter.Write(nodeY);

								double fyReaction = 0.0;
								double maxYOverturning = 0.0;
								double minXOverturning = 0.0, minYOverturning = 0.0;
								double pzReaction = 0.0;

								NodeResult nr = rc.NodeResults.FirstOrDefault(r => r.NodeName == n.Name);
								if (nr != null)
								{
									// Reactions are projected onto the foundation's local axes and
									// negated, so the footing receives the load the support
									// applies to it. Local X is the foundation normal, which makes
									// this the axial push into the slab.
									pzReaction = -(localX.X * nr.Reaction(GlobalDOF.DX) +
									               localX.Y * nr.Reaction(GlobalDOF.DY) +
									               localX.Z * nr.Reaction(GlobalDOF.DZ));
									//Though y and x are essentially symmetric, it is possible they are not
									maxYOverturning = -(localY.X * nr.Reaction(GlobalDOF.DX) +
									                    localY.Y * nr.Reaction(GlobalDOF.DY) +
									                    localY.Z * nr.Reaction(GlobalDOF.DZ));

									// Moments use the rotational reactions (RX, RY, RZ) projected
									// on local Y, while maxYOverturning above uses the
									// translational ones. The names do not follow the axis
									// pairing, so keep the write order below rather than renaming
									// by meaning.
									minYOverturning = -(localY.X * nr.Reaction(GlobalDOF.RX) +
									                    localY.Y * nr.Reaction(GlobalDOF.RY) +
									                    localY.Z * nr.Reaction(GlobalDOF.RZ));

									fyReaction = -(localZ.X * nr.Reaction(GlobalDOF.DX) +
									               localZ.Y * nr.Reaction(GlobalDOF.DY) +
									               localZ.Z * nr.Reaction(GlobalDOF.DZ));

									minXOverturning = -(localX.X * nr.Reaction(GlobalDOF.RX) +
									                    localX.Y * nr.Reaction(GlobalDOF.RY) +
									                    localX.Z * nr.Reaction(GlobalDOF.RZ));
								}

								// Add in any spring reactions connected to this node
								foreach (Spring s in theProject.Model.Springs)
								{
									if (s.Node == n)
									{
										SpringResult spring = rc.SpringResults.FirstOrDefault(r => r.Spring.Name == s.Name);
										double fx = 0, fy = 0, fz = 0;
										if (spring != null)
										{
											double springForce = spring.LocalForce;
											fx = springForce * s.DirectionX;
											fy = springForce * s.DirectionY;
											fz = springForce * s.DirectionZ;
										}

										// Only local spring force reaction
										if (spring != null && s.SpringType == DOFType.Translation)
										{
											// Force-type springs add their force, resolved into
											// global components, to the translational reactions.
											// Other spring types add the same components to the
											// moment terms instead.
											fyReaction -= fx * localZ.X + fy * localZ.Y + fz * localZ.Z;
											pzReaction -= fx * localX.X + fy * localX.Y + fz * localX.Z;
											maxYOverturning -= fx * localY.X + fy * localY.Y + fz * localY.Z;
										}
										else if (spring != null)
										{
											// Moments treated as positive convention
											// VisualFoundation will reverse sign
											minXOverturning -= fx * localX.X + fy * localX.Y + fz * localX.Z;
											minYOverturning -= fx * localY.X + fy * localY.Y + fz * localY.Z;
										}
									}
								}

								// The write order per node is fixed: vertical, X moment, Y moment,
								// normal force, then Y shear. It must stay in step with the reader
								// on the other side.
								fileWriter.Write(fyReaction);
								fileWriter.Write(minXOverturning);
								fileWriter.Write(minYOverturning);
								fileWriter.Write(pzReaction);
								fileWriter.Write(maxYOverturning);
							}
							else
								return false;
						}
					}
				}

				// Write out the seismic data we use for cost factor calculations
				double value = theProject.Criteria.OmegaX;
				fileWriter.Write(value);
				value = theProject.Criteria.OmegaY;
				fileWriter.Write(value);

				// When VisualFoundation says "risk", it really means "important"
				int iValue = (int)theProject.Criteria.RiskCategory;
				fileWriter.Write(iValue);

				value = theProject.Criteria.SDS;
				fileWriter.Write(value);

				bool bValue = theProject.Criteria.Type5Irregularity;
				fileWriter.Write(bValue);

				value = theProject.Criteria.RhoX;
				fileWriter.Write(value);

				value = theProject.Criteria.RhoY;
				fileWriter.Write(value);

				short seismicCategory = (short)theProject.Criteria.SeismicDesignCategory;
				fileWriter.Write(seismicCategory); // Not used by VF

				fileWriter.Write(theProject.Criteria.OmegaZ); // Not used by VF
				value = theProject.Criteria.RhoZ; // Not used by VF
				fileWriter.Write(value);

				string szValue = theProject.Criteria.BillingInformation ?? "";
				fileWriter.Write(szValue); // Not used by VF

				szValue = theProject.Criteria.ProjectNotes ?? "";
				fileWriter.Write(szValue); // Not used by VF

				// Now write out any factored load combinations
				// Start by telling VF how many factored combos there are
				iValue = 0; // Not used by VF

				fileWriter.Write(iValue);

				int numFactors = 0;
				foreach (FactoredCombination fc in theProject.LoadManager.FactoredCombinations)
				{
					if (!fc.IsAutoGenerated && fc.CombinationType != CombinationType.NoDesign && fc.CombinationType != CombinationType.Deflections)
					{
						++numFactors;
					}
				}

				fileWriter.Write(numFactors);

				foreach (FactoredCombination fc in theProject.LoadManager.FactoredCombinations)
				{
					if (!fc.IsAutoGenerated && fc.CombinationType != CombinationType.NoDesign && fc.CombinationType != CombinationType.Deflections)
					{
						// VF will show this name so write out source information next to it
						fileWriter.Write(fc.Name + " (VA Custom)");

						//Second item - number of service cases
						int nqty = fc.CasesAndFactors.Count;
						fileWriter.Write(nqty);

						//Is this one used for strength
						int iIsStrength = 0;

						if (fc.CombinationType == CombinationType.Strength)
							iIsStrength = 1;

						fileWriter.Write(iIsStrength);

						// Is this one used for allowable
						iIsStrength = 0;

						if (fc.CombinationType == CombinationType.AllowableAndDeflections || fc.CombinationType == CombinationType.Allowable)
							iIsStrength = 1;

						fileWriter.Write(iIsStrength);

						// Keys and values are paired by index. This relies on the dictionary's
						// Keys and Values enumerating in the same order.
						for (int i = 0; i < nqty; i++)
						{
							ServiceCase sc = fc.CasesAndFactors.Keys.ToList()[i];
							double factor = fc.CasesAndFactors.Values.ToList()[i];

							fileWriter.Write(sc.Name);
							fileWriter.Write(factor);
						}
					}
				}

				return true;
			}
		}

		static bool ReadVisualFoundationData(string fileName, Foundation foundation, Change change,
		 out List<IPoint3D> boundary, out double thickness)
		{
			// VF shifts the outline points to be region relative, so add them back in
			boundary = new List<IPoint3D>();

			thickness = 0.0;

			// Open the temporary file that written out after VF was closed
			FileStream fs = File.Open(fileName, FileMode.Open);
			if (!fs.CanRead)
			{
				change.ErrorMsg = "Could not read VisualFoundation generated file: " + fileName;
				return false;
			}

			using (BinaryReader fileReader = new BinaryReader(fs))
			{
				int version = fileReader.ReadInt32();
				// The reader accepts file versions 1 through 8. The writer always stamps 8, so
				// raising the written version also means widening this range.
				if (version < 1 || version > 8)
					return false;

				int bounds = fileReader.ReadInt32();

				// The returned outline is offset by the local position of the global origin. That
				// offset is subtracted before converting each point back to global coordinates.
				foundation.GetLocal(Point3D.Origin, out double offsetX, out double offsetY);
				for (int i = 1; i <= bounds; ++i)
				{
					double x = fileReader.ReadDouble() - offsetX;
					double y = fileReader.ReadDouble() - offsetY;

					Point3D p = foundation.@global(x, y);
					boundary.Add(p);
				}

				double newValue = fileReader.ReadDouble();
				// Only thickness values strictly between 0 and 100000 are accepted. Zero, negative
				// or absurd values fail the whole read.
				if (newValue > 0 && newValue < 100000)
				{
					thickness = newValue;
				}
				else
				{
					change.ErrorMsg = "VisualFoundation returned an invalid footing thickness.";
					return false;
				}
			}

			return true;
		}
	}
}
