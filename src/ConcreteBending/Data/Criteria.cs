/*
 * Holds the project-wide concrete design criteria (per-axis seismic factors, project text, nodal
 * tolerance, mesh density, coordinate system and slab parameters) and saves them in a versioned
 * binary form. Write emits a version number, the base data, every field in a fixed order, then the
 * version again. Read consumes that same order, so the two methods must change together. Files
 * older than 20211012 carry no mesh type, and files older than 20170816 carry no mesher options.
 * Every property setter calls CheckID before storing, and both the copy constructor and
 * PrivateProjectAssignment go through Copy.
 */
using System;
using System.IO;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Mesher;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.Design.Members;
using IXRARIX.FEA.LoadGeneration;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Data.Structure;
using static IXRARIX.ConcreteBending.Data.Structure.ModelBoundary;
using ILoadCriteria = IXRARIX.FEA.LoadGeneration.ILoadCriteria;

namespace IXRARIX.ConcreteBending.Data
{
	// Contains the concrete design criteria.
	public class Criteria : BaseData, ICodeCombinationCriteria, IModelCriteria, ILoadCriteria
	{
	    #region Constants

		/// <summary>
		/// Inclusive bounds on mNodalTolerance, enforced by IsValid; the default 0.0625 lies inside
		/// them.
		/// </summary>
		public const double LOW_NODE_TOLERANCE = 0.001;
		public const double HIGH_NODE_TOLERANCE = 36.0;

        #endregion

        #region Fields
	    /// <summary>
	    /// Indexed 0, 1, 2 for X, Y, Z, as exposed by RhoX/RhoY/RhoZ; IsValid requires exactly
	    /// three entries, each above zero.
	    /// </summary>
	    private double[] mRho;
        /// <summary>
        /// Same X, Y, Z indexing as mRho, exposed by OmegaX/OmegaY/OmegaZ; each entry must also be
        /// above zero.
        /// </summary>
        private double[] mOmega;
        private double mSDS;
        private bool mType5Irregularity;
        private IXRARIX.Data.Load.SeismicDesignCategory mSeismicDesignCategory;
        private RiskCategory mRiskCategory;
        private string mProjectTitle;
        private string mBilling;
        private string mProjectNotes;
        private double mNodalTolerance;
		private bool mIgnoreOffsets;
		private DefaultCoordinateSystem mCoordinateSystem;
		private double mConcreteEFactor;
		private ConcreteParameters mSlabParameters;
	    private OverlapThickness mOverlapThicknessType;
	    private ETProjectType mProjectType;
	    private MesherOptions mMeshOptions;
	    /// <summary>
	    /// Kept alongside mMeshType: the MeshType setter overwrites this count for the named
	    /// densities, but setting ElementCount leaves mMeshType unchanged.
	    /// </summary>
	    private int mElementCount;
	    private MeshDensityType mMeshType;

		#endregion

		#region Serialization

		/// <summary>
		/// Serialize the criteria data container.
		/// </summary>
		/// <param name="stream">Serialization stream</param>
		public override void Write(BinaryWriter stream)
		{
			// Write version number

            stream.Write(20211012);

			// Base data is written after the leading version and before the criteria fields; Read
			// follows the same order.
			base.Write(stream);

			// Rho and omega are interleaved per axis (rho X, omega X, rho Y, ...), not written as
			// two separate blocks.
			for (int i = 0; i < 3; ++i)
			{
			    stream.Write(mRho[i]);
                stream.Write(mOmega[i]);
			}

			stream.Write(mSDS);
            stream.Write(mType5Irregularity);
            // Enums are stored as 16-bit integers, so Read casts each one back from ReadInt16.
            stream.Write((Int16) mSeismicDesignCategory);
            stream.Write((Int16) mRiskCategory);
			stream.Write(mProjectTitle);
			stream.Write(mBilling);
			stream.Write(mProjectNotes);
            stream.Write(mNodalTolerance);
            stream.Write(mIgnoreOffsets);
			// Both the count and the mesh type are written, but only files at version 20211012 or
			// later read the type back.
			stream.Write(mElementCount); 
            stream.Write((short)mMeshType);
            stream.Write((short)mCoordinateSystem);
            stream.Write(mConcreteEFactor);
            // The slab parameters and mesher options write themselves into the same stream, nested
            // between the surrounding fields.
            mSlabParameters.Write(stream);
	        stream.Write((short)mOverlapThicknessType);
            stream.Write((short) mProjectType);
            mMeshOptions.Write(stream);

			// Write out the version number as a double check
            stream.Write(20211012);
		}

