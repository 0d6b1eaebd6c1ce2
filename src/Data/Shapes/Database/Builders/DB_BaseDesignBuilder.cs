/*
 * Abstract base for design-shape builders that adds a "Calculate..." property-grid entry, hides a
 * block of section properties that all report zero, and leaves CalculateProperties to each
 * subclass. TryCalc turns a thrown exception into its message text, so null means the work
 * succeeded. ReadLegacyBase reads the older version-tagged binary layout: it reads the base fields
 * first, then the design values in a fixed order, and ends with a closing version check.
 */
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility.Reflection;
using System;
using System.ComponentModel;
using System.IO;

namespace IXRARIX.Data.Shapes.Database.Builders
{
    public abstract class DB_BaseDesignBuilder : DB_BaseBuilder
    {
        #region Constructors
        protected DB_BaseDesignBuilder(
           string name,
           bool   isCustom,
           string database,
           string dbCategory,
           string defaultMaterial)
           : base(name, isCustom, database, dbCategory, defaultMaterial)
        {

        }
        #endregion
        #region Properties
        #region Hidden

        /// <summary>
        /// Returns a fixed label. The property exists only so the grid shows a clickable entry
        /// under Dimensions; subclasses can hide it through Visible.
        /// </summary>
        [Category("Dimensions")]
        [DisplayName("Calculate Properties")]
        [Description("Click to calculate all possible section properties from the current dimensions.")]
        [DialogControl]
        public  string CalculateFromDimensions => "Calculate...";


        /// <summary>
        /// Every hidden property below returns zero, or a new default point for
        /// PrincipalShearCenter, and Browsable(false) keeps them out of the property grid.
        /// </summary>
        [Browsable(false)]
        public double I1   => 0;
        [Browsable(false)]
        public double Ip => 0;
        [Browsable(false)]
        public double R1 => 0;
        [Browsable(false)]
        public double R2 => 0;
        [Browsable(false)]
        public double Rx => 0;
        [Browsable(false)]
        public double Ry => 0;

        [Browsable(false)]
        public double? H => 0;

        [Browsable(false)]
        public double S1Plus => 0;
        [Browsable(false)]
        public double S1Minus => 0;
        [Browsable(false)]
        public double S2Plus => 0;
        [Browsable(false)]
        public double S2Minus => 0;

        [Browsable(false)]
        public double Ixy => 0;

        [Browsable(false)]
        public double SxPlus => 0;
        [Browsable(false)]
        public double SxMinus => 0;
        [Browsable(false)]
        public double SyPlus => 0;
        [Browsable(false)]
        public double SyMinus => 0;

        [Browsable(false)]
        public IPoint3D PrincipalShearCenter => new Point3D();
        #endregion
        #endregion
        #region Methods

        #region Virtual
        public abstract string CalculateProperties();
        #endregion
        #endregion
        #region Overrides
        #region Private
        /// <summary>
        /// Runs the action and returns null if it completes; any exception is caught and its
        /// Message returned instead, so an action throwing with message "bad size" yields "bad
        /// size".
        /// </summary>
        protected static string TryCalc(Action a)
        {
            try
            {
                a.Invoke();
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return null;
        }
        #endregion
        #region Reading

        protected override BaseProps ReadLegacyBase(BinaryReader stream)
        {
            // The returned version is kept so DoubleCheckVersion at the end can match the trailing
            // tag against the leading one.
            int sv = ReadFile.CheckVersion(stream, nameof(DB_BaseDesign), 20210318);

            // Base fields come first in the legacy layout, so they must be read before the design
            // values.
            var n = base.ReadLegacyBase(stream);
            n.Ix                = stream.ReadDouble();
            n.Iy                = stream.ReadDouble();

            // These values have no target in BaseProps but are still read so that every later
            // field lines up. Dropping any of these reads shifts each following value by eight
            // bytes.
            stream.ReadDouble();
            stream.ReadDouble();
            stream.ReadDouble();
            stream.ReadDouble();

            n.ShearCenterX      = stream.ReadDouble();
            stream.ReadDouble();
            stream.ReadDouble(); 
            stream.ReadDouble();

            n.Width             = stream.ReadDouble();
            n.Depth             = stream.ReadDouble();

            n.CentroidX = stream.ReadDouble();
            n.CentroidY = stream.ReadDouble();

            n.Ro = stream.ReadDouble();
            stream.ReadDouble();
            stream.ReadDouble();
            stream.ReadDouble();
            stream.ReadDouble();

            n.Zx                = stream.ReadDouble();
            n.Zy                = stream.ReadDouble();

            // A negative stored warping constant means "absent": -1 leaves Cw null, while 0 or
            // 12.5 is kept.
            double cw   = stream.ReadDouble();
            n.Cw = null;
            if (cw >= 0)
                n.Cw = cw;

            // Consumes the last design value so the stream sits on the closing version tag.
            stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, sv);

            return n;
        }
        #endregion
        #endregion
    }
}
