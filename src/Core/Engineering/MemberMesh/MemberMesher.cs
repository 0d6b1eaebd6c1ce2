/*
 * Finds the points where members must be split because they pass through a plate, run over a node,
 * or cross another member, searching each member in parallel. The constructor sorts members, nodes
 * and plates by their minimum X bound so each search can hand a sorted collection to
 * SpacialComparison.Iterate. Results from all workers go into one concurrent bag, and any
 * exception message turns the whole run into a pipeline error. Otherwise the non-plate items
 * become sorted, de-duplicated length ratios for each member ID. Cancellation escapes as an
 * exception rather than as an error result.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Pipeline;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace IXRARIX.Core.Engineering.MemberMesh
{
	public class MemberMesher
	{
		private readonly IReadOnlyList<IMember> mSortedMembers;									// members sorted by bounds
		private readonly IReadOnlyList<INode> mSortedNodes;										// nodes sorted by bounds
		private readonly IReadOnlyList<IPlate> mSortedPlates;									// plates sorted by bounds
		private readonly double mNodalTolerance;
		private readonly TaskProgress mProgress;
		private readonly CancellationToken mCancel;

		/// <summary>
		/// Treats doubles within 1E-5 as equal; it compares both raw distances and 0–1 ratios, so
		/// the same absolute tolerance applies to both scales.
		/// </summary>
		public static readonly IEqualityComparer<double> COMPARER = DoubleUtility.GetEqualComparer(1E-5);

		public static MemberMeshResult DoWork(MemberMeshInput input, TaskProgress progress, CancellationToken cancel)
		{
			return new MemberMesher(input, progress, cancel).Mesh();
		}

		private MemberMesher(MemberMeshInput input, TaskProgress progress, CancellationToken cancel)
		{
			Debugging.AssertObject(input, "input sent to MemberMesher");
			Debugging.AssertObject(progress, "progress sent to MemberMesher");
			Debugging.AssertObject(cancel, "cancel token sent to MemberMesher");

			mSortedMembers = Sort(input.Members);
			mSortedNodes = Sort(input.Nodes);
			mSortedPlates = Sort(input.Plates);
			mNodalTolerance = input.NodalTolerance;
			mProgress = progress;
			mCancel = cancel;
		}

		public MemberMeshResult Mesh()
		{
			mProgress.ProgressMessage = "Meshing members";

			// A non-null error string discards every item found and returns only the error, even
			// when most members succeeded.
			var iResults = MeshParallel(out string result);
			var item = result == null ? BuildResult(iResults) : new MemberMeshResult(new PipelineError(result));


			mProgress.ReportProgress("Finished meshing members.", 1);
			// The count still uses the items when an error occurred, and one member-member
			// crossing adds two items, one for each member.
			mProgress.LogMessage = iResults.Any()
				? $"{iResults.Count()} crossing connections were created."
				: null;

			return item;
		}

		private IEnumerable<MemberMeshResult.MemberMeshItem> MeshParallel(out string errorString)
		{
			int nMembers = mSortedMembers.Count;
			var intersections = new ConcurrentBag<MemberMeshResult.MemberMeshItem>();
			var errors = new ConcurrentBag<string>();

			// parallel calls
			if (nMembers > 0)
			{
				var locker = new object();
				int membersFinished = 0;
				// Runs once per worker as the localFinally of Parallel.For, receiving that
				// worker's member count; for example, a worker that handled 4 of 10 members
				// reports "4 of 10" and 0.4. The lock keeps the shared total and the progress
				// calls serialized.
				void Completed(int membersMeshed)
				{
					lock (locker)
					{
						membersFinished += membersMeshed;
						mProgress.ReportProgress($"Meshing members: {membersFinished} of {nMembers}", (double)membersFinished / nMembers);
					}
				}
				Parallel.For(0, nMembers, GetParallelOptions(), () => 0, (iMember, loop, subtotal) =>
				{
					// This sits outside the try, so cancellation aborts the loop instead of being
					// recorded as a member error.
					mCancel.ThrowIfCancellationRequested();
					try
					{
						foreach (var item in FindIntersections(iMember))
						{
							intersections.Add(item);
						}
					}
					catch (Exception ex)
					{
						// Only the message is kept, and each failing member adds its own entry.
						errors.Add(ex.Message);
					}
					return subtotal + 1;
				},
				Completed
				);
			}

			errorString = errors.Count > 0 ? string.Join("\n", errors) : null;
			return intersections;
		}

		private ParallelOptions GetParallelOptions()
		{
			return new ParallelOptions
			{
				CancellationToken = mCancel,
				MaxDegreeOfParallelism = Math.Max(Environment.ProcessorCount - 2, 1)
			};
		}

		/// <summary>
		/// This is the sequential form of MeshParallel with a progress message for each member;
		/// each error message gets a trailing newline.
		/// </summary>
		private IEnumerable<MemberMeshResult.MemberMeshItem> MeshSerial(out string errors)
		{
			var intersections = new List<MemberMeshResult.MemberMeshItem>();
			errors = null;

			int nMembers = mSortedMembers.Count;
			for (int iMember = 0; iMember < nMembers; iMember++)
			{
				mCancel.ThrowIfCancellationRequested();
				mProgress.ProgressMessage = "Meshing member " + mSortedMembers[iMember].Name;
				mProgress.ProgressFraction = (double)iMember / nMembers;

				try
				{
					var items = FindIntersections(iMember);
					intersections.AddRange(items);
				}
				catch (Exception ex)
				{
					if (errors == null) errors = "";
					errors += ex.Message + "\n";
				}
			}

			return intersections;
		}

		private IEnumerable<MemberMeshResult.MemberMeshItem> FindIntersections(int iMember)
		{
			var member = mSortedMembers[iMember];
			// ToList runs the lazy searches here, so errors such as the overlap exception are
			// raised inside the caller's try. Members with ConnectCrossings off produce nothing.
			return member.ConnectCrossings
				? UserPlateIntersections(member).Concat(NodeIntersections(member)).Concat(MemberIntersections(iMember)).ToList()
				: Enumerable.Empty<MemberMeshResult.MemberMeshItem>();
		}

		private IEnumerable<MemberMeshResult.MemberMeshItem> UserPlateIntersections(IMember member)
		{
			return Iterate(member, mSortedPlates, (m, p) => MemberPlateTest(m, p, mNodalTolerance)).SelectMany(x => x);
		}

		private static IEnumerable<MemberMeshResult.MemberMeshItem> MemberPlateTest(IMember member, IPlate plate, double tolerance)
		{
			foreach (double d in AllCrossings(plate, member, tolerance).Distinct(COMPARER))
			{
				// A crossing at distance 0 or at the member's length lies at an end the member
				// already has, so it is skipped. A point within tolerance of a plate corner is
				// also skipped. For a member of length 10, a crossing at 4 yields the point at
				// ratio 0.4.
				if (!IsZero(d) && !COMPARER.Equals(d, member.Length))
				{
					var p = member.PointAtRatio(d / member.Length);
					if (!plate.CornerPoints.Any(node => node.IsClose(p, tolerance)))
						yield return new MemberMeshResult.MemberMeshItem(p, member.ID, plate.ID, true);
				}
			}
		}

		private static IEnumerable<double> AllCrossings(IPlate poly, ILine3D line, double distTolerance)
		{
			if (line.GetBounds().Intersects(poly.Bounds))
			{
				List<double> distances = poly.GetAllBoundaryCrossings(line, true);
				// If both ends lie in the plate's plane, only edge crossings count. Otherwise the
				// member may pierce the face, so the distance from the start to that piercing
				// point is added.
				if (!poly.Plane.IsPointInPlane(line.StartPoint, distTolerance) || !poly.Plane.IsPointInPlane(line.EndPoint, distTolerance))
				{
					var intersection = poly.SegmentIntersection(line, true, false);
					if (intersection != null)
						distances.Add(line.StartPoint.DistanceTo(intersection));
				}
				return distances;
			}
			return Enumerable.Empty<double>();
		}

		private IEnumerable<MemberMeshResult.MemberMeshItem> NodeIntersections(IMember member)
		{
			return Iterate(member, mSortedNodes, (m, n) =>
			{
				// if the member is connected to the node, or the node is not on the member, skip it
				return member.Node1 == n || member.Node2 == n || !member.IsOnSegment(n, false, mNodalTolerance)
					? null
					: new MemberMeshResult.MemberMeshItem(n, member.ID, n.ID, false);
			}).Where(r => r != null);
		}

		private IEnumerable<MemberMeshResult.MemberMeshItem> MemberIntersections(int memberIndex)
		{
			return Iterate(memberIndex, mSortedMembers, MemberMemberTest).SelectMany(x => x);
		}

		private IEnumerable<MemberMeshResult.MemberMeshItem> MemberMemberTest(IMember iMember, IMember jMember)
		{
			// The search only starts from members with ConnectCrossings on; this also skips the
			// pair when the other member has it off.
			if (iMember.ConnectCrossings && jMember.ConnectCrossings)
			{
				var p = SegmentIntersection(jMember, iMember);
				if (p != null)
				{
					// The ratio must lie strictly inside (0, 1) and beyond the 1E-5 tolerance. On
					// a 10-long member, a crossing 5 from the start gives 0.5 and is kept, while
					// one at either end is dropped.
					double d = iMember.StartPoint.DistanceTo(p) / iMember.Length;
					if (!IsZero(d) && d > 0 && !COMPARER.Equals(d, 1) && d < 1)
						yield return new MemberMeshResult.MemberMeshItem(p, iMember.ID, jMember.ID, false);
				}
				if (p != null)
				{
					double d = jMember.StartPoint.DistanceTo(p) / jMember.Length;
					if (!IsZero(d) && d > 0 && !COMPARER.Equals(d, 1) && d < 1)
						yield return new MemberMeshResult.MemberMeshItem(p, jMember.ID, iMember.ID, false);
				}
			}
		}

		private Point3D SegmentIntersection(IMember m1, IMember m2)
		{
			// Overlapping members have no single crossing point, so the pair fails and the run
			// reports the error.
			if (m1.IsOverlapping(m2)) throw new IXRARIXException("Member elements {0} and {1} overlap.", m1.Name, m2.Name);
			return m1.SegmentIntersection(m2, true, mNodalTolerance);
		}

		private IReadOnlyList<T> Sort<T>(IEnumerable<T> items) where T : IBoundsProvider
		{
			return items.SortByMinimum(Cartesian.X);
		}

		private IEnumerable<TResult> Iterate<T1, T2, TResult>(T1 item, IEnumerable<T2> sortedCollection, Func<T1, T2, TResult> compare)
			where T1 : IBoundsProvider
			where T2 : IBoundsProvider
		{
			return SpacialComparison.Iterate(item, sortedCollection, Cartesian.X, mNodalTolerance, compare, mCancel);
		}

		private IEnumerable<TResult> Iterate<T, TResult>(int index, IReadOnlyList<T> sorted, Func<T, T, TResult> compare)
			where T : IBoundsProvider
		{
			return SpacialComparison.Iterate(index, sorted, Cartesian.X, mNodalTolerance, compare, mCancel);
		}

		private MemberMeshResult BuildResult(IEnumerable<MemberMeshResult.MemberMeshItem> intersections)
		{
			// member locations
			var memberLocations = mSortedMembers.ToDictionary(m => m.ID, m => Enumerable.Empty<double>());
			// Plate crossings are left out of the location lists and remain only in the item list.
			foreach (var group in intersections.Where(info => !info.PlateCrossing).GroupBy(info => info.MemberID))
			{
				var member = mSortedMembers.First(m => m.ID == group.Key);
				// For a member from (0,0,0) with length 8, a location at (2,0,0) gives 0.25.
				// Near-equal ratios are merged, then ordered ascending.
				memberLocations[group.Key] = group.Select(item => member.StartPoint.DistanceTo(item.Location) / member.Length).Distinct(COMPARER).OrderBy(d => d).ToList();
			}

			return new MemberMeshResult(intersections, memberLocations);
		}

		private static bool IsZero(double d)
		{
			return DoubleUtility.IsZeroWithTolerance(d, 1E-5);
		}
	}
}
