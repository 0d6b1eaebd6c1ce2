/*
 * Declares Beam as a Member subclass that adds no members of its own.
 */
namespace IXRARIX.ConcreteBending.Data.Structure
{
  public class Beam:Member
  {
  } //Beam
} //IXRARIX.ConcreteBending.Data.Structure
