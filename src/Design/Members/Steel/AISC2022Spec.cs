using System;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Properties;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Results;
using static IXRARIX.Core.Utility.MoreLinq;
using static IXRARIX.Core.Utility.DoubleUtility;
using static IXRARIX.Core.Utility.Debugging;
using static IXRARIX.Core.Utility.FunctionalExtensions;

namespace IXRARIX.Design.Members.Steel
{
	public partial class AISC2022Spec : ISteelSpec
	{
		#region Constructor

			/// <summary>
			/// The two instances differ only in the resistance factor applied; both delegate the
			/// same nominal capacities.
			/// </summary>
			public static readonly AISC2022Spec ASD = new AISC2022Spec(bASD: true);
			public static readonly AISC2022Spec LRFD = new AISC2022Spec(bASD: false);

			private readonly bool mASD;

			/// <summary>
			/// Private so that only the ASD and LRFD singletons exist; mASD then fixes how every
			/// factor below is chosen.
			/// </summary>
			private AISC2022Spec(bool bASD)
			{
				mASD = bASD;
			}

		#endregion //Constructor

		#region Shear
		//Seciton G2.1
		public CheckUnity CheckShear(SteelShape shape, double shearForce, bool isWeak)
				{
					return ShearUnity(shape, shearForce, isWeak, ShearEqns2022.Vn);
		}

		//Section G3.1
		public CheckUnity CheckShearAngle(SteelShape angle, double shearForce, bool isGeoYDirection)
		{
			AssertCondition(angle.Type == SteelShape.ShapeType.Angle, "Non-Angle sent to CheckShearAngle");
			return ShearUnity(angle, shearForce, isGeoYDirection, ShearEqns2022.Vn_Angle);
		}

		private CheckUnity ShearUnity(SteelShape shape, double shearForce, bool isWeak,
			Func<SteelShape, bool, SpecCapacity> Vn)
		{
			return new CheckUnity(shearForce, GetPhi(shape, isWeak), Vn(shape, isWeak));
		}

		/// <summary>
		/// In ASD the capacity is scaled by 1/Omega, so CheckUnity always receives a multiplier and
		/// never needs to know which method is active.
		/// </summary>
		private double GetPhi(SteelShape shape, bool isWeak)
		{
			return mASD ? 1 / ShearEqns2022.OmegaShear(shape, isWeak) : ShearEqns2022.PhiShear(shape, isWeak);
		}

		#endregion

		#region Axial
		/// <summary>
		/// Tension check per the 2016 provisions.
		/// </summary>
		/// <param name="shape"></param>
		/// <param name="tensionForce"></param>
		/// <returns></returns>
		public CheckUnity CheckTension(SteelShape shape, double tensionForce)
			{
				// Tension, torsion and composite checks use the 2016 equations, matched to the
				// same ASD or LRFD choice.
				return mASD ? AISC2016Spec.ASD.CheckTension(shape, tensionForce) :
					AISC2016Spec.LRFD.CheckTension(shape, tensionForce);
			}

			public CheckUnity CheckCompression(SteelShape shape, double compressionForce, double KLz, double KLy,
				double KLtor, bool checkConstrainedFTB)
			{
				// 0.5988023952095809 is 1/1.67, the ASD counterpart of the LRFD factor 0.9.
				return new CheckUnity(compressionForce,
					mASD ? 0.5988023952095809 : 0.9,
					AxialEqns2022.Pn(shape, KLz, KLy, KLtor, checkConstrainedFTB));
		}
		#endregion

		#region Flexure
		/// <summary>
		/// Strong axis bending check.
		/// </summary>
		/// <param name="shape">I shape, HSS rectangle, solid rectangle, channel</param>
		/// <param name="Mz">Moment strong</param>
		/// <param name="Fx">axial</param>
		/// <param name="Lb"></param>
		/// <param name="Cb"></param>
		/// <returns></returns>
		public CheckUnity CheckStrongBending(SteelShape shape, double Mz, double Fx,
			double Lb, double Cb)
		{
			// Fx is accepted for the interface but does not enter the bending capacity; axial
			// interaction is handled in CheckCombined.
			return CheckBending(shape, Mz, Lb, Cb, isWeak:false);
		}

		public CheckUnity CheckWeakBending(SteelShape shape, double My, double Fx, double Lb)
		{
			// Weak-axis bending always uses Cb = 1.
			return CheckBending(shape, My, Lb, 1, isWeak:true);
		}

