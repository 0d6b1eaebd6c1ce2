/*
 * Supplies display labels and cached value lists for the enumerations used by steel member design
 * parameters: seismic compactness and ductility, torsional end conditions, concrete weight, metal
 * deck, shear stud type and composite construction type. Each enumeration has a lazily built
 * read-only list, exposed through a property, and a Name extension method. Name maps each value to
 * a fixed label and throws IXRARIXException for any value its switch does not cover. Concrete
 * weight also has a numeric density that matches its labels, and stud types can be tested for
 * being channel shapes. The stud editor builds its type choices from the stud list and labels.
 */
namespace IXRARIX.Design.Members.Steel
{
    using Core.Utility;
    using Core.Units;
    using System.Collections.Generic;
    using System;

    public static class SteelParameterEnums
    {
        #region Seismic Compact 2005 (table 2-5)
        /// <summary>
        /// Lazy&lt;T&gt; defers building the list until the property is first read, and in its
        /// default mode builds it only once even if the first reads happen at the same time; every
        /// list in this class follows this pattern.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<SeismicCompact2005>> mSeismicCompact2005s = EnumHelpers.BuildLazyCollection<SeismicCompact2005>();
        public static IReadOnlyList<SeismicCompact2005> SeismicCompact2005Types => mSeismicCompact2005s.Value;
        public static string Name(this SeismicCompact2005 seismicCompact)
        {
            // There is no default branch, so a value without a case, such as an integer cast to
            // SeismicCompact2005 outside its members, falls out of the switch to the throw below.
            switch (seismicCompact)
            {
                case SeismicCompact2005.NoRequirements:
                    return "No";
                case SeismicCompact2005.SpecialMomentFrame:
                    return "Yes (Special Moment Frame)";
                case SeismicCompact2005.BucklingRestBracedFrame:
                    return "Yes (Buckling Rest. Braced Frame)";
                case SeismicCompact2005.OtherSystem:
                    return "Yes (Other System)";
            }

            throw new IXRARIXException("Added a new SeismicCompact2005?");
        }
        #endregion

        #region Seismic Ductility 2010 (table 2-5)
        private static readonly Lazy<IReadOnlyList<SeismicDuctility2010>> mSeismicDuctilities = EnumHelpers.BuildLazyCollection<SeismicDuctility2010>();
        public static IReadOnlyList<SeismicDuctility2010> SeismicDuctilityTypes => mSeismicDuctilities.Value;
        public static string Name(this SeismicDuctility2010 seismicDuctility)
        {
            switch (seismicDuctility)
            {
                case SeismicDuctility2010.Not:
                    return "Not Ductile";
                case SeismicDuctility2010.Highly:
                    return "Highly Ductile";
                case SeismicDuctility2010.Moderate:
                    return "Moderately Ductile";
            }

            throw new IXRARIXException("Added a new HSS Weld?");
        }
        #endregion

        #region Torsional Bracing
        private static readonly Lazy<IReadOnlyList<TorsionBC>> mTorsionBCs = EnumHelpers.BuildLazyCollection<TorsionBC>();
        public static IReadOnlyList<TorsionBC> TorsionBCs => mTorsionBCs.Value;

        /// <summary>
        /// Pinned and Fixed describe the warping restraint while Free describes torsion; any other
        /// value throws.
        /// </summary>
        public static string Name(this TorsionBC torsionBC)
        {
            switch (torsionBC)
            {
                case TorsionBC.Pinned:
                    return "Warping Pinned";
                case TorsionBC.Fixed:
                    return "Warping Fixed";
                case TorsionBC.Free:
                    return "Torsion Free";

            }

            throw new IXRARIXException("Added a new Torsion Boundary Condition?");
        }
        #endregion

        #region ConcreteWeight
        private static readonly Lazy<IReadOnlyList<ConcreteWeight>> mConcreteWeights = EnumHelpers.BuildLazyCollection<ConcreteWeight>();
        public static IReadOnlyList<ConcreteWeight> ConcreteWeights => mConcreteWeights.Value;

        /// <summary>
        /// These labels carry the same densities that PCF returns, so changing a number in one
        /// switch and not the other makes a label disagree with PCF.
        /// </summary>
        public static string Name(this ConcreteWeight concreteWeight)
        {
            switch (concreteWeight)
            {
                case ConcreteWeight.N150:
                    return "Normal 145 pcf";
                case ConcreteWeight.L120:
                    return "Light 120 pcf";
                case ConcreteWeight.L115:
                    return "Light 115 pcf";
                case ConcreteWeight.L110:
                    return "Light 110 pcf";
                case ConcreteWeight.L105:
                    return "Light 105 pcf";
                case ConcreteWeight.L100:
                    return "Light 100 pcf";
                case ConcreteWeight.L095:
                    return "Light 95 pcf";
                case ConcreteWeight.L090:
                    return "Light 90 pcf";
            }

            throw new IXRARIXException("Added a new Concrete Weight?");
        }
        #endregion

