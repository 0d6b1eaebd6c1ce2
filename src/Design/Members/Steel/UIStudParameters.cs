/*
 * Wraps an immutable StudParameters in a mutable object whose attributed properties give an editor
 * its labels, categories, descriptions and unit or range hints. The constructor copies every
 * field. Result then rebuilds an immutable StudParameters from the edited values. Spacings are
 * edited indirectly: Divisions resizes a working list, SpacingDisplay shows it as named entries,
 * and SetDynamicValue writes edited entries back by parsing their names.
 */
namespace IXRARIX.Design.Members.Steel
{
    using Core.Units;
    using Core.Utility;
    using Core.Utility.Reflection;
    using Data;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;

    public class UIStudParameters : UIObject
    {
        /// <summary>
        /// Working copy of the spacings, one value per equal division of the member. It starts as a
        /// copy, so edits never touch the initial object's list.
        /// </summary>
        List<double> mSpacingList;

        public UIStudParameters(StudParameters initial)
        {
            Type = initial.Type;
            Fu = initial.Fu;
            Length = initial.Length;
            EMidHt = initial.EMidHt;
            Nr = initial.Nr;

            mSpacingList = initial.Spacings.ToList();
        }

        /// <summary>
        /// Each With call builds a new object and replaces one field, so the six steps together
        /// replace every Default value. WithSpacings passes the list to the constructor, which
        /// copies it into an immutable list, so later edits here do not change the returned object.
        /// Nothing is validated here; IsValid on the result reports problems.
        /// </summary>
        public StudParameters Result()
        {
            return StudParameters.Default
                                 .WithType(Type)
                                 .WithFu(Fu)
                                 .WithLength(Length)
                                 .WithEMidHt(EMidHt)
                                 .WithNr(Nr)
                                 .WithSpacings(mSpacingList);
        }

        [Description("Selects the type of shear studs used.\r\nChannel studs are not allowed when metal deck is used.")]
        [DisplayName("Type")]
        [Category("Anchors")]
        public Stud Type { get; set; }

        [Category("Anchors")]
        [Description("The minimum specified tensile strength of a shear stud connector.\r\nThis value is used to calculate an upper limit for stud capacity.\r\nFor headed studs, Fu = 60 ksi, commonly.")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName("Fu")]
        public double Fu { get; set; }

        [Description("The height of a headed stud or the width of a channel stud.")]
        [Category("Anchors")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName("Length")]
        public double Length { get; set; }

        [Description("Distance from the edge of steel headed stud anchor shank to the steel deck\r\nweb, measured at mid-height of the deck rib, and in the load bearing\r\ndirection of the steel headed stud anchor (in other words, in the direction\r\nof maximum moment for a simply supported beam).\r\nApplicable only when steel decking is oriented perpendicular to the member.")]
        [DisplayName("Ecc - mid Ht")]
        [Category("Anchors")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double EMidHt { get; set; }

        [DisplayName("Rows, Nr")]
        [Category("Anchors")]
        [IntValueRange(3, 1)]
        [Description("Specifies the number of transverse rows of studs.  \r\nA value greater than one may reduce the stud capacity when using steel decking.")]
        public int Nr { get; set; }

        [Description("The number of equal member divisions used to define stud spacing values.")]
        [DisplayName("Member divisions")]
        [Category("Spacing Regions")]
        [IntValueRange(10, 1)]
        public int Divisions
        {
            get { return mSpacingList.Count; }
            // Shrinking keeps the first entries and growing repeats the last spacing; for example,
            // [6, 8] set to 4 gives [6, 8, 8, 8]. Growing needs a non-empty list because Last
            // throws on an empty one.
            set
            {
                if (Divisions != value)
                {
                    if (value < Divisions)
                    {
                        mSpacingList = mSpacingList.Take(value).ToList();
                    }
                    else
                    {
                        var s = mSpacingList.Last();
                        mSpacingList.AddRange(Enumerable.Repeat(s, value - Divisions));
                    }

                    // Runs only after a real change, since the set of SpacingDisplay entries now
                    // differs.
                    InvalidateCategories();
                }
            }
        }

        [Description("The stud spacing to the nth member division.")]
        [Category("Spacing Regions")]
        [DisplayName("Division spacing")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        public Dictionary<string, double> SpacingDisplay => mSpacingList
            .Select((x, i) => (Name: $"Spacing {i + 1}", Value: x))
            .ToDictionary(p => p.Name, p => p.Value);

        #region Backend
        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            if (propertyName == nameof(Type))
            {
                return mStudTypeMap.Value;
            }

            return base.EnumConverter(propertyName);
        }

        public override void SetDynamicValue(string propertyName, string key, object value)
        {
            // Split(null) splits on whitespace, so the key Spacing 3 gives index 3 and updates
            // mSpacingList[2]. The cast requires a boxed double, and base still runs for every
            // property.
            if (propertyName == nameof(SpacingDisplay) && int.TryParse(key.Split(null)[1], out var index))
            {
                mSpacingList[index - 1] = (double)value;
            }

            base.SetDynamicValue(propertyName, key, value);
        }

        private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mStudTypeMap = MakeLazyMap(SteelParameterEnums.StudTypes, s => s.Name());
        #endregion
    }
}
