using System.Collections;

namespace IXRARIX.Data
{
    /// <summary>
    /// A property value that holds further properties by key; an inspector shows each entry as a
    /// property of its own.
    /// </summary>
    public interface IDynamicProperties : IDictionary
    {
    }
}
