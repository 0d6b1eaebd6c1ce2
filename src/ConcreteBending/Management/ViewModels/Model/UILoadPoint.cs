/*
 * Presents a LoadPoint for property-grid editing without changing it in place. Each setter stores
 * a modified copy as a pending template instead of writing to the wrapped load point. Template
 * merges that copy with edits held by the nested UILocation and the mesh refinement builder.
 * Visible hides size fields that do not fit the current shape, and EnumConverter supplies display
 * names for shapes. Update rebinds the wrapper to a new load point and drops all pending
 * templates.
 */
using System.Collections.Generic;
using System.ComponentModel;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using static IXRARIX.Data.TwoD.MeshRefinement;

namespace IXRARIX.ConcreteBending.Management.ViewModels.Model
{
	[DisplayName("Load Point")]
	public class UILoadPoint : UIObject
	{
		/// <summary>
		/// The load point that every getter reads; setters never write to it.
		/// </summary>
		private LoadPoint mWrappedLoadPoint;
		/// <summary>
		/// Pending edited copy, or null when no edit is pending. It holds at most one change, since
		/// each setter clears it first and a later edit discards an earlier one.
		/// </summary>
		private LoadPoint mTemplate;
		private UILocation mUILocation;
		private readonly Builder mRefinementBuilder;

		public UILoadPoint(LoadPoint p, LoadCase currentCase)
		{
			mWrappedLoadPoint = p;
			mTemplate = null;
			mUILocation = new UILocation(p, "Load Point");
			mRefinementBuilder = new Builder(p.Refinement);
		}

		[Category("General")]
		public string Name
		{
			get { return mWrappedLoadPoint.Name; }
			set 
			{
				// Clearing before comparing means that assigning the current value cancels a
				// pending edit rather than leaving it behind.
				mTemplate = null;
				if (value != Name)
				{
					mTemplate = new LoadPoint(mWrappedLoadPoint);
					mTemplate.Name = value;
				}
			}
		}

		public UILocation Location
		{
			get 
			{
				return mUILocation;
			}
		}

		[Category("Load Point Size & Shape"), DisplayName("Shape Type"),
		 Description("The cross-sectional shape of the load point, used to define punching shear check area.")]
		public LoadPointShape Shape
		{
			get { return mWrappedLoadPoint.Shape; }
			set 
			{
				mTemplate = null;
				if (value != Shape)
				{
					mTemplate = new LoadPoint(mWrappedLoadPoint);
					mTemplate.Shape = value;
				}
			}
		}

