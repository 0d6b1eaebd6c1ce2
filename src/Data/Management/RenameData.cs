/*
 * Holds the settings for a rename as properties for a property-grid UI. These are the object type
 * choice, sort order, prefix, start number and increment. Rename.Run reads them and calls Include
 * to filter items. The prefix is worked out on first read from the chosen type. It is reset
 * whenever the type changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.Management {
public class RenameData : UIObject {
    readonly List<string> mOptions;
    NameOrder mOrder;
    string mPrefix;
    int mStartNumber;
    int mIncrement;
    string mObjectType;

    static readonly Lazy<IReadOnlyList<NameOrder>> mOrders = EnumHelpers.BuildLazyCollection<NameOrder>();
    /// <summary>
    /// Shows each order in the UI with spaces in place of underscores, such as "X Y Z", mapped back
    /// to its enum value.
    /// </summary>
    static readonly Lazy<IReadOnlyDictionary<string, Enum>> mOrderMap = UIObject.MakeLazyMap(mOrders.Value, e => e.ToString().Replace("_", " "));

    public RenameData(IEnumerable<string> typeOptions) {
        Debugging.AssertObject(typeOptions, "typeOptions sent to Renamer");

        mOrder = NameOrder.X_Y_Z;
        mPrefix = null;
        mStartNumber = 1;
        mIncrement = 1;
        mOptions = typeOptions.ToList();

        Debugging.AssertCondition(mOptions.Any(), "empty typeOptions sent to Renamer");

        // Defaults to the first type option, so the Prefix getter can work out a prefix at once.
        mObjectType = StringDropDownOptions("ObjectType").FirstOrDefault();
    }

    [DisplayName("Rename what?"), Category("Rename"), StringComboBox, Description("Selects the items to rename. If you have selected objects in the model, you will\r\nhave the option to rename only those objects.")]
    public string ObjectType {
        get => mObjectType;
        set {
            if (mObjectType != value) {
                mObjectType = value;
                // Clearing the prefix makes the Prefix getter derive a new one from the new type.
                mPrefix = null;
            }
        }
    }

    [DisplayName("Order"), Description("Objects are sorted based on the order shown and the new names are applied based on this order. "), Category("Rename")]
    public NameOrder Order {
        get => mOrder;
        set {
            if (mOrder != value) {
                mOrder = value;
            }
        }
    }

    [Category("Rename"), DisplayName("Name prefix"), Description("Each name may optionally be preceded by the prefix shown.  Careful selection of prefix names\r\nwill give you greater control when viewing your model graphically as well as sorting and finding results.")]
    public string Prefix {
        get {
            // Uses the first character of the second space-separated word: "All Beams" gives "B".
            // A user-set prefix stays until ObjectType changes.
            if (mPrefix == null && mObjectType != null) {
                var parts = mObjectType.Split(' ');
                if (parts[1] != null) {
                    mPrefix = parts[1][0].ToString();
                }
            }
            return mPrefix;
        }
        set {
            if (mPrefix != value) {
                mPrefix = value;
            }
        }
    }

    [DisplayName("Starting number"), Description("Specifies the starting number.  Names are created by combining the prefix and the number."), Category("Rename")]
    public int StartNumber {
        get => mStartNumber;
        set { mStartNumber = value; }
    }

    [Description("This number is added to the previous number each time a new name is generated."), DisplayName("Increment by"), Category("Rename")]
    public int Increment {
        get => mIncrement;
        set {mIncrement = value;}
    }

    public string IsValid() {
        // Increment is checked first; a start number of zero passes.
        return mIncrement <= 0 ? "Increment must be positive." : mStartNumber < 0 ? "Start number must be positive." : null;
    }

    public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        => propertyName == "Order" ? mOrderMap.Value : base.EnumConverter(propertyName);

    public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
        => propertyName == "ObjectType" ? mOptions.ToList() : base.StringDropDownOptions(propertyName);

    /// <summary>
    /// True when the lower-cased type name, or typeName if given, occurs in ObjectType, and, if
    /// ObjectType contains "select", the item is also selected. "Selected Beams" with type Beam
    /// includes only selected beams.
    /// </summary>
    public bool Include<T>(T item, string typeName) where T : BaseData {
        var o = ObjectType.ToLower();
        var t = (typeName ?? typeof(T).Name).ToLower();
        return item != null && o.Contains(t) && (!o.Contains("select") || item.IsSelected) ;
    }
}
}
