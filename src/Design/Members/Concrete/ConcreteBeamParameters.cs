using System;
using System.IO;
using System.Linq;
using System.Collections.Immutable;
using IXRARIX.Core;
using IXRARIX.Core.Units;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Materials;

namespace IXRARIX.Design.Members.Concrete
{
	/// <summary>This class is immutable.  It holds the reinforcement for a concrete beam at all of the possible locations.</summary>
	public sealed class BeamReinforcement
	{
		private readonly double mFy;                              // longitudional reinforcement yield strength
		private readonly ImmutableDictionary<BeamBarLocation, RebarSet> mBars;  // longitudional reinforcement set
		/// <summary>
		/// Shared instance with a RebarSet.Empty at every location and Fy of 60; Error reports it
		/// as unreinforced, because the bar counts sum to zero.
		/// </summary>
		private static readonly BeamReinforcement mEmpty = new BeamReinforcement(InitBars, 60);

		/// <summary>longitudional reinforcement yield strength</summary>
		public double Fy
		{
			get {return this.mFy;}
		}

		/// <summary>Returns a beam reinforcement with all of the steel set to zero.</summary>
		public static BeamReinforcement Empty
		{
			get {return BeamReinforcement.mEmpty;}
		}

		private BeamReinforcement(ImmutableDictionary<BeamBarLocation, RebarSet> bars, double fy)
		{
			Debugging.AssertObject(bars, "bars sent to BeamReinforcement");
			// The dictionary must hold exactly one entry per value in
			// ConcreteEnums.BeamBarLocations, so that BarSet can index any location without a
			// missing key.
			Debugging.AssertCondition(bars.Count == ConcreteEnums.BeamBarLocations.Count(), "missing bars in BeamReinforcement");
			Debugging.AssertObject(fy > 0, "fy sent to BeamReinforcement");

			this.mBars = bars;
			this.mFy = fy;
		}

		/// <summary>
		/// Rebuilt on each access; it folds every location into a new immutable dictionary, each
		/// mapped to RebarSet.Empty.
		/// </summary>
		private static ImmutableDictionary<BeamBarLocation, RebarSet> InitBars
		{get {return ConcreteEnums.BeamBarLocations.Aggregate(ImmutableDictionary<BeamBarLocation, RebarSet>.Empty, (bars, loc) => bars.Add(loc, RebarSet.Empty));}}

		/// <summary>Returns the rebar set for the specified location.</summary>
		public RebarSet BarSet(BeamBarLocation location)
		{
			// Throws KeyNotFoundException if the location is not in the dictionary, which the
			// count check in the constructor is there to prevent.
			return this.mBars[location];
		}

		/// <summary>Returns the number of rebar at the specified location.</summary>
		public int BarCount(BeamBarLocation location)
		{
			return this.BarSet(location).Count;
		}

		/// <summary>Returns the rebar size at the specified location.</summary>
		public RebarSize BarSize(BeamBarLocation location)
		{
			return this.BarSet(location).Size;
		}

		/// <summary>Returns the total area of steel at the specified location.</summary>
		public double As(BeamBarLocation location)
		{
			return this.BarSet(location).Area;
		}

		/// <summary>Returns an error message, or null if the reinforcement is valid.</summary>
		public string Error
		{
			get
			{
				if (this.Fy <= 0)
					return "Longitudional reinforcement Fy must be positive.";

				// Returns the first bar-set error, taken in dictionary order, so when several sets
				// are invalid which message appears depends on that order.
				string error = this.mBars.Values.Select(s => s.Error).FirstOrDefault(e => e != null);
				if (error != null)
					return error;

				// Every location being valid is still not enough; at least one bar must exist
				// somewhere in the beam.
				if (this.mBars.Sum(b => b.Value.Count) < 1)
					return "Beam must be reinforced";

				return null;
			}
		}

		/// <summary>Returns a string like TL: num-size, TC: num-size, TR: num-size.</summary>
		public string Text(bool bottom)
		{
			if (bottom)
			{
				string bottomLeft = this.BarSet(BeamBarLocation.BottomContinuous).Text(false);
				string bottomCenter = this.BarSet(BeamBarLocation.BottomCenter).Text(false);
				// The bottom text covers only BottomContinuous and BottomCenter, and the top text
				// covers only the three top locations; each set is formatted with Text(false).
				return "BC: " + bottomLeft + ", B: " + bottomCenter;

			}
			else
			{
				string topLeft = this.BarSet(BeamBarLocation.TopLeft).Text(false);
				string topContinuous = this.BarSet(BeamBarLocation.TopContinuous).Text(false);
				string topRight = this.BarSet(BeamBarLocation.TopRight).Text(false);
				return "TL: " + topLeft + ", TC: " + topContinuous + ", TR: " + topRight;
			}
		}

