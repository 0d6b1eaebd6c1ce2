/*
 * Keeps an editable copy of a masonry material's ID, Fm, block type and grout spacing, and
 * rebuilds an immutable Masonry from them together with the E, Nu, Alpha and Gamma held by the
 * MaterialBuilder base. EnumConverter gives display labels for the two enum properties. The binary
 * format stores those enums as 16-bit numbers, while the XML format stores them by member name and
 * reads them back through Enum.Parse.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Xml.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;

using static IXRARIX.Data.Materials.Masonry;
using static IXRARIX.Data.Materials.Masonry.BlockType;
using XElement = System.Xml.Linq.XElement;
using XmlAttribute = System.Xml.Linq.XAttribute;

namespace IXRARIX.Data.Materials.Builders {
  public class MasonryBuilder : MaterialBuilder, IMasonry, IMaterial, IMeshMaterial {
    public MasonryBuilder(IMasonry masonry) : base(masonry) {
      Fm = masonry.Fm;
      GroutSpacing = masonry.GroutSpacing;
      ID = masonry.ID;
      Type = masonry.Type;
    }

    public Masonry ToMasonry() {
      return new Masonry(E, Nu, Alpha, Gamma, ID, Fm, Type, GroutSpacing, IsCustom);
    }
    public override Material ToMaterial() { return ToMasonry(); }

    public string ID { get; set; }
    public BlockType Type { get; set; }
    public Grout GroutSpacing { get; set; }
    public double Fm { get; set; }

    /// <summary>
    /// Returns a label-to-value map for the two enum properties; for example, the label 24" o.c.
    /// maps to Grout.AT_24. Any other property name falls through to the base.
    /// </summary>
    public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName) {
      switch (propertyName) {
        case nameof(GroutSpacing): return mGroutMap;
        case nameof(Type): return mBlockTypeMap;
        default: return base.EnumConverter(propertyName);
      }
    }
    protected override IReadOnlyList<string> PreferedPropertyOrder {
      get { return mProps; }
    }

    static MasonryBuilder() {
      mGroutMap = new Dictionary<string, Enum> {
        { "No grout", Grout.None }, { "48\" o.c.", Grout.AT_48 }, { "40\" o.c.", Grout.AT_40 },
        { "36\" o.c.", Grout.AT_36 }, { "32\" o.c.", Grout.AT_32 }, { "24\" o.c.", Grout.AT_24 },
        { "18\" o.c.", Grout.AT_18 }, { "16\" o.c.", Grout.AT_16 }, { "12\" o.c.", Grout.AT_12 },
        { "Fully grouted", Grout.Full}, { "Other", Grout.Other }
      };
      mBlockTypeMap = new Dictionary<string, Enum> {
        { "Light Weight", Concrete_Light }, {"Medium Weight", Concrete_Medium}, {"Normal Weight", Concrete_Normal},
        { "Clay", Clay }, { "Other", BlockType.Other }
      };
      // The ordering list covers this class's four properties followed by the inherited E, Nu,
      // Alpha and Gamma.
      mProps = new[] { "ID", "GroutSpacing", "Type", "Fm", "E", "Nu", "Alpha", "Gamma" }.ToImmutableList();
    }
    static Dictionary<string, Enum> mGroutMap;
    static Dictionary<string, Enum> mBlockTypeMap;
    static ImmutableList<string> mProps;

    public override void Write(BinaryWriter stream) {
      // The version is written before and after the fields, and Read checks both copies, so they
      // must be changed together.
      stream.Write(20150326);//Version
      base.Write(stream);
      stream.Write(ID);
      stream.Write(Fm);
      // Enums are stored by underlying value as shorts, so reordering or renumbering BlockType or
      // Grout members changes the meaning of saved files; Read casts the number straight back.
      stream.Write((short)Type);
      stream.Write((short)GroutSpacing);
      stream.Write(20150326);
    }

    public override void Read(BinaryReader stream) {
      var version = ReadFile.CheckVersion(stream, "MasonryBuilder", 20150326);
      base.Read(stream);
      ID = stream.ReadString();
      Fm = stream.ReadDouble();
      Type = (BlockType)stream.ReadInt16();
      GroutSpacing = (Grout)stream.ReadInt16();
      ReadFile.DoubleCheckVersion(stream, version);
    }

    public override XElement Write() {
      var xMAS = base.Write();
      // ID is written under the tag Name, and Read looks up that same tag.
      xMAS.Add(new XElement("Name", ID));
      xMAS.Add(new XElement("Fm", Fm));
      // Enums are written by member name, such as AT_24, rather than by the editor label, so
      // ParseEnum can turn them back with Enum.Parse.
      xMAS.Add(new XElement("BlockType", Type.ToString()));
      xMAS.Add(new XElement("GroutSpacing", GroutSpacing.ToString()));
      return xMAS;
    }

    public override void Read(XElement xMasonry, bool isCustom) {
      base.Read(xMasonry, isCustom);
      ID = xMasonry.ParseString("Name");
      Fm = xMasonry.ParseDouble("Fm");
      Type = ParseEnum<BlockType>(xMasonry, "BlockType");
      GroutSpacing = ParseEnum<Grout>(xMasonry, "GroutSpacing");
      // Validation runs on the fully built Masonry, so invalid XML throws IXRARIXException instead
      // of yielding a builder.
      var msg = ToMaterial().IsValid();
      if (msg != null)
        throw new IXRARIXException(msg);
    }

    /// <summary>
    /// Enum.Parse is case-sensitive here and throws for text that is neither a member name nor a
    /// number, so a bad tag value fails Read before validation runs.
    /// </summary>
    private static T ParseEnum<T>(XElement parent, string tag) {
      var txt = parent.ParseString(tag);
      return (T)Enum.Parse(typeof(T), txt);
    }
  }
}
