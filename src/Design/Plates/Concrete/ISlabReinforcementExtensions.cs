/*
 * Extension helpers that convert slab reinforcement between one and two bar mats, format bar
 * descriptions as text, and turn a top-or-bottom tension flag into the signed moment that GetD
 * expects.
 */
namespace IXRARIX.Design.Plates.Concrete
{
	using IXRARIX.Core.Utility;

	public static class ISlabReinforcementExtensions
	{
		public static ISlabReinforcement ToOneLayer( this ISlabReinforcement current )
		{
			// A failed cast yields null, which the lambda maps back to the input, so anything that
			// is not two-mat is returned as is. Only the bottom mat, the bottom cover and Fy carry
			// over.
			ISlabReinforcement result = ( current as TwoMatReinforcement ).Map(
				twoMat => twoMat == null ? current : SingleMatReinforcement.Default.WithMat( twoMat.Bottom ).WithBottomCover( twoMat.BottomCover ).WithFy( twoMat.Fy ) );

			return result;
		}

		public static ISlabReinforcement ToTwoLayers( this ISlabReinforcement current )
		{
			ISlabReinforcement result = ( current as SingleMatReinforcement ).Map(
				oneMat =>
				{
					if( oneMat != null )
					{
						// The single mat becomes the top mat, and a Y-on-top copy of it becomes
						// the bottom mat, with both covers set to 0.5.
						ISlabReinforcement newReinf = TwoMatReinforcement
							.Default
							.WithTopMat( oneMat.Mat )
							.WithBottomMat( oneMat.Mat.WithYOnTop() )
							.WithTopCover( 0.5 )
							.WithBottomCover( 0.5 )
							.WithFy( oneMat.Fy );

						return newReinf;
					}

					return current;
				} );

			return result;
		}


		public static string PrintBars( this ISlabReinforcement reinf )
		{
			if( reinf is SingleMatReinforcement oneMat )
				return PrintBars( oneMat.Mat );

			if( reinf is TwoMatReinforcement twoMat )
				return "Top: " + PrintBars( twoMat.Top ) + "\nBottom: " + PrintBars( twoMat.Bottom );

			throw new IXRARIXException( "Add a new slab reinforcement type?" );
		}

		public static string PrintBars( this ReinforcingMat mat )
		{
			return "X: " + mat.XBars.Text( false ) + " Y: " + mat.YBars.Text( false );
		}

		public static double MinD( this ISlabReinforcement reinf, bool topTension, double thickness)
		{
			return System.Math.Min( reinf.GetD( topTension, true, thickness ), reinf.GetD( topTension, false, thickness ) );
		}

		public static double GetD( this ISlabReinforcement reinf, bool topTension, bool xDirection, double thickness )
		{
			// Only the sign of the moment is used here: +1 selects the top mat and -1 the bottom
			// mat.
			return reinf.GetD( topTension ? 1 : -1, xDirection, thickness );
		}
	}
}
