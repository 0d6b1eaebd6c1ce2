/*
 * Holds the outcome of designing one plate: the chosen reinforcement (null when the flexural
 * design failed), the minimum steel for each face and direction, the flexure and shear check
 * results, and the demand points. Values from checks and minimums that fall on the same point
 * within a 0.001 tolerance are merged, and only the largest is kept. Callers get the bars for each
 * face and direction, display text, and a steel weight from it. Instances never change after
 * construction, and WithFailure builds a copy without reinforcement. A single-mat plate ignores
 * the bending sign when filtering checks and contributes only the positive-face bar sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Plates.Concrete;
using IXRARIX.Design.Plates.Model;
using IXRARIX.Design.Plates.Results;

namespace IXRARIX.ConcreteBending.Data.Design.Plates
{
    public class PlateDesign
	{
		/// <summary>
		/// The plate this design belongs to; it supplies the ID and the area used for the weight.
		/// </summary>
		private readonly IXRARIX.Design.Plates.Model.DesignPlate mBasePlate;

		/// <summary>
		/// A null value here is what marks the design as failed.
		/// </summary>
		private readonly ISlabReinforcement mReinforcement;

		/// <summary>
		/// Minimum steel for each face and direction; MinSteel picks one of these four by bending
		/// sign and direction.
		/// </summary>
		private readonly double mMinPositiveX = double.NaN;
		private readonly double mMinPositiveY = double.NaN;
		private readonly double mMinNegativeX = double.NaN;
		private readonly double mMinNegativeY = double.NaN;

		/// <summary>
		/// Its bending points are where the minimum steel values are placed in AsMinOnly.
		/// </summary>
		private readonly PlateDemandSet mDemandPoints;

	    private readonly int parent;
        public int Parent
        {
            get { return parent; }
        }


		public PlateDesign(
            int parent,
            IXRARIX.Design.Plates.Model.DesignPlate plate,
			ISlabReinforcement reinforcement,
			double minPositiveX,
			double minPositiveY,
			double minNegativeX,
			double minNegativeY,
			IEnumerable<PlateFlexureCheck> flexureChecks,
			IEnumerable<PlateShearCheck> shearChecks,
			PlateDemandSet demands,
            PlateDesignError error,
            bool isSingleMat)
        {
            this.parent = parent;
			mBasePlate = plate;
			mReinforcement = reinforcement;

            // The check runs after the fields are assigned, so it only reports a null plate and
            // does not stop construction.
            Debugging.AssertObject(plate, "plate sent to PlateDesign");

			mMinPositiveX = minPositiveX;
			mMinPositiveY = minPositiveY;
			mMinNegativeX = minNegativeX;
			mMinNegativeY = minNegativeY;

			mDemandPoints = demands;

            this.error = error;

			// ToList copies both check sequences, so later enumerations do not re-run the caller's
			// query; a null sequence throws here.
			mFlexureChecks = flexureChecks.ToList();

			mShearChecks = shearChecks.ToList();

            this.isSingleMat = isSingleMat;
        }

		/// <summary>
		/// Keeps every value except the reinforcement, which becomes null, so the copy reports
		/// DesignFailed and carries the given error.
		/// </summary>
		public PlateDesign WithFailure(PlateDesignError error)
		{
			return new PlateDesign(Parent, mBasePlate, null, mMinPositiveX, mMinPositiveY, mMinNegativeX,
                mMinNegativeY, FlexureChecks, ShearChecks, mDemandPoints, error, IsSingleMat);
		}

		public int PlateID { get { return mBasePlate.ID; } }

		/// <summary>
		/// A failure indicates that the flexural design failed 
		/// </summary>
		public bool DesignFailed { get { return mReinforcement == null; } }
	    public bool HasError { get { return Error != null; } }
	    private readonly PlateDesignError error;
		/// <summary>
		/// Null implies NA since a success has no error
		/// </summary>
		public PlateDesignError Error { get { return error; } }

	    private readonly bool isSingleMat;
	    public bool IsSingleMat { get { return isSingleMat; } }

	    /// <summary>
	    /// the results of design checks against flexure. These contain
	    /// the corresponding location (if positive or negative bending), and the
	    /// unity values for flexure. 
	    /// </summary>
        private readonly IEnumerable<PlateFlexureCheck> mFlexureChecks;
	    public IEnumerable<PlateFlexureCheck> FlexureChecks { get { return mFlexureChecks; } }

	    public IEnumerable<PlateFlexureCheck> FlexureByResultCase(int resultCaseTag)
	    {
	        return FlexureChecks.Where(c => c.ResultCaseTag == resultCaseTag);
	    }

	    public IEnumerable<PlateFlexureCheck> FlexureByLocation(bool positiveBending, bool xDirection)
	    {
            // For a single mat the sign test always passes, so every check in the requested
            // direction is returned.
            return FlexureChecks.Where(check => 
                (check.IsPositiveMoment == positiveBending || IsSingleMat) && check.IsXDirection == xDirection);
	    }

        /// <summary>
        /// Joins the minimum steel at each distinct bending point with each check's AsRequired,
        /// then keeps the largest value per point; e.g. a point with minimum 0.18 and checks of
        /// 0.12 and 0.25 yields 0.25.
        /// </summary>
        public IEnumerable<Tuple<IPoint3D, double>> AsRequired(bool positiveBending, bool xDirection)
        {
            return AsMinOnly(positiveBending, xDirection)
                .Concat(FlexureByLocation(positiveBending, xDirection)
                    .Select(check => Tuple.Create(check.Point, check.AsRequired)))
                .Map(pairs => MaxAtPoint(pairs)).ToList();

        }

        public SlabRebarSet MomentSteel(bool positiveBending, bool xDirection)
        {
            return MomentSteel(mReinforcement, positiveBending, xDirection);
        }
        /// <summary>
        /// Positive bending asks the reinforcement for bars with sign 1 and negative bending with
        /// -1; a null reinforcement gives null.
        /// </summary>
        public static SlabRebarSet MomentSteel(ISlabReinforcement reinf, bool positiveBending, bool xDirection)
        {
            if (reinf == null)
                return null;

            return reinf.GetBars(positiveBending ? 1 : -1, xDirection);
        }
	    public ISlabReinforcement Reinforcement { get { return mReinforcement; } }


	    /// <summary>
	    /// Sums AreaPerInch over the bar sets, then multiplies by plate area and steel Gamma; e.g.
	    /// sets of 0.2 and 0.3 give 0.5 × area × Gamma. With no reinforcement it returns NaN.
	    /// </summary>
	    public double ReinforcementWeight()
	    {
	        if (mReinforcement != null)
	            return RebarSets().Sum(set => set.AreaPerInch) * ((IXRARIX.Core.Engineering.Plate.IPlate)mBasePlate).Area * IXRARIX.Data.Materials.Steel.Default.Gamma;
            return double.NaN;
	    }

		private IEnumerable<SlabRebarSet> RebarSets()
		{
			if (mReinforcement == null) yield break;
			yield return MomentSteel(true, true);
			yield return MomentSteel(true, false);
			// A single mat has only one layer, so the negative-face sets are left out of the
			// weight.
			if (!IsSingleMat)
			{
				yield return MomentSteel(false, true);
				yield return MomentSteel(false, false);
			}

		}

		/// <summary>
		/// Returns a set of the shear unities at the various locations in the plate.
		/// </summary>
        private readonly IEnumerable<PlateShearCheck> mShearChecks;

	    public IEnumerable<PlateShearCheck> ShearChecks { get { return mShearChecks; } }

        public IEnumerable<Tuple<IPoint3D, double>> ShearFactors
        {
            get
            {
                // Gives the largest shear unity per point; checks of 0.6 and 0.9 at the same
                // location give 0.9.
                return ShearChecks.Select(check => Tuple.Create(check.Point, check.Unity))
                    .Map(pairs => MaxAtPoint(pairs)).ToList();
            }
        }

		private double MinSteel(bool positiveBending, bool xDirection)
		{
			if (!positiveBending)
			{
				return !xDirection ? mMinNegativeY : mMinNegativeX;
			}

			return !xDirection ? mMinPositiveY : mMinPositiveX;
		}

		private IEnumerable<Tuple<IPoint3D, double>> AsMinOnly(bool positiveBending, bool xDirection)
		{
			// The minimum is paired with every bending point, and points within 0.001 of each
			// other count once.
			return MinSteel(positiveBending, xDirection).Map(asMin => mDemandPoints.BendingPoints
				.Select(pt => pt.Location.Point).DistinctByLocation(0.001)
				.Select(pt => Tuple.Create(pt, asMin)));
		}

		private IEnumerable<Tuple<IPoint3D, double>> ValueAtNodes(double value)
		{
			return mBasePlate.CornerPoints.Select(n => Tuple.Create(n, value));
		}

		private static IEnumerable<Tuple<IPoint3D, double>> MaxAtPoint(IEnumerable<Tuple<IPoint3D, double>> allValues)
		{
			// Points are grouped by a comparer with a 0.001 tolerance, and each group keeps its
			// first key and its largest value.
			return allValues.GroupBy(pair => pair.Item1, pair => pair.Item2, IPoint3DExtensions.GetComparer(0.001)).Select(pair => Tuple.Create(pair.Key, pair.Max()));
		}

        /// <summary>
        /// Falls back in order: the designed bars, then the closest reinforcement in the error if
        /// specified reinforcement was used, then the error message, then "Design Failed".
        /// </summary>
        public string ReinforcingText(bool positive, bool x)
        {
            var set = MomentSteel(positive, x);
            if (set != null)
                return set.Text(true);
            if (Error != null)
            {
                if (Error.SpecifiedReinf && Error.Closest != null)
                {
                    return MomentSteel(Error.Closest, positive, x).Text(true);
                }
                return Error.FullMessage;
            }
            return "Design Failed";
        }
	}
}
