using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

using IXRARIX.Core.Properties;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.Core.Units;
using Reflection = IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.Load.ASCE7.Wind
{
	/// <summary>
	/// Contains a collection of base shears.
	/// </summary>
	public class BaseShears: IReadOnlyList<BaseShears.WindBaseShear>
	{
		private readonly WindBaseShear[] mData;
		private readonly int mCount;

		/// <summary>
		/// Constructs an instance.
		/// </summary>
		/// <param name="data">The objects to collect in this instance.</param>
		public BaseShears( IEnumerable<WindBaseShear> data )
		{
			// The input is copied once at construction; the collection is fixed afterwards, and
			// Count is cached from that copy.
			mData = data.ToArray();
			mCount = mData.Length;
		}

		/// <summary>Returns an enumerator that iterates through the collection.</summary>
		/// <returns>An enumerator that can be used to iterate through the collection.</returns>
		public IEnumerator<WindBaseShear> GetEnumerator()
		{
			return ( (IEnumerable<WindBaseShear>)mData ).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Gets the number of elements in the collection.
		/// </summary>
		public int Count { get { return mCount; } }

		/// <summary>
		/// Gets the <see cref="WindBaseShear"/> at the specified location.
		/// </summary>
		/// <param name="index">The index of the request.</param>
		/// <returns>The <see cref="WindBaseShear"/>.</returns>
		public WindBaseShear this[int index] { get { return mData[index]; } }

		/// <summary>
		/// Creates a table dump of this instance.
		/// </summary>
		/// <param name="title">The title to give to the table.</param>
		/// <returns>A table with all of the base shears.</returns>
		public DataTable GetReportTable( string title )
		{
			return Utilities.GetDataTable( title, Columns, this.Select( MakeRow ) );
		}
		private static IReadOnlyList<ITableColumn> Columns
		{
			// A new array is built on every access. MakeRow reads it five times per row, so each
			// cell gets a different but equal column instance.
			get
			{
				return new ITableColumn[]
				{
					new TableColumn( "Design Case", null, true, false ),
					new TableColumn( "Secondary Direction", null, true, false),
					new TableColumn( "Base Shear (Primary)", ETUnit.FORCE_UNIT, true, false, null ),
					new TableColumn( "Base Shear (Secondary)", ETUnit.FORCE_UNIT.showUnit(), true, false ),
					new TableColumn( "Torsional Moment", ETUnit.MOMENT_UNIT.showUnit(), true, false ),
				};
			}
		}
		private static TableCell[] MakeRow( WindBaseShear d )
		{
			// The cell order must match the column order in Columns, because each cell is tied to
			// the column at the same index.
			int i = 0;

			return new TableCell[]
			{
				new TableCell( Columns[i++], d.Case.Name(), "" ),
				new TableCell( Columns[i++], d.SecondaryDisplay, "" ),
				new TableCell( Columns[i++], d.PrimaryForce, "" ),
				new TableCell( Columns[i++], d.DisplayValue( nameof(d.SecondaryForce), false ), "" ),
				new TableCell( Columns[i++], d.DisplayValue( nameof(d.TorsionalMoment), false ), "" )
			};
		}

		/// <summary>
		/// Represents a Wind Base Shear.
		/// </summary>
		public class WindBaseShear : UIObject, IWindDLCForces
		{
			private readonly DesignWindLC mCase;
			private readonly string mSecondaryDisplay;
			private readonly double mPrimaryForce;
			private readonly double? mSecondaryForce;
			private readonly double? mTorsionalMoment;
			private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mWindLCMap =
				MakeLazyMap( Utilities.DesignWindLCTypes, i => i.Name() );

			/// <summary>
			/// Constructs an instance.
			/// </summary>
			/// <param name="windCase">The design wind load case for which this instance represents.</param>
			/// <param name="secondaryDir">
			/// The direction receiving positive pressure.  This should be <c>null</c> for
			/// <see cref="DesignWindLC.Case1"/> and <see cref="DesignWindLC.Case3"/>.
			/// </param>
			/// <param name="forces">The forces during the analysis.</param>
			public WindBaseShear( DesignWindLC windCase, CardinalDirection? secondaryDir, IReadOnlyList<StoryForces.StoryLevelForce> forces )
			{
				mCase = windCase;
				// Cases with no secondary direction show "---" in the table.
				mSecondaryDisplay = secondaryDir?.Name() ?? "---";

				// Only story forces for this case and the same secondary direction are summed. A
				// null direction matches only forces whose secondary direction is also null.
				var filtered = forces.Where( f => f.Case == windCase && f.SecondaryDirection == secondaryDir ).Execute();
				// If no story force matches, the primary base shear is 0.
				mPrimaryForce = filtered.Sum( f => f.PrimaryForce );

				// The secondary force and torsion stay null only when every matching story lacks
				// them; otherwise the missing stories count as zero. For example, stories with 3,
				// null and 5 sum to 8, while no matching stories at all gives null.
				mSecondaryForce = !filtered.All( f => f.SecondaryForce == null ) ? filtered.Sum(f => f.SecondaryForce ?? 0.0) : null;
				mTorsionalMoment = !filtered.All( f => f.TorsionalMoment == null ) ? filtered.Sum(f => f.TorsionalMoment ?? 0.0) : null;
			}

			/// <summary>
			/// Gets the design wind load case.
			/// </summary>
			[Description("The design wind load case, per ASCE 7-16 Figure 27.3-8" )]
			[DisplayName("Design Wind Load Case")]
			public DesignWindLC Case { get { return mCase; } }

			/// <summary>
			/// Gets the name of the secondary direction.
			/// </summary>
			[DisplayName("Secondary Direction")]
			[Description( "The elevation of the secondary direction that receives positive external pressure\r\nwhen the design wind load case consists of wind acting in two directions." )]
			public string SecondaryDisplay { get { return mSecondaryDisplay; } }

			/// <summary>
			/// Gets the base shear force in the primary direction.  This is always positive.
			/// </summary>
			[Description( "The Wind Base Shear, V, in the primary direction that receives positive external pressure." )]
			[DisplayName("Base Shear (Primary)")]
			[Reflection.Units( ETUnit.FORCE_UNIT )]
			public double PrimaryForce { get { return mPrimaryForce; } }

			/// <summary>
			/// Gets the base shear force in the secondary direction.  This is <c>null</c>
			/// if none of the story forces have a secondary force.
			/// </summary>
			[DisplayName("Base Shear (Secondary)")]
			[Description( "The Wind Base Shear, V, in the secondary direction that receives positive external pressure." )]
			[Reflection.Units( ETUnit.FORCE_UNIT )]
			public double? SecondaryForce { get { return mSecondaryForce; } }

			/// <summary>
			/// Gets the torsional moment.  This is <c>null</c> if none of the story forces have
			/// a torsional moment.
			/// </summary>
			[DisplayName("Torsional Moment")]
			[Reflection.Units( ETUnit.MOMENT_UNIT )]
			[Description( "The Torsional Moment, MT, acting about the vertical axis of the building." )]
			public double? TorsionalMoment { get { return mTorsionalMoment; } }

			/// <summary>
			/// Gets a string representing the <paramref name="propertyName" /> for display purposes.
			/// </summary>
			/// <param name="propertyName">The name of the property to display.</param>
			/// <param name="showUnit"><c>true</c> to display the property value with it's unit; <c>false</c> to
			/// display just its value.</param>
			/// <returns>A string representation of the property value.</returns>
			public override string DisplayValue( string propertyName, bool showUnit )
			{
				string response = base.DisplayValue( propertyName, showUnit );

				if( propertyName == nameof( TorsionalMoment ) )
				{
					// A torsional moment is shown with both signs, for example "+/- 120", and as
					// "---" when there is none.
					if( TorsionalMoment.HasValue )
						return "+/- " + response;
					return "---";
				}
				else if( propertyName == nameof( SecondaryForce ) )
				{
					if( !SecondaryForce.HasValue )
						return "---";
				}

				return response;
			}

			/// <summary>
			/// Gets the list of possible options to select for the <paramref name="propertyName" />.
			/// </summary>
			/// <param name="propertyName">The name of the property being selected.</param>
			/// <returns>
			/// A list of name-value pairs, the value representing a valid selection for <paramref name="propertyName" />.
			/// <c>null</c> if <paramref name="propertyName" /> is not a valid <see langword="Enum" />.
			/// </returns>
			public override IReadOnlyDictionary<string, Enum> EnumConverter( string propertyName )
			{
				if( propertyName == nameof( Case ) )
					return mWindLCMap.Value;
				return base.EnumConverter( propertyName );
			}
		}
	}
}
