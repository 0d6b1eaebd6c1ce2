/*
 * Runs punching shear checks over every result case, first for each single puncher in the model
 * and then for each group built by PunchingBoundaries. Each item that yields at least one result
 * becomes one PunchingCheck. Subclasses supply only the demand for a result case on a given
 * perimeter, through GetPunchingLoads. For each case, depth and perimeter are first set up with
 * the tension face given by AboveSlab, and set up again with the opposite face when the sign of
 * the demand points the other way. A single PunchingCheckProcess, built from the criteria,
 * computes every ratio.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Load;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Plates.Concrete.SlabDesign.Punching
{
    public abstract class PunchingController<ResultCase>
    {
        private readonly PunchModel mModel;
        private readonly PunchingBoundaries mBoundaries;
        private readonly PunchingCriteria mCriteria;

        private readonly ImmutableArray<ResultCase> mResults;
        private readonly PunchingCheckProcess mProcess;
        private readonly CancellationToken mCancel;

        /// <summary>
        /// Called at least once per result case for each perimeter tried, and again whenever the
        /// face is reversed or a reinforced boundary is checked, so it should not depend on call
        /// order.
        /// </summary>
        protected abstract PunchingDemand GetPunchingLoads(ResultCase rc, IPolygon3D punchBoundary);

        public PunchingController(
            PunchModel model,
            PunchingCriteria criteria,
            IEnumerable<ResultCase> results,
            CancellationToken cancel)
        {
            mModel = model;
            mCriteria = criteria;

            // The cases are snapshotted once because every puncher and every group loops over all
            // of them.
            mResults = results.ToImmutableArray();

            // Built once and shared by all checks, so every item is judged with the same code,
            // seismic, size-effect, concrete and area settings.
            mProcess = new PunchingCheckProcess(
                mCriteria.Spec,
                mCriteria.HighSeismic,
                mCriteria.NeglectSizeEffect,
                mCriteria.Concrete,
                model.Area);

            mCancel = cancel;
            // The boundaries get the same token, so geometry work can also stop on cancellation.
            mBoundaries = new PunchingBoundaries(mModel, mCancel);
        }

        /// <summary>
        /// Individual punchers come first and groups after, so a puncher can appear both alone and
        /// inside a group. Items whose checks return null are left out.
        /// </summary>
        public IEnumerable<PunchingCheck> Work()
        {
            var punchingChecks = new List<PunchingCheck>();

            // individual punchers

            foreach (var puncher in mModel.Punchers)
            {
                // Cancellation is tested between items, so a request ends the run with
                // OperationCanceledException and no partial list.
                mCancel.ThrowIfCancellationRequested();

                var pc = Check(puncher);
                if (pc != null)
                {
                    punchingChecks.Add(pc);
                }
            }

            // groups

            foreach (var group in mBoundaries.CreateGroups(mCriteria.WallAspectRatio, mCriteria.MaxSubGroups))
            {
                mCancel.ThrowIfCancellationRequested();

                var pc = Check(group);
                if (pc != null)
                {
                    punchingChecks.Add(pc);
                }
            }

            return punchingChecks;
        }

        private PunchingCheck Check(PunchingShearGroup group)
        {
            // A missing loaded area throws and aborts the whole Work call instead of skipping this
            // group.
            var loadedArea = mBoundaries.LoadedArea(group.Objects);
            if (loadedArea == null)
            {
                throw new IXRARIXException("Punching checks failed. Could not define the loaded area of " + group.Name);
            }

            var innerChecks = new List<PunchingCheck.CheckResult>();

            foreach (var rc in mResults)
            {
                (double d, var perimeter, var load) = Setup(group, rc, false);

                // With AboveSlab true, a signed demand of +5 gives true != false, so the setup is
                // redone with the face reversed, while -5 keeps the first setup. When AboveSlab is
                // false, only a negative demand reverses. The reversed load is used without a
                // second sign test.
                if (group.AboveSlab != load.Signed < 0)
                {
                    (d, perimeter, load) = Setup(group, rc, true);
                }

                // Perimeters rejected by the boundaries drop this case only; the other cases are
                // still checked.
                if (mBoundaries.Skip(perimeter, group.AboveSlab))
                {
                    continue;
                }

                if (SkipSub(group, perimeter))
                {
                    continue;
                }

                // Groups pass null reinforcement, so group checks never count shear reinforcement
                // and never get an outer check.
                var punchingCheck = CheckInner(d, loadedArea, perimeter, null, load);
                if (punchingCheck != null)
                {
                    innerChecks.Add(punchingCheck);
                }
            }

            // Returns null when every case was skipped, which Work treats as nothing to report.
            if (innerChecks.Any())
            {
                return new PunchingCheck(
                    group.Name,
                    innerChecks,
                    group.Objects.Select(o => o.ID),
                    PunchingCheckProcess.ReinfText(null));
            }

            return null;
        }

        /// <summary>
        /// Returns true only when the group has a parent and the perimeter contains the location of
        /// a parent member that is not in this group.
        /// </summary>
        private bool SkipSub(PunchingShearGroup group, IPolygon3D boundary)
        {
            // because slab edge perimeters are truncated by perimeter beams, small areas of slab between the perimeter beam and the wall
            // margin line will report fake punching failures.

            bool PointInParent(Puncher puncher)
            {
                return boundary.IsPointContained(puncher.Location)
                    && !group.Objects.Contains(puncher);
            }

            if (group.Parent != null
                && group.Parent.Objects.Any(PointInParent))
            {
                return true;
            }

            return false;
        }

        private (double d, IPolygon3D perimeter, PunchingDemand load) Setup(
            PunchingShearGroup group,
            ResultCase rc,
            bool reverse)
        {
            // Reverse swaps the face taken as the tension side, and this changes the effective
            // depth returned by D.
            bool tensionBottom = reverse
                ? !group.AboveSlab
                : group.AboveSlab;

            // The smallest depth among the members governs the whole group; for example, depths of
            // 0.20 and 0.18 give d = 0.18.
            double d = group.Objects.Min(o => D(o, tensionBottom));

            // Unlike the single-puncher setup, the group perimeter is built directly from the
            // members and d, with no separate loaded area or offset.
            var perimeter = mBoundaries.Perimeter(group.Objects, d);
            if (perimeter == null)
            {
                throw new IXRARIXException("Punching checks failed. Could not define the punching perimeter of " + group.Name);
            }

            // The demand is taken on the perimeter just built, so a reversed setup also gets a
            // fresh load.
            var load = GetPunchingLoads(rc, perimeter);

            return (d, perimeter, load);
        }

        private PunchingCheck Check(Puncher puncher)
        {
            var loadedArea = mBoundaries.LoadedArea(puncher);
            if (loadedArea == null)
            {
                throw new IXRARIXException("Punching checks failed. Could not define the loaded area of " + puncher.Name);
            }

            // Null when the puncher has no shear reinforcement, and then only the inner check is
            // made.
            var reinf = puncher.Reinforcement;

            // iterate over demand cases
            var innerChecks = new List<PunchingCheck.CheckResult>();

            foreach (var rc in mResults)
            {
                (double d, IPolygon3D perimeter, PunchingDemand load) = Setup(puncher, loadedArea, rc, false);

                // The same sign test as for groups: a demand whose sign does not match AboveSlab
                // triggers a second setup with the face reversed.
                if (puncher.AboveSlab != (load.Signed < 0))
                {
                    (d, perimeter, load) = Setup(puncher, loadedArea, rc, true);
                }

                if (mBoundaries.Skip(perimeter, puncher.AboveSlab))
                {
                    continue;
                }

                var innerCheck = CheckInner(d, loadedArea, perimeter, reinf, load);
                if (innerCheck != null)
                {
                    innerChecks.Add(innerCheck);
                }

                // With reinforcement, a second perimeter outside the reinforced zone is also
                // checked, using this case's depth. Both results share one list, so WorstCheck
                // compares inner and outer failures.
                if (reinf != null)
                {

                    var reinforcedBoundary = mBoundaries.ReinforcedBoundary(puncher, d, mCriteria.Spec);

                    // A null or rejected reinforced boundary leaves only the inner result for this
                    // case.
                    if (reinforcedBoundary != null
                        && !mBoundaries.Skip(reinforcedBoundary, puncher.AboveSlab))
                    {
                        // The loads are recomputed because the demand depends on the perimeter it
                        // is taken on.
                        var rerinfLoad = GetPunchingLoads(rc, reinforcedBoundary);
                        var outer = CheckOuter(d, reinforcedBoundary, reinf, rerinfLoad);

                        if (outer != null)
                        {
                            innerChecks.Add(outer);
                        }
                    }
                }
            }

            if (innerChecks.Any())
            {
                return new PunchingCheck(
                    puncher.Name,
                    innerChecks,
                    puncher.ID.SequenceOne(),
                    PunchingCheckProcess.ReinfText(reinf));
            }

            return null;
        }

        private (double d, IPolygon3D perimeter, PunchingDemand load) Setup(
            Puncher puncher,
            IPolygon3D loadedArea,
            ResultCase rc,
            bool reverse)
        {
            bool tensionBottom = reverse
                ? !puncher.AboveSlab
                : puncher.AboveSlab;

            // The depth depends on which face is taken as the tension side.
            double d = D(puncher, tensionBottom);

            // The perimeter is the loaded area grown by an offset that PunchingBoundaries derives
            // from d.
            double offset = mBoundaries.Offset(puncher, d);
            var perimeter = mBoundaries.Perimeter(loadedArea, offset);
            if (perimeter == null)
            {
                throw new IXRARIXException("Punching checks failed. Could not define the punching perimeter of " + puncher.Name);
            }

            var load = GetPunchingLoads(rc, perimeter);

            return (d, perimeter, load);
        }

        private PunchingCheck.CheckResult CheckInner(
            double d,
            IPolygon3D loaded,
            IPolygon3D perimeter,
            PunchingReinforcement reinf,
            PunchingDemand load)
        {
            // Thickness is sampled at the centroid of the loaded area, and only the magnitude Vu
            // is passed, so the sign of the demand matters only for choosing the face.
            var ratio = mProcess.Inner(
                d,
                Thickness(loaded.Centroid),
                loaded,
                perimeter,
                reinf,
                load.Vu);

            return new PunchingCheck.CheckResult(perimeter, load, ratio);
        }

        private PunchingCheck.CheckResult CheckOuter(
            double d,
            IPolygon3D perimeter,
            PunchingReinforcement reinf,
            PunchingDemand load)
        {
            // For the outer check, thickness is sampled at the centroid of the reinforced boundary
            // rather than the loaded area.
            var ratio = mProcess.Outer(
                d,
                Thickness(perimeter.Centroid),
                perimeter,
                reinf,
                load.Vu);

            return new PunchingCheck.CheckResult(perimeter, load, ratio);
        }

        protected double Thickness(IPoint3D loc)
        {
            return mModel.Thickness(loc);
        }

        private double D(Puncher puncher, bool tensionBottom)
        {
            return mModel.D(puncher, tensionBottom);
        }
    }
}
