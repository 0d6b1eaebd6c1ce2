/*
 * Holds eight optional stresses, four for the base metal and four for welded zones, each null when
 * not overridden. Nothing changes after construction. Each With method copies the other seven
 * values and swaps in one, so any edit yields a new instance and leaves the old one as it was.
 */
namespace IXRARIX.Design.Members.Aluminum
{
	/// <summary>
	/// User values that replace an aluminum material's stresses, away from welds and in the
	/// heat-affected zone. A null stress is not overridden. Immutable: each With method returns a
	/// copy with one stress changed.
	/// </summary>
	public sealed class AluminumMaterialOverrides
	{
		/// <summary>
		/// Parameters go in base-metal order ftu, fty, fcy, fsu, then the same four for welds.
		/// Every With method and the builder's file reader pass values by position in this order,
		/// so reordering them here would silently swap stresses.
		/// </summary>
		public AluminumMaterialOverrides(double? ftu, double? fty, double? fcy, double? fsu, double? ftuWeld, double? ftyWeld, double? fcyWeld, double? fsuWeld)
		{
			Ftu = ftu;
			Fty = fty;
			Fcy = fcy;
			Fsu = fsu;
			FtuWeld = ftuWeld;
			FtyWeld = ftyWeld;
			FcyWeld = fcyWeld;
			FsuWeld = fsuWeld;
		}

		public double? Ftu { get; }
		public double? Fty { get; }
		public double? Fcy { get; }
		public double? Fsu { get; }
		public double? FtuWeld { get; }
		public double? FtyWeld { get; }
		public double? FcyWeld { get; }
		public double? FsuWeld { get; }

		/// <summary>
		/// Passing null clears just that one override.
		/// </summary>
		public AluminumMaterialOverrides WithFtu(double? value) => new AluminumMaterialOverrides(value, Fty, Fcy, Fsu, FtuWeld, FtyWeld, FcyWeld, FsuWeld);
		public AluminumMaterialOverrides WithFty(double? value) => new AluminumMaterialOverrides(Ftu, value, Fcy, Fsu, FtuWeld, FtyWeld, FcyWeld, FsuWeld);
		public AluminumMaterialOverrides WithFcy(double? value) => new AluminumMaterialOverrides(Ftu, Fty, value, Fsu, FtuWeld, FtyWeld, FcyWeld, FsuWeld);
		public AluminumMaterialOverrides WithFsu(double? value) => new AluminumMaterialOverrides(Ftu, Fty, Fcy, value, FtuWeld, FtyWeld, FcyWeld, FsuWeld);
		public AluminumMaterialOverrides WithFtuWeld(double? value) => new AluminumMaterialOverrides(Ftu, Fty, Fcy, Fsu, value, FtyWeld, FcyWeld, FsuWeld);
		public AluminumMaterialOverrides WithFtyWeld(double? value) => new AluminumMaterialOverrides(Ftu, Fty, Fcy, Fsu, FtuWeld, value, FcyWeld, FsuWeld);
		public AluminumMaterialOverrides WithFcyWeld(double? value) => new AluminumMaterialOverrides(Ftu, Fty, Fcy, Fsu, FtuWeld, FtyWeld, value, FsuWeld);
		public AluminumMaterialOverrides WithFsuWeld(double? value) => new AluminumMaterialOverrides(Ftu, Fty, Fcy, Fsu, FtuWeld, FtyWeld, FcyWeld, value);
	}
}
