/*
 * Defines the inputs and checks of a wood design code. IWoodParameters supplies service
 * conditions, notch geometry and nullable overrides for individual adjustment factors. The
 * IWoodSpec checks take a WoodShape, WoodParameters and a load duration factor CD, which
 * LoadDurationFactor can supply from a demand parent.
 */
using System.Collections.Generic;
using IXRARIX.Design.Model;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Members.Wood
{
	public interface IWoodParameters
	{
		WoodMoisture MoistureCondition { get; }
		WoodTemp Temperature { get; }
		ConditionTreatment ConditionTreatment { get; }
		/// <summary>
		/// Nullable, so the length can be left unset.
		/// </summary>
		double? LengthBetweenInflections { get; }
		
		NotchType NotchType { get; }
		double NotchDepth { get; }

		double NotchOffset { get; }

		double? CMOverride { get; }
		double? CtempOverride { get; }
		double? CincisingOverride { get; }
		double? CvrOverride { get; }
		double? CctOverride { get; }
		double? CFOverride { get; }
		double? CVOverride { get; }
	}

	public interface IWoodSpec
	{
		CheckUnity CheckShear(WoodShape shape, WoodParameters wp, double V, bool isVx, double CD);

		CheckUnity CheckTension(WoodShape shape, WoodParameters wp, double Fx, double CD);
		CheckUnity CheckCompression(WoodShape shape, WoodParameters wp, double Fx, double CD, double KLz, double KLy);

		CheckUnity CheckStrongBending(WoodShape shape, WoodParameters wp, double Mz, BracingLengths lengths, double CD);
		CheckUnity CheckWeakBending(WoodShape shape, WoodParameters wp, double My, double CD, double memberLength);
	
		CheckUnity CheckCombined(WoodShape shape, WoodParameters wp, double Fx, double Mz, double My, BracingLengths lengths, double CD);

		/// <summary>
		/// Unlike the other checks, bearing takes no CD; atStart picks which member end is checked.
		/// </summary>
		CheckUnity CheckBearing(WoodShape shape, WoodParameters wp, double V, bool atStart);

		double LoadDurationFactor(DemandParent resultParent);

		(double factor, IEnumerable<Detail> details) ModulusOfElasticityFactor(WoodShape shape, WoodParameters wp, bool isWeak);

		string SizeWarning(WoodShape shape);
	}
}
