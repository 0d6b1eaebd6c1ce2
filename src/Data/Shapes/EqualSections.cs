using System.Collections.Generic;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Data.Shapes;

// Tolerant of null inputs (Null == Null => true)
public class EqualSections : IEqualityComparer<ISection>
{
    static readonly EqualSections instance = new();
    public static EqualSections Instance => instance;

    EqualSections(){}

    public bool Equals(ISection x, ISection y)
    {
        if (ReferenceEquals(x, y)) return true;
        if (x is null) return false; // Null compare like other natives, (null == null) => true.  If other is null, false.
        if (y is null) return false;
        return x.IsSameShape(y);
    }

    /// <summary>
    /// Shape equality has no hash defined here, so every section hashes to 0 and hashed lookups
    /// fall back to Equals on each entry.
    /// </summary>
    public int GetHashCode(ISection obj) => 0;
}
