/*
 * Exposes one FactoredCombination to a property inspector and writes edits straight into it. The
 * name, design category and include-flag setters raise PropertyChanged so bound views refresh, and
 * the overstrength flag is shown only for combinations that contain seismic loads. Two static maps
 * supply text for CombinationType: one maps a display name to a value for the inspector's choice
 * list, and the other is built lazily the other way round and is used by DesignCategoryName.
 */
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.Core.Utility.Reflection;
using System.ComponentModel;
using System;
using System.Collections.Generic;

namespace IXRARIX.ConcreteBending.Management.ViewModels.Loads
{
    public class UIFactoredCombination : UIObject
    {
        /// <summary>
        /// The combination every property reads and writes.
        /// </summary>
        private FactoredCombination mWrappedCombination;
        /// <summary>
        /// Null until CombinationTypeOptions is first read.
        /// </summary>
        private static Dictionary<CombinationType, string> mCombinationTypeDropDownOptions = null;
        /// <summary>
        /// Display name to value for the five types offered; EnumConverter returns it for
        /// DesignCategoryType. The names come from LoadUtilities.CombinationTypeName, so they are
        /// the same text CombinationTypeOptions holds.
        /// </summary>
        private static Dictionary<string, Enum> mComboTypeMap = new Dictionary<string, Enum>() 
        {
            { LoadUtilities.CombinationTypeName(CombinationType.Strength), CombinationType.Strength },
            { LoadUtilities.CombinationTypeName(CombinationType.Allowable), CombinationType.Allowable },
            { LoadUtilities.CombinationTypeName(CombinationType.NoDesign), CombinationType.NoDesign },
            { LoadUtilities.CombinationTypeName(CombinationType.Deflections), CombinationType.Deflections },
            { LoadUtilities.CombinationTypeName(CombinationType.AllowableAndDeflections), CombinationType.AllowableAndDeflections },
        };

        public UIFactoredCombination(FactoredCombination fc)
        {
            mWrappedCombination = fc;
        }

        public override bool Visible(string propertyName, string categoryName)
        {
            // IsSeismicOS appears only when the combination contains a seismic load; every other
            // row is left to the base class.
            if (propertyName == "IsSeismicOS")
            {
                return mWrappedCombination.ContainsSeismic;
            }
            else
            {
                return base.Visible(propertyName, categoryName);
            }
        }

        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            if (propertyName == "DesignCategoryType")
            {
                return mComboTypeMap;
            }
            else
            {
                return base.EnumConverter(propertyName);
            }
        }

        [Category("Factored Case")]
        [DisplayName("Name")]
        public string EquationName
        {
            get
            {
                return mWrappedCombination.Name;
            }

            set
            {
                // Strips leading spaces only, so trailing spaces are kept; a null value throws
                // here.
                string newName = value.TrimStart(' ');
                // An empty or all-space name is ignored, but the change notice still fires, so the
                // view shows the kept name again.
                if (newName.Length > 0)
                {
                    mWrappedCombination.Name = newName;
                }
                OnPropertyChanged("EquationName");
            }
        }

        [Category("Factored Case")]
        [DisplayName("Code")]
        public string CodeName
        {
            get
            {
                return mWrappedCombination.CodeName;
            }
        }

        [Category("Factored Case")]
        [DisplayName("Effective Equation")]
        public string EffectiveEquation
        {
            get
            {
                return mWrappedCombination.EffectiveEquation;
            }
        }

        [Category("Factored Case")]
        [DisplayName("Design Category")]
        public CombinationType DesignCategoryType
        {
            get
            {
                return mWrappedCombination.CombinationType;
            }

            set
            {
                // There is no equality check, so every set raises PropertyChanged.
                mWrappedCombination.CombinationType = value;
                OnPropertyChanged("DesignCategoryType");
            }
        }

        [Category("Factored Case")]
        [DisplayName("Is Overstrength?")]
        public bool IsSeismicOS
        {
            get
            {
                return mWrappedCombination.IsSeismicOS;
            }

            set
            {
                // Writes through without raising PropertyChanged.
                mWrappedCombination.IsSeismicOS = value;
            }
        }

        [Browsable(false)]
        public string DesignCategoryName
        {
            get
            {
                // Throws KeyNotFoundException if the combination's type is not one of the five
                // entries in CombinationTypeOptions.
                return CombinationTypeOptions[mWrappedCombination.CombinationType];
            }
        }

        [Browsable(false)]
        public string IncludeInAnalysis
        {
            // Text form of the flag for display, matching the Yes and No labels that BooleanText
            // gives Include.
            get
            {
                if(!mWrappedCombination.IncludeInAnalysis)
                    return "No";
                else
                    return "Yes";
            }
        }

        [Category("Factored Case")]
        [DisplayName("Include In Analysis")]
        [Core.Utility.Reflection.BooleanText("Yes","No")]
        public bool Include
        {
            get
            {
                return mWrappedCombination.IncludeInAnalysis;
            }

            set
            {
                // Writes and notifies only when the value actually changes.
                if (mWrappedCombination.IncludeInAnalysis != value)
                {
                    mWrappedCombination.IncludeInAnalysis = value;
                    OnPropertyChanged("Include");
                }
            }
        }

        [Browsable(false)]
        public bool IsAutoGenerated
        {
            get
            {
                return mWrappedCombination.IsAutoGenerated;
            }
        }

        [Browsable(false)]
        public FactoredCombination WrappedCombination
        {
            get
            {
                return mWrappedCombination;
            }
        }

        [Browsable(false)]
        static public Dictionary<CombinationType, string> CombinationTypeOptions
        {
            get
            {
                // Filled once on first read and reused afterwards; it holds the same five types as
                // mComboTypeMap, keyed the other way round.
                if (mCombinationTypeDropDownOptions == null)
                {
                    mCombinationTypeDropDownOptions = new Dictionary<CombinationType, string>();
                    mCombinationTypeDropDownOptions.Add(CombinationType.Strength, LoadUtilities.CombinationTypeName(CombinationType.Strength));
                    mCombinationTypeDropDownOptions.Add(CombinationType.Allowable, LoadUtilities.CombinationTypeName(CombinationType.Allowable));
                    mCombinationTypeDropDownOptions.Add(CombinationType.NoDesign, LoadUtilities.CombinationTypeName(CombinationType.NoDesign));
                    mCombinationTypeDropDownOptions.Add(CombinationType.Deflections, LoadUtilities.CombinationTypeName(CombinationType.Deflections));
                    mCombinationTypeDropDownOptions.Add(CombinationType.AllowableAndDeflections, LoadUtilities.CombinationTypeName(CombinationType.AllowableAndDeflections));
                }

                return mCombinationTypeDropDownOptions;
            }
        }
    }
}