		/// <summary>
		/// Deserialize the criteria data container.
		/// </summary>
		/// <param name="stream">Deserialization stream</param>
		public override void Read(BinaryReader stream, IReadReference project)
		{
			// Check version number
            int version = ReadFile.CheckVersion(stream, "VACriteria", 20211012);

			// Read must consume the stream in exactly Write's order; any mismatch shifts every
			// later field.
			base.Read(stream, project);

			// Reads back the interleaved rho/omega pairs written per axis.
			for (int i = 0; i < 3; ++i)
			{
			    mRho[i] = stream.ReadDouble();
                mOmega[i] = stream.ReadDouble();
			}

			mSDS = stream.ReadDouble();
		    mType5Irregularity = stream.ReadBoolean();
		    mSeismicDesignCategory = (IXRARIX.Data.Load.SeismicDesignCategory)stream.ReadInt16();
		    mRiskCategory = (RiskCategory)stream.ReadInt16();
			mProjectTitle = stream.ReadString();
			mBilling = stream.ReadString();
			mProjectNotes = stream.ReadString();
            mNodalTolerance = stream.ReadDouble();
			mIgnoreOffsets = stream.ReadBoolean();

		    // Older files hold only the element count, so the mesh type is inferred from it: 1000
		    // gives Coarse, 3000 Normal, 5000 Fine, and any other count, such as the constructor's
		    // 2500, stays UserDefined.
		    if (version < 20211012)
		    {
                mElementCount = stream.ReadInt32();
		        mMeshType = MeshDensityType.UserDefined;

		        if (mElementCount == 1000)
		        {
		            mMeshType = MeshDensityType.Coarse;
		        }
		        else if (mElementCount == 3000)
		        {
		            mMeshType = MeshDensityType.Normal;
		        }
		        else if (mElementCount == 5000)
		        {
		            mMeshType = MeshDensityType.Fine;
		        }
		    }
		    else
		    {
                // Current files store the type explicitly, so no inference is needed and a
                // UserDefined mesh keeps whatever count was saved.
                mElementCount = stream.ReadInt32();
                mMeshType = (MeshDensityType)stream.ReadInt16();
                
            }

            mCoordinateSystem = DefaultCoordinateSystem.Cartesian;
            mCoordinateSystem = (DefaultCoordinateSystem)stream.ReadInt16();
			mConcreteEFactor = stream.ReadDouble();

            // ConcreteParameters reads its own section and receives the project reference for that
            // purpose.
            mSlabParameters.Read(stream, project);

	        mOverlapThicknessType = (OverlapThickness)stream.ReadInt16();
            mProjectType = (ETProjectType)stream.ReadInt16();

			// Mesher options exist in the stream only from version 20170816 onward; older files
			// get MesherOptions.Default.
			mMeshOptions = version >= 20170816 ? new MesherOptions(stream) : MesherOptions.Default;

		    // Matches the trailing version number that Write places after all fields.
		    ReadFile.DoubleCheckVersion(stream, version);
		}

		#endregion
		
		#region Constructors

		/// <summary>
		/// Sets every field to its default, so a new Criteria can be written or validated without
		/// further setup.
		/// </summary>
		public Criteria() : base("Criteria")
		{
		    mConcreteEFactor = 1;
		    mOverlapThicknessType = OverlapThickness.UseSum;

		    mRho = new double[3] {1, 1, 1};
			mOmega = new double[3] { 1, 1, 1};
			mSDS = 0.15;
			mType5Irregularity = false;
		    mSeismicDesignCategory = IXRARIX.Data.Load.SeismicDesignCategory.A;
		    mRiskCategory = RiskCategory.II;
			mProjectTitle = "";
			mBilling = "";
			mProjectNotes = "";
            mNodalTolerance = 0.0625;
			mIgnoreOffsets = true;
			mElementCount = 2500;
            mMeshType = MeshDensityType.UserDefined;

            mCoordinateSystem = DefaultCoordinateSystem.Cartesian;
            mConcreteEFactor = 1;
            mOverlapThicknessType = OverlapThickness.UseSum;
            mSlabParameters = new ConcreteParameters();
	        mProjectType = ETProjectType.UseSelfWeight;
			mMeshOptions = MesherOptions.Default;

            // Assigns DesignParameters.DefaultUnitySuccessLimit every time this constructor runs,
            // a unitless preference of 1.0 limited to positive values.
            DesignParameters.DefaultUnitySuccessLimit = new IXRARIX.Data.Preferences.PhysicalPreference("Unity Success Limit", 1.0f,
                                                       IXRARIX.Core.Units.ETUnit.UNITLESS_UNIT, IXRARIX.Core.Units.ETUnitRange.POSITIVE_VALUE, 2);
		}