		/// <summary>Returns the same as Text but with a line break between each location and location names.</summary>
		public string TextWithBreaks(bool bottom)
		{
			if (bottom)
			{
				string bottomLeft = this.BarSet(BeamBarLocation.BottomContinuous).Text(false);
				string bottomCenter = this.BarSet(BeamBarLocation.BottomCenter).Text(false);
				return "BC: " + bottomLeft + " \n" + "B: " + bottomCenter;

			}
			else
			{
				string topLeft = this.BarSet(BeamBarLocation.TopLeft).Text(false);
				string topContinuous = this.BarSet(BeamBarLocation.TopContinuous).Text(false);
				string topRight = this.BarSet(BeamBarLocation.TopRight).Text(false);
				return "TL: " + topLeft + " \n" + "TC: " + topContinuous + " \n" + "TR: " + topRight;
			}
		}

		/// <summary>Returns a new BeamReinforcement with the bars at the given location replaced.</summary>
		public BeamReinforcement With(BeamBarLocation location, int count, RebarSize size)
		{
			// SetItem replaces the entry or adds it, and the other locations are shared unchanged
			// with this instance.
			return new BeamReinforcement(this.mBars.SetItem(location, new RebarSet(count, size)), this.Fy);
		}

		/// <summary>Returns a new BeamReinforcement that is identical to this reinforcement, but with a different Fy..</summary>
		public BeamReinforcement With(double fy)
		{
			return new BeamReinforcement(this.mBars, fy);
		}

		/// <summary>Returns a new BeamReinforcement updated to use metric or US bar sizes.</summary>
		public BeamReinforcement ToggleUSorMetric(bool toMetric)
		{
			// Copy into a builder so every location can be converted before one immutable
			// dictionary is built; the keys are taken from the original, so the loop does not
			// enumerate the builder it is changing.
			var metricBars = this.mBars.ToBuilder();
			foreach(var k in this.mBars.Keys)
			{
				metricBars[k] = toMetric ? this.mBars[k].ToMetric() : this.mBars[k].ToUS();
			}
			return new BeamReinforcement(metricBars.ToImmutable(), this.Fy);
		}

		/// <summary>Saves the object to the stream.</summary>
		public void Write(BinaryWriter stream)
		{
			// The same version number is written before and after the body so the reader can check
			// both ends; change both places and the reader constant together if the layout
			// changes.
			const int kVersion = 20160311;
			stream.Write(kVersion);

			stream.Write(this.mBars.Count);
			foreach(var pair in this.mBars)
			{
				stream.Write((short) pair.Key);
				pair.Value.Write(stream);
			}
			// Fy comes after all the bar sets, and the reader takes it in that same order.
			stream.Write(this.Fy);

			stream.Write(kVersion);
		}

		/// <summary>Constructs a BeamReinforcement that was written by the above function.</summary>
		public BeamReinforcement(BinaryReader stream)
		{
			// The version read here is passed to DoubleCheckVersion after the body, so a trailing
			// marker that does not match shows the reader and writer disagree on the layout.
			int kVersion = ReadFile.CheckVersion(stream, "BeamReinforcement", 20160311);

			// Start from every location set to RebarSet.Empty, so a stream that lists only some
			// locations still yields a full dictionary and keeps the one-entry-per-location rule
			// the other constructor asserts.
			var bars = BeamReinforcement.InitBars.ToBuilder();
			int count = stream.ReadInt32();
			for (int i = 0; i < count; ++i)
			{
				// Locations are stored as 16-bit values; the cast back to BeamBarLocation must
				// match the (short) cast in Write, and a location written twice keeps only its
				// last set.
				var location = (BeamBarLocation) stream.ReadInt16();
				bars[location] = new RebarSet(stream);
			}
			this.mBars = bars.ToImmutable();
			this.mFy = stream.ReadDouble();

			ReadFile.DoubleCheckVersion(stream, kVersion);
		}

		/// <summary>
		/// Returns true if obj is a BeamReinforcement and all of its member data matches this
		/// object's member data.
		/// </summary>
		public override bool Equals(object obj)
		{
			return this.Equals(obj as BeamReinforcement);
		}

