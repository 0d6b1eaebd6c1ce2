using IXRARIX.Core.Properties;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reporting;
using IXRARIX.Data.Report;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IXRARIX.Data.Load.ASCE7
{
	/// <summary>
	/// Represents an override value, or that the value is to be calculated, or that it should be ignored.
	/// </summary>
	public sealed class FactorInfo
	{
		/// <summary>
		/// Calculate and Ignore carry no value, so one shared instance of each serves every caller;
		/// compare with == or Equals rather than by reference, since a read from a file builds a
		/// new instance.
		/// </summary>
		private static readonly FactorInfo mCalculate = new FactorInfo( UseOption.Calculate, null );
		private static readonly FactorInfo mIgnore = new FactorInfo( UseOption.Ignore, null );

		private readonly UseOption mUseOption;
		private readonly double? mValue;

		/// <summary>
		/// An instance indicating the option is to be calculated.
		/// </summary>
		public static FactorInfo Calculate { get { return mCalculate; } }
		/// <summary>
		/// An instance indicating the option is to be ignored.
		/// </summary>
		public static FactorInfo Ignore { get { return mIgnore; } }

		/// <summary>
		/// Creates an override instance.
		/// </summary>
		/// <param name="v">The overriding value.</param>
		/// <returns>A new <see cref="FactorInfo"/> instance.</returns>
		public static FactorInfo Override( double v )
		{
			// Only an override carries a value. The value is stored as given; range checks are
			// left to IsValid.
			return new FactorInfo( UseOption.Override, v );
		}

		/// <summary>
		/// Private, so the only ways to build an instance are the two shared instances, Override,
		/// and reading from a stream.
		/// </summary>
		private FactorInfo( UseOption option, double? value )
		{
			mUseOption = option;
			mValue = value;
		}

		/// <summary>
		/// Gets the status.
		/// </summary>
		public UseOption UseOption { get { return mUseOption; } }

		/// <summary>
		/// Gets the overriding value.
		/// </summary>
		public double? Value { get { return mValue; } }

		/// <summary>
		/// Creates an error string if there is an issue with the object, or <c>null</c> if one is valid.
		/// </summary>
		/// <param name="factorName">The name of the factor, used to tailor the message.</param>
		/// <returns>
		/// A string if there is an issue with the object; either invalid, or not expected.  <c>null</c>
		/// if there are no issues found.  This does not indicate whether the value, if it exists, is
		/// within the expected magnitude.
		/// </returns>
		public string IsValid( string factorName )
		{
			// A null Value makes the lifted comparison false, so an override without a value
			// passes. An override at or below the tolerance fails, so zero and small or negative
			// values are rejected.
			if( UseOption == UseOption.Override && ( Value <= DoubleUtility.Tolerance ) )
				return factorName + " must be greater than zero.";
			return null;
		}

		/// <summary>
		/// Determines if the object is equal to this instance.
		/// </summary>
		/// <param name="obj">An object to compare to this instance.</param>
		/// <returns><c>true</c> if the object is equivalent in value to this instance; <c>false</c> otherwise.</returns>
		public override bool Equals( object obj )
		{
			return Equals( obj as FactorInfo );
		}

		/// <summary>Gets a hash code.</summary>
		/// <returns>The hashcode.</returns>
		public override int GetHashCode()
		{
			// The hash uses only the option, so overrides with nearly equal values, which Equals
			// treats as equal, still get equal hashes.
			return (int)UseOption;
		}

		/// <summary>
		/// Determines if <paramref name="other" /> is equivalent in value to this instance.
		/// </summary>
		/// <param name="other">
		/// The other instance to check for equality.
		/// </param>
		/// <returns>
		/// <c>true</c> if <paramref name="other" /> contains a value that is the same as this instance;
		/// otherwise, <c>false</c>.
		/// </returns>
		/// <seealso cref="Equals(object)" />
		public bool Equals( FactorInfo other )
		{
			// Value goes through the tolerance-aware comparison, so two overrides that differ only
			// within the tolerance count as equal.
			return other != null && UseOption == other.UseOption && DoubleUtility.Equals( Value, other.Value );
		}

		/// <summary>
		/// Determines if two instances are equivalent.
		/// </summary>
		/// <param name="a">The first instance to compare.</param>
		/// <param name="b">The second instance to compare.</param>
		/// <returns><c>true</c> if <paramref name="a" /> is equivalent to <paramref name="b" />; <c>false</c> otherwise.</returns>
		public static bool operator ==( FactorInfo a, FactorInfo b )
		{
			// Covers both null and the shared instances before any member is touched, so comparing
			// null to null gives true without a call on null.
			if( ReferenceEquals( a, b ) )
				return true;
			if( a is null || b is null )
				return false;
			return a.Equals( b );
		}

		/// <summary>
		/// Determines if two instances are not equivalent.
		/// </summary>
		/// <param name="a">The first instance to compare.</param>
		/// <param name="b">The second instance to compare.</param>
		/// <returns><c>true</c> if <paramref name="a" /> is not equivalent to <paramref name="b" />; <c>false</c> otherwise.</returns>
		public static bool operator !=( FactorInfo a, FactorInfo b )
		{
			return !( a == b );
		}
		#region File IO
		/// <summary>
		/// Writes this instance to the <paramref name="stream"/>.
		/// </summary>
		/// <param name="stream">The stream to which this instance is written.</param>
		public void Write( System.IO.BinaryWriter stream )
		{
			// The same marker is written before and after the body; the reader checks both, so a
			// body that reads too few or too many bytes is detected.
			stream.Write( 20210216 );
			// The option is written as a short. Reading casts it back, so the enum's numeric
			// values must stay fixed for files already saved.
			stream.Write( (short)UseOption );
			Core.Interfaces.ReadFile.WriteNull( Value, stream );
			stream.Write( 20210216 );
		}

		/// <summary>
		/// Interprets the <paramref name="stream" /> as an instance that was written with the <see cref="Write" />
		/// method.
		/// </summary>
		/// <param name="stream">The stream to read from.</param>
		public FactorInfo( System.IO.BinaryReader stream )
		{
			// The fields must be read in the order Write writes them: the option as a short, then
			// the nullable value.
			int ver = Core.Interfaces.ReadFile.CheckVersion( stream, "FactorInfo", 20210216 );

			mUseOption = (UseOption)stream.ReadInt16();
			mValue = Core.Interfaces.ReadFile.ReadNullDouble( stream );

			// Checks the trailing marker against the leading one, catching a misaligned read
			// before the next object is read.
			Core.Interfaces.ReadFile.DoubleCheckVersion( stream, ver );
		}
		#endregion
	}

	/// <summary>
	/// Defines a set of functions to work with objects from this namespace.
	/// </summary>
	public static class Utilities
	{
		private static readonly Lazy<IReadOnlyList<UseOption>> mUseOptions = EnumHelpers.BuildLazyCollection<UseOption>();
		private static readonly Lazy<IReadOnlyList<Exposure>> mExposures = EnumHelpers.BuildLazyCollection<Exposure>();
		private static readonly Lazy<IReadOnlyList<Enclosure>> mEnclosures = EnumHelpers.BuildLazyCollection<Enclosure>();
		private static readonly Lazy<IReadOnlyList<TopoHillShape>> mTopoHillShapes = EnumHelpers.BuildLazyCollection<TopoHillShape>();
		private static readonly Lazy<IReadOnlyList<CardinalDirection>> mCardinalDirections = EnumHelpers.BuildLazyCollection<CardinalDirection>();
		private static readonly Lazy<IReadOnlyList<WindWallType>> mWindWallTypes = EnumHelpers.BuildLazyCollection<WindWallType>();
		private static readonly Lazy<IReadOnlyList<RoofType>> mRoofTypes = EnumHelpers.BuildLazyCollection<RoofType>();
		private static readonly Lazy<IReadOnlyList<DesignWindLC>> mDesignWindLCTypes = EnumHelpers.BuildLazyCollection<DesignWindLC>();
		/// <summary>
		/// String representing a choice to calculate its value during runtime.
		/// </summary>
		public const string CALC_ENC = "Calculate - See Section 26.2";
		/// <summary>
		/// String representing a validated choice to override.
		/// </summary>
		public const string OVERRIDE = "Override";
		/// <summary>
		/// The choices to either calculate or override a value.
		/// </summary>
		public static readonly Lazy<IReadOnlyList<string>> UserEnterOptions =
			new Lazy<IReadOnlyList<string>>( () => new string[] { CALC_ENC, OVERRIDE } );

		/// <summary>
		/// Gets a list of all enumerators.
		/// </summary>
		public static IReadOnlyList<UseOption> UseOptions
		{
			get { return mUseOptions.Value; }
		}

		/// <summary>
		/// Gets the name of the option in a presentable form.
		/// </summary>
		/// <param name="useOption">The option whose name is requested.</param>
		/// <returns>A name.</returns>
		public static string Name( this UseOption useOption )
		{
			switch( useOption )
			{
				case UseOption.Ignore:
				case UseOption.Calculate:
					// Ignore and Calculate display their enum identifiers directly, so renaming
					// either member changes the displayed text.
					return useOption.ToString();
				case UseOption.Override:
					return OVERRIDE;
				default:
					// Any option not listed here throws, so a new UseOption needs a display name
					// added here.
					throw new IXRARIXException( "Added a new UseOption." );
			}
		}

		/// <summary>
		/// Gets a list of all enumerators.
		/// </summary>
		public static IReadOnlyList<Exposure> Exposures { get { return mExposures.Value; } }

		/// <summary>
		/// Gets the display name of the enumerator.
		/// </summary>
		/// <param name="exposure">The exposure category being requested.</param>
		/// <returns>The display name.</returns>
		public static string Name( this Exposure exposure )
		{
			return exposure.GetNiceName();
		}

		/// <summary>
		/// Gets a list of all enumerators.
		/// </summary>
		public static IReadOnlyList<Enclosure> Enclosures { get { return mEnclosures.Value; } }

		/// <summary>
		/// Gets the name of the enumerator in a presentable form.
		/// </summary>
		/// <param name="enclosure">The enclosure classification whose name is requested.</param>
		/// <returns>The name.</returns>
		public static string Name( this Enclosure enclosure )
		{
			return enclosure.GetNiceName();
		}

		/// <summary>
		/// Gets a list of all enumerators.
		/// </summary>
		public static IReadOnlyList<TopoHillShape> TopoHillShapes { get { return mTopoHillShapes.Value; } }

		/// <summary>
		/// Gets the name of the enumerator in a presentable format.
		/// </summary>
		/// <param name="shape">The shape whose name is requested.</param>
		/// <returns>A non-null, non-empty, string.</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// If the <see cref="TopoHillShape"/> is unknown.
		/// </exception>
		public static string Name( this TopoHillShape shape )
		{
			switch( shape )
			{
				case TopoHillShape.Escarpment2D:
					return "2D Escarpment";
				case TopoHillShape.Ridge2D:
					return "2D Ridge";
				case TopoHillShape.Asymmetric3D:
					return "Asymmetric (3D)";
				default:
					throw new ArgumentOutOfRangeException( nameof( shape ), shape, Resources.AddedANewEnumValue );
			}
		}

		/// <summary>
		/// Gets a list of all enumerators.
		/// </summary>
		public static IReadOnlyList<CardinalDirection> CardinalDirections { get { return mCardinalDirections.Value; } }

		/// <summary>
		/// Gets the name of the enumerator in a presentable format.
		/// </summary>
		/// <param name="direction">The string format of the cardinal direction.</param>
		/// <returns>A non-null, non-empty string.</returns>
		public static string Name( this CardinalDirection direction )
		{
			return direction.GetNiceName();
		}

		/// <summary>
		/// Determines if the <paramref name="direction" /> is either <see cref="CardinalDirection.North" />
		/// or <see cref="CardinalDirection.South" />.
		/// </summary>
		/// <param name="direction">A direction to test.</param>
		/// <returns><c>true</c> if <paramref name="direction" /> is either a north or south direction; <c>false</c> otherwise.</returns>
		public static bool IsNorthSouth( this CardinalDirection direction )
		{
			return direction == CardinalDirection.North || direction == CardinalDirection.South;
		}

		/// <summary>
		/// Determines if the <paramref name="direction" /> is either <see cref="CardinalDirection.East" />
		/// or <see cref="CardinalDirection.West" />.
		/// </summary>
		/// <param name="direction">A direction to test.</param>
		/// <returns><c>true</c> if <paramref name="direction" /> is either an east or west direction; <c>false</c> otherwise.</returns>
		public static bool IsEastWest( this CardinalDirection direction )
		{
			return direction == CardinalDirection.East || direction == CardinalDirection.West;
		}

		/// <summary>
		/// Gets a list of all enumerators.
		/// </summary>
		public static IReadOnlyList<WindWallType> WindWallTypes { get { return mWindWallTypes.Value; } }

		/// <summary>
		/// Gets the name of the enumerator in a presentable format.
		/// </summary>
		/// <param name="type">The type of wall whose name is requested.</param>
		/// <returns>A presentable name.</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// If the <see cref="WindWallType"/> is unknown.
		/// </exception>
		public static string Name( this WindWallType type )
		{
			switch( type )
			{
				case WindWallType.Windward:
				case WindWallType.Leeward:
				case WindWallType.Side:
					return type.GetNiceName() + " Wall";
				default:
					throw new ArgumentOutOfRangeException( nameof( type ), type, Resources.AddedANewEnumValue );
			}
		}

		/// <summary>
		/// Gets a list of all enumerators.
		/// </summary>
		public static IReadOnlyList<RoofType> RoofTypes { get { return mRoofTypes.Value; } }

		/// <summary>
		/// Gets the name of the enumerator in a presentable format.
		/// </summary>
		/// <param name="type">The type of roof for which the name is requested.</param>
		/// <returns>A presentable name.</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// If the <see cref="RoofType"/> is unknown.
		/// </exception>
		public static string Name( this RoofType type )
		{
			switch( type )
			{
				case RoofType.Flat:
				case RoofType.Mono:
				case RoofType.Mansard:
					return type.GetNiceName();
				case RoofType.Gable_Hip:
					return "Gable/Hip";
				default:
					throw new ArgumentOutOfRangeException( nameof( type ), type, Resources.AddedANewEnumValue );
			}
		}

		/// <summary>
		/// Gets a list of all enumerators.
		/// </summary>
		public static IReadOnlyList<DesignWindLC> DesignWindLCTypes { get { return mDesignWindLCTypes.Value; } }

		/// <summary>
		/// Gets the name of the enumerator in a presentable format.
		/// </summary>
		/// <param name="lc">The design wind load case whose presentable name is requested.</param>
		/// <returns>A non-null, non-empty string.</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// If the <see cref="DesignWindLC"/> is unknown.
		/// </exception>
		public static string Name( this DesignWindLC lc )
		{
			switch( lc )
			{
				case DesignWindLC.Case1:
					return "Case 1";
				case DesignWindLC.Case2:
					return "Case 2";
				case DesignWindLC.Case3:
					return "Case 3";
				case DesignWindLC.Case4:
					return "Case 4";
				case DesignWindLC.MinimumWind:
					return "Minimum Wind Load";
				default:
					throw new ArgumentOutOfRangeException( nameof( lc ), lc, Resources.AddedANewEnumValue );
			}
		}

		/// <summary>
		/// Converts the <paramref name="rows"/> into a table.
		/// </summary>
		/// <param name="tableName">The presentable, and XML safe, name of the table.</param>
		/// <param name="columns">The table columns.</param>
		/// <param name="rows">The rows populating the data table.</param>
		/// <returns>A new instance of <see cref="DataTable"/>.</returns>
		public static DataTable GetDataTable( string tableName, IReadOnlyCollection<ITableColumn> columns, IEnumerable<TableCell[]> rows )
		{
			var result = new DataTable { TableName = tableName };

			foreach( var c in columns )
			{
				// The column is named from the header's binding name but shows the full caption.
				// All columns are strings, so each row must supply one cell per column in column
				// order.
				var column = result.Columns.Add( c.Header.BindingName(), typeof( string ) );
				// A sub-header is added in parentheses only when it has text. For example, header
				// "Base Shear" with sub-header "kip" gives "Base Shear (kip)". A null SubHeader
				// would throw here.
				var header = c.Header + ( c.SubHeader.Length > 0 ? " (" + c.SubHeader + ")" : "" );
				column.Caption = header;
			}

			foreach( var r in rows )
				result.Rows.Add( r );

			return result;
		}

		/// <summary>
		/// Creates a table with three columns.
		/// </summary>
		/// <param name="tableName">The name of the table.</param>
		/// <param name="items">
		/// Displays the items in sets, going across.  The first column is filled, then the next, then the third,
		/// before it moves to the next row.  Leftover cells are left empty.
		/// </param>
		/// <returns>A data table.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// If <paramref name="items"/> is <c>null</c>.
		/// </exception>
		public static DataTable ThreeColumnDataTable( string tableName, IEnumerable<ReportCategory> items )
		{
			var columns = new TableColumn[]
			{
				new TableColumn( "Column1", null, true, false ),
				new TableColumn( "Column2", null, true, false ),
				new TableColumn( "Column3", null, true, false )
			};

			return GetDataTable( tableName, columns, ThreeColumnTableRows( items, columns ) );
		}

		private static IEnumerable<TableCell[]> ThreeColumnTableRows( IEnumerable<ReportCategory> items, IReadOnlyList<ITableColumn> columns )
		{
			var response = new List<TableCell[]>();
			// The cells are queued in order, so each row takes the next three, filling across
			// before moving down.
			var cells = GetThreeColumnTableCells( items, columns ).ToQueue();
			while( cells.Any() )
			{
				var row = new List<TableCell>();

				// The last row is padded with empty cells against the matching column. For
				// example, seven categories give three rows, and the third row has one filled cell
				// and two empty ones.
				for( int i=0; i<3; i++ )
					row.Add( cells.Any() ? cells.Dequeue() : new TableCell( columns[i], string.Empty, "" ) );

				response.Add( row.ToArray() );
			}
			return response;
		}

		private static IEnumerable<TableCell> GetThreeColumnTableCells( IEnumerable<ReportCategory> items, IReadOnlyList<ITableColumn> columns )
		{
			// The counter is captured by the query and advanced once per item, so the cells cycle
			// through columns 0, 1, 2 in item order. This relies on the query running once, in
			// order.
			int iCol = 0;
			return ( from rc in items
				select new TableCell( columns[ iCol++ % 3 ], string.Join( Environment.NewLine, SingleCellText( rc, true ) ), "" ) ).Execute();
		}

		private static IEnumerable<string> SingleCellText( ReportCategory rc, bool addHeading )
		{
			var response = new List<string>();
			if( addHeading )
				response.Add( rc.Heading );

			// Each result is indented two spaces beneath its category heading.
			response.AddRange( rc.Results.Select( r => "  " + r.Name + ": " + r.Value ) );

			foreach( var cat in rc.SubCategories )
				response.AddRange( SingleCellText( cat, cat.Heading != rc.Heading ) );

			return response;
		}

		/// <summary>
		/// The choices for the diaphragm effects used in gust calculations.
		/// </summary>
		public static readonly Lazy<IReadOnlyList<string>> GustDiaphragmOptions = new Lazy<IReadOnlyList<string>>( () => new string[] { RIGID, FLEXIBLE } );

		/// <summary>
		/// String representing a validated choice to use the rigid diaphragm effects for gust calculations.
		/// </summary>
		public const string RIGID = "Rigid";
		/// <summary>
		/// String representing a validated choice to use the flexible diaphragm effects for gust calculations.
		/// </summary>
		public const string FLEXIBLE = "Flexible";
	}
}
