// Stand-in for RSG.CFS14: the cold-formed steel section calculator that LoadCFS drives.
using System;
using System.Collections.Generic;

namespace RSG.CFS14
{
	/// <summary>
	/// The calculator: loads one section of an RSG library ("file|group\section") and gives its
	/// gross properties, its outline and member checks. The RSG library format is not readable
	/// by this stand-in, so loading a section fails and LoadCFS reports the library as faulty.
	/// </summary>
	public class Calculation
	{
		private SectionProperties mProperties;
		private ICFSShape mProfile;

		public float Fy { get; set; }
		public float Fu { get; set; }
		public bool ColdWork { get; set; }

		public void LoadSection(string path)
		{
			mProperties = null;
			mProfile = null;
			throw new NotSupportedException("RSG CFS sections can't be read in this build: " + path);
		}

		public SectionProperties GrossProperties()
		{
			return mProperties ?? throw new InvalidOperationException("No CFS section is loaded.");
		}

		public ICFSShape SectionProfile()
		{
			return mProfile ?? throw new InvalidOperationException("No CFS section is loaded.");
		}

		public MemberUnityCheck MemberCheck(MemberParams parameters, SectionForces loads, bool check)
		{
			throw new NotSupportedException("The RSG CFS member check is not available in this build.");
		}
	}

	/// <summary>Gross section properties; Xl and Yb place the centroid from the left and bottom.</summary>
	public class SectionProperties
	{
		public double Area { get; set; }
		public double Ix { get; set; }
		public double Iy { get; set; }
		public double Ixy { get; set; }
		public double Alpha { get; set; }
		public double J { get; set; }
		public double Sxt { get; set; }
		public double Sxb { get; set; }
		public double Syr { get; set; }
		public double Syl { get; set; }
		public double Xl { get; set; }
		public double Yb { get; set; }
	}

	/// <summary>A library file: its groups, each naming its sections.</summary>
	public class SectionLibrary
	{
		public SectionLibrary(string path)
		{
			throw new NotSupportedException("RSG CFS section libraries can't be read in this build: " + path);
		}

		public IReadOnlyList<SectionLibraryGroup> Groups { get; } = new List<SectionLibraryGroup>();
	}

	public class SectionLibraryGroup
	{
		public string Name { get; set; }
		public IReadOnlyList<string> Sections { get; set; } = new List<string>();
	}
}
