using System.Collections.Generic;
using System.Collections.Immutable;

namespace IXRARIX.Design.Members.Concrete.Column
{
    /// <summary>
    /// Holds the ordered points of one diagram and three integer markers, which are stored as given
    /// without any check against the point list.
    /// </summary>
    public class InteractionDiagram
    {
        public ImmutableList<InteractionPoint> Points { get; }
        public int CompressionPoint { get; }
        public int BalancePoint { get; }
        public int TransitionPoint { get; }

        public InteractionDiagram(IEnumerable<InteractionPoint> points, int compressionPoint, int balancePoint, int transitionPoint)
        {
            // ToImmutableList copies the sequence, so later changes to the caller's collection do
            // not reach the diagram; a null sequence throws.
            Points = points.ToImmutableList();
            CompressionPoint = compressionPoint;
            BalancePoint = balancePoint;
            TransitionPoint = transitionPoint;
        }
    }

    //This type captures a design case, with a result for both directions of the column bending
    public class InteractionDemand
    {
        public int ResultCaseID { get; }
        public string ResultCase { get; }
        public double Unity { get; }
        public double P { get; }
        public double Mz { get; }
        public double My { get; }

        /// <summary>
        /// The case name comes before the case ID here, which is the reverse of the property order,
        /// so callers must pass them in this order.
        /// </summary>
        public InteractionDemand(string resultCase, int rcID, double unity, double p, double mz, double my)
        {
            ResultCase = resultCase;
            ResultCaseID = rcID;
            Unity = unity;
            P = p;
            Mz = mz;
            My = my;
        }
    }

    public class InteractionPoint
    {
        public double PhiPn { get; }
        public double PhiMn { get; }
        public double MaxSteelStrain { get; }
        public double PhiSteel { get; }
        public double PhiConcrete { get; }

        public InteractionPoint(double phiPn, double phiMn, double maxSteelStrain, double phiSteel, double phiConcrete)
        {
            PhiPn = phiPn;
            PhiMn = phiMn;
            MaxSteelStrain = maxSteelStrain;
            PhiSteel = phiSteel;
            PhiConcrete = phiConcrete;
        }
    }

    public class InteractionDiagramPair
    {
        public InteractionDiagram Mz { get; }
        public InteractionDiagram My { get; }

        /// <summary>
        /// The strong-axis diagram is exposed as Mz and the weak-axis diagram as My.
        /// </summary>
        public InteractionDiagramPair(InteractionDiagram strong, InteractionDiagram weak)
        {
            Mz = strong;
            My = weak;
        }

        /// <summary>
        /// Every accessor below goes through this selector: true picks the My diagram and false
        /// picks the Mz diagram.
        /// </summary>
        private InteractionDiagram Diagram(bool isWeak)
        {
            if (isWeak) return My;
            return Mz;
        }

        /// <summary>
        /// Returns the selected diagram's CompressionPoint value under a different name.
        /// </summary>
        public int SteelCompressionPoint(bool isWeak)
        {
            return Diagram(isWeak).CompressionPoint;
        }

        public int BalancePoint(bool isWeak)
        {
            return Diagram(isWeak).BalancePoint;
        }

        public IReadOnlyList<InteractionPoint> Points(bool isWeak)
        {
            return Diagram(isWeak).Points;
        }

        /// <summary>
        /// Indexes the immutable list directly, so an index outside 0 to Count minus 1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public InteractionPoint Point(bool isWeak, int index)
        {
            return Points(isWeak)[index];
        }
    }
}
