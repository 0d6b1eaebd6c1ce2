/*
 * Holds the choices of which saved properties of one member are copied onto other members, shown
 * as Yes/No entries in a property grid. All Properties and the six individual flags interact:
 * turning All on forces every flag on and makes the individual entries read-only, while turning an
 * individual flag on clears All. The member to copy from is kept apart from the list of target
 * members.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IXRARIX.Data;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.ConcreteBending.Data.Structure
{
	[DisplayName( "Member Copy Data" )]
	public class UIMemberPainter : UIObject
	{
		private bool mAllData;
		private bool mShape;
		private bool mMaterial;
		private bool mBeta;
		private bool mReleases;
		private bool mOneWay;
		private bool mOffsets;
		private Member mCopyMember;
		private List<Member> mMembers;

		/// <summary>
		/// The target list is the caller's own list, stored without copying, so removing the first
		/// occurrence of the source member here also changes the caller's list.
		/// </summary>
		public UIMemberPainter( Member copy, List<Member> originalMembers )
		{
			// Every flag starts on, so the grid opens with all properties selected and the
			// individual entries locked.
			this.mAllData = true;
			this.mShape = true;
			this.mMaterial = true;
			this.mBeta = true;
			this.mReleases = true;
			this.mOneWay = true;
			this.mOffsets = true;

			this.mCopyMember = copy;
			this.mMembers = originalMembers;

			if( this.mMembers.Contains( copy ) )
			{
				this.mMembers.Remove( copy );
			}
		}

		/// <summary>If changed to <c>true</c> all properties will
		/// automatically be changed to <c>true</c>.</summary>
		[Description( "Copy all saved member properties to the currently selected member(s)." )]
		[Category( "Copy What" )]
		[DisplayName( "All Properties" )]
		[BooleanText( "Yes", "No" )]
		public bool AllProperties
		{
			get { return mAllData; }
			// Turning All off leaves the individual flags as they were, all on, so the user then
			// clears the ones not wanted.
			set
			{
				if( value != mAllData )
				{
					mAllData = value;
					if( value == true )
					{
						mShape = mMaterial = mBeta = mReleases = mOneWay = mOffsets = true;
					}
				}
			}
		}

		[DisplayName( "  Section/Shape" )]
		[Description( "Copy saved member shape and cross section data to the currently selected member(s)." )]
		[Category( "Copy What" )]
		[BooleanText( "Yes", "No" )]
		public bool CopySection
		{
			get { return this.mShape; }
			// Only a change to true clears All; turning a flag off leaves All as it is. The other
			// five flags follow the same rule.
			set
			{
				if( value != this.mShape )
				{
					this.mShape = value;
					if( value == true )
					{
						this.mAllData = false;
					}
				}
			}
		}

		[Category( "Copy What" )]
		[Description( "Copy saved member material to the currently selected member(s)." )]
		[BooleanText( "Yes", "No" )]
		[DisplayName( "  Material" )]
		public bool CopyMaterial
		{
			get { return this.mMaterial; }
			set
			{
				if( value != this.mMaterial )
				{
					this.mMaterial = value;
					if( value == true )
					{
						this.mAllData = false;
					}
				}
			}
		}

		[BooleanText( "Yes", "No" )]
		[Description( "Copy saved member beta angle to the currently selected member(s)." )]
		[DisplayName( "  Beta Angle" )]
		[Category( "Copy What" )]
		public bool CopyBeta
		{
			get { return this.mBeta; }
			set
			{
				if( value != this.mBeta )
				{
					this.mBeta = value;
					if( value == true )
					{
						this.mAllData = false;
					}
				}
			}
		}

		[Category( "Copy What" )]
		[Description( "Copy saved member end releases to the currently selected member(s)." )]
		[BooleanText( "Yes", "No" )]
		[DisplayName( "  Releases" )]
		public bool CopyReleases
		{
			get { return this.mReleases; }
			set
			{
				if( value != this.mReleases )
				{
					this.mReleases = value;
					if( value == true )
					{
						this.mAllData = false;
					}
				}
			}
		}

		[BooleanText( "Yes", "No" )]
		[DisplayName( "  One-Way" )]
		[Description( "Copy saved member one way status to the currently selected member(s)." )]
		[Category( "Copy What" )]
		public bool CopyOneWay
		{
			get { return this.mOneWay; }
			set
			{
				if( value != this.mOneWay )
				{
					this.mOneWay = value;
					if( value == true )
					{
						this.mAllData = false;
					}
				}
			}
		}

		[Category( "Copy What" )]
		[Description( "Copy saved member end offsets to the currently selected member(s)." )]
		[DisplayName( "  Offsets" )]
		[BooleanText( "Yes", "No" )]
		public bool CopyOffsets
		{
			get { return this.mOffsets; }
			set
			{
				if( value != this.mOffsets )
				{
					this.mOffsets = value;
					if( value == true )
					{
						this.mAllData = false;
					}
				}
			}
		}

		[Browsable( false )]
		public Member MemberToCopy
		{
			get { return this.mCopyMember; }
		}

		[Browsable( false )]
		public List<Member> Members
		{
			get { return this.mMembers; }
		}

		/// <summary>
		/// While All is on, every property except AllProperties is read-only, because the
		/// individual flags are all forced on; the name must match the property name exactly.
		/// </summary>
		public override bool IsPropertyReadOnly( string propertyName )
		{
			if( this.mAllData && propertyName != "AllProperties" )
			{
				return true;
			}
			return false;
		}
	}
}
