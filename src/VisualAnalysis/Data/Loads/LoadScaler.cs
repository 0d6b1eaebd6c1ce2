using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PlateLoad = IXRARIX.VisualAnalysis.Data.Loads.PlateLoad;
using PlateLoadType = IXRARIX.FEA.Load.PlateLoadType;

namespace IXRARIX.VisualAnalysis.Data.Loads {
	/// <summary>
	/// Scales a set of loads by some factor and then adds some constant to them
	/// </summary>
	public class LoadScaler : UIObject {
		/// <summary>
		/// Usual constructor
		/// </summary>
		/// <param name="loads"></param>
		public LoadScaler(List<Load> loads) {
			// The list is kept by reference, not copied, so later changes made by the caller show
			// up in LoadCount and Loads.
			Debugging.AssertObject(loads, "Loads passed to LoadScaler");

			this.mLoads = loads;

			// The defaults of factor 1 and increment 0 leave the loads unchanged. For example, a
			// magnitude of 10 stays 10 until these are edited.
			mFactor = 1.0;

			mIncrement = 0.0;
		}

		/// <summary>
		/// How many loads are scaled, e.g. shown in the dialog
		/// </summary>
		[Browsable(false)]
		public int LoadCount {
			get { return mLoads.Count; }
		}

		/// <summary>
		/// The loads to display in the dialog
		/// </summary>
		[Browsable(false)]
		public IEnumerable<Load> Loads => this.mLoads;

		#region Factor

		/// <summary>
		/// The scale factor (scales until increment applied)
		/// </summary>
		[DisplayName("Multiply loads by, M:")]
		[Units(ETUnit.UNITLESS_UNIT)]
		[Description("The factor to multiply the loads by")]
		[Category("Scale Loads")]
		public double Factor {
			get { return this.mFactor; }
			set {
				if(this.mFactor == value) return;

				this.mFactor = value;
			}
		}

		#endregion
		#region Increment

		/// <summary>
		/// The offset increment after scaling by factor
		/// </summary>
		[Category("Scale Loads")]
		[Description("A constant magnitude to add to the loads.")]
		[DisplayName("Add constant magnitude, A:")]
		public double Increment {
			get { return this.mIncrement; }
			set {
				if(this.mIncrement == value) return;

				this.mIncrement = value;
			}
		}

		#endregion
		#region Overrides

