/*
 * Models a seismic design response spectrum that is either generated from site coefficients or
 * given as user-defined period/acceleration pairs. For generated spectra, UpdateValues derives Fa,
 * Fv, Sds, Sd1, T0 and Ts from Ss, S1 and the site class, and IsValid and GetCurvePoints both call
 * it so they always use current values. GetCurvePoints turns those values into a
 * plateau-then-decay curve, while user data is returned as stored. Write and the BinaryReader
 * constructor share one field order framed by a marker integer, and the XML constructor only reads
 * user-defined points.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data.Load;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;


namespace IXRARIX.VisualAnalysis.Data.Loads
{
    /// <summary>
    /// Stores one spectrum's inputs and derived coefficients, with a constructor for each source
    /// and curve generation on demand.
    /// </summary>
    public class ResponseSpectrum
    {
        //AISC LRFD Equation C8.1.1
        private double[,] faCoeffs = new double[,]{{ 0.8, 0.8, 0.8, 0.8, 0.8 }, //Class A
                                                   { 1.0, 1.0, 1.0, 1.0, 1.0 }, //Class B
                                                   { 1.2, 1.2, 1.1, 1.0, 1.0 }, //Class C
                                                   { 1.6, 1.4, 1.2, 1.1, 1.0 }, //Class D
                                                   { 2.5, 1.7, 1.2, 0.9, 0.9 }}; //Class E
        /// <summary>
        /// Same row layout as faCoeffs, with columns at the S1 breakpoints 0.1, 0.2, 0.3, 0.4 and
        /// 0.5.
        /// </summary>
        private double[,] fvCoeffs = new double[,]{{ 0.8, 0.8, 0.8, 0.8, 0.8 }, //Class A
                                                   { 1.0, 1.0, 1.0, 1.0, 1.0 }, //Class B
                                                   { 1.7, 1.6, 1.5, 1.4, 1.3 }, //Class C
                                                   { 2.4, 2.0, 1.8, 1.6, 1.5 }, //Class D
                                                   { 3.5, 3.2, 2.8, 2.4, 2.4 }}; //Class E

        private readonly string mName;
        private readonly SpectraType mType;
        private readonly SiteClass mSite;
        private readonly double mCutoff;
        private readonly int mPoints;
        private readonly double mSs;
        private readonly double mS1;
        private readonly ImmutableList<double> mUserSValues;
        private readonly ImmutableList<double> mUserTValues;
        /// <summary>
        /// These six values are recalculated by UpdateValues for every site class except F, so any
        /// value set here is only kept for class F.
        /// </summary>
        private double mSds;
        private double mSd1;
        private double mT0;
        private double mTs;
        private double mFa;
        private double mFv;

        /// <summary>
        /// Constructor to set the name and spectrum type.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        public ResponseSpectrum(string name, SpectraType type)
        {
            mName = name;
            // Site, Ss and S1 keep their default values here, so a later UpdateValues works from
            // zero accelerations.
            mType = type;
        }

        public ResponseSpectrum(string name, SiteClass site, double cutoff, int curvePoints,
                                double ss, double s1,
                                double Sds, double Sd1, double T0, double Ts, double Fa, double Fv)
        {
            mName = name;
            // Every spectrum built from site parameters is tagged UBC, which is the type
            // GetCurvePoints uses to generate a curve.
            mType = SpectraType.UBC;
            mSite = site;
            mCutoff = cutoff;
            mPoints = curvePoints;
            mSs = ss;
            mS1 = s1;
            mSds = Sds;
            mSd1 = Sd1;
            mT0 = T0;
            mTs = Ts;
            mFa = Fa;
            mFv = Fv;

            // Unless the site is class F, this replaces the Sds, Sd1, T0, Ts, Fa and Fv arguments
            // with values derived from Ss, S1 and the site table.
            UpdateValues();
        }

        public ResponseSpectrum(string name, int nPoints, double[] sValues, double[] tValues)
        {
            mName = name;
            mType = SpectraType.USER_DATA;
            // A user spectrum needs at least two points, and both arrays must have exactly nPoints
            // entries.
            if (nPoints < 2 || sValues == null || tValues == null || sValues.Length != nPoints || tValues.Length != nPoints)
            {
                Debugging.AssertCondition(false, "Bad user defined spectrum.");
            }

            mPoints = nPoints;
            // Copying into immutable lists keeps later changes to the caller's arrays out of this
            // spectrum.
            mUserSValues = ImmutableList.ToImmutableList(sValues);
            mUserTValues = ImmutableList.ToImmutableList(tValues);
        }

        /// <summary>
        /// Returns null when valid, otherwise a message naming the first failing quantity.
        /// </summary>
        public string IsValid()
        {
            // Recalculating first means the checks apply to the derived values rather than
            // whatever was last stored.
            UpdateValues();
            if (mType == SpectraType.USER_DATA)
            {
                // User-defined spectra are accepted without checking the stored points.
                return null;   
            }

            if (mSds <= 0)
            {
                return "Short period acceleration in error";
            }
            if (mSd1 <= 0)
            {
                return "1 second acceperation in error";
            }
            // T0 must lie strictly between zero and Ts for the rising branch to come before the
            // plateau.
            if (mT0 <= 0 || mT0 >= mTs)
            {
                return "Short period in error";
            }
            if (mTs <= 0 || mTs <= mT0)
            {
                return "Long period in error";
            }
            if (mFa <= 0)
            {
                return "Fa in error";
            }
            if (mFv <= 0)
            {
                return "Fv in error";
            }
            return null;
        }


        /// <summary>
        /// Output the spectrum to a binary file.
        /// </summary>
        /// <param name="stream"></param>
        public void Write(System.IO.BinaryWriter stream)
        {
            // This leading marker is the version value the reader checks, and the same value is
            // written again at the end to frame the record.
            stream.Write(20141111);
            stream.Write(mName);
            // Enums are stored as 16-bit values, and the reader casts them back with ReadInt16.
            stream.Write((short)mType);
            stream.Write((short)mSite);
            // The site-derived fields are written for every type, so the record layout is the same
            // apart from the optional point list.
            stream.Write(mCutoff);
            stream.Write(mPoints);
            stream.Write(mSs);
            stream.Write(mS1);
            stream.Write(mSds);
            stream.Write(mSd1);
            stream.Write(mT0);
            stream.Write(mTs);
            stream.Write(mFa);
            stream.Write(mFv);

            if (mType == SpectraType.USER_DATA)
            {
                // Points are interleaved as one S value followed by its T value, matching the read
                // loop.
                for(int i = 0; i < mPoints; ++i)
                {
                    stream.Write(mUserSValues[i]);
                    stream.Write(mUserTValues[i]);
                }
            }
            stream.Write(20141111);
        }

        /// <summary>
        /// Input file constructor. Set the object of off the values from a file which was output using the Write function above.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="stream"></param>
        public ResponseSpectrum(System.IO.BinaryReader stream, IReadReference project)
        {
            // The stored marker must equal the value that Write emits, and every later read must
            // follow the same field order as Write.
            int version = ReadFile.CheckVersion(stream, "ResponseSpectrum", 20141111);

            mName = stream.ReadString();
            mType = (SpectraType)stream.ReadInt16();
            mSite = (SiteClass)stream.ReadInt16();
            mCutoff = stream.ReadDouble();
            mPoints = stream.ReadInt32();
            mSs = stream.ReadDouble();
            mS1 = stream.ReadDouble();
            mSds = stream.ReadDouble();
            mSd1 = stream.ReadDouble();
            mT0 = stream.ReadDouble();
            mTs = stream.ReadDouble();
            mFa = stream.ReadDouble();
            mFv = stream.ReadDouble();

            mUserSValues = null;
            mUserTValues = null;
            // The point list is only present in the stream for user data, so reading it for other
            // types would consume bytes that belong to the next record.
            if (mType == SpectraType.USER_DATA && mPoints > 0)
            {
                ImmutableList<double>.Builder sBuilder = ImmutableList.CreateBuilder<double>();
                ImmutableList<double>.Builder tBuilder = ImmutableList.CreateBuilder<double>();
                for (int i = 0; i < mPoints; ++i)
                {
                    sBuilder.Add(stream.ReadDouble());
                    tBuilder.Add(stream.ReadDouble());
                }
                mUserSValues = sBuilder.ToImmutable();
                mUserTValues = tBuilder.ToImmutable();
            }

            // Called only after every field has been read, so it lands where Write put its closing
            // marker.
            ReadFile.DoubleCheckVersion(stream, version);

            // Refreshes the derived coefficients from the stored Ss, S1 and site instead of
            // keeping the values that were read.
            UpdateValues();
        }

        /// <summary>
        /// Input file constructor. Set the object of off the values from an XML element holding the spectrum points.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="xData"></param>
        public ResponseSpectrum(XElement xData, IReadReference project)
        {
            mName = XML.ParseString(xData, "Name", false);
            // XML input always produces a user-defined spectrum, and site parameters stay at their
            // defaults.
            mType = SpectraType.USER_DATA;
            mPoints = XML.ParseInt(xData, "Points");
            IEnumerable<XElement> spectrumPoints = xData.Elements("SpectrumPoint");
            // The declared Points count is expected to equal the number of SpectrumPoint children.
            Debugging.AssertCondition(mPoints == spectrumPoints.Count(), "Spectrum point mismatch");
            // With zero or one point, both value lists stay null.
            if (spectrumPoints.Count() > 1)
            {
                ImmutableList<double>.Builder sBuilder = ImmutableList.CreateBuilder<double>();
                ImmutableList<double>.Builder tBuilder = ImmutableList.CreateBuilder<double>();
                for (int i = 0; i < spectrumPoints.Count(); ++i)
                {
                    XElement pt = spectrumPoints.ElementAt(i);
                    // Each point's Data attribute becomes the acceleration and its Time attribute
                    // becomes the period.
                    sBuilder.Add(XML.ParseDouble(pt, "Data"));
                    tBuilder.Add(XML.ParseDouble(pt, "Time"));
                }
                mUserSValues = sBuilder.ToImmutable();
                mUserTValues = tBuilder.ToImmutable();
            }
        }

        public string Name { get { return mName;  } }
        public double Sds { get { return mSds; } }
        public double Sd1 { get { return mSd1; } }
        public double T0 { get { return mT0; } }
        public double Ts { get { return mTs; } }
        public double Fa { get { return mFa; } }
        public double Fv { get { return mFv; } }
        public SpectraType Type { get { return mType; } }
        public SiteClass Site { get { return mSite; } }
        /// <summary>
        /// The site class is turned into display text by LoadUtilities.
        /// </summary>
        public string SiteName { get { return LoadUtilities.LongName(mSite); } }
        public double CutOffPeriod { get { return mCutoff; } }
        public int CurvePoints { get { return mPoints; } }
        public double Ss { get { return mSs; } }
        public double S1 { get { return mS1; } }

        /// <summary>
        /// Calculate the points on the spectrum curve
        /// </summary>
        /// <param name="SValues"></param>
        /// <param name="TValues"></param>
        public void GetCurvePoints(out double[] SValues, out double[] TValues)
        {
            // Both outputs stay null for a generated spectrum with fewer than one curve point and
            // for any type other than UBC or USER_DATA.
            SValues = null;
            TValues = null;
            if (mType == SpectraType.UBC)
            {
                UpdateValues();
                if (mPoints < 1)
                {
                    return;
                }

                // The three extra entries are the zero-period start and the two ends of the
                // plateau, and mPoints decay points follow them.
                SValues = new double[mPoints + 3];
                TValues = new double[mPoints + 3];
                // At zero period the curve starts at 40 percent of Sds and rises linearly to the
                // plateau at T0.
                SValues[0] = 0.4 * mSds;
                TValues[0] = 0.0;

                // This sums to Sds, the plateau height held from T0 to Ts.
                SValues[1] = 0.6 * mSds + 0.4 * mSds;
                TValues[1] = mT0;

                SValues[2] = 0.6 * mSds + 0.4 * mSds;
                TValues[2] = mTs;

                // The decay points are evenly spaced so that the last one lands on the cutoff
                // period. For example, a cutoff of 2.0, Ts of 0.5 and 3 points give a step of 0.5
                // and periods 1.0, 1.5 and 2.0.
                double dTinc = (mCutoff - mTs) / mPoints;
                for (int i = 0; i < mPoints; ++i)
                {
                    TValues[i + 3] = TValues[i + 2] + dTinc;
                    // Beyond Ts the acceleration falls as Sd1 divided by the period.
                    SValues[i + 3] = mSd1 / TValues[i + 3];
                }
            }
            else if (mType == SpectraType.USER_DATA)
            {
                // Copies are returned, so callers cannot change the stored lists.
                TValues = mUserTValues.ToArray();
                SValues = mUserSValues.ToArray();
            }
        }

        /// <summary>
        /// Update the calculated values.
        /// </summary>
        public void UpdateValues()
        {
            double x1, x2, y1, y2;
            x1 = x2 = y1 = y2 = 0;
            // For class F the coefficients and derived periods are left exactly as they were set.
            if (mSite == SiteClass.F)    //AISC LRFD Specification C8.3.1
            {
                //Do nothing until further notice.  
            }
            else
            {
                if (mSs <= 0.25)         //AISC LRFD Specification C8.3.1 (1)
                {
                    // The coefficient row is picked by the enum's integer value, so classes A to E
                    // must map to rows 0 to 4.
                    mFa = faCoeffs[(int)mSite, 0];
                }
                else if (mSs >= 1.25)    //AISC LRFD Specification C8.3.1 (3)
                {
                    mFa = faCoeffs[(int)mSite, 4];
                }
                else                     //AISC LRFD Specification C8.3.1 (2)
                {
                    // Between the limits, Fa is interpolated between the two table columns that
                    // bracket Ss. For example, class D with Ss 0.4 uses 1.6 and 1.4 over 0.25 to
                    // 0.5, giving 1.6 - 0.8 * 0.15 = 1.48.
                    if (mSs > 0.25 && mSs <= 0.5)
                    {
                        x1 = 0.25;
                        x2 = 0.5;
                        y1 = faCoeffs[(int)mSite, 0];
                        y2 = faCoeffs[(int)mSite, 1];
                    }
                    else if (mSs > 0.05 && mSs <= 0.75)
                    {
                        x1 = 0.5;
                        x2 = 0.75;
                        y1 = faCoeffs[(int)mSite, 1];
                        y2 = faCoeffs[(int)mSite, 2];
                    }
                    else if (mSs > 0.75 && mSs <= 1.0)
                    {
                        x1 = 0.75;
                        x2 = 1.0;
                        y1 = faCoeffs[(int)mSite, 2];
                        y2 = faCoeffs[(int)mSite, 3];
                    }
                    else if (mSs > 1.0 && mSs <= 1.25)
                    {
                        x1 = 1.00;
                        x2 = 1.25;
                        y1 = faCoeffs[(int)mSite, 3];
                        y2 = faCoeffs[(int)mSite, 4];
                    }
                    mFa = interpolate(x1, x2, y1, y2, mSs);
                }

                if (mS1 <= 0.1)          //AISC LRFD Specification C8.3.1 (1)
                {
                    mFv = fvCoeffs[(int)mSite, 0];
                }
                else if (mS1 >= 0.5)     //AISC LRFD Specification C8.3.1 (3)
                {
                    mFv = fvCoeffs[(int)mSite, 4];
                }
                else                     //AISC LRFD Specification C8.3.1 (2)
                {
                    // Fv is interpolated the same way over the S1 brackets. For example, class D
                    // with S1 0.15 uses 2.4 and 2.0 over 0.1 to 0.2, giving 2.2.
                    if (mS1 > 0.1 && mS1 <= 0.2)
                    {
                        x1 = 0.1;
                        x2 = 0.2;
                        y1 = fvCoeffs[(int)mSite, 0];
                        y2 = fvCoeffs[(int)mSite, 1];
                    }
                    else if (mS1 > 0.2 && mS1 <= 0.3)
                    {
                        x1 = 0.2;
                        x2 = 0.3;
                        y1 = fvCoeffs[(int)mSite, 1];
                        y2 = fvCoeffs[(int)mSite, 2];
                    }
                    else if (mS1 > 0.3 && mS1 <= 0.4)
                    {
                        x1 = 0.3;
                        x2 = 0.4;
                        y1 = fvCoeffs[(int)mSite, 2];
                        y2 = fvCoeffs[(int)mSite, 3];
                    }
                    else if (mS1 > 0.4 && mS1 <= 0.5)
                    {
                        x1 = 0.4;
                        x2 = 0.5;
                        y1 = fvCoeffs[(int)mSite, 3];
                        y2 = fvCoeffs[(int)mSite, 4];
                    }
                    mFv = interpolate(x1, x2, y1, y2, mS1);
                }

                // Continuing the class D example, SsM = 1.48 * 0.4 = 0.592 and S1M = 2.2 * 0.15 =
                // 0.33.
                double SsM = mFa * mSs;  //AISC LRFD Specification Equation C8-1
                double S1M = mFv * mS1;  //AISC LRFD Specification Equation C8-2

                // The design values are two thirds of the mapped ones, so the example gives about
                // 0.395 for Sds and 0.22 for Sd1.
                mSds = SsM * 2.0 / 3.0;  //AISC LRFD Specification Equation C8-3
                mSd1 = S1M * 2.0 / 3.0;  //AISC LRFD Specification Equation C8-4

                // Guarding against zero Sds avoids a division by zero, and the resulting zero
                // periods are then rejected by IsValid. For nonzero Sds the example gives about
                // 0.557 for Ts and 0.111 for T0.
                if (mSds > 0)
                {
                    mT0 = 0.2 * mSd1 / mSds; //AISC LRFD Specification Equation C8-5
                    mTs = mSd1 / mSds;       //AISC LRFD Specification Equation C8-6
                }
                else
                {
                    mT0 = 0.0;
                    mTs = 0.0;
                }
            }
        }

        /// <summary>
        /// Linear interpolate.
        /// </summary>
        /// <param name="x1"></param>
        /// <param name="x2"></param>
        /// <param name="y1"></param>
        /// <param name="y2"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        private double interpolate(double x1, double x2, double y1, double y2, double x)
        {
            //         (y2-y1)                   (y2-y1) * (x-x1)
            //   y = --------- * (x-x1) + y1 =  --------------- + y1 
            //         (x2-x1)                      (x2-x1)

            double yDif = y2 - y1;
            double xDif = x2 - x1;
            // If the x range is zero or reversed, the midpoint of the two y values is returned
            // instead of dividing by zero or a negative span.
            if (xDif <= 0)
            {
                return (y1 + y2) / 2.0;
            }

            // This slope times the distance from x1 extrapolates linearly if x falls outside x1 to
            // x2.
            double d = yDif / xDif;
            return y1 + d * (x - x1);
        }
    }
}