		private CheckUnity CheckBending(SteelShape shape, double M, double Lb, double Cb, bool isWeak)
		{
			// The sign of M picks which fibre is in compression, which matters for singly
			// symmetric shapes.
			SpecCapacity Mn = FlexureEqns2022.Mn(shape, Lb, Cb, isWeak, M>0);
			AssertObject(Mn, "Mn cannot be null");
			return new CheckUnity(M, mASD ? 0.5988023952095809 : 0.9, Mn);
		}

		/// <summary>
		/// Example with Mmax=10, MA=5, MB=10, MC=5: 125/(25+15+40+15) = 1.32. The result is never
		/// below 1, and it is 1 when every moment is zero, which also avoids a 0/0.
		/// </summary>
		public double CalculateCb(SteelShape shape, double Mmax, double MA, double MB, double MC, bool isReverseCurvature)
		{
			//if reverse curvature and singly symmetric then cb=1.0
			if (shape.IsOnlySinglySymmetric && isReverseCurvature)
				return 1d;

			//Otherwise, if any of the moments are nonzero, calculate cb
			if(Enumerate(Mmax, MA, MB, MC).Any(NotZero))
				return FunctionalExtensions.Map(12.5 * Math.Abs(Mmax) / (2.5 * Math.Abs(Mmax) + 3 * Math.Abs(MA) + 4 * Math.Abs(MB) + 3 * Math.Abs(MC)),
					cb => Math.Max(cb, 1));

			//Otherwise, return 1 if no moments are acting.
			return 1d;
		}

		/// <summary>
		/// Combined forces, H1-1 for symmetric shapes and H2-1 otherwise.
		/// </summary>
		/// <param name="shape"></param>
		/// <param name="Fx"></param>
		/// <param name="Mz"></param>
		/// <param name="My"></param>
		/// <param name="lengths"></param>
		/// <param name="Cbz"></param>
		/// <param name="checkConstrainedFTB"></param>
		/// <returns></returns>
		public CheckUnity CheckCombined(SteelShape shape, double Fx, double Mz, double My, BracingLengths lengths,
			double Cbz, bool checkConstrainedFTB)
		{
			// Positive Fx is tension. For symmetric shapes Cbz is raised by sqrt(1 + C1*Pr/Pey),
			// where C1 is 1.6 in ASD and 1.0 in LRFD. Without Ly > 0, Fey would come from a
			// division by zero.
			if (Fx > 0)
			{
				if (shape.IsDoublySymmetric || shape.IsOnlySinglySymmetric)
				{
					if (lengths.Ly > 0)
					{
						// Fey holds pi^2*E*Iy/Ly^2, which is a force even though it is named like
						// a stress.
						double Fey = Math.PI * Math.PI * shape.E * shape.Iy / (lengths.Ly * lengths.Ly);
						double C1 = mASD ? 1.6 : 1.0;
						double B = Math.Sqrt(1 + C1 * Fx / Fey);
						Cbz *= B;
					}
				}
			}

			// bending additional items for H1-1
			double unityZ = !IsZero(Mz) ? (double)CheckStrongBending(shape, Mz, Fx, lengths.Lbz, Cbz) : 0;
			double unityY = !IsZero(My) ? (double)CheckWeakBending(shape, My, Fx, lengths.Ly) : 0;
			// The sign of Fx picks compression or tension. The magnitude reaches CheckCompression
			// unchanged, so its sign is carried through.
			double unityAxial = !IsZero(Fx) ? (Fx < 0
				? (double) CheckCompression(shape, Fx, lengths.KLz, lengths.KLy, lengths.KLtor, checkConstrainedFTB)
				: (double) CheckTension(shape, Fx)) : 0;

			double unity;
			string reference;
			// Shapes with no symmetry use a plain sum of unities. Symmetric shapes switch at an
			// axial unity of 0.2. Example: Pr/Pc=0.3, Mz=0.5 gives 0.3 + 8/9*0.5 = 0.744.
			if (!shape.IsDoublySymmetric && !shape.IsOnlySinglySymmetric)
			{
				unity = unityAxial + unityZ + unityY;
				reference = "H2-1 principal";
			}
			else if (unityAxial < 0.2)
			{
				unity = unityAxial / 2 + (unityZ + unityY);
				reference = "H1-1b";
			}
			else
			{
				unity = unityAxial + 8d / 9d * (unityZ + unityY);
				reference = "H1-1a";
			}

			return new CheckUnity(unity, reference)
				.WithDetail("Axial Unity", unityAxial, ETUnit.UNITLESS_UNIT)
				.WithDetail("Mz Unity", unityZ, ETUnit.UNITLESS_UNIT)
				.WithDetail("My Unity", unityY, ETUnit.UNITLESS_UNIT);
		}
		#endregion