		/// <summary>
		/// The two early assignments are overwritten by Copy, which sets every field from dc.
		/// </summary>
		public Criteria(Criteria dc) : base(dc)
		{
			// Initialize fields
            mConcreteEFactor = 1;
            mOverlapThicknessType = OverlapThickness.UseSum;
			Copy(dc);
		}

		/// <summary>
		/// Goes through the copy constructor, so the rho and omega arrays and the slab parameters
		/// are newly allocated, not shared with this instance.
		/// </summary>
		public Criteria DeepClone()
		{
			return new Criteria(this);
		}

        #endregion


        #region Methods

        /// <summary>
        /// Always the global Z axis, whatever the CoordinateSystem setting.
        /// </summary>
        public Cartesian VerticalDirection { get { return Cartesian.Z; } }

        public DefaultCoordinateSystem CoordinateSystem
        {
            get
            {
                return mCoordinateSystem;
            }
            set
            {
                this.CheckID();
                this.mCoordinateSystem = value;
            }
        }

        public RiskCategory RiskCategory { get { return mRiskCategory; } set { this.CheckID(); mRiskCategory = value; }}
			
        public ETProjectType ProjectType { get { return mProjectType; } set { this.CheckID(); mProjectType = value; } }

        public int ElementCount { get { return mElementCount; } set { this.CheckID(); mElementCount = value; } }

        /// <summary>
        /// Picking a named density also sets the element count (Coarse 1000, Normal 3000, Fine
        /// 5000); UserDefined leaves the current count as it is.
        /// </summary>
        public MeshDensityType MeshType
        {
            get { return mMeshType; }
            set
            {
                this.CheckID();
                mMeshType = value;

                if (mMeshType == MeshDensityType.Coarse)
                {
                    mElementCount = 1000;
                }
                else if (mMeshType == MeshDensityType.Normal)
                {
                    mElementCount = 3000;
                }
                else if (mMeshType == MeshDensityType.Fine)
                {
                    mElementCount = 5000;
                }
            }
        }

        public double ConcreteEFactor { get { return mConcreteEFactor; } set { this.CheckID(); mConcreteEFactor = value; } }
        public OverlapThickness OverlapThicknessType { get { return mOverlapThicknessType; } set { this.CheckID(); mOverlapThicknessType = value; } }

        public MesherOptions MesherOptions { get { return mMeshOptions; } set { this.CheckID(); mMeshOptions = value; } }

	    public double SDS { get { return mSDS; } set {CheckID(); mSDS = value; } }

        public IXRARIX.Data.Load.SeismicDesignCategory SeismicDesignCategory { get { return mSeismicDesignCategory; } set { CheckID(); mSeismicDesignCategory = value; } }
	    
        public bool Type5Irregularity { get { return mType5Irregularity; } set { CheckID(); mType5Irregularity = value; } }
        
        /// <summary>
        /// The Omega and Rho properties read and write single slots of the three-element arrays, so
        /// they need those arrays to be allocated.
        /// </summary>
        public double OmegaX { get { return mOmega[0]; } set { CheckID(); mOmega[0] = value; } }
        
        public double OmegaY { get { return mOmega[1]; } set { CheckID(); mOmega[1] = value; } }

        public double OmegaZ { get { return mOmega[2]; } set { CheckID(); mOmega[2] = value; } }

		public double RhoX { get { return mRho[0]; } set { CheckID(); mRho[0] = value; } }

		public double RhoY { get { return mRho[1]; } set { CheckID(); mRho[1] = value; } }
		
		public double RhoZ { get { return mRho[2]; } set { CheckID(); mRho[2] = value; } }

        public string ProjectTitle { get { return mProjectTitle; } set { CheckID(); mProjectTitle = value; } }
		
		public string BillingInformation { get { return mBilling; } set { CheckID(); mBilling = value; } }

		public string ProjectNotes { get { return mProjectNotes; } set { CheckID(); mProjectNotes = value; } }

