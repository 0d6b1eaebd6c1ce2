/*
 * Describes sawn lumber as a rectangle of actual width and depth, handed to DB_Rectangle for the
 * section properties, plus the nominal sizes named in the shape. The nominal sizes are stored but
 * take no part in those properties. Validation requires each nominal size to be at least its
 * actual size, and shape comparison includes both nominal sizes.
 */
using System;
using System.ComponentModel;
using IXRARIX.Core;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data.Shapes.Database.Builders;

namespace IXRARIX.Data.Shapes.Database
{
    [DisplayName("Sawn Lumber")]
    public class DB_SawnLumber : DB_Rectangle
    {
        public static DB_SawnLumber Default
        {
            get { return mDefault.Value; }
        }

        public DB_SawnLumber(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double width, double depth, double nominalWidth, double nominalDepth, double j, double? cw, double sa1, double sa2)
            : base(name, isCustom, database, dbCategory, defaultMaterial, width, depth, j, cw, sa1, sa2)
        {
            // Both nominal fields are set before IsValid runs, because the nominal-versus-actual
            // checks read them.
            mNominalWidth = nominalWidth;
            mNominalDepth = nominalDepth;

            string error = IsValid();
            if (error != null)
                throw new IXRARIXException(error);
        }

        public override DB_BaseBuilder ToBuilder()
        {
            return new DB_SawnLumberBuilder(this);
        }

        [Units(ETUnit.LENGTH_SMALL_UNIT)]
        [Category("Dimensions")]
        [DisplayName("Nominal Width")]
        [Description("Width designated in shape name, length units.")]
        public double NominalWidth
        {
            get { return mNominalWidth; }
        }

        [Description("Depth designated in shape name, length units.")]
        [DisplayName("Nominal Depth")]
        [Category("Dimensions")]
        [Units(ETUnit.LENGTH_SMALL_UNIT)]
        public double NominalDepth
        {
            get { return mNominalDepth; }
        }

        public override string IsValid()
        {
            string error = base.IsValid();
            if(error == null)
            {
                // Equal sizes pass, and the comparison uses no tolerance: nominal 2 with actual
                // 1.5 passes, while nominal 1.5 with actual 1.5000001 fails.
                if(NominalWidth < Width)
                    return "Nominal width cannot be less than width";

                if(NominalDepth < Depth)
                    return "Nominal depth cannot be less than depth";
            }
            return error;
        }

        public override bool IsSameShape(DB_Base shape)
        {
            if(!base.IsSameShape(shape))
                return false;

            var other = shape as DB_SawnLumber;
            if(other == null)
                return false;

            // Two sections with the same actual sizes but different nominal sizes count as
            // different shapes.
            if(!DoubleUtility.Equals(NominalWidth, other.NominalWidth))
                return false;
            
            if(!DoubleUtility.Equals(NominalDepth, other.NominalDepth))
                return false;

            return true;
        }

        private static readonly Lazy<DB_SawnLumber> mDefault;
        private readonly double mNominalWidth;
        private readonly double mNominalDepth;

        static DB_SawnLumber()
        {
            // Built once, on the first read of Default, from the values of a DB_SawnLumberBuilder.
            mDefault = new Lazy<DB_SawnLumber>(() => new DB_SawnLumberBuilder().ToSawnLumber().Item);
        }
    }
}
