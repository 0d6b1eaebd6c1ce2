/*
 * Exposes a MeshSettings for editing in the same way as the load point wrappers. The thickness and
 * self-weight setters store a changed copy in Template and leave the wrapped settings alone. The
 * material is read-only and comes from the project's concrete. The self-weight option is shown
 * only for projects whose type is UseSelfWeight.
 */
using System.ComponentModel;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;

namespace IXRARIX.ConcreteBending.Management.ViewModels.Model
{
	public class UIMeshSettings : UIObject
	{
		private MeshSettings mOriginal;
		/// <summary>
		/// Pending edited copy, or null when nothing differs. Each setter resets it first, so only
		/// the latest edit is kept. Its public setter lets a caller clear or replace it.
		/// </summary>
		private MeshSettings mTemplate;

		public UIMeshSettings(MeshSettings orig)
		{
			mOriginal = orig;
			mTemplate = null;
		}

		[Category("Analysis Info."),
		 DisplayName("Thickness"),
		 Description("Specify the thickness used for the plate elements generated during meshing of this area.  This thickness must be large enough to provide adequate reinforcing cover."),
		 Units(Core.Units.ETUnit.LENGTH_SMALL_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
		public double MeshThickness
		{
			get
			{
				return mOriginal.Thickness;
			}
			set
			{
				mTemplate = null;
				// Thickness is compared with DoubleUtility.Equals, so a value equal by that test
				// leaves no copy.
				if (!IXRARIX.Core.Utility.DoubleUtility.Equals(value, MeshThickness))
					mTemplate = new MeshSettings(mOriginal) { Thickness = value };
			}
		}

		[Category("Analysis Info."),
		 DisplayName("Material"),
		 Description("The concrete material for the entire model. It can be modified in the Project Settings.")]
		public string MeshMaterial
		{
			get
			{
				// Has no setter, so it never creates a template; it is read from the project's
				// model on each call.
				return CB.Controller.Project.Model.Concrete.ShortName;
			}
		}

		[Category("Analysis Info."),
		 DisplayName("Add Self Weight"),
		 BooleanText("Yes", "No"),
		 Description("Should the weight of the concrete model be included automatically in the dead load case?")]
		public bool IncludeSelfWeight
		{
			get
			{
				return mOriginal.IncludeSelfWeight;
			}
			set
			{
				mTemplate = null;
				if (value != IncludeSelfWeight)
					mTemplate = new MeshSettings(mOriginal) { IncludeSelfWeight = value };
			}
		}

		[Browsable(false)]
		public MeshSettings Template
		{
			get { return mTemplate; }
			set { mTemplate = value; }
		}

		/// <summary>
		/// Swaps the wrapped settings but leaves Template unchanged.
		/// </summary>
		public void Update(MeshSettings mesh)
		{
			mOriginal = mesh;
		}

		public override bool Visible(string propertyName, string categoryName)
		{
			if (propertyName == "IncludeSelfWeight")
			{
				// The self-weight choice appears only when the project type is UseSelfWeight;
				// every other property defers to the base class.
				return CB.Controller.Project.Criteria.ProjectType == ETProjectType.UseSelfWeight;
			}

			return base.Visible(propertyName, categoryName);
		}
	}
}
