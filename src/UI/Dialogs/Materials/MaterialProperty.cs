/*
 * Immutable holder for four strings: a display name, a sub-header, a description and a property
 * name. The constructor sets them once, read-only getters expose them, and no value is checked, so
 * nulls pass through as given.
 */
namespace IXRARIX.UI.Dialogs.Materials
{
   public class MaterialProperty
   {
      public string DisplayName { get => _displayName; }
      public string SubHeader { get => _subHeader; }
      public string Description { get => _description; }
      public string PropertyName { get => _propertyName; }
      public MaterialProperty(string displayName, string subHeader, string description, string propertyName)
      {
         _displayName = displayName;
         _subHeader = subHeader;
         _description = description;
         _propertyName = propertyName;
      }

      private readonly string _displayName;
      private readonly string _subHeader;
      private readonly string _description;
      private readonly string _propertyName;
   }
}
