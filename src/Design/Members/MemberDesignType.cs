/*
 * Names the material or design family a member is checked under.
 */
namespace IXRARIX.Design.Members
{
	public enum MemberDesignType
	{
		ConcreteColumn,
		ConcreteBeam,
		
		Generic,
		ColdForm,
		Wood,
		Steel,
		Aluminum
	}
}