		/// <summary>
		/// Returns an integer that tends to be unique for different BeamReinforcements but the same
		/// for equal BeamReinforcements.
		/// </summary>
		public override int GetHashCode()
		{
			// Every valid instance holds one entry per location, so this count is the same for all
			// of them; it stays consistent with Equals but spreads nothing across hash buckets.
			return this.mBars.Count;
		}

		/// <summary>
		/// Returns true if other is not null and all of its member data matches this object's member data.
		/// </summary>
		public bool Equals(BeamReinforcement other)
		{
			// The cast to object avoids the overloaded == operator, which would call back into
			// Equals.
			return (object) other != null &&
				DoubleUtility.Equals(this.Fy, other.Fy) &&
				this.mBars.SequenceEqual(other.mBars, CompareBeamBarRegions.Instance);
		}

		/// <summary>Total equality comparer.</summary>
		public static bool operator ==(BeamReinforcement a, BeamReinforcement b)
		{
			// The reference check also returns true when both are null; after that a single null
			// gives false before Equals is called.
			if (ReferenceEquals(a, b))
				return true;
			if ((object) a == null || (object) b == null)
				return false;

			return a.Equals(b);
		}

		/// <summary>Total inequality comparer.</summary>
		public static bool operator !=(BeamReinforcement a, BeamReinforcement b)
		{
			return !(a == b);
		}

		/// <summary>Compares two beam bar regions by location and bars.</summary>
		private class CompareBeamBarRegions : System.Collections.Generic.IEqualityComparer<System.Collections.Generic.KeyValuePair<BeamBarLocation, RebarSet>>
		{
			private static readonly CompareBeamBarRegions mInstance = new CompareBeamBarRegions();

			public static CompareBeamBarRegions Instance
			{get {return CompareBeamBarRegions.mInstance;}}

			public bool Equals(System.Collections.Generic.KeyValuePair<BeamBarLocation, RebarSet> x, System.Collections.Generic.KeyValuePair<BeamBarLocation, RebarSet> y)
			{
				// The bar sets are compared with the == operator of RebarSet.
				return x.Key == y.Key && x.Value == y.Value;
			}
			public int GetHashCode(System.Collections.Generic.KeyValuePair<BeamBarLocation, RebarSet> obj)
			{
				// Hashing on the key alone stays consistent with Equals, since equal pairs always
				// share a key.
				return (int) obj.Key;
			}
		}
	}

	/// <summary>Encapsulates the design parameters for concrete beams.</summary>
	public sealed class ConcreteBeamParameters : DesignParameters
	{
		private readonly ConcreteCodes.Specification mCode;           // concrete code type
		private readonly bool mMetricRebarSizes;                                // true if rebars should be displayed with #3 for metric and "3" for US
		private readonly bool mHighSeismic;                                 // true if detailing should be performed considered seismic demands

		private readonly ConcreteBeamCover mCover;
		private readonly double mBeamSpacing;
		private readonly double mFramingSizeAtStart;

		private readonly double mFramingSizeAtEnd;
		private readonly bool mIgnoreShearFromStartToD;
		private readonly bool mIgnoreShearFromDToEnd;
		private readonly BeamReinforcement mReinforcement;
		private readonly ShearReinforcement mStirrups;

		/// <summary>Initializes all of the read-only properties.</summary>
		public ConcreteBeamParameters(double unityLimit, bool useSeismicOverstrength, double? liveLoadReduction,
			DeflectionLimit strong, DeflectionLimit weak, SizeConstraint sizeLimits,
			ConcreteCodes.Specification code, bool metricRebarSizes, bool highSeismic,
			ConcreteBeamCover cover, double beamSpacing, double framingSizeAtStart, double framingSizeAtEnd,
			bool ignoreShearFromStartToD, bool ignoreShearFromDToEnd, BeamReinforcement bending, ShearReinforcement shear,
			CheckLevel checkLevel) :
			base(unityLimit, SpecificationLevel.Strength, useSeismicOverstrength, liveLoadReduction, strong, weak, sizeLimits, checkLevel)
		{
			this.mCode = code;
			this.mMetricRebarSizes = metricRebarSizes;
			this.mHighSeismic = highSeismic;

			this.mCover = cover;
			this.mBeamSpacing = beamSpacing;
			this.mFramingSizeAtStart = framingSizeAtStart;
			this.mFramingSizeAtEnd = framingSizeAtEnd;
			this.mIgnoreShearFromStartToD = ignoreShearFromStartToD;
			this.mIgnoreShearFromDToEnd = ignoreShearFromDToEnd;
			this.mReinforcement = bending;
			this.mStirrups = shear;
		}