        #region MetalDeck
        private static readonly Lazy<IReadOnlyList<MetalDeck>> mMetalDeck = EnumHelpers.BuildLazyCollection<MetalDeck>();
        public static IReadOnlyList<MetalDeck> MetalDecks => mMetalDeck.Value;

        /// <summary>
        /// None has its own label, so a member without deck still maps to text instead of throwing.
        /// </summary>
        public static string Name(this MetalDeck metalDeck)
        {
            switch (metalDeck)
            {
                case MetalDeck.None:
                    return "No Metal Deck";
                case MetalDeck.Perpendicular:
                    return "Perpendicular Ribs";
                case MetalDeck.Parallel:
                    return "Parallel Ribs";
            }

            throw new IXRARIXException("Added a new Metal Deck?");
        }
        #endregion

        #region Stud
        private static readonly Lazy<IReadOnlyList<Stud>> mStudTypes = EnumHelpers.BuildLazyCollection<Stud>();
        public static IReadOnlyList<Stud> StudTypes => mStudTypes.Value;

        /// <summary>
        /// The escaped quotes put an inch mark in the headed stud labels; for example, H58 gives
        /// 5/8" Headed Stud.
        /// </summary>
        public static string Name(this Stud stud)
        {
            switch (stud)
            {
                case Stud.C34:
                    return "C3x4.1 Channel";
                case Stud.C45:
                    return "C4x5.4 Channel";
                case Stud.C56:
                    return "C5x6.7 Channel";
                case Stud.H12:
                    return "1/2\" Headed Stud";
                case Stud.H58:
                    return "5/8\" Headed Stud";
                case Stud.H34:
                    return "3/4\" Headed Stud";
                case Stud.H78:
                    return "7/8\" Headed Stud";
                case Stud.H10:
                    return "1\" Headed Stud";
            }

            throw new IXRARIXException("Added a new Stud?");
        }

        /// <summary>
        /// Returns the concrete density as a plain number of pounds per cubic foot, with no unit
        /// conversion; for example, L095 returns 95 and N150 returns 145. It sits in the Stud
        /// region but extends ConcreteWeight, and like Name it throws for any value outside its
        /// cases.
        /// </summary>
        public static double PCF(this ConcreteWeight concreteWeight)
        {
            switch (concreteWeight)
            {
                case ConcreteWeight.N150: return 145;
                case ConcreteWeight.L120: return 120;
                case ConcreteWeight.L115: return 115;
                case ConcreteWeight.L110: return 110;
                case ConcreteWeight.L105: return 105;
                case ConcreteWeight.L100: return 100;
                case ConcreteWeight.L095: return 95;
                case ConcreteWeight.L090: return 90;
            }

            throw new IXRARIXException("add a new concrete weight?");
        }

        /// <summary>
        /// Check if the shear stud in question is a channel stud or not
        /// </summary>
        /// <param name="studType"></param>
        /// <returns></returns>
        public static Boolean IsChannelStud(this Stud studType)
        {
            // This is a plain comparison against the three channel members, so every other value,
            // headed or undefined, yields false instead of throwing as Name would.
            return studType == Stud.C34 || studType == Stud.C45 || studType == Stud.C56;
        }
        #endregion

        #region CompositeConstructionTypes

        private static readonly Lazy<IReadOnlyList<CompositeConstructionType>> mCompositeConstructionTypes =
            EnumHelpers.BuildLazyCollection<CompositeConstructionType>();
        public static IReadOnlyList<CompositeConstructionType> CompositeConstructionTypes => mCompositeConstructionTypes.Value;
        /// <summary>
        /// Both unshored values share the Unshored prefix and differ only in the suffix in
        /// parentheses.
        /// </summary>
        public static String Name(this CompositeConstructionType constructionType)
        {
            switch (constructionType)
            {
                case CompositeConstructionType.Shored:
                    return "Shored";
                case CompositeConstructionType.Unshored_Approximate:
                    return "Unshored (Approximate)";
                case CompositeConstructionType.Unshored_DefinedLoads:
                    return "Unshored (Defined Loads)";
            }

            throw new IXRARIXException("Added a new Composite Construction Type?");
        }

        #endregion

    }
}
