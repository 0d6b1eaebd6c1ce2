using System;

namespace IXRARIX.Core.Annotations
{
	/// <summary>
	/// Marks a parameter, property or field that holds a plain number without a unit.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class ScalarAttribute : Attribute
	{
	}
}
