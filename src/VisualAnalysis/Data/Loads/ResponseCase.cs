using System;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data;
using System.IO;
using IXRARIX.Core.Utility;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
	/// <summary>
	/// This class defines the base type for various response spectrum load cases. It
	/// allows SRSS or CQC.
	/// </summary>
	public class ResponseCase : BaseData, IResultParent
	{
		#region private variables
		private ResponseSpectrum mSpectrum;              // A reference to the response spectrum
		private double mXScale;					         // Factor to apply the results in the X-direction
		private double mYScale;					         // Factor to apply the results in the Y-direction
		private double mZScale;					         // Factor to apply the results in the Z-direction
		private bool mIncludeInAnalysis;				 // Include this case in the analysis run
		private ResponseAnalysisMethod mMethod;			 // The analysis method to use.
		private double mDamping;					     // CQC damping factor
		private ModeShapeCase mReferencedModesShapes;    // A reference to the mode shape case that we will use.
		private bool mCreateSignedResults;				 // The signed results.
		#endregion

		#region constructors
		/// <summary>
		/// Create an empty response case.
		/// </summary>
		public ResponseCase() : base("A Response Case")
		{
			mSpectrum = null;
			mReferencedModesShapes = null;
			mXScale = 1.0;
			mYScale = 0.0;
			mZScale = 0.0;
			mMethod = ResponseAnalysisMethod.CQC_Method;
			mDamping = 0.0;
			mIncludeInAnalysis = false;
			mCreateSignedResults = false;
		}

		/// <summary>
		/// Create a response case with all default values.
		/// </summary>
		/// <param name="name">The name of the case.</param>
		/// <param name="spectrum">The response spectrum.</param>
		/// <param name="modeShapes">The mode shape case holding data.</param>
		public ResponseCase(string name, ResponseSpectrum spectrum, ModeShapeCase modeShapes)
			: this(name, 1, 0, 0, spectrum, ResponseAnalysisMethod.CQC_Method, 0.0, modeShapes, true, true)
		{ }

		/// <summary>
		/// Create a new response spectrum case.
		/// </summary>
		/// <param name="name">The name of the case.</param>
		/// <param name="scaleX">The x-direction factor.</param>
		/// <param name="scaleY">The y-direction factor.</param>
		/// <param name="scaleZ">The z-direction factor.</param>
		/// <param name="spectrum">The response spectrum.</param>
		/// <param name="method">The method of analysis to use.</param>
		/// <param name="damping">The percent damping factor (if CQC is used).</param>
		/// <param name="modeShapes">The mode shape case holding data.</param>
		/// <param name="includeInAnalysis">Include this case in an analysis run.</param>
		/// <param name="createSignedResults">If the results are to be signed.</param>
		public ResponseCase(string name, double scaleX, double scaleY, double scaleZ,
				  ResponseSpectrum spectrum, ResponseAnalysisMethod method,
				  double damping, ModeShapeCase modeShapes, bool includeInAnalysis, bool createSignedResults)
			: base(name)
		{
			mXScale = scaleX;
			mYScale = scaleY;
			mZScale = scaleZ;
			mSpectrum = spectrum;
			// Subscribe is used here too, so the change handler is attached from the start.
			Subscribe(modeShapes);
			mIncludeInAnalysis = includeInAnalysis;
			mMethod = method;
			mDamping = damping;
			mCreateSignedResults = createSignedResults;
		}

		/// <summary>
		/// Deep copy
		/// </summary>
		/// <param name="toCopy">The object to copy</param>
		public ResponseCase(ResponseCase toCopy)
			: base(toCopy)
		{
			Copy(toCopy);
		}

		/// <summary>
		/// Create a copy of this response spectrum case.
		/// </summary>
		/// <returns>A response spectrum case.</returns>
		public ResponseCase Clone()
		{
			return new ResponseCase(this);
		}

		IResultParent IResultParent.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Check to make sure that this case is valid to use.
		/// </summary>
		/// <returns>null if valid, else the problem</returns>
		public override string IsValid()
		{
			// At least one direction factor must be nonzero for the case to produce any response.
			if ((new double[] { mXScale, mYScale, mZScale }).All(d => d.IsZero()))
			{
				return "All direction factors are zero";
			}
			// mSpectrum must be set before this is called, since a null spectrum is dereferenced
			// here.
			return mSpectrum.IsValid();
		}

		#endregion

		#region BaseData overrides

		/// <summary>
		/// Assign the idata to this object.
		/// </summary>
		/// <param name="idata">The data to be applied privately for the case</param>
		public override void PrivateProjectAssignment(IBaseData idata)
		{
			ResponseCase resPCase = idata as ResponseCase;
			base.PrivateProjectAssignment(resPCase);
			Copy(resPCase);
		}
		#endregion

		#region Serialization

		/// <summary>
		/// Write the data object out to a binary stream.
		/// </summary>
		/// <param name="stream">The binary stream object to write to.</param>
		public override void Write(BinaryWriter stream)
		{
			stream.Write(20160905);

			base.Write(stream);

			Spectrums.DB.WriteSpectrum(stream, mSpectrum);
			stream.Write(mXScale);
			stream.Write(mYScale);
			stream.Write(mZScale);
			stream.Write(mIncludeInAnalysis);
			stream.Write((short)mMethod);
			stream.Write(mDamping);
			// The mode shape case is written by ID only and must be set, since a null reference
			// fails here.
			stream.Write(mReferencedModesShapes.ID);
			stream.Write(mCreateSignedResults);

			stream.Write(20160905);
		}

		/// <summary>
		/// Read the data object in from a binary stream.
		/// </summary>
		/// <param name="stream">The binary reader</param>
		/// <param name="project">The project file if being read from inside a project stream.</param>
		public override void Read(BinaryReader stream, IReadReference project)
		{
			int readVersion = ReadFile.CheckVersion(stream, "ResponseCase", 20160905);

			// The base data is read with a null project reference, unlike TimeHistoryCase, which
			// passes the project through.
			base.Read(stream, null);

			// The object is registered before the spectrum and mode shape reference are read, so
			// those reads can resolve references to it.
			project.SetObject(this);

			// Load in the response spectrum.  It is a generic type.
			mSpectrum = Spectrums.DB.ReadSpectrum(stream, project);

			mXScale = stream.ReadDouble();
			mYScale = stream.ReadDouble();
			mZScale = stream.ReadDouble();
			mIncludeInAnalysis = stream.ReadBoolean();
			mMethod = (ResponseAnalysisMethod)stream.ReadInt16();
			mDamping = stream.ReadDouble();

			// The mode shape case is looked up by the ID that Write stored, and the change
			// listener is attached to it.
			Subscribe(project.ReadProjectID<ModeShapeCase>(stream));
			// This check allows for files older than the current version tag, whose streams carry
			// no signed results flag.
			if (readVersion >= 20160905)
			{
				mCreateSignedResults = stream.ReadBoolean();
			}
			else
			{
				mCreateSignedResults = false;
			}
			ReadFile.DoubleCheckVersion(stream, readVersion);
		}

		/// <summary>
		/// Read in the VSM input file data.
		/// </summary>
		/// <param name="xData">The element to read.</param>
		/// <param name="project">The project reference handler.</param>
		/// <param name="msc">The system computed mode shape case.</param>
		public void Read(XElement xData, IReadReference project, ModeShapeCase msc)
		{
			base.Read(xData, project);
			
			mXScale = XML.ParseDouble(xData, "FactorX");
			mYScale = XML.ParseDouble(xData, "FactorY");
			mZScale = XML.ParseDouble(xData, "FactorZ");

			// Only XML method code 3 gives CQC; every other code gives SRSS.
			if (XML.ParseInt(xData, "ResponseMethod") == 3)
			{
				mMethod = ResponseAnalysisMethod.CQC_Method;
			}
			else
			{
				mMethod = ResponseAnalysisMethod.SRSS_Method;
			}

			mDamping = XML.ParseDouble(xData, "DampingFactor");

			XElement spectrum = xData.Element("ResponseSpectrum");
			mSpectrum = Spectrums.DB.ReadSpectrum(spectrum, project);

			Subscribe(msc);

			mIncludeInAnalysis = XML.ParseBool(xData, "Enabled");
			mCreateSignedResults = false;
		}

		/// <summary>
		/// This is the wrong read method to use; use the overload taking a mode shape case.
		/// </summary>
		/// <param name="xData">The element to read.</param>
		/// <param name="project">The project reference handler.</param>
		public override void Read(XElement xData, IReadReference project)
		{
			// XML import needs the computed mode shape case, which this signature cannot supply.
			throw new System.NotImplementedException("Use the ResponseCase specific call above.");
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Get/Set the Response spectrum for this load case.
		/// </summary>
		public ResponseSpectrum Spectrum
		{
			get
			{
				return mSpectrum;
			}
			set
			{
				CheckID();
				mSpectrum = value;
			}
		}

		/// <summary>
		/// Get/Set the X-direction factor.
		/// </summary>
		public double XScale
		{
			get
			{
				return mXScale;
			}
			set
			{
				CheckID();
				mXScale = value;
			}
		}

		/// <summary>
		/// Get/Set the Y-direction factor.
		/// </summary>
		public double YScale
		{
			get
			{
				return mYScale;
			}
			set
			{
				CheckID();
				mYScale = value;
			}
		}

		/// <summary>
		/// Get/Set the Z-direction factor.
		/// </summary>
		public double ZScale
		{
			get
			{
				return mZScale;
			}
			set
			{
				CheckID();
				mZScale = value;
			}
		}

		/// <summary>
		/// Get/Set the case to be included in analysis.
		/// </summary>
		public bool IncludeInAnalysis
		{
			get
			{
				return mIncludeInAnalysis;
			}
			set
			{
				CheckID();
				mIncludeInAnalysis = value;
			}
		}

		/// <summary>
		/// Get the response analysis method
		/// </summary>
		public ResponseAnalysisMethod ResponseMethod
		{
			get
			{
				return mMethod;
			}
		}

		/// <summary>
		/// Get the CQC percent damping for mode interaction.
		/// </summary>
		public double CQCPercentDamping
		{
			get
			{
				return mDamping;
			}
		}

		/// <summary>
		/// Get the referenced mode shape case.
		/// </summary>
		public ModeShapeCase ModeShapeCase
		{
			get
			{
				return mReferencedModesShapes;
			}
		}

		#endregion

		#region IResultParent Members

		/// <summary>
		/// Get the type name of this case.
		/// </summary>
		public string TypeName
		{
			get { return "Response Case"; }
		}

		/// <summary>
		/// Get the information of the case.
		/// </summary>
		public string Information
		{
			// This shows the mode shape case name under the label for added mass, and it throws if
			// the spectrum or mode shape case is null.
			get { return "X: " + XScale.ToString() + ", Y: " + YScale.ToString() + ", Z: " + ZScale.ToString() + ", " + Spectrum.Name + ", Add. Mass: " + this.ModeShapeCase.Name; }
		}

		/// <summary>
		/// Get if signed responses are requested.
		/// </summary>
		public bool CreateSignedResults
		{
			get { return mCreateSignedResults; }
			set { CheckID(); mCreateSignedResults = value; }
		}
		#endregion

		#region private functions

		/// <summary>
		/// Private copy function of an already validated object.
		/// </summary>
		/// <param name="toCopy">The object to copy to this object.</param>
		private void Copy(ResponseCase toCopy)
		{
			Debugging.AssertObject(toCopy, "toCopy sent to ResponseCase.Copy");

			// The spectrum is shared by reference, not copied, so changes to it affect both cases.
			mSpectrum = toCopy.mSpectrum;
			mXScale = toCopy.mXScale;
			mYScale = toCopy.mYScale;
			mZScale = toCopy.mZScale;
			mIncludeInAnalysis = toCopy.mIncludeInAnalysis;
			mMethod = toCopy.mMethod;
			mDamping = toCopy.mDamping;
			// Subscribe is used instead of a plain assignment so the listener moves from the old
			// mode shape case to the new one.
			Subscribe(toCopy.mReferencedModesShapes);
			mCreateSignedResults = toCopy.mCreateSignedResults;
		}
		/// <summary>
		/// Release the old and subscribe to the new mode shape case.
		/// </summary>
		/// <param name="modeShapes">The new mode shape case</param>
		private void Subscribe(ModeShapeCase modeShapes)
		{
			// At most only one listener.
			if (mReferencedModesShapes != null)
			{
				mReferencedModesShapes.ChangeEvent -= OnReferenceNotification;
			}

			mReferencedModesShapes = modeShapes;

			// At most one listener.
			if (mReferencedModesShapes != null)
			{
				mReferencedModesShapes.ChangeEvent += OnReferenceNotification;
			}
		}

		#endregion
	}
}
