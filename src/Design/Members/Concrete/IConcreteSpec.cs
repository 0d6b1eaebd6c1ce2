/*
 * A concrete design code implements this contract for beams and for columns. The beam methods take
 * a ConcreteBeamSection plus demand values passed by name (mu, vu, fx, tu) and return a capacity,
 * a unity check or a steel area. The column methods take a ConcreteColumnShape instead. Extra
 * overloads of PhiPn and PhiPnTension accept plain numbers in place of a shape.
 */
using System.Collections.Generic;
using IXRARIX.Data.Materials;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Members.Concrete
{
	public interface IConcreteSpec
	{
		SpecCapacity PhiMn(ConcreteBeamSection section, bool isPositive);
		double CalcD(ConcreteBeamSection section, bool bottom);
		double ShearD(ConcreteBeamSection section, bool bottom);
		/// <summary>
		/// AsRequired returns a nullable value, so an implementation can report that it has no area
		/// for the given mu.
		/// </summary>
		double? AsRequired(ConcreteBeamSection section, double mu);
		double AsMax(ConcreteBeamSection section, bool isPositive);

		/// <summary>
		/// PhiVn, StrengthAvOverS and PhiTn take the same demand arguments, and each is passed the
		/// highSeismic flag.
		/// </summary>
		SpecCapacity PhiVn(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool highSeismic);
		SpecCapacity StrengthAvOverS(ConcreteBeamSection section, double vu, double mu, double fx, bool highSeismic);
		CheckUnity PhiTn(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool highSeismic);

		/// <summary>
		/// Takes only fx and tu; the shear and moment values are not inputs to this test.
		/// </summary>
		bool AboveTorsionThreshold(ConcreteBeamSection section, double fx, double tu);

		CheckUnity CheckAsMin(ConcreteBeamSection section, double mu);
		CheckUnity CheckTransverseMinSteel(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool isHighSeismic);
		CheckUnity CheckTransverseSpacing(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool isHighSeismic);

		double CalcEffectiveSlabWidth(ConcreteBeamSection section, double L, double beamSpacing);

		bool IsLightWeight(double concreteWeight);
		IEnumerable<string> DeepBeamWarning(ConcreteBeamSection section, double clearSpan);

		CheckUnity CheckColumnMaxMinSteel(Column.ConcreteColumnShape shape, SpliceType spliceType);

		SpecCapacity PhiPn(Column.ConcreteColumnShape shape);
		/// <summary>
		/// PhiAxial takes only the spiral flag, so the factor an implementation returns can depend
		/// on nothing else.
		/// </summary>
		double PhiAxial(bool isSprial);
		SpecCapacity PhiPnTension(Column.ConcreteColumnShape shape);

		bool CheckForSlenderColumn(Column.ConcreteColumnShape shape, double kl, double m1, double m2, double fx, bool isWeak, bool isSideSway);
		Column.InteractionDiagramPair InteractionCapacity(Column.ConcreteColumnShape shape);
		/// <summary>
		/// The column shear checks take ShearForceSet values from ConcreteColumnCheckProcess, and
		/// the biaxial form takes one set per axis.
		/// </summary>
		CheckUnity CheckShear(Column.ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shear, bool highSeismic);
		CheckUnity CheckBiaxialShear(Column.ConcreteColumnShape section, bool highSeismic, ConcreteColumnCheckProcess.ShearForceSet strong, ConcreteColumnCheckProcess.ShearForceSet weak);
		CheckUnity CheckTransverseMinSteel(Column.ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool isHighSeismic);
		CheckUnity CheckTransverseSpacing(Column.ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool isHighSeismic);

		/// <summary>
		/// This overload works from plain numbers, so a caller can get axial capacity without
		/// building a column shape. It takes the confinement as the enum rather than as a spiral
		/// flag.
		/// </summary>
		double PhiPn(double fpc, double aGross, double aSteel, double steelAsFy, ConfinementReinfType transverseType, double minDimension);
		/// <summary>
		/// The @ lets the keyword as serve as a parameter name.
		/// </summary>
		SpecCapacity PhiPnTension(double @as, double fy, double aGross);
	}
}
