namespace IXRARIX.Design.Plates.Concrete
{
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.IO;
   using System.Linq;
   using System.Xml.Linq;
   using Core.Interfaces;
   using Core.Units;
   using Core.Utility;
   using Core.Utility.Reflection;
   using Data;

   /// <summary>
   /// Immutable PunchingReinforcement class.
   /// </summary>
   public class PunchingReinforcement
   {
      #region Instance Data

      /// <summary>
      /// Used by Assign whenever no reinforcement is given, so a builder that is switched on starts
      /// from these values instead of zeros, which IsValid would reject.
      /// </summary>
      private static readonly PunchingReinforcement sDefault = new PunchingReinforcement(true, 60.0, 4.0, 3.0, 0.0, 0.0, 24);
      private readonly bool mAreHeadedStuds;
      private readonly double mFyt;
      private readonly double mAv;
      private readonly double mSpacing;
      private readonly double mXReinfGroupWidth;
      private readonly double mYReinfGroupWidth;
      private readonly double mOffsetDistance;

      #endregion //Instance Data
      #region Constructors

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="areHeadedStuds">Are the shear lug stud cages headef studs?</param>
      /// <param name="fyt">Yield stress of reinforcement.</param>
      /// <param name="av">Total area of reinforcement at peripheral line.</param>
      /// <param name="s">Spacing of peripheral lines of reinforcement.</param>
      /// <param name="xReinfGroupWidth">Width of x-direction steel groups.</param>
      /// <param name="yReinfGroupWidth">Width of y-direction steel groups.</param>
      /// <param name="offsetDist">Distance to position of reinforcement from pad face.</param>
      public PunchingReinforcement(bool areHeadedStuds, double fyt, double av, double s, double xReinfGroupWidth, double yReinfGroupWidth, double offsetDist)
      {
         mAreHeadedStuds = areHeadedStuds;
         mFyt = fyt;
         mAv = av;
         mSpacing = s;
         mXReinfGroupWidth = xReinfGroupWidth;
         mYReinfGroupWidth = yReinfGroupWidth;
         mOffsetDistance = offsetDist;
      }

      #endregion //Constructors
      #region Properties

      /// <summary>
      /// Default punching reinforcement - safe.
      /// </summary>
      public static PunchingReinforcement Default
      {
         get { return sDefault; }
      }

      /// <summary>
      /// Are the shear lug studs headed studs?
      /// </summary>
      public bool AreHeadedStuds
      {
         get { return mAreHeadedStuds; }
      }

      /// <summary>
      /// Yield stress of the reinforcement in psi
      /// </summary>
      public double Fyt
      {
         get { return mFyt; }
      }

      /// <summary>
      /// Area, in square inches, of shear reinforcement in a peripheral line of reinforcement.
      /// </summary>
      public double Av
      {
         get { return mAv; }
      }

      /// <summary>
      /// Spacing of peripheral lines of reinforcement in inches.
      /// </summary>
      public double Spacing
      {
         get { return mSpacing; }
      }

      /// <summary>
      /// Width of the X direction reinforcement group.
      /// </summary>
      public double XReinfGroupWidth
      {
         get { return mXReinfGroupWidth; }
      }

      /// <summary>
      /// Width of the Y direction reinforcement group.
      /// </summary>
      public double YReinfGroupWidth
      {
         get { return mYReinfGroupWidth; }
      }

      /// <summary>
      /// Distance to the shear studs from the pad face.
      /// </summary>
      public double OffsetDistance
      {
         get { return mOffsetDistance; }
      }

      #endregion //Properties
      #region Methods

      /// <summary>
      /// Create a Builder object prepopulated with this object's data.
      /// </summary>
      /// <returns>A Builder object.</returns>
      public Builder ToBuilder()
      {
         return new Builder(this);
      }

