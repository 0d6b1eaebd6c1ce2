namespace IXRARIX.Design.Members
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using IXRARIX.Design.Members.Concrete;
  using IXRARIX.Core.Interfaces;
  using IXRARIX.Core.Utility;

  /// <summary>
  /// Factory that constructs different parameter objects.
  /// </summary>
  public static class ParameterFactory
  {
    /// <summary>
    /// Caches the types that exist in the member design dynamic link library.
    /// </summary>
    private static Lazy<IReadOnlyList<MemberDesignType>> mTypes = EnumHelpers.BuildLazyCollection<MemberDesignType>(true);

    /// <summary>
    /// Factory that constructs parameter objects.
    /// </summary>
    /// <param name="criteria">Summary of the project's loads and rebar settings</param>
    /// <param name="designType">Type of design</param>
    /// <returns>object that holds parameters for a design</returns>
    public static ParametersBuilder Create(DesignParameterCriteria criteria, MemberDesignType designType)
    {
      switch(designType)
      {
        case MemberDesignType.ConcreteColumn:
          // The flag tells the concrete builder whether it is a column (true) or a beam (false);
          // both share one builder type.
          return new ConcreteParametersBuilder(criteria, true);

        case MemberDesignType.ConcreteBeam:
          return new ConcreteParametersBuilder(criteria, false);

        case MemberDesignType.Generic:
          // Builders other than concrete take only the load summary; the rebar setting in criteria
          // applies to concrete alone.
          return new IXRARIX.Design.Members.Generic.GenericParameters.Builder(criteria.CaseSummary);

        case MemberDesignType.ColdForm:
          return new IXRARIX.Design.Members.CFS.CFSParameters.Builder(criteria.CaseSummary);

        case MemberDesignType.Wood:
          return new IXRARIX.Design.Members.Wood.WoodParameters.Builder(criteria.CaseSummary);

        case MemberDesignType.Steel:
          return new IXRARIX.Design.Members.Steel.SteelParameters.Builder(criteria.CaseSummary);

        case MemberDesignType.Aluminum:
          return new IXRARIX.Design.Members.Aluminum.AluminumParameters.Builder(criteria.CaseSummary);

        default:
          // Every MemberDesignType needs a case here and in Name, or creating and reading that
          // type fail.
          throw new IXRARIXException("designType type not recognized");
      }
    }

    /// <summary>
    /// Version tag, for database file format integrity check... don't just change it!
    /// </summary>
    private const int cVersion = 20180515;

    /// <summary>
    /// Writes an instance of member design parameters.
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="builder"></param>
    public static void Write(BinaryWriter stream, ParametersBuilder builder)
    {
      // The tag is written both before and after the body so a read can detect a builder that
      // wrote or read the wrong number of bytes.
      stream.Write(cVersion);

      // Write the design type, and get the correct ParametersBuilder
      MemberDesignType type = builder.DesignType;
      // Stored as a short; Read must use ReadInt16 and cast back, so enum values must fit in 16
      // bits.
      stream.Write((short)type);
      builder.Write(stream);

      // Version tag
      stream.Write(cVersion);
    }

    /// <summary>
    /// Reads a member design paramters instance.
    /// </summary>
    public static ParametersBuilder Read(BinaryReader stream, IReadReference project)
    {
      // The value returned here is checked again after the body, matching the trailing tag written
      // by Write.
      int doubleVersionCheck = ReadFile.CheckVersion(stream, "ParameterFactory", cVersion);

      // Read the design type
      MemberDesignType type = (MemberDesignType)stream.ReadInt16();

      // Create and read the correct ParametersBuilder
      ParametersBuilder builder = ParameterFactory.Create(DesignParameterCriteria.Default, type);
      // The builder must consume exactly the bytes its Write produced, or the trailing version
      // check fails.
      builder.Read(stream, project);

      ReadFile.DoubleCheckVersion(stream, doubleVersionCheck);

      return builder;
    }

    /// <summary>
    /// Gets the known member design types, as registered in the member design dynamic link library.
    /// </summary>
    public static IReadOnlyList<MemberDesignType> Types
    {
      // The list is built on first access and reused after that.
      get { return mTypes.Value; }
    }

    /// <summary>
    /// Gets the display name associated with the member design type.
    /// </summary>
    /// <param name="type">Member design type</param>
    /// <returns>Display name</returns>
    public static string Name(this MemberDesignType type)
    {
      switch(type)
      {
        case MemberDesignType.ConcreteColumn:
          return "Concrete Column"; 

        case MemberDesignType.ConcreteBeam: 
          return "Concrete Beam";

        case MemberDesignType.Generic: 
          return "Generic";

        case MemberDesignType.ColdForm:          
          return "Cold Form Steel";

        case MemberDesignType.Wood:
          return "Wood";

        case MemberDesignType.Steel:
          return "Steel";

        case MemberDesignType.Aluminum:
          return "Aluminum";

        default:
          throw new IXRARIXException("Add a new MemberDesignType?");
      }
    }
  }
}