		/// <summary>Design code specification.</summary>
		public ConcreteCodes.Specification CodeType
		{
			get {return this.mCode;}
		}

		/// <summary>true if rebars should be displayed with #3 for metric and "3" for US</summary>
		public bool MetricRebarSizes
		{
			get {return this.mMetricRebarSizes;}
		}

		/// <summary>true if detailing should be performed considered seismic demands</summary>
		public bool HighSeismic
		{
			get {return this.mHighSeismic;}
		}

		/// <summary>Concrete cover for the beam reinforcement.</summary>
		public ConcreteBeamCover Cover
		{
			get {return this.mCover;}
		}

		/// <summary>The dimension from center to center of two beams for T-Beams or for two beams from center of beams to the edges of a spandrels</summary>
		public double BeamSpacing
		{
			get{ return this.mBeamSpacing;}
		}

		/// <summary>Dimension of the width of the supporting member at the start of the beam.  This is used to move the start forces cut adjust based on the concept of a critical section for shear (ACI 22.6.4.3).  Set to zero for no adjustment.</summary>
		public double FramingSizeAtStart
		{
			get {return this.mFramingSizeAtStart;}
		}
		/// <summary>Dimension of the width of the supporting member at the end of the beam.  This is used to move the end forces cut adjust based on the concept of a critical section for shear (ACI 22.6.4.3).  Set to zero for no adjustment.</summary>
		public double FramingSizeAtEnd
		{
			get {return this.mFramingSizeAtEnd;}
		}

		/// <summary>true if shear is ignored from the start of the beam to a distance d.</summary>
		public bool IgnoreShearFromStartToD
		{
			get {return this.mIgnoreShearFromStartToD;}
		}
		/// <summary>true if shear is ignored from a distance d before the end to the end of the beam.</summary>
		public bool IgnoreShearFromDToEnd
		{
			get {return this.mIgnoreShearFromDToEnd;}
		}

		/// <summary>Longitudional rebar sizes.</summary>
		public BeamReinforcement Reinforcement
		{
			get {return this.mReinforcement;}
		}
		
		/// <summary>Shear reinforcement.</summary>
		public ShearReinforcement Stirrups
		{
			get {return this.mStirrups;}
		}

		/// <summary>Returns a builder initialized with this object's values.</summary>
		public ConcreteBeamParameterBuilder ToBuilder()
		{
			return new ConcreteBeamParameterBuilder(this);
		}

		// ---- OTHER MEMBERS: ---------------------------------------------
		/// <summary>Returns a copy of this object with the reinforcement replaced with the method arguments.</summary>
		public ConcreteBeamParameters With(BeamReinforcement reinforcement)
		{
			// The With and WithLevel/WithSize copies pass every field through explicitly, so a new
			// field must be added to the constructor call in each of these methods or that field
			// will be lost on copy.
			return new ConcreteBeamParameters(this.UnitySuccessLimit, this.UseSeismicOverstrength, this.LiveLoadReduction,
				this.StrongDeflectionLimit, this.WeakDeflectionLimit, this.SizeConstraints,
				this.CodeType, this.MetricRebarSizes, this.HighSeismic,
				this.Cover, this.BeamSpacing, this.FramingSizeAtStart, this.FramingSizeAtEnd,
				this.IgnoreShearFromStartToD, this.IgnoreShearFromDToEnd, reinforcement, this.Stirrups, this.CheckLevel);
		}

		/// <summary>Returns a copy of this object with the stirrups replaced with the method arguments.</summary>
		public ConcreteBeamParameters With(ShearReinforcement reinforcement)
		{
			return new ConcreteBeamParameters(this.UnitySuccessLimit, this.UseSeismicOverstrength, this.LiveLoadReduction,
				this.StrongDeflectionLimit, this.WeakDeflectionLimit, this.SizeConstraints,
				this.CodeType, this.MetricRebarSizes, this.HighSeismic,
				this.Cover, this.BeamSpacing, this.FramingSizeAtStart, this.FramingSizeAtEnd,
				this.IgnoreShearFromStartToD, this.IgnoreShearFromDToEnd, this.Reinforcement, reinforcement, this.CheckLevel);
		}

