/*
 * A steel design code implements this contract. Each check takes a SteelShape plus demand values
 * and returns a CheckUnity. CalculateCb and CalcCompositeDeflectionScale are the exceptions: they
 * return a factor or a scale instead. The Cb that CalculateCb returns can feed the Cb argument of
 * the strong-bending check and the Cbz argument of the combined check.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Members.Steel
{
	public enum CompositeConstructionType { Shored, Unshored_Approximate, Unshored_DefinedLoads }

	public enum ConcreteWeight{N150,	L120,	L115,	L110,	L105,	L100,	L095,	L090}

	public interface ISteelSpec
	{
		CheckUnity CheckShear(SteelShape shape, double shearForce, bool isWeak);
		CheckUnity CheckShearAngle(SteelShape angle, double shearForce, bool isGeoYDirection);

		CheckUnity CheckTension(SteelShape shape, double tensionForce);

		CheckUnity CheckCompression(SteelShape shape, double compressionForce, double KLz, double KLy, double KLtor, bool checkContrainedFTB);

		CheckUnity CheckStrongBending(SteelShape shape, double Mz, double Fx, double Lb, double Cb);
		CheckUnity CheckWeakBending(SteelShape shape, double My, double Fx, double Lb);
		double CalculateCb(SteelShape shape, double Mmax, double MA, double MB, double MC, bool isReverseCurvature);

		/// <summary>
		/// Takes the bracing lengths bundled in one BracingLengths value rather than as separate KL
		/// arguments.
		/// </summary>
		CheckUnity CheckCombined(SteelShape shape, double Fx, double Mz, double My, BracingLengths lengths, double Cbz, bool checkContrainedFTB);
		
		DeflectionScale CalcCompositeDeflectionScale(SteelShape shape, CompositeBeamParameters cb, double span, int Nstuds);
		CheckUnity CheckCompositeBending(SteelShape shape, CompositeBeamParameters cb, double Mz, double Lb, double L, int Nstuds);
		CheckUnity CheckCompositeDetailing(SteelShape shape, CompositeBeamParameters cb);

		/// <summary>
		/// Works from the unity ratios of other checks rather than from forces, so those checks
		/// must run first. The phi arguments are nullable and may be absent.
		/// </summary>
		CheckUnity CheckCombinedTorsion(SteelShape shape, double unityFx, double unityMz, double unityMy, double unityVz, double unityVy, double Tu, double? phi1, double? phi2, double? phi3, double L);
		CheckUnity CheckTorsionShear(SteelShape shape, double Tx, double? phi1, double? phi3, double L);
		CheckUnity CheckTorsionNormal(SteelShape shape, double phi2);

		CheckUnity CheckSeismicCompact(SteelShape shape, SteelParameters sp, bool hasFlexure, double Pu, Framing framing);
	}





}
