/*
 * Treats a rod as a DB_Circle of a given diameter with an extra Type string, which must be nominal
 * or upset in any letter case. The constructor stores the type before running the full IsValid,
 * and IsSameShape adds a type comparison to the circle's own.
 */
using System;
using System.ComponentModel;
using IXRARIX.Data.Shapes.Database.Builders;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core;
using IXRARIX.Data.Shapes.Database;

namespace IXRARIX.Data.Shapes.Database
{
    [DisplayName("Rod")]
    public class DB_Rod : DB_Circle
    {
        public static DB_Rod Default
        {
            get { return mDefault.Value; }
        }

        public DB_Rod(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double sa1, double sa2, double diameter, string type)
            : base(name, isCustom, database, dbCategory, defaultMaterial, sa1, sa2, diameter)
        {
            mType = type;

            string error = IsValid();
            if(error != null)
                throw new IXRARIXException(error);
        }

        public override DB_BaseBuilder ToBuilder()
        {
            return new DB_RodBuilder(this);
        }

        [DisplayName("Type")]
        [Category("Dimensions")]
        [Description("Type of rod: nominal or upset (enlarged at end)")]
        public string Type
        {
            get { return mType; }
        }

        public override string IsValid()
        {
            string error = base.IsValid();
            if(error == null)
            {
                // A null type gets its own message before the name check.
                if(Type == null)
                    return "Type must be specified";

                // The comparison ignores case, so "Upset" and "NOMINAL" both pass.
                if(!string.Equals(Type, "nominal", StringComparison.InvariantCultureIgnoreCase) &&
                    !string.Equals(Type, "upset", StringComparison.InvariantCultureIgnoreCase))
                    return "Type must be nominal or upset";
            }
            return error;
        }

        public override bool IsSameShape(DB_Base shape)
        {
            if(!base.IsSameShape(shape))
                return false;

            var other = shape as DB_Rod;
            if(other == null)
                return false;

            // This comparison is ordinal and case-sensitive, so rods typed "nominal" and "Nominal"
            // both validate but do not count as the same shape.
            if(!string.Equals(Type, other.Type))
                return false;

            return true;
        }

        private static readonly Lazy<DB_Rod> mDefault;
        private readonly string mType;

        static DB_Rod()
        {
            // Built once, on the first read of Default, from the values of a DB_RodBuilder.
            mDefault = new Lazy<DB_Rod>(() => new DB_RodBuilder().ToRod().Item);
        }
    }
}
