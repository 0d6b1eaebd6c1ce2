/*
 * Builds and caches the per-element analysis objects for a structural model, computes their
 * stiffness and mass, and turns a solved displacement vector into member, cable, plate and spring
 * results. doElementSetup must run first. It attaches an engine object to each model member and
 * plate through SetEngineObject, reusing a cached AnalysisMember or AnalysisPlate that compares
 * equal within a window of recent entries, and then drops cached objects nobody uses.
 * doLinearMatrices then computes stiffness for the elements, tracking the largest and smallest
 * stiffness diagonal. The Recover methods read v through node indices, unpack element output
 * blocks of 12 values per location, and store the results in a ResultCase. Every NullCheck and
 * ConditionCheck also polls the project's stop flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Model;
using IXRARIX.FEA.Results.Engine;
using IXRARIX.FEA.ShapeAnalysis;

namespace IXRARIX.FEA.Engine;

public class AnalysisElementCalculations
{
	/// <summary>
	/// Supplies the project, the model and RequiresIteration, and is passed into every engine
	/// object created here.
	/// </summary>
	private AnalysisEngine theEngine;

	/// <summary>
	/// Cache that survives between doElementSetup calls. UsageCount is the number of model members
	/// sharing an entry, and entries left at zero are removed at the end of setup.
	/// </summary>
	private List<AnalysisMember> mMembers;

	private List<AnalysisPlate> mPlates;

	/// <summary>
	/// Rebuilt from scratch on each setup and never reused across calls.
	/// </summary>
	private List<AnalysisTorsionalPlate> mTorsionalPlates;

	/// <summary>
	/// Running extremes passed by ref into each element's CalculateLinearStiffness. Both are reset
	/// to 0 at the start of doLinearMatrices.
	/// </summary>
	private double m_maximumStiffnessDiagonal;

	private double m_minimumStiffnessDiagonal;

	/// <summary>
	/// Bounds the reuse search: firstIndex = lastIndex - 100 and the range is inclusive. With 250
	/// cached entries, indices 149..249 are checked.
	/// </summary>
	public const int CACHE_SIZE = 100;

	public StructuralProject theProject => theEngine.theProject;

	public StructuralModel theModel => theEngine.theModel;

	public int UniqueMembers => mMembers.Count;

	public int UniquePlates => mPlates.Count;

	public AnalysisElementCalculations(AnalysisEngine theEngine)
	{
		mMembers = new List<AnalysisMember>();
		mPlates = new List<AnalysisPlate>();
		mTorsionalPlates = new List<AnalysisTorsionalPlate>();
		this.theEngine = theEngine;
		m_maximumStiffnessDiagonal = 0.0;
		m_minimumStiffnessDiagonal = 0.0;
	}

	/// <summary>
	/// For each plate, builds a 6-value-per-node vector with an extra center slot and adds the
	/// translations into the plate's raw displacements. For each member, linearly interpolates the
	/// end-node translations along its result locations.
	/// </summary>
	public void DoRecoverDisplacements(double[] v, AnalysisNodeCalculations nc, ResultCase pRC)
	{
		NullCheck(pRC);
		foreach (Plate plate in theModel.Plates)
		{
			NullCheck(plate);
			PlateResult plateResult = pRC.GetOrAddResult(plate);
			NullCheck(plateResult);
			// For a quad this is 6*(4+1)=30 values. The last six hold the center values.
			int dispLength = 6 * (plate.NodeCount + 1);
			double[] disp = new double[dispLength];
			for (int i = 0; i < plate.NodeCount; i++)
			{
				Node pN = plate.Node(i);
				NodalResult nodalResult = pRC.Result(pN);
				disp[i * 6] = nodalResult.Displacement(GlobalDOF.DX);
				disp[i * 6 + 1] = nodalResult.Displacement(GlobalDOF.DY);
				disp[i * 6 + 2] = nodalResult.Displacement(GlobalDOF.DZ);
				disp[i * 6 + 3] = nodalResult.Displacement(GlobalDOF.RX);
				disp[i * 6 + 4] = nodalResult.Displacement(GlobalDOF.RY);
				disp[i * 6 + 5] = nodalResult.Displacement(GlobalDOF.RZ);
			}
			for (int dof = 0; dof < 6; dof++)
			{
				// The default center value is the per-DOF mean of the nodes; for example, DX
				// values 1, 2, 3 and 4 give 2.5.
				disp[dispLength - 6 + dof] = Enumerable.Range(0, plate.NodeCount).Average((int iNode) => disp[iNode * 6 + dof]);
			}
			if (!plate.IsATriangle)
			{
				// When EngineObject is not an AnalysisPlate, the averaged center values are kept.
				if (plate.EngineObject is AnalysisPlate analysisPlate)
				{
					analysisPlate.GetCenterDisplacements(disp);
				}
			}
			else
			{
				Polygon3D polygon3D = new Polygon3D(plate.Nodes);
				IPoint3D centroid = polygon3D.Centroid;
				bool interpolated = plate.SetupPlateInterpolation(centroid.X, centroid.Y, centroid.Z, out var pPCs, out var pLocs);
				// For triangles the interpolated centroid values are substituted for the average.
				// When interpolation setup fails, the average stays
				// unchanged.
				if (interpolated)
				{
					// Only the center slot is cleared, so the += accumulation below starts from
					// zero while the node entries it reads stay intact.
					Array.Clear(disp, dispLength - 6, 6);
				}
				for (int i = 0; i < 3; i++)
				{
					if (interpolated)
					{
						int nodeIndex = pLocs[i].NodeIndex();
						// pLocs maps each weight to a node. With weights 0.5, 0.25 and 0.25 on DX
						// values 2, 4 and 8, the center DX is 1+1+2=4.
						disp[dispLength - 6] += disp[nodeIndex * 6] * pPCs[i];
						disp[dispLength - 6 + 1] += disp[nodeIndex * 6 + 1] * pPCs[i];
						disp[dispLength - 6 + 2] += disp[nodeIndex * 6 + 2] * pPCs[i];
						disp[dispLength - 6 + 3] += disp[nodeIndex * 6 + 3] * pPCs[i];
						disp[dispLength - 6 + 4] += disp[nodeIndex * 6 + 4] * pPCs[i];
						disp[dispLength - 6 + 5] += disp[nodeIndex * 6 + 5] * pPCs[i];
					}
				}
			}
			// The raw layout is three translations per point: point 0 is the center and point i+1
			// is node i. A quad therefore uses 15 entries. Values are added with +=, so they
			// accumulate onto what is already stored.
			double[] rawDisplacements = plateResult.GetRawDisplacements();
			for (int i = 0; i < plate.NodeCount; i++)
			{
				int point = i + 1;
				rawDisplacements[point * 3] += disp[i * 6];
				rawDisplacements[point * 3 + 1] += disp[i * 6 + 1];
				rawDisplacements[point * 3 + 2] += disp[i * 6 + 2];
			}
			rawDisplacements[0] += disp[plate.NodeCount * 6];
			rawDisplacements[1] += disp[plate.NodeCount * 6 + 1];
			rawDisplacements[2] += disp[plate.NodeCount * 6 + 2];
			plateResult.SetRawDisplacements(rawDisplacements);
		}
		foreach (Member member in theModel.Members)
		{
			NullCheck(member);
			MemberResult memberResult = pRC.GetOrAddResult(member);
			NullCheck(memberResult);
			int locations = memberResult.Locations;
			// At least two locations are required because the fraction divides by locations-1.
			// With 5 locations the fractions are 0, 0.25, 0.5, 0.75 and 1.
			ConditionCheck(locations > 1);
			double[,] rawDisplacements2 = new double[locations, 6];
			// The array allocated on the previous line is replaced by the one the result returns.
			rawDisplacements2 = memberResult.GetRawDisplacements();
			Node pN = member.Node1;
			NullCheck(pN);
			NodalResult nodalResult2 = pRC.Result(pN);
			NullCheck(nodalResult2);
			Node node = member.Node2;
			NullCheck(node);
			NodalResult nodalResult3 = pRC.Result(node);
			NullCheck(nodalResult3);
			for (int i = 0; i < locations; i++)
			{
				double fraction = (double)i / (locations - 1);
				// Columns 3-5 receive the interpolated translations and columns 0-2 are zeroed.
				// For example, DX of 0 at Node1 and 4 at Node2 gives 2 at location index 2 of 5.
				rawDisplacements2[i, 3] = (1.0 - fraction) * nodalResult2.Displacement(GlobalDOF.DX) + fraction * nodalResult3.Displacement(GlobalDOF.DX);
				rawDisplacements2[i, 4] = (1.0 - fraction) * nodalResult2.Displacement(GlobalDOF.DY) + fraction * nodalResult3.Displacement(GlobalDOF.DY);
				rawDisplacements2[i, 5] = (1.0 - fraction) * nodalResult2.Displacement(GlobalDOF.DZ) + fraction * nodalResult3.Displacement(GlobalDOF.DZ);
				rawDisplacements2[i, 0] = 0.0;
				rawDisplacements2[i, 1] = 0.0;
				rawDisplacements2[i, 2] = 0.0;
			}
			memberResult.SetRawDisplacements(rawDisplacements2);
		}
	}

	/// <summary>
	/// Resets all usage counts, maps each model member and plate to a cached or new engine object,
	/// and then prunes cached objects with no users.
	/// </summary>
	public void doElementSetup()
	{
		foreach (AnalysisMember mMember in mMembers)
		{
			NullCheck(mMember);
			mMember.UsageCount = 0;
		}
		foreach (AnalysisPlate mPlate in mPlates)
		{
			NullCheck(mPlate);
			mPlate.UsageCount = 0;
		}
		mTorsionalPlates.Clear();
		// Captured once. The check below reads the property again, and both must be false for a
		// cached member to be reused.
		bool requiresIteration = theEngine.RequiresIteration;
		foreach (Member member in theModel.Members)
		{
			NullCheck(member);
			bool found = false;
			// When iteration is required, every member gets a fresh AnalysisMember. The old cache
			// entries stay at usage 0 and are pruned below.
			if (!theEngine.RequiresIteration)
			{
				int lastIndex = mMembers.Count - 1;
				int firstIndex = lastIndex - CACHE_SIZE;
				if (firstIndex < 0)
				{
					firstIndex = 0;
				}
				for (int i = firstIndex; i <= lastIndex; i++)
				{
					NullCheck(mMembers[i]);
					if (!requiresIteration && mMembers[i].IsSameAs(member))
					{
						mMembers[i].UsageCount++;
						found = true;
						member.SetEngineObject(mMembers[i]);
						break;
					}
				}
			}
			if (!found)
			{
				AnalysisMember analysisMember = new AnalysisMember(theEngine, member);
				NullCheck(analysisMember);
				analysisMember.UsageCount++;
				mMembers.Add(analysisMember);
				member.SetEngineObject(analysisMember);
			}
		}
		// Walks backwards so that RemoveAt does not shift indices that are still to be visited.
		for (int index = mMembers.Count - 1; index >= 0; index--)
		{
			NullCheck(mMembers[index]);
			if (mMembers[index].UsageCount < 1)
			{
				mMembers.RemoveAt(index);
			}
		}
		// plateNumber numbers torsional plates from 1. plateCount counts every entry Plates
		// yields, including null ones, which are skipped below.
		int plateNumber = 0;
		int plateCount = theModel.Plates.Count();
		foreach (Plate plate in theModel.Plates)
		{
			// A null plate is skipped silently, whereas a null member fails NullCheck.
			if (plate != null && !theModel.IsTorsionAnalysis)
			{
				bool found = false;
				// Plates use the same window of the last 100 cached objects as members. With an
				// empty cache lastIndex is -1 and the loop body never runs.
				int lastIndex = mPlates.Count - 1;
				int firstIndex = lastIndex - CACHE_SIZE;
				if (firstIndex < 0)
				{
					firstIndex = 0;
				}
				int index = firstIndex;
				for (; index <= lastIndex; index++)
				{
					NullCheck(mPlates[index]);
					if (mPlates[index].IsSameAs(plate))
					{
						mPlates[index].IncrementUsageCount();
						found = true;
						plate.SetEngineObject(mPlates[index]);
						break;
					}
				}
				if (!found)
				{
					// Unlike members, plates are matched against the cache whatever
					// RequiresIteration says.
					AnalysisPlate analysisPlate = new AnalysisPlate(theEngine, plate);
					NullCheck(analysisPlate);
					analysisPlate.IncrementUsageCount();
					mPlates.Add(analysisPlate);
					// The search loop only exits here without a match after running past its last
					// index, so index equals the old Count, which is the index of the plate just
					// added.
					plate.SetEngineObject(mPlates[index]);
				}
			}
			else if (plate != null && theModel.IsTorsionAnalysis)
			{
				plateNumber++;
				AnalysisTorsionalPlate analysisTorsionalPlate = new AnalysisTorsionalPlate(theEngine, plate, plateNumber, plateCount);
				mTorsionalPlates.Add(analysisTorsionalPlate);
				plate.SetEngineObject(analysisTorsionalPlate);
			}
		}
		// In a torsion analysis no AnalysisPlate gets a use, so this pass empties mPlates.
		for (int index = mPlates.Count - 1; index >= 0; index--)
		{
			NullCheck(mPlates[index]);
			if (mPlates[index].UsageCount < 1)
			{
				mPlates.RemoveAt(index);
			}
		}
	}

	/// <summary>
	/// Regular members and plates go first so the diagonal extremes exist before rigid links and
	/// drag struts, which take those bounds, are computed.
	/// </summary>
	public void doLinearMatrices()
	{
		m_maximumStiffnessDiagonal = 0.0;
		m_minimumStiffnessDiagonal = 0.0;
		foreach (AnalysisMember mMember in mMembers)
		{
			NullCheck(mMember);
			if (!mMember.IsRigidLink && !mMember.IsDragStrut)
			{
				mMember.CalculateLinearStiffness(ref m_maximumStiffnessDiagonal, ref m_minimumStiffnessDiagonal);
				mMember.CalculateMass();
			}
		}
		foreach (AnalysisPlate mPlate in mPlates)
		{
			NullCheck(mPlate);
			mPlate.CalculateLinearStiffness(ref m_maximumStiffnessDiagonal, ref m_minimumStiffnessDiagonal);
			mPlate.CalculateMass();
		}
		foreach (AnalysisTorsionalPlate mTorsionalPlate in mTorsionalPlates)
		{
			NullCheck(mTorsionalPlate);
			mTorsionalPlate.CalculateLinearStiffness();
		}
		// These fallbacks apply when no element reported a positive value. Because the locals are
		// passed by ref, the second pass can change them without touching the fields.
		double maximumDiagonal = 10000000000.0;
		if (m_maximumStiffnessDiagonal > 0.0)
		{
			maximumDiagonal = m_maximumStiffnessDiagonal;
		}
		double minimumDiagonal = 1E-05;
		if (m_minimumStiffnessDiagonal > 0.0)
		{
			minimumDiagonal = m_minimumStiffnessDiagonal;
		}
		foreach (AnalysisMember mMember2 in mMembers)
		{
			NullCheck(mMember2);
			if (mMember2.IsRigidLink || mMember2.IsDragStrut)
			{
				mMember2.CalculateLinearStiffness(ref maximumDiagonal, ref minimumDiagonal);
				mMember2.CalculateMass();
			}
		}
	}

	/// <summary>
	/// Recovers forces and displacements for members, cables, plates and springs for one static
	/// load case. In a torsion analysis it runs extra passes over the torsional plates.
	/// </summary>
	public void DoRecoverTotalStresses(double[] v, AnalysisNodeCalculations nc, ResultCase pRC, StaticLoadCase pLC, double scaleElementLoads)
	{
		NullCheck(pRC);
		NullCheck(pLC);
		foreach (Member member in theModel.Members)
		{
			NullCheck(member);
			// Members resolve their end indices through nc with the member itself. Cables, plates
			// and springs use theModel.Index instead.
			int[] displacementIndices = new int[2]
			{
				nc.NodeIndex(member.Node1, member),
				nc.NodeIndex(member.Node2, member)
			};
			// Holds six DOFs at each of the two ends.
			double[] array = new double[12];
			List<MemberLoad> list = new List<MemberLoad>();
			int num = 0;
			MemberResult memberResult = pRC.GetOrAddResult(member);
			NullCheck(memberResult);
			num = memberResult.Locations;
			ConditionCheck(num > 0);
			// Each location has a block of 12 values: entries 0-5 are forces and 6-11 are
			// displacements, as unpacked below. Location index 2 therefore uses entries 24..35.
			double[] array2 = new double[12 * num];
			for (int i = 0; i < 12 * num; i++)
			{
				array2[i] = 0.0;
			}
			// Only loads on this member are kept, and only when its OneWayAction is Normal. The
			// list holds copies, and gravity loads are appended to this list rather than to pLC.
			foreach (MemberLoad memberLoad in pLC.MemberLoads)
			{
				NullCheck(memberLoad);
				if (memberLoad.Member == member && member.OneWayAction == OneWayAction.Normal)
				{
					MemberLoad item = new MemberLoad(memberLoad);
					list.Add(item);
				}
			}
			NullCheck(member.EngineObject);
			AnalysisMember analysisMember = member.EngineObject as AnalysisMember;
			NullCheck(analysisMember);
			if (pLC.IncludesSelfWeight)
			{
				analysisMember.CreateGravityLoads(pLC, list);
			}
			// Marks whether the member stays active. The nonlinear path leaves it true.
			bool flag = true;
			if (member.RequiresNonlinearMatrices)
			{
				// Nonlinear members need pRC to be a NonlinearStaticResultCase, or NullCheck
				// fails. Their stresses use pRC2.Scale rather than scaleElementLoads.
				NonlinearStaticResultCase pRC2 = pRC as NonlinearStaticResultCase;
				NullCheck(pRC2);
				NonlinearAnalysisMember nonlinearAnalysisMember = new NonlinearAnalysisMember(member, pLC, pRC2.Scale, theEngine);
				nonlinearAnalysisMember.AssembleYourDisplacementVector(displacementIndices, nc.id, v, array);
				nonlinearAnalysisMember.RecoverStresses(num, array, array2, list, pRC2.Scale, pRC.IncludesGeometricK);
			}
			else
			{
				analysisMember.AssembleYourDisplacementVector(displacementIndices, nc.id, v, array);
				// An inactive member skips RecoverStresses, so its block stays zero and the result
				// is marked IsRemoved.
				flag = analysisMember.IsActive(array);
				if (flag)
				{
					analysisMember.RecoverStresses(num, array, array2, list, scaleElementLoads, pRC.IncludesGeometricK);
				}
			}
			double[,] pValues = new double[num, 6];
			double[,] pValues2 = new double[num, 6];
			for (int num2 = 1; num2 <= num; num2++)
			{
				int num3 = num2 - 1;
				pValues[num3, 0] = array2[num3 * 12];
				pValues[num3, 1] = array2[num3 * 12 + 1];
				pValues[num3, 2] = array2[num3 * 12 + 2];
				pValues[num3, 3] = array2[num3 * 12 + 3];
				pValues[num3, 4] = array2[num3 * 12 + 4];
				pValues[num3, 5] = array2[num3 * 12 + 5];
			}
			for (int num2 = 1; num2 <= num; num2++)
			{
				int num4 = num2 - 1;
				pValues2[num4, 0] = array2[num4 * 12 + 6];
				pValues2[num4, 1] = array2[num4 * 12 + 7];
				pValues2[num4, 2] = array2[num4 * 12 + 8];
				pValues2[num4, 3] = array2[num4 * 12 + 9];
				pValues2[num4, 4] = array2[num4 * 12 + 10];
				pValues2[num4, 5] = array2[num4 * 12 + 11];
			}
			memberResult.SetRawForces(pValues);
			memberResult.SetRawDisplacements(pValues2);
			if (!flag)
			{
				memberResult.IsRemoved = true;
			}
			pValues = null;
			pValues2 = null;
		}
		// Every cable needs a NonlinearStaticResultCase. Only the first value of each 12-entry
		// block becomes the cable force, and entries 6-11 become its displacements.
		foreach (Cable cable in theModel.Cables)
		{
			NullCheck(cable);
			int[] displacementIndices2 = new int[2]
			{
				theModel.Index(cable.Node1),
				theModel.Index(cable.Node2)
			};
			double[] array3 = new double[12];
			CableResult cableResult = pRC.GetOrAddResult(cable);
			NullCheck(cableResult);
			int locations = cableResult.Locations;
			double[] array4 = new double[12 * locations];
			for (int j = 0; j < 12 * locations; j++)
			{
				array4[j] = 0.0;
			}
			AnalysisCable analysisCable = new AnalysisCable(theEngine, cable);
			analysisCable.AssembleYourDisplacementVector(displacementIndices2, nc.id, v, array3);
			NonlinearStaticResultCase nonlinearStaticResultCase = pRC as NonlinearStaticResultCase;
			NullCheck(nonlinearStaticResultCase);
			analysisCable.RecoverStresses(locations, array3, array4, nonlinearStaticResultCase.Scale, out var recoveredValue);
			analysisCable.RecoverDisplacements(array3, locations, array4, recoveredValue);
			double[] pFarr = new double[locations];
			double[,] pValues3 = new double[locations, 6];
			for (int k = 1; k <= locations; k++)
			{
				int num5 = k - 1;
				pFarr[num5] = array4[num5 * 12];
			}
			for (int k = 1; k <= locations; k++)
			{
				int num6 = k - 1;
				pValues3[num6, 0] = array4[num6 * 12 + 6];
				pValues3[num6, 1] = array4[num6 * 12 + 7];
				pValues3[num6, 2] = array4[num6 * 12 + 8];
				pValues3[num6, 3] = array4[num6 * 12 + 9];
				pValues3[num6, 4] = array4[num6 * 12 + 10];
				pValues3[num6, 5] = array4[num6 * 12 + 11];
			}
			cableResult.SetRawResults(pFarr, pValues3);
		}
		// Keeps each plate's node indices for the later torsion passes. Add throws if a plate
		// appears twice.
		Dictionary<Plate, int[]> dictionary = new Dictionary<Plate, int[]>();
		int num7 = 0;
		if (theModel.IsTorsionAnalysis)
		{
			// This is a 1-based position from ShapeAnalysisIndex and stays 0 outside a torsion
			// analysis.
			num7 = theProject.ShapeAnalysisIndex(pLC) + 1;
		}
		foreach (Plate plate in theModel.Plates)
		{
			NullCheck(plate);
			NullCheck(plate.EngineObject);
			List<PlateLoad> list2 = new List<PlateLoad>();
			foreach (PlateLoad plateLoad in pLC.PlateLoads)
			{
				NullCheck(plateLoad);
				if (plateLoad.Plate == plate)
				{
					PlateLoad item2 = new PlateLoad(plateLoad);
					list2.Add(item2);
				}
			}
			double[] array5 = new double[24];
			int[] array6 = new int[4];
			// There are four node slots. A triangle's missing fourth node leaves index 0.
			for (int l = 0; l < 4; l++)
			{
				array6[l] = 0;
				if (plate.Node(l) != null)
				{
					array6[l] = theModel.Index(plate.Node(l));
				}
			}
			dictionary.Add(plate, array6);
			CheckStopFlag();
			plate.EngineObject.AssembleYourDisplacementVector(array6, nc.id, v, array5);
			double[] array7 = new double[40];
			// This is the recovery case passed to the torsional plate: 1 when num7 is 1, 4 when
			// num7 is 2, and otherwise 40.
			int num8 = 40;
			if (theModel.IsTorsionAnalysis)
			{
				if (num7 == 1)
				{
					num8 = 1;
				}
				else if (num7 == 2)
				{
					num8 = 4;
				}
			}
			CheckStopFlag();
			if (theModel.IsTorsionAnalysis)
			{
				AnalysisTorsionalPlate analysisTorsionalPlate = plate.EngineObject as AnalysisTorsionalPlate;
				NullCheck(analysisTorsionalPlate);
				QuadBuilder torsionalPlateResult = theEngine.theProject.GetTorsionalPlateResult(plate);
				analysisTorsionalPlate.RecoverStresses(num8, array5, torsionalPlateResult);
			}
			else
			{
				AnalysisPlate analysisPlate = plate.EngineObject as AnalysisPlate;
				NullCheck(analysisPlate);
				analysisPlate.RecoverStressesAndDisplacements(array5, array7, list2, scaleElementLoads, out var pDisps);
				PlateResult plateResult = pRC.GetOrAddResult(plate);
				NullCheck(plateResult);
				double[] rawForces = plateResult.GetRawForces();
				// The 40 recovered plate values are added onto the stored raw forces rather than
				// replacing them.
				for (int num9 = 1; num9 <= 40; num9++)
				{
					rawForces[num9 - 1] += array7[num9 - 1];
				}
				plateResult.SetRawForces(rawForces);
				plateResult.SetRawDisplacements(pDisps);
				AddToSideResult(pRC, plate);
			}
		}
		// When num7 is 1, each torsional plate is recovered with cases 1, 2 and 3. When num7 is 2,
		// it is recovered with cases 4 and 5.
		if (theModel.IsTorsionAnalysis)
		{
			foreach (Plate plate2 in theModel.Plates)
			{
				NullCheck(plate2);
				NullCheck(plate2.EngineObject);
				double[] array8 = new double[24];
				int[] array9 = dictionary[plate2];
				plate2.EngineObject.AssembleYourDisplacementVector(array9, nc.id, v, array8);
				int qcase = 2;
				if (num7 == 2)
				{
					qcase = 5;
				}
				AnalysisTorsionalPlate analysisTorsionalPlate2 = plate2.EngineObject as AnalysisTorsionalPlate;
				NullCheck(analysisTorsionalPlate2);
				QuadBuilder torsionalPlateResult2 = theEngine.theProject.GetTorsionalPlateResult(plate2);
				analysisTorsionalPlate2.RecoverStresses(qcase, array8, torsionalPlateResult2);
			}
			if (num7 == 1)
			{
				foreach (Plate plate3 in theModel.Plates)
				{
					NullCheck(plate3);
					NullCheck(plate3.EngineObject);
					double[] array10 = new double[24];
					int[] array11 = dictionary[plate3];
					plate3.EngineObject.AssembleYourDisplacementVector(array11, nc.id, v, array10);
					AnalysisTorsionalPlate analysisTorsionalPlate3 = plate3.EngineObject as AnalysisTorsionalPlate;
					NullCheck(analysisTorsionalPlate3);
					int qcase2 = 3;
					QuadBuilder torsionalPlateResult3 = theEngine.theProject.GetTorsionalPlateResult(plate3);
					analysisTorsionalPlate3.RecoverStresses(qcase2, array10, torsionalPlateResult3);
				}
			}
		}
		// The spring result is the negated RecoverStresses value. A TensionOnly spring with a
		// value of 0 or less is removed and zeroed, as is a CompressionOnly spring with a value of
		// 0 or more, so a zero value removes either kind.
		foreach (Spring item3 in theModel.Springs)
		{
			NullCheck(item3);
			AnalysisSpring analysisSpring = AnalysisSpring.MakeSpringSupport(theEngine, item3);
			double[] array12 = new double[6];
			int[] displacementIndices3 = new int[1] { theModel.Index(item3.Node) };
			analysisSpring.AssembleYourDisplacementVector(displacementIndices3, nc.id, v, array12);
			double num10 = 0.0 - analysisSpring.RecoverStresses(array12);
			SpringResult springResult = pRC.GetOrAddResult(item3);
			NullCheck(springResult);
			bool flag2 = num10 >= 0.0;
			bool flag3 = num10 <= 0.0;
			if ((item3.OneWayAction == OneWayAction.TensionOnly && flag3) || (item3.OneWayAction == OneWayAction.CompressionOnly && flag2))
			{
				springResult.IsRemoved = true;
				num10 = 0.0;
			}
			springResult.SetRawResults(array12, num10);
		}
	}

	/// <summary>
	/// Follows the static recovery for members, plates and springs but with no element loads and a
	/// scale of 1. It then sums spring forces and nodal forces into the base shear.
	/// </summary>
	public void DoRecoverModalStresses(double[] v, AnalysisNodeCalculations nc, ModeShapeResultCase pRC, ModeShapeCase pLC)
	{
		NullCheck(pRC);
		foreach (Member member in theModel.Members)
		{
			NullCheck(member);
			NullCheck(member.EngineObject);
			int[] displacementIndices = new int[2]
			{
				nc.NodeIndex(member.Node1, member),
				nc.NodeIndex(member.Node2, member)
			};
			double[] array = new double[12];
			MemberResult memberResult = pRC.GetOrAddResult(member);
			NullCheck(memberResult);
			int locations = memberResult.Locations;
			double[] array2 = new double[12 * locations];
			for (int i = 0; i < 12 * locations; i++)
			{
				array2[i] = 0.0;
			}
			AnalysisMember analysisMember = member.EngineObject as AnalysisMember;
			NullCheck(analysisMember);
			analysisMember.AssembleYourDisplacementVector(displacementIndices, nc.id, v, array);
			// Passing null loads means only the displacement-driven part of the member forces is
			// recovered.
			analysisMember.RecoverStresses(locations, array, array2, null, 1.0, pRC.IncludesGeometricK);
			double[,] pValues = new double[locations, 6];
			double[,] pValues2 = new double[locations, 6];
			for (int j = 1; j <= locations; j++)
			{
				int num = j - 1;
				pValues[num, 0] = array2[num * 12];
				pValues[num, 1] = array2[num * 12 + 1];
				pValues[num, 2] = array2[num * 12 + 2];
				pValues[num, 3] = array2[num * 12 + 3];
				pValues[num, 4] = array2[num * 12 + 4];
				pValues[num, 5] = array2[num * 12 + 5];
			}
			for (int j = 1; j <= locations; j++)
			{
				int num2 = j - 1;
				pValues2[num2, 0] = array2[num2 * 12 + 6];
				pValues2[num2, 1] = array2[num2 * 12 + 7];
				pValues2[num2, 2] = array2[num2 * 12 + 8];
				pValues2[num2, 3] = array2[num2 * 12 + 9];
				pValues2[num2, 4] = array2[num2 * 12 + 10];
				pValues2[num2, 5] = array2[num2 * 12 + 11];
			}
			memberResult.SetRawForces(pValues);
			memberResult.SetRawDisplacements(pValues2);
		}
		// Modal recovery assumes the model has no cables and is not a torsion analysis.
		Debugging.AssertCondition(!theModel.Cables.Any(), "Modal analysis is not valid for cable elements.");
		Debugging.AssertCondition(!theModel.IsTorsionAnalysis, "shouldn't being doing mode shapes in shapebuilder");
		foreach (Plate plate in theModel.Plates)
		{
			NullCheck(plate);
			NullCheck(plate.EngineObject);
			double[] array3 = new double[24];
			int[] array4 = new int[4];
			for (int k = 0; k < 4; k++)
			{
				array4[k] = 0;
				if (plate.Node(k) != null)
				{
					array4[k] = theModel.Index(plate.Node(k));
				}
			}
			plate.EngineObject.AssembleYourDisplacementVector(array4, nc.id, v, array3);
			double[] array5 = new double[40];
			AnalysisPlate analysisPlate = plate.EngineObject as AnalysisPlate;
			NullCheck(analysisPlate);
			analysisPlate.RecoverStressesAndDisplacements(array3, array5, null, 1.0, out var pDisps);
			if (!theModel.IsTorsionAnalysis)
			{
				PlateResult plateResult2 = pRC.GetOrAddResult(plate);
				NullCheck(plateResult2);
				double[] rawForces2 = plateResult2.GetRawForces();
				for (int num4 = 1; num4 <= 40; num4++)
				{
					rawForces2[num4 - 1] += array5[num4 - 1];
				}
				plateResult2.SetRawForces(rawForces2);
				AddToSideResult(pRC, plate);
				plateResult2.SetRawDisplacements(pDisps);
			}
		}
		// Accumulates the global X, Y and Z force totals, first from the springs and then from
		// every nodal result.
		double[] pBR = new double[3];
		foreach (Spring item in theModel.Springs)
		{
			NullCheck(item);
			AnalysisSpring analysisSpring = AnalysisSpring.MakeSpringSupport(theEngine, item);
			double[] array6 = new double[6];
			int[] displacementIndices2 = new int[1] { theModel.Index(item.Node) };
			analysisSpring.AssembleYourDisplacementVector(displacementIndices2, nc.id, v, array6);
			double num5 = 0.0 - analysisSpring.RecoverStresses(array6);
			SpringResult springResult = pRC.GetOrAddResult(item);
			NullCheck(springResult);
			springResult.SetRawResults(array6, num5);
			pBR[0] += springResult.Force(GlobalDOF.DX);
			pBR[1] += springResult.Force(GlobalDOF.DY);
			pBR[2] += springResult.Force(GlobalDOF.DZ);
		}
		foreach (NodalResult nodalResult in pRC.NodalResults)
		{
			pBR[0] += nodalResult.FX();
			pBR[1] += nodalResult.FY();
			pBR[2] += nodalResult.FZ();
		}
		pRC.BaseShear = new ImmutablePoint3D(pBR[0], pBR[1], pBR[2]);
	}

	/// <summary>
	/// Distributes a plate's nodal forces to its owning area's edge results and interior-line
	/// results. It returns early when there is no owner or when the plate has neither area sides
	/// nor interior lines.
	/// </summary>
	private void AddToSideResult(ResultCase pRC, Plate pP)
	{
		ModelArea areaOwner = pP.AreaOwner;
		if (areaOwner == null || (!pP.HaveAreaSides && areaOwner.InteriorLineCount() <= 0))
		{
			return;
		}
		// Four rows cover a quad. For a triangle only the first three rows are read.
		double[,] array = new double[4, 6];
		AnalysisPlate analysisPlate = pP.EngineObject as AnalysisPlate;
		NullCheck(analysisPlate);
		analysisPlate.GetNodalForces(array);
		int nodeCount = pP.NodeCount;
		for (int i = 0; i < nodeCount; i++)
		{
			Node pN = pP.Node(i);
			NullCheck(pN);
			double[] array2 = new double[6];
			for (int j = 0; j < 6; j++)
			{
				array2[j] = array[i, j];
			}
			if (pP.HaveAreaSides)
			{
				// A node lying on two sides has its forces added to both edge results.
				for (int k = 0; k < nodeCount; k++)
				{
					AreaSide areaSide = pP.AreaSides[k];
					if (areaSide != null && areaOwner.SideContains(areaSide, pN))
					{
						AreaResult areaResult = pRC.GetOrAddResult(areaOwner);
						if (areaResult != null)
						{
							Debugging.AssertCondition(areaResult.AddInEdgeResult(areaSide, pN, array2), "Edge result calculation failed.");
						}
					}
				}
			}
			if (areaOwner.InteriorLineCount() <= 0)
			{
				continue;
			}
			int pK = 0;
			int pN2 = 0;
			// The found line index and node index are range-checked before any interior-line
			// result is added.
			if (areaOwner.InteriorLineContains(pN, ref pK, ref pN2) && pK >= 0 && pK < areaOwner.InteriorLineCount() && pN2 >= 0 && pN2 < areaOwner.TotalInteriorLineNodeCount())
			{
				AreaResult areaResult2 = pRC.GetOrAddResult(areaOwner);
				if (areaResult2 != null)
				{
					Debugging.AssertCondition(areaResult2.AddInInteriorLineResult(pP, pN, pK, pN2, array2), "Edge result calculation failed.");
				}
			}
		}
	}

	/// <summary>
	/// Fills only the displacement half of each member result, using shape functions. Nonlinear
	/// members and members without an engine object keep zero displacements and stay active.
	/// </summary>
	public void DoRecoverMemberDisplacements(double[] v, AnalysisNodeCalculations nc, ResultCase pRC)
	{
		foreach (Member member in theModel.Members)
		{
			NullCheck(member);
			int[] displacementIndices = new int[2]
			{
				nc.NodeIndex(member.Node1, member),
				nc.NodeIndex(member.Node2, member)
			};
			MemberResult memberResult = pRC.GetOrAddResult(member);
			NullCheck(memberResult);
			double[] array = new double[12];
			int locations = memberResult.Locations;
			double[] array2 = new double[12 * locations];
			for (int i = 0; i < 12 * locations; i++)
			{
				array2[i] = 0.0;
			}
			bool flag = true;
			if (!member.RequiresNonlinearMatrices && member.EngineObject != null)
			{
				member.EngineObject.AssembleYourDisplacementVector(displacementIndices, nc.id, v, array);
				AnalysisMember analysisMember = member.EngineObject as AnalysisMember;
				NullCheck(analysisMember);
				analysisMember.FillMemberDisplacementsUsingShapeFunctions(locations, array, array2);
				flag = analysisMember.IsActive(array);
			}
			double[,] pValues = new double[locations, 6];
			for (int j = 1; j <= locations; j++)
			{
				int num = j - 1;
				pValues[num, 0] = array2[num * 12 + 6];
				pValues[num, 1] = array2[num * 12 + 7];
				pValues[num, 2] = array2[num * 12 + 8];
				pValues[num, 3] = array2[num * 12 + 9];
				pValues[num, 4] = array2[num * 12 + 10];
				pValues[num, 5] = array2[num * 12 + 11];
			}
			memberResult.SetRawDisplacements(pValues);
			if (!flag)
			{
				memberResult.IsRemoved = true;
			}
			pValues = null;
		}
	}

	/// <summary>
	/// After this, the next doElementSetup builds every engine object anew.
	/// </summary>
	public void CleanUp()
	{
		mMembers.Clear();
		mPlates.Clear();
		mTorsionalPlates.Clear();
	}

	/// <summary>
	/// Returns true when pM carries a concentrated, uniform or linear load with a component along
	/// its axis. A local load counts only in DX. A global load counts when the direction cosine for
	/// its direction is nonzero; for example, a global DY load on a member with cosines (0.6, 0.8,
	/// 0) counts, but not on one with (1, 0, 0).
	/// </summary>
	public bool HasAxialLoads(Member pM, StaticLoadCase pSc)
	{
		NullCheck(pM);
		NullCheck(pSc);
		foreach (MemberLoad memberLoad in pSc.MemberLoads)
		{
			NullCheck(memberLoad);
			if (memberLoad.Member != pM || (memberLoad.LoadType != MemberLoadType.MEMBER_CONCENTRATED && memberLoad.LoadType != MemberLoadType.MEMBER_UNIFORM && memberLoad.LoadType != MemberLoadType.MEMBER_LINEAR))
			{
				continue;
			}
			if (memberLoad.Direction == GlobalDOF.DX && !memberLoad.IsGlobal)
			{
				return true;
			}
			if (memberLoad.IsGlobal)
			{
				double[] memberDirectionCosines = pM.MemberDirectionCosines;
				if (memberLoad.Direction == GlobalDOF.DX && !DoubleUtility.IsZero(memberDirectionCosines[0]))
				{
					return true;
				}
				if (memberLoad.Direction == GlobalDOF.DY && !DoubleUtility.IsZero(memberDirectionCosines[1]))
				{
					return true;
				}
				if (memberLoad.Direction == GlobalDOF.DZ && !DoubleUtility.IsZero(memberDirectionCosines[2]))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Skipped when there is no project.
	/// </summary>
	private void CheckStopFlag()
	{
		if (theProject != null)
		{
			theProject.CheckStopFlag();
		}
	}

	/// <summary>
	/// Wraps Check.NullCheck and then polls the stop flag, so long loops stay interruptible.
	/// </summary>
	private void NullCheck(object o)
	{
		Check.NullCheck(o);
		CheckStopFlag();
	}

	private void ConditionCheck(bool condition)
	{
		Check.ConditionCheck(condition);
		CheckStopFlag();
	}
}