		/// <summary>
		/// Correct units for each load type
		/// </summary>
		public override UnitsAttribute UnitsAttribute(string propertyName) {
			// The unit for the increment is taken only from the first load. When the loads are of
			// mixed types, IsPropertyReadOnly locks this field.
			if(propertyName == IncrementPropStr) {
				//Add to the scale all loads should be the same time
				//Their editor isn't known here, so can't directly call editor.SetAddIncrement()
				var pl = mLoads.FirstOrDefault();

				if(pl != null) {
					// The type is matched exactly, so a subclass of any of these load types falls
					// through to the base units.
					var t = pl.GetType();

					if(t == typeof(NodeLoad)) {
						switch(((NodeLoad)(pl)).Type) {
							case NodeLoadType.ForceX:
							case NodeLoadType.ForceY:
							case NodeLoadType.ForceZ:
								return new Core.Utility.Reflection.UnitsAttribute(ETUnit.FORCE_UNIT);
							case NodeLoadType.MomentX:
							case NodeLoadType.MomentY:
							case NodeLoadType.MomentZ:
								return new Core.Utility.Reflection.UnitsAttribute(ETUnit.MOMENT_UNIT);
							case NodeLoadType.RotationX:
							case NodeLoadType.RotationY:
							case NodeLoadType.RotationZ:
								return new Core.Utility.Reflection.UnitsAttribute(ETUnit.ANGLE_UNIT);
							case NodeLoadType.SettlementX:
							case NodeLoadType.SettlementY:
							case NodeLoadType.SettlementZ:
								return new Core.Utility.Reflection.UnitsAttribute(
									ETUnit.LENGTH_SMALL_UNIT);
							default:
								// A new enum member ends up here and throws, so the switch must be
								// extended whenever NodeLoadType grows.
								throw new IXRARIXException("Added new MemberLoadType?");
						}
					}

					if(t == typeof(MemberLoad)) {
						var ml = pl as MemberLoad;

						var mlt = ml.LoadType;

						switch(mlt) {
							case MemberLoadType.SinglePoint:
								switch(ml.Direction) {
									case MemberLoadDirection.AxialForce:
									case MemberLoadDirection.ShearLocalY:
									case MemberLoadDirection.ShearLocalZ:
									case MemberLoadDirection.ForceGlobalX:
									case MemberLoadDirection.ForceGlobalY:
									case MemberLoadDirection.ForceGlobalZ:
										return new Core.Utility.Reflection.UnitsAttribute(ETUnit.FORCE_UNIT);
									case MemberLoadDirection.Torsion:
									case MemberLoadDirection.MomentLocalY:
									case MemberLoadDirection.MomentLocalZ:
									case MemberLoadDirection.MomentGlobalX:
									case MemberLoadDirection.MomentGlobalY:
									case MemberLoadDirection.MomentGlobalZ:
										return new Core.Utility.Reflection.UnitsAttribute(ETUnit.MOMENT_UNIT);
									default:
										throw new IXRARIXException("Added new MemberLoadDirection?");
								}
							// Distributed loads are per length, so they use the linear units
							// instead of the point force or moment units.
							case MemberLoadType.Uniform:
							case MemberLoadType.Linear:
								switch(ml.Direction) {
									case MemberLoadDirection.AxialForce:
									case MemberLoadDirection.ShearLocalY:
									case MemberLoadDirection.ShearLocalZ:
									case MemberLoadDirection.ForceGlobalX:
									case MemberLoadDirection.ForceGlobalY:
									case MemberLoadDirection.ForceGlobalZ:
										return new Core.Utility.Reflection.UnitsAttribute(
											ETUnit.LINEAR_FORCE_UNIT);
									case MemberLoadDirection.Torsion:
									case MemberLoadDirection.MomentLocalY:
									case MemberLoadDirection.MomentLocalZ:
									case MemberLoadDirection.MomentGlobalX:
									case MemberLoadDirection.MomentGlobalY:
									case MemberLoadDirection.MomentGlobalZ:
										return new Core.Utility.Reflection.UnitsAttribute(
											ETUnit.LINEAR_MOMENT_UNIT);
									default:
										throw new IXRARIXException("Added new MemberLoadDirection?");
								}
							case MemberLoadType.TempChange:
								return new Core.Utility.Reflection.UnitsAttribute(ETUnit.TEMPERATURE_UNIT);
							case MemberLoadType.TempGradient:
								return new Core.Utility.Reflection.UnitsAttribute(ETUnit.TEMPERATURE_GRADIENT_UNIT);
							case MemberLoadType.IceWeight:
								// Ice weight and wind-on-ice loads cannot be offset by a constant,
								// so asking for their unit throws.
								throw new System.NotSupportedException();
							case MemberLoadType.WindOnIce:
								throw new System.NotSupportedException();
							default:
								throw new IXRARIXException("Added new MemberLoadType?");
						}
					}

					if(t == typeof(PlateLoad)) {
						var ml = pl as PlateLoad;
						switch(ml.LoadType) {
							case PlateLoadType.Uniform:
							case PlateLoadType.Linear:
							case PlateLoadType.LinearMesh:
								return new Core.Utility.Reflection.UnitsAttribute(ETUnit.PRESSURE_UNIT);
							case PlateLoadType.Hydrostatic:
								// A hydrostatic load is set by fluid density, so the constant is
								// entered as a density and not as a pressure.
								return new Core.Utility.Reflection.UnitsAttribute(ETUnit.DENSITY_UNIT);
							case PlateLoadType.TemperatureChange:
								return new Core.Utility.Reflection.UnitsAttribute(ETUnit.TEMPERATURE_UNIT);
							case PlateLoadType.ThermalGradient:
								return new Core.Utility.Reflection.UnitsAttribute(
									ETUnit.TEMPERATURE_GRADIENT_UNIT);
							default:
								throw new IXRARIXException("Added new PlateLoadType?");
						}
					}

					if(t == typeof(AreaSideLoad)) {
						var ml = pl as AreaSideLoad;

						if(ml.IsForce) {
							return new Core.Utility.Reflection.UnitsAttribute(ETUnit.LINEAR_FORCE_UNIT);
						}
						else if(ml.IsMoment) {
							return new Core.Utility.Reflection.UnitsAttribute(ETUnit.LINEAR_MOMENT_UNIT);
						}
						else if(ml.IsRotation) {
							return new Core.Utility.Reflection.UnitsAttribute(ETUnit.ANGLE_UNIT);
						}
						else if(ml.IsSettlement) {
							return new Core.Utility.Reflection.UnitsAttribute(ETUnit.LENGTH_SMALL_UNIT);
						}
						else {
							throw new IXRARIXException("Added new AreaSideLoad type?");
						}
					}
				}
			}
			return base.UnitsAttribute(propertyName);
		}

		/// <summary>
		/// Incrments don't need to be added in this case, force readonly.  Only do this
		/// if all are the same type.
		/// </summary>
		public override bool IsPropertyReadOnly(string propertyName) {
			if(propertyName == IncrementPropStr) {
				//Add to the scale all loads should be the same time
				//Their editor isn't known here, so can't directly call editor.SetAddIncrement()
				var pl = mLoads.FirstOrDefault();

				// With no loads, this falls through to the base answer instead of treating the
				// field as read-only.
				if(pl != null) {
					var firstType = pl.GetType();

					// The field becomes read-only as soon as any load differs in exact runtime
					// type from the first, because one unit cannot fit them all.
					return mLoads.Any(l => l.GetType() != firstType);
				}
			}
			return base.IsPropertyReadOnly(propertyName);
		}

		/// <summary>
		/// Increments and factor can't be zero both or there would nothing.  Throw an error in that case.
		/// </summary>
		public string IsValid() {
			// Both values are zero-checked with DoubleUtility's tolerance, and this combination
			// would turn every load to zero. Any other combination is valid, including a negative
			// factor.
			if(DoubleUtility.IsZero(mFactor) && DoubleUtility.IsZero(mIncrement)) {
				return "Factor and increment values cannot both be zero";
			}

			// Null means valid. A non-null result is the message to show the user.
			return null;
		}

		#endregion

		#region Implementation

		private const string IncrementPropStr = "Increment";

		private double mFactor;

		private double mIncrement;

		private List<Load> mLoads;

		#endregion
	}
}