		#region Torsion
		/// <summary>
		/// Checks combined shear stress, normal stress and flexure stress when torsion applies
		/// </summary>
		/// <param name="shape"></param>
		/// <param name="unityP"></param>
		/// <param name="unityMz"></param>
		/// <param name="unityMy"></param>
		/// <param name="unityVz"></param>
		/// <param name="unityVy"></param>
		/// <param name="Tx"></param>
		/// <param name="phi1">shear stress due to torsion at Z direction </param>
		/// <param name="phi2">normal stress due to torsion </param>
		/// <param name="phi3">shear stress due to torsion at Y direction </param>
		/// <param name="L"></param>
		/// <returns></returns>
		public CheckUnity CheckCombinedTorsion(SteelShape shape, double unityP, double unityMz, double unityMy, double unityVz,
			double unityVy, double Tx, double? phi1, double? phi2, double? phi3, double L)
		{
			// Torsion uses the 2016 equations, with the ASD or LRFD instance chosen by mASD.
			return mASD
				? AISC2016Spec.ASD.CheckCombinedTorsion(shape, unityP, unityMz, unityMy, unityVz, unityVy, Tx, phi1, phi2, phi3, L)
				: AISC2016Spec.LRFD.CheckCombinedTorsion(shape, unityP, unityMz, unityMy, unityVz, unityVy, Tx, phi1, phi2, phi3, L);
		}


		/// <summary>
		/// Shear stress due to torsion.
		/// </summary>
		/// <param name="shape"></param>
		/// <param name="Tx"></param>
		/// <param name="phi1"></param>
		/// <param name="phi3"></param>
		/// <param name="L"></param>
		/// <returns></returns>
		public CheckUnity CheckTorsionShear(SteelShape shape, double Tx, double? phi1, double? phi3, double L)
		{
			return mASD ? AISC2016Spec.ASD.CheckTorsionShear(shape, Tx, phi1, phi3, L) :
				AISC2016Spec.LRFD.CheckTorsionShear(shape, Tx, phi1, phi3, L);
		}

		/// <summary>
		/// Normal stress due to torsion.
		/// </summary>
		/// <param name="shape"></param>
		/// <param name="phi2"></param>
		/// <returns></returns>
		public CheckUnity CheckTorsionNormal(SteelShape shape, double phi2)
		{
			return mASD ? AISC2016Spec.ASD.CheckTorsionNormal(shape, phi2) :
				AISC2016Spec.LRFD.CheckTorsionNormal(shape, phi2);
		}
		#endregion

		#region Composite
		public CheckUnity CheckCompositeBending(SteelShape shape, CompositeBeamParameters compositeBeam,
			double Mz, double Lb, double L, int Nstuds)
		{
			return mASD ? AISC2016Spec.ASD.CheckCompositeBending(shape, compositeBeam, Mz, Lb, L, Nstuds) :
				AISC2016Spec.LRFD.CheckCompositeBending(shape, compositeBeam, Mz, Lb, L, Nstuds);
		}

		/// <summary>
		/// Deflection scaling does not depend on the design method, so the LRFD instance serves
		/// both.
		/// </summary>
		public DeflectionScale CalcCompositeDeflectionScale(SteelShape shape, CompositeBeamParameters cb,
			double span, int Nstuds)
		{
			return AISC2016Spec.LRFD.CalcCompositeDeflectionScale(shape, cb, span, Nstuds);
		}

		public CheckUnity CheckCompositeDetailing(SteelShape shape, CompositeBeamParameters cb)
		{
			return AISC2016Spec.LRFD.CheckCompositeDetailing(shape, cb);
		}
		#endregion

		#region Compactness
			public CheckUnity CheckSeismicCompact(SteelShape shape, SteelParameters sp, bool hasFlexure, double Pu, Framing framing)
			{
				// Pu is passed straight to the seismic limits, which use the same phi as
				// compression and flexure.
				return SeismicEqns2022.CheckSeismicCompact(shape, sp, framing, mASD ? 0.5988023952095809 : 0.9, Pu);
			}
		#endregion
		}
}
