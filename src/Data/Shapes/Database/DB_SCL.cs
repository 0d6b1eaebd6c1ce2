/*
 * Adds a volume factor Cv to a rectangular section. Width, depth, J, Cw and the shear areas go
 * unchanged to DB_Rectangle, which computes the section properties. Cv must be positive and takes
 * part in shape comparison.
 */
using System;
using System.ComponentModel;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Data.Shapes.Database.Builders;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Shapes.Database
{
    [DisplayName("Composite Lumber")]
    public class DB_SCL : DB_Rectangle
    {
        public static DB_SCL Default
        {
            get { return mDefault.Value; }
        }

        public DB_SCL(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double width, double depth, double cv, double j, double? cw, double sa1, double sa2)
            : base(name, isCustom, database, dbCategory, defaultMaterial, width, depth, j, cw, sa1, sa2)
        {
            // Set before IsValid runs, since the Cv check would otherwise see 0 and fail.
            mCv = cv;

            string error = IsValid();
            if (error != null)
                throw new IXRARIXException(error);
        }

        public override DB_BaseBuilder ToBuilder()
        {
            return new DB_SCLBuilder(this);
        }

        [Units(ETUnit.UNITLESS_UNIT)]
        [DisplayName("Cv")]
        [Description("Volume factor for reference bending design values, unitless.")]
        [Category("Cross-Section Properties")]
        public double Cv
        {
            get { return mCv; }
        }

        public override string IsValid()
        {
            string error = base.IsValid();
            if(error == null)
            {
               // Runs only when the rectangle checks pass, so a bad dimension is reported before a
               // bad Cv.
               if(Cv <= 0)
                   return "Cv must be positive"; 
            }
            return error;
        }

        public override bool IsSameShape(DB_Base shape)
        {
            if(!base.IsSameShape(shape))
                return false;

            var other = shape as DB_SCL;
            if(other == null)
                return false;

            // Cv is compared within DoubleUtility's tolerance, after the rectangle comparison.
            if(!DoubleUtility.Equals(Cv, other.Cv))
                return false;

            return true;
        }

        private static readonly Lazy<DB_SCL> mDefault;
        private readonly double mCv;

        static DB_SCL()
        {
            // Built once, on the first read of Default, from the values of a DB_SCLBuilder.
            mDefault = new Lazy<DB_SCL>(() => new DB_SCLBuilder().ToSCL().Item);
        }
    }
}
