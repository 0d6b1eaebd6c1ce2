using IXRARIX.Core.Engineering.Results;
using IXRARIX.Design.Members.Results;

namespace IXRARIX.Design.Members.Concrete
{
	public partial class ConcreteColumnCheckProcess
	{
		public partial class ShearForceSet
		{
			/// <summary>
			/// Vy shear pairs with the Mz moment and Vz shear with the My moment.
			/// </summary>
			public ShearForceSet(CheckPoint point, MemberForce direction)
				: this(Force(point, direction), Force(point, direction == MemberForce.Vz ? MemberForce.My : MemberForce.Mz),
				       Force(point, MemberForce.Fx), direction)
			{
			}
		}
	}
}
