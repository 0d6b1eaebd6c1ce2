/*
 * Holds a source member, a list of target members, and one switch per group of member data for a
 * copy tool shown in a property grid. The System.ComponentModel attributes give each switch its
 * label, category and help text. AllProperties and the single switches are linked: turning all on
 * sets every switch, turning a single switch on clears the all switch, and IsPropertyReadOnly
 * locks the single switches while all is on. No copying happens in this class; it exposes the
 * choices through the flag properties, MemberToCopy and Members.
 */
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IXRARIX.Core.Interfaces;
using IXRARIX.Design.Members.Model;
using IXRARIX.FEA.Model;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    [DisplayName("Member Copy Data")] //this displays the name on the object and the screen pick.
    public class UIMemberPainter : UIObject
    {
        /// <summary>
        /// While true, every other flag has been forced true and is locked read-only in the grid.
        /// </summary>
        private bool mAllData;
        private bool mShape;
        private bool mMaterial;
        private bool mBeta;
        private bool mReleases;
        private bool mOneWay;
        private bool mOffsets;
        private Member mCopyMember;
        private List<Member> mMembers;

        public UIMemberPainter(Member copy, List<Member> originalMembers)
        {
            // Every flag starts true, so by default all data is copied.
            mAllData = true;
            mShape = true;
            mMaterial = true;
            mBeta = true;
            mReleases = true;
            mOneWay = true;
            mOffsets = true;

            mCopyMember = copy;
            mMembers = originalMembers;
            // mMembers is the same list object that was passed in, so this also removes the source
            // from the caller's list. Remove drops only the first occurrence.
            if (mMembers.Contains(copy))
                mMembers.Remove(copy);
        }

        [Description("Copy all saved member properties to the currently selected member(s)."),
        DisplayName("All Properties"), Category("Copy What"), BooleanText("Yes", "No")]
        public bool AllProperties
        {
            get { return mAllData; }
            set
            {
                if (value != mAllData)
                {
                    mAllData = value;
                    // Only turning this on forces the others. Turning it off leaves every flag as
                    // it was, so all six stay true until cleared one by one.
                    if (value)
                    {
                        mShape = true;
                        mMaterial = true;
                        mBeta = true;
                        mReleases = true;
                        mOneWay = true;
                        mOffsets = true;
                    }
                }
            }
        }
        [Description("Copy saved member shape and cross section data to the currently selected member(s)."),
        DisplayName("  Section/Shape"), Category("Copy What"), BooleanText("Yes", "No")]
        public bool CopySection
        {
            get { return mShape; }
            set
            {
                if (value != mShape)
                {
                    mShape = value;
                    // Turning a switch on clears the all flag, and turning it off leaves that flag
                    // alone. IsPropertyReadOnly locks this property while the all flag is set, so
                    // from the grid this normally runs only after AllProperties was turned off.
                    if (value)
                        mAllData = false;
                }
            }
        }
        [DisplayName("  Material"), Category("Copy What"), BooleanText("Yes", "No"), Description("Copy saved member material to the currently selected member(s).")]
        public bool CopyMaterial
        {
            get { return mMaterial; }
            set
            {
                if (value != mMaterial)
                {
                    mMaterial = value;
                    if (value)
                        mAllData = false;
                }
            }
        }
        [Description("Copy saved member beta angle to the currently selected member(s)."),
        DisplayName("  Beta Angle"), Category("Copy What"), BooleanText("Yes", "No")]
        public bool CopyBeta
        {
            get { return mBeta; }
            set
            {
                if (value != mBeta)
                {
                    mBeta = value;
                    if (value)
                        mAllData = false;
                }
            }
        }
        [Description("Copy saved member end releases to the currently selected member(s)."),
        DisplayName("  Releases"), Category("Copy What"), BooleanText("Yes", "No")]
        public bool CopyReleases
        {
            get { return mReleases; }
            set
            {
                if (value != mReleases)
                {
                    mReleases = value;
                    if (value)
                        mAllData = false;
                }
            }
        }
        [Description("Copy saved member one way status to the currently selected member(s)."),
        DisplayName("  One-Way"), Category("Copy What"), BooleanText("Yes", "No")]
        public bool CopyOneWay
        {
            get { return mOneWay; }
            set
            {
                if (value != mOneWay)
                {
                    mOneWay = value;
                    if (value)
                        mAllData = false;
                }
            }
        }
        [Description("Copy saved member end offsets to the currently selected member(s)."),
        DisplayName("  Offsets"), Category("Copy What"), BooleanText("Yes", "No")]
        public bool CopyOffsets
        {
            get { return mOffsets; }
            set
            {
                if (value != mOffsets)
                {
                    mOffsets = value;
                    if (value)
                        mAllData = false;
                }
            }
        }

        /// <summary>
        /// This ensures that the "Edit" dialog doesn't display ALL properties - just those the line has.
        /// </summary>
        public override bool IsPropertyReadOnly(string propertyName)
        {
            // For example, while mAllData is true, CopyMaterial reports read-only and
            // AllProperties stays editable. Once it is false, every property is editable.
            if (mAllData && propertyName != "AllProperties")
                return true;
            return false;
        }

        /// <summary>
        /// Hidden from the grid, so only code reads the source member and the target list.
        /// </summary>
        [Browsable(false)]
        public Member MemberToCopy
        {
            get { return mCopyMember; }
        }
        [Browsable(false)]
        public List<Member> Members
        {
            get { return mMembers; }
        }
    }
}