		/// <summary>Returns a copy of this object with the check level replaced with the argument.</summary>
		public override DesignParameters WithLevel(CheckLevel level)
		{
			return new ConcreteBeamParameters(this.UnitySuccessLimit, this.UseSeismicOverstrength, this.LiveLoadReduction,
				this.StrongDeflectionLimit, this.WeakDeflectionLimit, this.SizeConstraints,
				this.CodeType, this.MetricRebarSizes, this.HighSeismic,
				this.Cover, this.BeamSpacing, this.FramingSizeAtStart, this.FramingSizeAtEnd,
				this.IgnoreShearFromStartToD, this.IgnoreShearFromDToEnd, this.Reinforcement, this.Stirrups, level);
		}

		/// <summary>Returns a copy of this object with the constraint replaced with the argument.</summary>
		public override DesignParameters WithSize(SizeConstraint constraint)
		{
			return new ConcreteBeamParameters(this.UnitySuccessLimit, this.UseSeismicOverstrength, this.LiveLoadReduction,
				this.StrongDeflectionLimit, this.WeakDeflectionLimit, constraint,
				this.CodeType, this.MetricRebarSizes, this.HighSeismic,
				this.Cover, this.BeamSpacing, this.FramingSizeAtStart, this.FramingSizeAtEnd,
				this.IgnoreShearFromStartToD, this.IgnoreShearFromDToEnd, this.Reinforcement, this.Stirrups, this.CheckLevel);
		}

		/// <summary>Returns an error message, or null if the parameters are valid.</summary>
		public override string IsValid()
		{
			// The checks run in order and stop at the first failure: geometry first, then cover,
			// bars and stirrups, and the base checks last. A support width of zero is allowed;
			// only a negative width is an error.
			if (this.BeamSpacing <= 0)
				return "Beam spacing (T-beams or spandrels) must be positive.";

			if (this.FramingSizeAtStart < 0)
				return "Width of supporting member at start cannot be negative.";
			if (this.FramingSizeAtEnd < 0)
				return "Width of supporting member at end cannot be negative.";

			if (this.Cover.Error != null)
				return this.Cover.Error;
			if (this.Reinforcement.Error != null)
				return this.Reinforcement.Error;
			if (this.Stirrups.Error != null)
				return this.Stirrups.Error;

			return base.IsValid();
		}
		
		/// <summary>Returns null if the shape is valid for these parameters.  Material strengths, unit weight, etc is ignored.</summary>
		public override string Validate(IXRARIX.Data.Shapes.ISection shape)
		{
			return ConcreteBeamSection.ValidateShape(shape);
		}

		/// <summary>Returns null if the material is valid for these parameters.  Shape geometry is ignored.</summary>
		public override string Validate(IXRARIX.Data.Materials.Material material)
		{
 			return this.Validate<IXRARIX.Data.Materials.Concrete>(material, "concrete");
		}

		/// <summary>Total equality comparer.</summary>
		public override bool Equals(object obj)
		{
			return this.Equals(obj as ConcreteBeamParameters);
		}
		/// <summary>Returns a hash code for this object.</summary>
		public override int GetHashCode()
		{
			// Equal objects have equal stirrups and so the same stirrup size, which keeps this
			// hash consistent with Equals even though many unequal objects share it.
			return (int) this.Stirrups.Stirrup.Size;
		}
		/// <summary>Ditto.</summary>
		public bool Equals(ConcreteBeamParameters other)
		{
			// Null is tested with == here; the class does not define its own == operator, so the
			// reference comparison applies.
			return other != null &&
				base.Equals(other) &&
				this.CodeType == other.CodeType &&
				this.MetricRebarSizes == other.MetricRebarSizes &&
				this.HighSeismic == other.HighSeismic &&
				this.Cover == other.Cover &&
				DoubleUtility.Equals(this.BeamSpacing, other.BeamSpacing) &&
				DoubleUtility.Equals(this.FramingSizeAtStart, other.FramingSizeAtStart) &&
				DoubleUtility.Equals(this.FramingSizeAtEnd, other.FramingSizeAtEnd) &&
				this.IgnoreShearFromStartToD == other.IgnoreShearFromStartToD &&
				this.IgnoreShearFromDToEnd == other.IgnoreShearFromDToEnd &&
				this.Reinforcement == other.Reinforcement &&
				this.Stirrups == other.Stirrups;
		}
	}
}