      /// <summary>
      /// Validate the object.
      /// </summary>
      /// <returns>Error message or null for valid.</returns>
      public string IsValid()
      {
         // fyt cannot be negative.
         if (Fyt <= 0.0)
         {
            return "Fyt must be positive.";
         }
         if (Av <= 0.0)
         {
            return "Av must be positive.";
         }
         if (Spacing <= 0.0)
         {
            return "Spacing must be positive.";
         }
         // Zero is allowed for the group widths and means a single stud rail or stirrup leg line.
         if (XReinfGroupWidth < 0.0)
         {
            return "XReinfGroupWidth cannot be negative.";
         }
         if (YReinfGroupWidth < 0.0)
         {
            return "YReinfGroupWidth cannot be negative.";
         }
         // Zero fails here even though zero group widths pass, so the width-versus-offset test
         // below never compares against a zero offset.
         if (OffsetDistance <= 0.0)
         {
            return "OffsetDistance must be positive.";
         }
         var directions = new[]
                          {
                             (XReinfGroupWidth, "X"), (YReinfGroupWidth, "Y"),
                          };
         // A group width may equal the offset distance but not exceed it. X is checked before Y
         // and only the first failure is returned, so null means both widths are within the
         // offset.
         return directions.Enumerate().Select(width => width.Item1 > OffsetDistance ? "The width of the " + width.Item2 + " reinforcement group must be less than the reinforcement offset distance." : null).Where(error => error != null).FirstOrDefault();
      }

      #endregion //Methods
      #region Builder

      /// <summary>
      /// Builder for the immutable Punching Reinforcement
      /// </summary>
      [DisplayName("Punching Reinforcement")]
      public class Builder : UIObject
      {
         #region Instance Data

         private bool mHasReinforcement;
         private bool mAreHeadedStuds;
         private double mFyt;
         private double mAv;
         private double mSpacing;
         private double mXReinfGroupWidth;
         private double mYReinfGroupWidth;
         private double mOffsetDistance;

         #endregion //Instance Data
         #region Constructors

         /// <summary>
         /// Constructor
         /// </summary>
         /// <param name="data">Punching reinforcement for this builder.</param>
         public Builder(PunchingReinforcement data)
         {
            Assign(data);
         }

         #endregion //Constructors
         #region Methods

         /// <summary>
         /// Create the immutable object from the data in this builder.
         /// </summary>
         /// <returns>The immutable punching reinforcement.</returns>
         public PunchingReinforcement ToImmutable()
         {
            // A builder with HasReinforcement off yields null rather than an object, so callers
            // must treat null as "no punching reinforcement".
            return !HasReinforcement
                   ? null
                   : new PunchingReinforcement(AreHeadedStuds,
                                               Fyt,
                                               Av,
                                               Spacing,
                                               XReinfGroupWidth,
                                               YReinfGroupWidth,
                                               OffsetDistance);
         }

         /// <summary>
         /// Assign values from the immutable object.
         /// </summary>
         /// <param name="data">Immutable data - default is used instead of null.</param>
         public void Assign(PunchingReinforcement data)
         {
            // The flag has to be read before data is replaced by Default, otherwise a null input
            // would come back as having reinforcement.
            HasReinforcement = data != null;
            // Null is swapped for the default values so the hidden fields still hold sensible
            // numbers if the user later turns reinforcement on.
            data = data ?? Default;
            AreHeadedStuds = data.AreHeadedStuds;
            Fyt = data.Fyt;
            Av = data.Av;
            Spacing = data.Spacing;
            XReinfGroupWidth = data.XReinfGroupWidth;
            YReinfGroupWidth = data.YReinfGroupWidth;
            OffsetDistance = data.OffsetDistance;
         }

         #endregion //Methods
         #region Properties

         /// <summary>
         /// Has punching reinforcement?
         /// </summary>
         [DisplayName("Has Punching Reinforcement?")]
         [Description("Is punching shear reinforcement provided at the punching object?")]
         [Category("Punching Shear")]
         [BooleanText("Yes", "No")]
         public bool HasReinforcement
         {
            get { return mHasReinforcement; }
            set { mHasReinforcement = value; }
         }

