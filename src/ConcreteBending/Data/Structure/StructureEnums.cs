namespace IXRARIX.ConcreteBending.Data.Structure
{
	/// <summary>
	/// Where a beam sits relative to the slab (ModelEnumns.Name gives the labels).
	/// </summary>
	public enum BeamOffset
	{
		DropppedBelowConcreteModel,
		CenteredOnConcreteModel,
		RaisedAboveConcreteModel
	}

	/// <summary>
	/// The rotational restraint of a wall (line support) about its own axis.
	/// </summary>
	public enum LineSupportType
	{
		Fixed,
		Pinned,
		Spring
	}

	/// <summary>
	/// The restraint of one direction of a column (point support).
	/// </summary>
	public enum PointSupportType
	{
		Fixed,
		Free,
		SpecifiedK
	}

	public enum PointSupportShape
	{
		Square,
		Rectangle,
		Circle,
		IShape
	}

	public enum LoadPointShape
	{
		Square,
		Rectangle,
		Circle,
		Octagon
	}

	/// <summary>
	/// What a member of the model is: a beam or a wall (line support).
	/// </summary>
	public enum MemberSource
	{
		Beam,
		LineSupport
	}

	/// <summary>
	/// Describes how a point is specified: at a model object or at given coordinates.
	/// </summary>
	public enum PointType
	{
		Node,
		SpecifiedPoint
	}
}