		public double NodalTolerance { get { return mNodalTolerance; } set { CheckID(); mNodalTolerance = value; } }
		
		public ConcreteParameters ConcreteCriteria => mSlabParameters;


	    /// <summary>
	    /// Always false for these criteria.
	    /// </summary>
	    public bool NeedNotionalLoadCases { get { return false; } }

        #endregion

        #region Methods

        /// <summary>
        /// Returns an error message if the Criteria object is not valid
        /// </summary>
        /// <returns>An error message or null</returns>
        // Returns null if no error, or an error message if there is an error.
        public override string IsValid()
        {
            #region Verify parameters are valid

            string error = null;

            if (error == null)
            {
                Debugging.AssertObject(mRho, "the array of redundancy factors is missing");
                Debugging.AssertCondition(mRho.Length == 3, "the array of redundancy factors is the wrong size");

                // A single zero or negative factor on any axis stops the loop and gives the rho
                // message.
                for (int i = 0; i < 3; ++i)
                {
                    if (mRho[i] <= 0.0)
                    {
                        error = "redundancy factors must be greater than zero.";
                        break;
                    }
                }

                if (error == null)
                {
                    Debugging.AssertObject(mOmega, "the array of over strength factors is missing");
                    Debugging.AssertCondition(mOmega.Length == 3, "the array of over strength factors is the wrong size");

                    for (int i = 0; i < 3; ++i)
                    {
                        if (mOmega[i] <= 0.0)
                        {
                            error = "overstrength factors must be greater than zero.";
                            break;
                        }
                    }
                }

                if (error == null)
                {
                    if (mSDS <= 0.0)
                    {
                        error = "SDS must be positive";
                    }
                    else if (mNodalTolerance < LOW_NODE_TOLERANCE || mNodalTolerance > HIGH_NODE_TOLERANCE)
                    {
                        // The bounds are formatted through Unit.show in the small-length unit, so
                        // the message shows them in display units.
                        error = string.Format("Nodal tolerance must be between {0} and {1} (inclusive)", Unit.show(ETUnit.LENGTH_SMALL_UNIT, LOW_NODE_TOLERANCE, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT), Unit.show(ETUnit.LENGTH_SMALL_UNIT, HIGH_NODE_TOLERANCE, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT));
                    }
                }
            }

            // Only when every criteria check passes are the mesher options validated, and their
            // result, null or message, is returned.
            return error ?? mMeshOptions.IsValid();

            #endregion
        }

        /// <summary>
        /// Expects d to be a Criteria. The as-cast gives null for any other type, and Copy then
        /// reads fields from it.
        /// </summary>
        public override void PrivateProjectAssignment(IBaseData d)
		{
			Criteria vc = d as Criteria;

			// Base assignment
			base.PrivateProjectAssignment(vc);
		
			Copy(vc);
		}

		/// <summary>
		/// Allocates new rho and omega arrays and a new ConcreteParameters from the source, so
		/// later edits to those do not reach crit. The mesher options are assigned directly
		/// instead.
		/// </summary>
		private void Copy(Criteria crit)
		{
			// Data
		    mRho = new double[3];
			mOmega = new double[3];
		    for (int i = 0; i < 3; i++)
		    {
		        mRho[i] = crit.mRho[i];
		        mOmega[i] = crit.mOmega[i];
		    }
            
			mSDS = crit.mSDS;
		    mType5Irregularity = crit.mType5Irregularity;
		    mSeismicDesignCategory = crit.mSeismicDesignCategory;
		    mRiskCategory = crit.mRiskCategory;
			mProjectTitle = crit.mProjectTitle;
			mBilling = crit.mBilling;
			mProjectNotes = crit.mProjectNotes;
            mNodalTolerance = crit.mNodalTolerance;			
			mIgnoreOffsets = crit.mIgnoreOffsets;
			mElementCount = crit.mElementCount;
            mMeshType = crit.mMeshType;


			mCoordinateSystem = crit.mCoordinateSystem;
            mConcreteEFactor = crit.mConcreteEFactor;
            mSlabParameters = new ConcreteParameters(crit.mSlabParameters);
            // Reads through the OverlapThicknessType property rather than the field; the getter
            // simply returns the field.
            mOverlapThicknessType = crit.OverlapThicknessType;
            mProjectType = crit.mProjectType;
			mMeshOptions = crit.mMeshOptions;
		}

	    #endregion
	}

}
