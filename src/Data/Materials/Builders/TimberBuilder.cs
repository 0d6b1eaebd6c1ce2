/*
 * Builder for a timber material. It copies species, grade and size from an existing ITimber, holds
 * them as editable properties, and turns them back into a Timber through ToTimber, which
 * ToMaterial returns. It saves and loads in binary form, between two version markers, and in XML;
 * each adds three strings to the base data. XML loading also validates the built material.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.Materials.Builders
{
	public class TimberBuilder : SolidWoodBuilder, ITimber
	{
		/// <summary>
		/// Filled once by the static constructor and returned by PreferedPropertyOrder.
		/// </summary>
		private static ImmutableList<string> mProps;

		#region Constructors

		public TimberBuilder( ITimber timber ) : base( timber ) 
		{
			Species = timber.Species;
			Grade = timber.Grade;
			TimberSize = timber.TimberSize;
		}
      
		public Timber ToTimber()
		{
		   
		   // Arguments are positional, so their order must match the Timber constructor's
		   // parameters.
		   return new Timber(E,Nu,Alpha,Gamma,Species,Fb,Ft,Fv,Fcp,Fc,Emin,Grade,TimberSize,IsCustom);
		} 

		public override Material ToMaterial()
		{
			return ToTimber();
		}

		#endregion
		[StringComboBox]
		public string TimberSize { get; set; }
		public string Species { get; set; }
		public string Grade { get; set; }
		public override IReadOnlyList<string> StringDropDownOptions( string propertyName )
		{
			// Only TimberSize gets timber-specific choices; every other name falls through to the
			// base options.
			if (propertyName == "TimberSize") return Timber.TimberSizes;
			return base.StringDropDownOptions( propertyName );
		}

		protected override IReadOnlyList<string> PreferedPropertyOrder
		{
			get { return mProps; }
		}

		public override void Write( BinaryWriter stream )
		{
			// The same marker is written before and after the data, and Read hands it to
			// CheckVersion and DoubleCheckVersion.
			stream.Write( 20140923 );
			base.Write( stream );
			// The string order Grade, TimberSize, Species must match Read exactly; the XML uses
			// element names instead.
			stream.Write( Grade );
			stream.Write(TimberSize);
			stream.Write( Species );
			stream.Write( 20140923 );
		}

		public override void Read( BinaryReader stream )
		{
			int version = ReadFile.CheckVersion( stream, "TimberBuilder", 20140923 );
			base.Read( stream );
			Grade = stream.ReadString();
			TimberSize = stream.ReadString();
			Species = stream.ReadString();
			ReadFile.DoubleCheckVersion( stream, version );
		}

		public override XElement Write()
		{
			var element = base.Write();
			element.Add( new XElement( "Species", Species ) );
			element.Add( new XElement( "Grade", Grade ) );
			element.Add( new XElement( "TimberSize", TimberSize ) );
			return element;
		}

		public override void Read( XElement xTimber, bool isCustom )
		{
			base.Read( xTimber, isCustom );
			Species = xTimber.ParseString( "Species" );
			Grade = xTimber.ParseString( "Grade" );
			TimberSize = xTimber.ParseString( "TimberSize" );
			// Runs after the base and timber fields are all set; a non-null reason stops the load
			// with an exception.
			string invalidReason = ToMaterial().IsValid();
			if (invalidReason != null)
				throw new IXRARIXException( invalidReason );
		}
	
		static TimberBuilder()
		{
			mProps = ImmutableList.Create<string>( 
				new[] { "Species", "Grade", "TimberSize", "Fb", "Ft", "Fv", "Fcp", "Fc", "E", "Emin", "Nu", "Alpha", "Gamma" } );
		}
	}
}
