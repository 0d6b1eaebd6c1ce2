/*
 * Presents one line support member in a property grid. Reads come from the wrapped member, while
 * each setter builds a fresh copy of it in Template carrying the new value, which the caller can
 * pick up. ClearTemplates drops that copy and the end-point templates. The two UILocation objects
 * expose the member's start and end nodes, and in template mode the constructor makes sure those
 * nodes exist and lie apart. Visible, DisplayName and EnumConverter adjust how the grid shows the
 * properties.
 */
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;

namespace IXRARIX.ConcreteBending.Management.ViewModels.Model
{
   [DisplayName("Line Support")]
   public class UILineSupport : UIObject, IUIMember
   {
      private Member mOriginal;
      private Member mTemplate;
      private bool mIsTemplate;
      private UILocation mUILocation1;
      private UILocation mUILocation2;

      /// <summary>Typical constructor</summary>
      public UILineSupport(Member m, LoadCase currentCase, bool isTemplate = false)
      {
         Debugging.AssertObject(m, "member sent to UILineSupport");
         mOriginal = m;
         mTemplate = null;
         mIsTemplate = isTemplate;
         // In template mode the member passed in is changed in place: missing nodes are created so
         // that both UILocation wrappers have a node to show.
         if (mIsTemplate && m.Node1 == null)
            m.Node1 = new Node();
         if (mIsTemplate && m.Node2 == null)
            m.Node2 = new Node();
         // Nodes closer than a squared distance of 0.001 are treated as coincident, and Node2 is
         // then moved 1000 along X from Node1; for example, both nodes at X 0 leave Node2 at X
         // 1000, so the placeholder has a nonzero length.
         if (mIsTemplate && m.Node1.DistanceSquaredTo(m.Node2) < 0.001)
            m.Node2.X = m.Node1.X + 1000;
         mUILocation1 = new UILocation(m.Node1, "Start");
         mUILocation2 = new UILocation(m.Node2, "End");
      }

      public void Update(Member m)
      {
         // Only the wrapped member is replaced; the location wrappers keep their old nodes until
         // ClearTemplates points them at the new member's nodes.
         mOriginal = m;
      }

      #region Public Properties

      [Description("Enter a descriptive name for the line support.  Good names help you locate and sort results and filter graphic views.")]
      [Category("General")]
      [DisplayName("Name")]
      public string Name
      {
         get { return mOriginal.Name; }
         set
         {
            // The template is cleared first, so setting the current name again discards any
            // pending edit instead of keeping it.
            mTemplate = null;
            if (value != Name)
            {
               mTemplate = new Member(mOriginal);
               mTemplate.Name = value;
            }
         }
      }

      [Category("Support Properties")]
      [DisplayName("Thickness")]
      [Units(Core.Units.ETUnit.LENGTH_SMALL_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
      [Description("Thickness of the support.")]
      public double Dimension2
      {
         get { return mOriginal.Width; }
         set
         {
            // Unlike Name and SupportType, this setter copies the member even when the value is
            // unchanged; each setter starts from the original, so Template holds only the most
            // recently edited property.
            mTemplate = new Member(mOriginal);
            mTemplate.Width = value;
         }
      }

      [Description("Moment fixity at the base of the support.  Custom stiffness can be accomplished using a specified spring stiffness.")]
      [Category("Support Properties")]
      [DisplayName("Support")]
      public LineSupportType SupportType
      {
         get { return mOriginal.LineSupportType; }
         set
         {
            mTemplate = null;
            if (value != mOriginal.LineSupportType)
            {
               mTemplate = new Member(mOriginal);
               mTemplate.LineSupportType = value;
            }
         }
      }

      [DisplayName("Spring Stiffness")]
      [Category("Support Properties")]
      [Units(Core.Units.ETUnit.LINEAR_ROTATIONAL_STIFFNESS_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
      [Description("What is the flexural stiffness to be used for the spring at the support base.  Stiffness is per unit length.")]
      public double SpringStiffness
      {
         get { return mOriginal.LineSupportSpringStiffness; }
         set
         {
            mTemplate = new Member(mOriginal);
            mTemplate.LineSupportSpringStiffness = value;
         }
      }

      #region Support interface

      public UILocation Location1
      {
         get { return mUILocation1; }
      }

      public UILocation Location2
      {
         get { return mUILocation2; }
      }

      [Description("Total length of the support, defined by the end point locations.")]
      [Category("General")]
      [Units(Core.Units.ETUnit.LENGTH_LARGE_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
      [DisplayName("Length")]
      public double BeamLength
      {
         get { return mOriginal.Length; }
      }

      #endregion

      // Special ********************************************************************************

      [Browsable(false)]
      public Member WrappedMember
      {
         get { return mOriginal; }
      }

      [Browsable(false)]
      public Member Template
      {
         get { return mTemplate; }
      }

      #endregion

      public void ClearTemplates()
      {
         mTemplate = null;
         mUILocation1.Template = null;
         mUILocation2.Template = null;
         // The locations are re-pointed at the current original's nodes, which also picks up a
         // member given to Update.
         mUILocation1.Wrapped = mOriginal.Node1;
         mUILocation2.Wrapped = mOriginal.Node2;
      }



      public override bool Visible(string propertyName, string categoryName)
      {
         var visible = true;
         if (visible == false)
         {
            return visible;
         }

         switch (propertyName)
         {
            // Template supports have placeholder ends, so their length is hidden.
            case nameof(BeamLength):
               visible = !mIsTemplate;
               break;
            case nameof(SpringStiffness):
               // SupportType reads the original member, so this follows the saved support type,
               // not a pending template.
               visible = SupportType == LineSupportType.Spring;
               break;
            
         }

         return visible;
      }



      public override string DisplayName(string propertyName)
      {
         // In template mode the Name row is labelled as a prefix rather than a full name.
         if (mIsTemplate && propertyName == nameof(Name))
         {
            return "Name Prefix";
         }

         return base.DisplayName(propertyName);
      }



      public override bool IsPropertyReadOnly(string propertyName)
      {
         return base.IsPropertyReadOnly(propertyName);
      }

      /// <summary>
      /// Built once on first use and shared by every instance; it maps the names given by
      /// ModelEnumns.Name to the line support types.
      /// </summary>
      private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mSupportTypeMap = MakeLazyMap(ModelEnumns.LineSupportTypes,
                                                                                                               s => ModelEnumns.Name(s));

      public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
      {
         if (propertyName == nameof(SupportType))
         {
            return mSupportTypeMap.Value;
         }
         // Properties other than SupportType get no enum map.
         return null;
      }
   }
}