		[Category("Load Point Size & Shape"), DisplayName("Load Point Size Y"), 
		 Description("Length of the load point's cross-section in the global Y direction, unless the load point is rotated."),
		 Units(Core.Units.ETUnit.LENGTH_SMALL_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
		public double Height
		{
			get
			{ 
				return mWrappedLoadPoint.Height; 
			}
			set
			{
				mTemplate = null;
				// Doubles are compared through DoubleUtility.Equals rather than ==, and a value
				// equal by that test leaves no template.
				if (!IXRARIX.Core.Utility.DoubleUtility.Equals(value, Height))
				{
					mTemplate = new LoadPoint(mWrappedLoadPoint);
					mTemplate.Height = value;
				}
			}
		}

		[Category("Load Point Size & Shape"), DisplayName("Load Point Size X"),
		 Description("Length of the load point's cross-section in the global X direction, unless the load point is rotated."),
		 Units(Core.Units.ETUnit.LENGTH_SMALL_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
		public double Width
		{
			get
			{ 
				return mWrappedLoadPoint.Width;
			}
			set
			{
				mTemplate = null;
				if (!IXRARIX.Core.Utility.DoubleUtility.Equals(value, Width))
				{
					mTemplate = new LoadPoint(mWrappedLoadPoint);
					mTemplate.Width = value;
				}
			}
		}

		[Category("Load Point Size & Shape"), DisplayName("Radius"),
		 Description("Radius of the load point's cross-section.  For octagons this is the distance from the center to the points farthest from the center."),
		 Units(Core.Units.ETUnit.LENGTH_SMALL_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
		public double Radius
		{
			get 
			{ 
				return mWrappedLoadPoint.Radius;
			}
			set
			{
				mTemplate = null;
				if (!IXRARIX.Core.Utility.DoubleUtility.Equals(value, Radius))
				{
					mTemplate = new LoadPoint(mWrappedLoadPoint);
					mTemplate.Radius = value;
				}
			}
		}

		[Category("Load Point Size & Shape"), DisplayName("Theta"),
		 Description("Rotation of the load point's cross-section axis."),
		 Units(Core.Units.ETUnit.ANGLE_UNIT, Core.Units.ETUnitRange.ANY_VALUE)]
		public double Theta
		{
			get 
			{ 
				return mWrappedLoadPoint.Theta;
			}
			set
			{
				mTemplate = null;
				if (!IXRARIX.Core.Utility.DoubleUtility.Equals(value, Theta))
				{
					mTemplate = new LoadPoint(mWrappedLoadPoint);
					mTemplate.Theta = value;
				}
			}
		}

		public Builder MeshRefinement
		{
			get { return mRefinementBuilder; }
		}

		/// <summary>
		/// Rectangle shows Height and Width, Square only Width, and Circle and Octagon only Radius.
		/// Circle alone also hides Theta, because its case returns false before the Theta check
		/// below. Octagon with "Theta" breaks out of the switch and returns true. Property names
		/// not matched here go to the base class.
		/// </summary>
		public override bool Visible(string propertyName, string categoryName)
		{
			switch (Shape)
			{
				case LoadPointShape.Rectangle:
					if (propertyName == "Height") return true;
					if (propertyName == "Width") return true;
					if (propertyName == "Radius") return false;
					break;
				
				case LoadPointShape.Square:
					if (propertyName == "Height") return false;
					if (propertyName == "Width") return true;
					if (propertyName == "Radius") return false;
					break;

				case LoadPointShape.Circle:
					if (propertyName == "Height") return false;
					if (propertyName == "Width") return false;
					if (propertyName == "Radius") return true;
					if (propertyName == "Theta") return false;
					break;
			
				case LoadPointShape.Octagon:
					if (propertyName == "Height") return false;
					if (propertyName == "Width") return false;
					if (propertyName == "Radius") return true;//override base UIObject
					break;
			}

			if (propertyName == "Theta")
				return true;

			return base.Visible(propertyName, categoryName);
		}
		/// <summary>
		/// Static and lazy, so the shape name map is built on first use and shared by all
		/// instances.
		/// </summary>
		private static readonly System.Lazy<IReadOnlyDictionary<string, System.Enum>> mShapeMap
			= MakeLazyMap(ModelEnumns.LoadPointShapes, s => ModelEnumns.Name(s));

		public override IReadOnlyDictionary<string, System.Enum> EnumConverter(string propertyName)
		{
			if (propertyName == "Shape")
				return mShapeMap.Value;
			return base.EnumConverter(propertyName);
		}

		#region Utility Methods
		
		[Browsable(false)]
		public LoadPoint WrappedLoadPoint
		{
			get { return mWrappedLoadPoint; }
		}

		/// <summary>
		/// Returns the copy that holds the pending change, or null when nothing differs from the
		/// wrapped load point.
		/// </summary>
		[Browsable(false)]
		public LoadPoint Template
		{
			get
			{
				// With no direct property edit, a location edit is tried first, then a refinement
				// change. When the location has a template, the copy takes only its X and Y, and a
				// refinement change made at the same time is not included. The result is cached in
				// mTemplate, so later calls return the same copy until a setter or ClearTemplates
				// resets it.
				if (mTemplate == null)
				{
					if (mUILocation.Template != null)
					{
						// For a wrapped point at (0,0) and a location edit of X = 5, the copy
						// lands at (5,0), because the location template is a clone of the same
						// point.
						mTemplate = new LoadPoint(mWrappedLoadPoint);
						mTemplate.X = mUILocation.Template.X;
						mTemplate.Y = mUILocation.Template.Y;
					}
					else
					{
						// The builder's state is frozen and compared with the wrapped refinement
						// using !=; a copy is made only when they differ.
						var refinement = MeshRefinement.ToImmutable();
						if (refinement != mWrappedLoadPoint.Refinement)
							mTemplate = new LoadPoint(mWrappedLoadPoint) { Refinement = refinement };
					}
				}

				return mTemplate;
			}
		}

		/// <summary>
		/// Setting the location's Wrapped also clears its template, the builder is reloaded from
		/// the new refinement, and ClearTemplates drops the pending copy. As a result, no edit made
		/// against the old point survives.
		/// </summary>
		public void Update(LoadPoint m)
		{
			mWrappedLoadPoint = m;
			mUILocation.Wrapped = m;
			MeshRefinement.Assign(m.Refinement);
			ClearTemplates();
		}

		/// <summary>
		/// Drops both pending edits, the load point's own and the location's.
		/// </summary>
		public void ClearTemplates()
		{
			mTemplate = null;
			mUILocation.Template = null;
		}

		#endregion
	}
}