         /// <summary>
         /// Are the provided shear lug / stirrup cages headed stud reinforcement?
         /// </summary>
         [DisplayName("Are Headed Studs?")]
         [Description("Is the reinforcement headed shear studs?")]
         [Category("Punching Shear")]
         [BooleanText("Yes", "No")]
         public bool AreHeadedStuds
         {
            get { return mAreHeadedStuds; }
            set { mAreHeadedStuds = value; }
         }

         /// <summary>
         /// The design yield stress of the reinforcement.
         /// </summary>
         [DisplayName("Fyt")]
         [Description("The yeild stress of the reinforcement.")]
         [Category("Punching Shear")]
         [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
         public double Fyt
         {
            get { return mFyt; }
            set { mFyt = value; }
         }

         /// <summary>
         /// The total area of shear reinforcement around a peripheral line.
         /// </summary>
         [DisplayName("Av total")]
         [Description("The total area of shear reinforcement around a peripheral line of reinforcement.")]
         [Category("Punching Shear")]
         [Units(ETUnit.AREA_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
         public double Av
         {
            get { return mAv; }
            set { mAv = value; }
         }

         /// <summary>
         /// Spacing of peripheral lines of shear reinforcement. Must be consistent between X and Y direction spacing.
         /// </summary>
         [DisplayName("Spacing")]
         [Description("The spacing of peripheral lines of shear reinforcement.")]
         [Category("Punching Shear")]
         [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
         public double Spacing
         {
            get { return mSpacing; }
            set { mSpacing = value; }
         }

         /// <summary>
         /// X-Direction width of a single shear reinforcement group.
         /// </summary>
         [DisplayName("X Reinf. Group Width")]
         [Description("The width of the stud/stirrup reinforcement oriented in the Global X-Direction. Enter 0.0 for a single stud rail or stirrup leg line.")]
         [Category("Punching Shear")]
         [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
         public double XReinfGroupWidth
         {
            get { return mXReinfGroupWidth; }
            set { mXReinfGroupWidth = value; }
         }

         /// <summary>
         /// Y-Direction width of a single shear reinforcement group.
         /// </summary>
         [DisplayName("Y Reinf. Group Width")]
         [Description("The width of the stud/stirrup reinforcement oriented in the Global Y-Direction. Enter 0.0 for a single stud rail or stirrup leg line.")]
         [Category("Punching Shear")]
         [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
         public double YReinfGroupWidth
         {
            get { return mYReinfGroupWidth; }
            set { mYReinfGroupWidth = value; }
         }

         /// <summary>
         /// Distance from pad face to shear panels.
         /// </summary>
         [DisplayName("Reinforcement Offset")]
         [Description("The distance from the object face that the shear reinforcement extends outward.")]
         [Category("Punching Shear")]
         [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
         public double OffsetDistance
         {
            get { return mOffsetDistance; }
            set { mOffsetDistance = value; }
         }

         public override bool Visible(string propertyName, string categoryName)
         {
            // Only the HasReinforcement toggle follows the base rule. Every other field is shown
            // only while reinforcement is on, so Text() reports nothing more than the toggle's own
            // state when it is off.
            return propertyName == nameof(HasReinforcement) ? base.Visible(propertyName, categoryName) : HasReinforcement;
         }

         #endregion //Properties
      }

      #endregion //Builder
      #region Standard Object Methods

      /// <summary>
      /// Standard Equals
      /// </summary>
      /// <param name="obj">Object to compare to.</param>
      /// <returns>True if equal.</returns>
      public override bool Equals(object obj)
      {
         return Equals(obj as PunchingReinforcement);
      }

      /// <summary>
      /// Standard GetHashCode
      /// </summary>
      /// <returns>Hash code for object.</returns>
      public override int GetHashCode()
      {
         // Hashes on the flag alone because the doubles are compared with a tolerance in Equals.
         // Values that count as equal could hash differently if the doubles were hashed exactly.
         return AreHeadedStuds ? 1 : 0;
      }

      /// <summary>
      /// Equals for PunchingReinforcement.
      /// </summary>
      /// <param name="other">Other PunchingReinforcement.</param>
      /// <returns>True if equal.</returns>
      public bool Equals(PunchingReinforcement other)
      {
         // A null other gives false. The == operator deals with two null references before it gets
         // this far.
         return !ReferenceEquals(other, null) &&
                AreHeadedStuds == other.AreHeadedStuds &&
                DoubleUtility.Equals(Fyt, other.Fyt) &&
                DoubleUtility.Equals(Av, other.Av) &&
                DoubleUtility.Equals(Spacing, other.Spacing) &&
                DoubleUtility.Equals(XReinfGroupWidth, other.XReinfGroupWidth) &&
                DoubleUtility.Equals(YReinfGroupWidth, other.YReinfGroupWidth) &&
                DoubleUtility.Equals(OffsetDistance, other.OffsetDistance);
      }

      /// <summary>
      /// == for PunchingReinforcement.
      /// </summary>
      /// <param name="a">Left side.</param>
      /// <param name="b">Right side.</param>
      /// <returns>True if equal.</returns>
      public static bool operator ==(PunchingReinforcement a, PunchingReinforcement b)
      {
         if (ReferenceEquals(a, b))
         {
            return true;
         }

         if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
         {
            return false;
         }

         return a.Equals(b);
      }

      /// <summary>
      /// != for PunchingReinforcement.
      /// </summary>
      /// <param name="a">Left side.</param>
      /// <param name="b">Right side.</param>
      /// <returns>True if not equal.</returns>
      public static bool operator !=(PunchingReinforcement a, PunchingReinforcement b)
      {
         return !(a == b);
      }

      #endregion //Standard Object Methods
      #region Serialization

      /// <summary>
      /// Version used for serialization.
      /// </summary>
      private const int cPunchingReinforcementVersion = 20210823;

      /// <summary>
      /// Write data to a binary stream.
      /// </summary>
      /// <param name="stream">Output stream.</param>
      public void Write(BinaryWriter stream)
      {
         // The version number is written before and after the fields, and the reading constructor
         // checks both, so a stream that is misaligned or cut short is detected. Field order must
         // match the reading constructor exactly.
         stream.Write(cPunchingReinforcementVersion);
         stream.Write(AreHeadedStuds);
         stream.Write(Fyt);
         stream.Write(Av);
         stream.Write(Spacing);
         stream.Write(XReinfGroupWidth);
         stream.Write(YReinfGroupWidth);
         stream.Write(OffsetDistance);
         stream.Write(cPunchingReinforcementVersion);
      }

      /// <summary>
      /// Read data from a binary stream.
      /// </summary>
      /// <param name="stream">Input Stream.</param>
      public PunchingReinforcement(BinaryReader stream)
      {
         // Reads the fields in the same order Write puts them out. Any change to one side needs
         // the same change to the other and a new version number.
         var version = ReadFile.CheckVersion(stream, nameof(PunchingReinforcement), cPunchingReinforcementVersion);
         mAreHeadedStuds = stream.ReadBoolean();
         mFyt = stream.ReadDouble();
         mAv = stream.ReadDouble();
         mSpacing = stream.ReadDouble();
         mXReinfGroupWidth = stream.ReadDouble();
         mYReinfGroupWidth = stream.ReadDouble();
         mOffsetDistance = stream.ReadDouble();
         // Checks the trailing version number written after the fields, confirming the stream is
         // still aligned once all the fields are read.
         ReadFile.DoubleCheckVersion(stream, version);
      }

      #endregion //Serialization
      #region Reports

      /// <summary>
      /// Convert object into text.
      /// </summary>
      public IEnumerable<string> Text()
      {
         // HasReinforcement is dropped because the report only lists the reinforcement values.
         // Hidden and dialog-only properties are also left out.
         return ToBuilder().BrowsableProperties().Where(prop => prop.IsVisible && !prop.IsDialogControl && prop.DisplayName != ReflectionUtility.PropertyDisplayName(nameof(Builder.HasReinforcement), typeof(Builder))).Select(p => new Core.Utility.Reporting.ReportResult(p.DisplayName, p.GetValue().ToString(), p.Description).ToString());
      }

      #endregion //Reports
   }
}
