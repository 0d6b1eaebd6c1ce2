/*
 * Holds the results of a seismic calculation so they can be shown and reported.
 * ResponseCoefficient stores the inputs, limits and chosen value of Cs. Spectrum stores the corner
 * periods of the design curve and samples it into period and acceleration arrays.
 * SeismicCalculation gathers the result objects built elsewhere, or holds only an error message.
 * Its report comes from calling BuildReport on each part and merging the output into one
 * three-column table.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility.Reporting;
using IXRARIX.Core.Utility.Reflection;
using Reflection = IXRARIX.Core.Utility.Reflection;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Data;
using System.Linq;
using IXRARIX.Data.Load.Building_Codes.ASCE7;

namespace IXRARIX.Data.Load.ASCE7
{
    #region Seismic Response Coefficient

    /// <summary>
    /// Stores one Cs result: the spectral values and factors that went into it, the calculated
    /// value with its upper and lower limits as CodeValue objects, and the design value.
    /// </summary>
    [DisplayName("Seismic Response Coefficient")]
    public class ResponseCoefficient : UIObject
    {
        readonly double sds;
        readonly double sd1;
        readonly bool reducedSDS;
        readonly double t;
        readonly double tl;
        readonly double ie;
        readonly double r;
        readonly double cs;

        readonly CodeValue csCalc;
        readonly CodeValue csMax;
        readonly CodeValue csMin;

        /// <summary>
        /// Every value is stored exactly as passed, with no checks. The design value cs arrives
        /// separately and is not derived here from csCalc, csMax or csMin.
        /// </summary>
        public ResponseCoefficient(double sds, double sd1, bool useReducedSDS, double t, double tl, double ie, double r, CodeValue csCalc, CodeValue csMax, CodeValue csMin, double cs)
        {
            this.sds = sds;
            this.sd1 = sd1;
            this.reducedSDS = useReducedSDS;
            this.t = t;
            this.tl = tl;
            this.ie = ie;
            this.r = r;

            this.csCalc = csCalc;
            this.csMax = csMax;
            this.csMin = csMin;
            this.cs = cs;
        }

        [Category("Spectral Response Accelerations"), Description("The design spectral response acceleration at short periods, 5% damped."), DisplayName("SDs, g"), Reflection.Units(ETUnit.UNITLESS_UNIT)]
        public double SDS { get { return sds; } }

        [DisplayName("SD1, g"), Category("Spectral Response Accelerations"), Description("The design spectral response acceleration at a 1-second period, 5% damped."), Reflection.Units(ETUnit.UNITLESS_UNIT)]
        public double SD1 { get { return sd1; } }

        [DisplayName("Reduced SDs per 12.8.1.3"), Category("Spectral Response Accelerations"), Description("Per Section 12.8.1.3, was a reduced value of SDs used for determining Cs"), Reflection.BooleanText("Yes", "No")]
        public bool UseReducedSDS { get { return reducedSDS; } }

        [DisplayName("Fundamental Period, T"), Category("Period"), Description("The fundamental period of the structure."), Reflection.Units(ETUnit.TIME_UNIT)]
        public double T { get { return t; } }

        [DisplayName("Long-Period Transition, TL"), Category("Period"), Description("The mapped long-period transition period."), Reflection.Units(ETUnit.TIME_UNIT)]
        public double TL { get { return tl; } }

        [DisplayName("Importance Factor, Ie"), Category("Seismic Response Coefficient"), Description("The seismic importance factor of the structure."), Reflection.Units(ETUnit.UNITLESS_UNIT)]
        public double Ie { get { return ie; } }

        [DisplayName("Response Modification Factor, R"), Category("Seismic Response Coefficient"), Description("The response modification coefficient for the seismic force resisting system."), Reflection.Units(ETUnit.UNITLESS_UNIT)]
        public double R { get { return r; } }

        /// <summary>
        /// This property and the two Display properties after it read from the CodeValue objects.
        /// They throw NullReferenceException if the matching CodeValue was passed as null.
        /// </summary>
        [DisplayName("Cs, Calculated"), Category("Seismic Response Coefficient"), Description("The calculated seismic response coefficient.")]
        public String CsCalcDisplay { get { return CsCalc.Display; } }

        [DisplayName("Cs, Max"), Category("Seismic Response Coefficient"), Description("The upper limit of the seismic response coefficient.")]
        public String CsMaxDisplay { get { return CsMax.Display; } }

        [DisplayName("Cs, Min"), Category("Seismic Response Coefficient"), Description("The lower limit of the seismic response coefficient.")]
        public String CsMinDisplay { get { return CsMin.Display; } }

        [Category("Seismic Response Coefficient"), Description("The design seismic response coefficient."), DisplayName("Cs, Design"), Reflection.Units(ETUnit.UNITLESS_UNIT)]
        public double CsDesign { get { return cs; } }

        /// <summary>
        /// Browsable(false) keeps the raw CodeValue objects out of a property grid, where the
        /// Display strings above stand in for them.
        /// </summary>
        [Browsable(false)]
        public CodeValue CsCalc { get { return csCalc; } }

        [Browsable(false)]
        public CodeValue CsMax { get { return csMax; } }

        [Browsable(false)]
        public CodeValue CsMin { get { return csMin; } }
    }

    #endregion // Seismic Response Coefficient

    #region Response Spectrum

    [DisplayName("Response Spectrum")]
    public class Spectrum : UIObject
    {
        readonly double sds;
        readonly double sd1;
        readonly double t0;
        readonly double ts;
        readonly double tl;

        #region Constructor(s)

        /// <summary>
        /// The asserts require 0 &lt; T0 &lt; Ts &lt; TL. GetPoints relies on this: T0 &gt; 0 keeps
        /// t / T0 defined, and TL &gt; Ts makes the sampling step positive.
        /// </summary>
        public Spectrum(double sds, double sd1, double t0, double ts, double tl)
        {
            Debugging.AssertCondition(t0 > 0, "t0 must be positive.");
            Debugging.AssertCondition(ts > t0, "ts must be greater than t0.");
            Debugging.AssertCondition(tl > ts, "tl must be greater than ts.");
            this.sds = sds;
            this.sd1 = sd1;
            this.t0 = t0;
            this.ts = ts;
            this.tl = tl;
        }

        #endregion // Constructor(s)

        [DisplayName("SDs, g"), Description("The design spectral response acceleration at short periods, 5% damped."), Reflection.Units(ETUnit.UNITLESS_UNIT)]
        public double SDS { get { return sds; } }

        [DisplayName("SD1, g"), Description("The design spectral response acceleration at a 1-second period, 5% damped."), Reflection.Units(ETUnit.UNITLESS_UNIT)]
        public double SD1 { get { return sd1; } }

        [DisplayName("Period, T0"), Description("0.2 * SDs / SD1"), Reflection.Units(ETUnit.TIME_UNIT)]
        public double T0 { get { return t0; } }

        [DisplayName("Period, Ts"), Description("SDs / SD1"), Reflection.Units(ETUnit.TIME_UNIT)]
        public double Ts { get { return ts; } }

        [DisplayName("Period, TL"), Description("The mapped long-period transition period."), Reflection.Units(ETUnit.TIME_UNIT)]
        public double TL { get { return tl; } }

        /// <summary>
        /// Every property goes under one category heading, whatever its name.
        /// </summary>
        public override string Category(string propertyName)
        {
            return "Response Spectrum";
        }

        /// <summary>
        /// Samples the design spectrum into two arrays of equal length, where acceleration[i]
        /// belongs to period[i].
        /// </summary>
        public void GetPoints(out double[] period, out double[] acceleration)
        {
            // The first points are 0, T0 and Ts, the corners of the rising and flat parts. The
            // falling part from Ts to TL is then sampled in steps of (TL − Ts) / 100, one
            // hundredth of that span.
            period = MoreLinq.Enumerate(0, T0, Ts).Concat(MoreLinq.InclusiveRange_Step(Ts, TL, (TL - Ts) / 100.0)).ToArray();
            // Acceleration comes from each sampled period using three branches. Example with SDS =
            // 1.0, SD1 = 0.5, T0 = 0.1: t = 0 gives 1.0 × 0.4 = 0.4; t = 0.1 gives 1.0; t = 1.0
            // gives 0.5 / 1.0 = 0.5.
            acceleration = period.Select(t =>
            {
                // At t = T0 the ramp would reach SDS × (0.4 + 0.6) = SDS, so the flat branch takes
                // over with no jump. Periods above TL are never sampled, so there is no separate
                // branch for them.
                if (t < T0)
                    return SDS * (0.4 + 0.6 * t / T0);
                else if (t <= Ts)
                    return SDS;
                else
                    return SD1 / t;
            }).ToArray();
        }
    }

    #endregion // Response Spectrum

    #region Seismic Calculations

    /// <summary>
    /// Either holds all six result parts with Error set to null, or holds only an error message
    /// with every part null.
    /// </summary>
    [DisplayName("ASCE 7: Seismic Calculations")]
    public class SeismicCalculation : UIObject
    {
        private readonly string error;
        readonly DesignCategory sdc;
        readonly ResponseCoefficient responseCoefficient;
        readonly BaseShear baseShear;
        readonly DistributionOfForces fx;
        readonly Period t;
        readonly Spectrum spectrum;

        public SeismicCalculation(DesignCategory sdc, ResponseCoefficient responseCoefficient, BaseShear baseShear,
                                  DistributionOfForces fx, Period t, Spectrum spectrum)
        {
            this.sdc = sdc;
            this.responseCoefficient = responseCoefficient;
            this.baseShear = baseShear;
            this.fx = fx;
            this.t = t;
            this.spectrum = spectrum;
            this.error = null;
        }

        /// <summary>
        /// Chains to the main constructor with all nulls and then sets the message. As a result,
        /// HasError is true exactly when the parts are missing.
        /// </summary>
        public SeismicCalculation(String error)
            : this(null, null, null, null, null, null)
        {
            Debugging.AssertString(error, "should not use error constructor without an error");
            this.error = error;
        }

        [Browsable(false)]
        public String Error { get { return error; } }

        /// <summary>
        /// Callers should check this before reading SDC, Cs, V, Fx, T or Spectrum. On an error
        /// instance all of them are null.
        /// </summary>
        [Browsable(false)]
        public bool HasError { get { return Error != null; } }

        public DesignCategory SDC { get { return sdc; } }
        public ResponseCoefficient Cs { get { return responseCoefficient; } }
        public BaseShear V { get { return baseShear; } }
        public DistributionOfForces Fx { get { return fx; } }
        public Period T { get { return t; } }
        public Spectrum Spectrum { get { return spectrum; } }

        /// <summary>
        /// Each result builds its own report category, and the categories are merged under one
        /// title. This must only be called when HasError is false, because a null part would throw
        /// inside BuildReport.
        /// </summary>
        public DataTable GetReportTable()
        {
            return Utilities.ThreeColumnDataTable("Seismic Results", Results().Values.Select(i => i.BuildReport()));
        }

        /// <summary>
        /// Keyed by result type, so each kind of result appears once in the report.
        /// </summary>
        IReadOnlyDictionary<Type, UIObject> Results()
        {
            return new Dictionary<Type, UIObject>
            {
                { typeof(DesignCategory), SDC },
                { typeof (ResponseCoefficient), Cs },
                { typeof (BaseShear), V },
                { typeof (DistributionOfForces), Fx },
                { typeof (Period), T },
                { typeof (Spectrum), Spectrum },
            };
        }
    }

    #endregion // Seismic Calculations
 }
