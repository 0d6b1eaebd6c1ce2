using System;
using System.IO;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes;
using IXRARIX.Design.Members.Results;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Design
{
	/// <summary>
	/// Design record for one model member: pairs the member with its latest check result and an
	/// optional optimized section, and forwards name, selection, geometry and material to the
	/// member.
	/// </summary>
	public class DesignMember : BaseData, ILine3D, IVector3D
	{
		#region Fields

		private Member mMember;
		private MemberCheck mCheck;
		private ISection mOptimizedSection;

        #endregion

        #region Constructors

        public DesignMember( ) : this( null, null ) { }
		public DesignMember( Member member ) : this( member, null ) { }
		/// <summary>
		/// The member may be null only for the parameterless form used before Read; most properties
		/// dereference the member and will throw until it is set.
		/// </summary>
		public DesignMember( Member member, MemberCheck check )
			: base( "DesignMember" )
		{
			this.mMember = member;

			if ( mMember != null )
			{
				// Subscribe so deletes and edits of the member are passed on as deletes and
				// modifies of this design record.
				mMember.ChangeEvent += OnReferenceNotification;
            }

			this.mCheck = check;
            mOptimizedSection = null;
        }

        #endregion

        #region Properties

		/// <summary>
		/// Return the actual member (not just the ID) that this Design member is attached to
		/// </summary>
		public Member Member
		{
			get { return mMember; }
		}

        /// <summary>
        /// Return this member's material.
        /// </summary>
		public Material Material
		{
			get { return mMember.Material; }
		}

		/// <summary>
		/// Return this member's section. First preference is given to an optimized section if it exists.
		/// </summary>
		public ISection Section
		{
			get
			{
				// An optimized section wins over the model's section until it is cleared or
				// applied.
				return mOptimizedSection ?? mMember.Section.BaseShape;
			}
		}

		/// <summary>
		/// Return the section name of this member. First preference is given to an optimized section if it exists.
		/// </summary>
		public string SectionName
		{
			get
			{
				return Tilda + Section.SectionName;
			}
		}

		private string Tilda
		{
			get
			{
				// The "~" prefix marks an optimized section that differs from the model, so names
				// and ratios shown with it are not yet reflected in the model.
				return HasUnSyncedSection ? "~" : "";
			}
		}

		/// <summary>
		/// Designate an optimized section for this member.
		/// </summary>
		public void SetOptimizedSection(ISection section)
		{
			CheckID();
			// Mutable sections are cloned so later edits to the caller's section cannot change the
			// stored result.
			mOptimizedSection = (section == null ? null : section.CloneIfMutable());
		}

		public void ClearOptimizedSection()
		{
			SetOptimizedSection(null);
		}

        /// <summary>
        /// Returns true if this member has an optimization result that has not
        /// yet been applied to the model.
        /// </summary>
        public bool HasUnSyncedSection
		{
			get
			{
				return mOptimizedSection != null;
			}
		}

		/// <summary>
		/// Returns the member check associated with this design member.
		/// </summary>
		public MemberCheck Check
		{
			get { return mCheck; }
			set { CheckID( );  mCheck = value; }
		}

		public string PrintMaxUnity
		{
			get
			{
				if ( Check != null )
				{
					// show highest utilization ratio (i.e. LRFD, ASD or whatever it's called)
					var ratio = Unit.show(ETUnit.UNITLESS_UNIT, Check.WorstUnity, ETUnitFormat.FIXED_UNIT,
						Math.Max(2, Unit.DisplayDecimalPlaces), ETShowUnit.NO_UNIT);
					// flag the ratio if optimized
					return Tilda + ratio;
				}
				return null;
			}
		}

		public static Action<DesignMember> GraphicsFactory;

		protected override void CreateVisual()
		{
			GraphicsFactory(this);
		}

		#endregion

		#region BaseData interface

		public override string IsValid( )
		{
			return null;
		}

		/// <summary>
		/// When a member design is selected, the member it refers to should also be selected
		/// </summary>
		public override bool IsSelected
		{
			get
			{
				return mMember.IsSelected;
			}
		}

		public override bool DefersSelection
		{
			get
			{
				return true;
			}
		}

		public override void PrivateProjectSelect(SelectAction action)
		{
			mMember.PrivateProjectSelect(action);
		}

		/// <summary>
		/// Design members actually have the name of their member
		/// </summary>
		public override string Name
		{
			get
			{
				return mMember.Name;
			}
			set
			{
				// The name always comes from the member, so setting it is rejected instead of
				// being ignored.
				throw new IXRARIXException("DesignMembers use their member's name.");
			}
		}

		protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
		{
			// don't respond to changes when we're getting destroyed
			if (ID > -1 && sender == mMember)
			{
				if (args.State == DataState.NeedsDelete)
				{
					NotifyDelete(args);
				}
				else
				{
					NotifyModify(args);
				}
			}
		}

		public override void Write( BinaryWriter stream )
		{
			// The same version stamp is written before and after the body so Read can detect a
			// misaligned stream.
			stream.Write(20150422);
			base.Write(stream);
			stream.Write(mMember.ID);
			// Writes a null marker when no optimized section exists; Read must read it through
			// ReadNull in the same order.
			ReadFile.WriteNull(mOptimizedSection, () => { ISectionFactory.Write(stream, mOptimizedSection); },
				stream);
			stream.Write(20150422);
		}

		/// <summary>
		/// The check result is not saved, so a loaded record starts with no check until design runs
		/// again.
		/// </summary>
		public override void Read(BinaryReader stream, IReadReference project)
		{
			var ver = ReadFile.CheckVersion(stream, "DesignMember", 20150422);
			base.Read(stream, project);
			// Only the member ID is stored; the member is resolved from the project, which must
			// already hold it.
			mMember = project.ReadProjectID<Member>(stream);
			mMember.ChangeEvent += OnReferenceNotification;
			mOptimizedSection = ReadFile.ReadNull(() => ISectionFactory.Read(stream), stream);
			ReadFile.DoubleCheckVersion(stream, ver);
		}
#endregion

		#region IVector3D interface

		IPoint3D ILine3D.StartPoint
		{
			get { return mMember.Node1; }
		}

		IPoint3D ILine3D.EndPoint
		{
			get { return mMember.Node2; }
		}

		double IVector3D.X
		{
			get { return mMember.X; }
		}

		double IVector3D.Y
		{
			get { return mMember.Y; }
		}

		double IVector3D.Z
		{
			get { return mMember.Z; }
		}

		public double Length
		{
			get { return mMember.Length; }
		}
#endregion
	}
}
