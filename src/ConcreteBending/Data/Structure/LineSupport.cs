/*
 * Declares LineSupport as a Member subclass that adds no members of its own.
 */
namespace IXRARIX.ConcreteBending.Data.Structure
{
  public class LineSupport:Member
  {
  } //LineSupport
} //IXRARIX.ConcreteBending.Data.Structure
