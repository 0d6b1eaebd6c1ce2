/*
 * Presents a structural Member to a property grid as an editable beam without changing the member:
 * each setter copies the wrapped member into a template that carries the new value, and Template
 * exposes that pending copy. The two end points are shown through UILocation objects built over
 * the member's nodes. ClearTemplates drops all pending edits and re-points the locations at the
 * current member's nodes. A template flag puts the object into a mode for defining new beams: it
 * fills in missing nodes, hides length and weight, and relabels Name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;

namespace IXRARIX.ConcreteBending.Management.ViewModels.Model
{
    [DisplayName("Beam")]
    public class UIBeam : UIObject, IUIMember
    {
        /// <summary>
        /// The member being shown. Every getter reads it and no setter writes it; only Update
        /// replaces it.
        /// </summary>
        private Member mOriginal;

        /// <summary>
        /// Pending edited copy of mOriginal, or null when nothing has changed. Each setter builds
        /// it afresh from mOriginal, so it carries only the most recent change.
        /// </summary>
        private Member mTemplate;

        private UILocation mUILocation1;

        private UILocation mUILocation2;

        /// <summary>
        /// Set once in the constructor. It turns on the node defaults below, hides length and
        /// weight in Visible, and renames Name in DisplayName.
        /// </summary>
        private bool mIsTemplate;

        /// <summary>
        /// Shared by all instances and built on first use from the offset types and their display
        /// names. EnumConverter hands it out for Offset.
        /// </summary>
        private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mOffsetMap =
            MakeLazyMap<BeamOffset>(ModelEnumns.BeamOffsetTypes, o => ModelEnumns.Name(o));

        public UIBeam(Member m, LoadCase currentCase, bool isTemplate = false)
        {
            Debugging.AssertObject(m, "member sent to UIBeam");
            mOriginal = m;
            mTemplate = null;
            mIsTemplate = isTemplate;
            // In template mode the passed member itself gets fresh nodes where they are missing,
            // so both locations below have a node to wrap.
            if (mIsTemplate && m.Node1 == null)
            {
                m.Node1 = new Node();
            }

            if (mIsTemplate && m.Node2 == null)
            {
                m.Node2 = new Node();
            }

            // A squared distance below 0.001 means the ends coincide. Moving the end 1000 along X
            // gives the template a nonzero length; for example, a start at X = 5 puts the end at X
            // = 1005.
            if (mIsTemplate && m.Node1.DistanceSquaredTo(m.Node2) < 0.001)
            {
                m.Node2.X = m.Node1.X + 1000;
            }

            mUILocation1 = new UILocation(m.Node1, "Start");
            mUILocation2 = new UILocation(m.Node2, "End");
        }

        /// <summary>
        /// Only the wrapped member changes. The locations keep their old nodes until ClearTemplates
        /// rewires them.
        /// </summary>
        public void Update(Member m)
        {
            mOriginal = m;
        }

        [DisplayName("Name")]
        [Category("General")]
        [Description("Enter a descriptive name for the beam.  Good names help you locate and sort results and filter graphic views.")]
        public string Name
        {
            get
            {
                return mOriginal.Name;
            }

            set
            {
                // Clearing first means that assigning the unchanged name discards any pending
                // edit. A different name yields a copy that holds only the new name.
                mTemplate = null;
                if (value != Name)
                {
                    mTemplate = new Member(mOriginal);
                    mTemplate.Name = value;
                }
            }
        }

        [DisplayName("Material")]
        [Description("The concrete material for the entire model. It can be modified in the Project Settings.")]
        [Category("General")]
        public string Material
        {
            // A project-wide value with no setter, so a beam cannot choose its own material.
            get { return CB.Controller.Project.Model.Concrete.Name; }
        }

        [Description("Projected depth of beam above and/or below the concrete (not including the concrete slab/wall thickness).")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Shape")]
        [DisplayName("Projected Depth")]
        public double ProjectedDepth
        {
            get
            {
                return mOriginal.Height;
            }

            set
            {
                // Unlike Name, this always creates a template, even when the value is unchanged;
                // Width does the same.
                mTemplate = new Member(mOriginal);
                mTemplate.Height = value;
            }
        }

        [ReadOnly(true)]
        [Units(ETUnit.LENGTH_SMALL_UNIT)]
        [Description("The total depth of the beam.  Includes the concrete slab/wall thickness at the mid-point of the beam.")]
        [Category("Shape")]
        [DisplayName("Total Depth")]
        public double DesignHeight
        {
            // Read-only and derived by the member from the model's slab/wall thickness at this
            // member, so it follows changes to either.
            get { return mOriginal.AdjustedDepth(CB.Controller.Project.Model.Thickness(mOriginal)); }
        }

        [DisplayName("Beam Width")]
        [Description("Width of beam for that part projecting above or below the concrete slab/wal slab.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Shape")]
        public double Width
        {
            get
            {
                return mOriginal.Width;
            }

            set
            {
                mTemplate = new Member(mOriginal);
                mTemplate.Width = value;
            }
        }

        [Description("Vertical location of the beam, relative to the concrete slab/wall.")]
        [DisplayName("Vertical Offset")]
        [Category("Shape")]
        public BeamOffset Offset
        {
            get
            {
                return mOriginal.BeamOffsetType;
            }

            set
            {
                // Same rule as Name: an unchanged offset leaves no template.
                mTemplate = null;
                if (value != mOriginal.BeamOffsetType)
                {
                    mTemplate = new Member(mOriginal);
                    mTemplate.BeamOffsetType = value;
                }
            }
        }

        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            // Only Offset has a custom enum mapping; any other property gets null.
            if (propertyName == "Offset")
            {
                return mOffsetMap.Value;
            }

            return null;
        }

        public UILocation Location1
        {
            get
            {
                return mUILocation1;
            }
        }

        public UILocation Location2
        {
            get
            {
                return mUILocation2;
            }
        }

        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("General")]
        [DisplayName("Length")]
        [Description("Total length of the beam, defined by the end point locations.")]
        public double BeamLength
        {
            get
            {
                return mOriginal.Length;
            }
        }

        [Category("General")]
        [BooleanText("Yes", "No")]
        [Description("Indicates whether or not the wall self-weight needs to be added in addition to the applied loads in all calculations.")]
        [DisplayName("Add Self Weight")]
        public bool NeedSelfWeight
        {
            get
            {
                return mOriginal.NeedSelfWeight;
            }

            set
            {
                mTemplate = null;
                if (value != NeedSelfWeight)
                {
                    mTemplate = new Member(mOriginal);
                    mTemplate.NeedSelfWeight = value;
                }
            }
        }

        public override bool Visible(string propertyName, string categoryName)
        {
            bool result = true;
            if (!result)
            {
                return result;
            }

            switch (propertyName)
            {
                // Length and weight are hidden while the beam is being defined as a template.
                case "BeamLength":
                case "Weight":
                {
                    result = !mIsTemplate;
                    break;
                }
                case "NeedSelfWeight":
                    {
                        // Returned directly, so the property is shown only when the project type
                        // adds self-weight.
                        return CB.Controller.Project.Criteria.ProjectType == ETProjectType.UseSelfWeight;
                    }

                default:
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        [Browsable(false)]
        public Member WrappedMember
        {
            get
            {
                return mOriginal;
            }
        }

        [Browsable(false)]
        public Member Template
        {
            get
            {
                return mTemplate;
            }
        }

        public void ClearTemplates()
        {
            // Drops the beam's edit and both end-point edits. It then points the locations at
            // mOriginal's current nodes, which is what ties them to a member passed to Update.
            mTemplate = null;
            mUILocation1.Template = null;
            mUILocation2.Template = null;
            mUILocation1.Wrapped = mOriginal.Node1;
            mUILocation2.Wrapped = mOriginal.Node2;
        }

        public override string DisplayName(string propertyName)
        {
            // A template beam's name serves as a prefix, so its label changes; all other labels
            // come from the base class.
            if (mIsTemplate && propertyName == "Name")
            {
                return "Name Prefix";
            }

            return base.DisplayName(propertyName);
        }

        public override bool IsPropertyReadOnly(string propertyName)
        {
            return base.IsPropertyReadOnly(propertyName);
        }
    }
}
