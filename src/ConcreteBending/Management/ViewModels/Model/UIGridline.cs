/*
 * Wraps one column line for a property grid so that a user's edits go to a private clone, while
 * the line passed in stays untouched. The name and coordinate properties read and write the clone.
 * ModifiedGridline and WrappedGridline hand both copies back to the caller, and HasChanged
 * compares them. Visible shows only the coordinate that fits the line's direction, and IsValid
 * checks the clone against the project's other lines before the caller applies it.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.Data.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IXRARIX.ConcreteBending.Management.ViewModels.Model
{
   [DisplayName("Column Line")]
   public class UIGridline : UIObject
   {
      /// <summary>Typical constructor</summary>
      public UIGridline(ColumnLineXY gl)
      {
         Debugging.AssertObject(gl, "gridline sent to UIGridline");
         // The original is kept for comparison and for removal from the list in IsValid; nothing
         // in this class writes to it.
         mOriginal = gl;
         mTemplate = gl.clone();
      }

      #region member variables

      private ColumnLineXY mOriginal;
      private ColumnLineXY mTemplate;

      #endregion

      #region Public Properties

      [Category("General")]
      [Description("Enter a name for the gridline.")]
      [DisplayName("Name")]
      public string Name
      {
         get { return mTemplate.Label; }
         set
         {
            if (value != Name)
            {
               mTemplate.Label = value;
            }

         }
      }

      [Description("The X coordinate of this vertical column line.")]
      [DisplayName("X Coordinate")]
      [Units(Core.Units.ETUnit.LENGTH_LARGE_UNIT, Core.Units.ETUnitRange.ANY_VALUE)]
      [Category("Position")]
      public double X
      {
         get
         {
            return mTemplate.X;
         }

         set
         {
            // Both ends are rebuilt with the new X and their own Y, so the line moves sideways
            // without changing its extent; for example, start (5,0) and end (5,20) with X set to 8
            // become (8,0) and (8,20).
            if (!DoubleUtility.Equals(value, X))
            {
               mTemplate.StartPos = new Point3D(value, mTemplate.StartPos.Y);
               mTemplate.EndPos = new Point3D(value, mTemplate.EndPos.Y);
            }
         }
      }

      [Description("The Y coordinate of this horizontal column line.")]
      [DisplayName("Y Coordinate")]
      [Units(Core.Units.ETUnit.LENGTH_LARGE_UNIT, Core.Units.ETUnitRange.ANY_VALUE)]
      [Category("Position")]
      public double Y
      {
         get
         {
            return mTemplate.Y;
         }

         set
         {
            // Like the X setter, but it keeps each end's X and replaces only Y.
            if (!DoubleUtility.Equals(value, Y))
            {
               mTemplate.StartPos = new Point3D(mTemplate.StartPos.X, value);
               mTemplate.EndPos = new Point3D(mTemplate.EndPos.X, value);
            }
         }
      }


      // Special ********************************************************************************

      [Browsable(false)]
      public ColumnLineXY ModifiedGridline
      {
         get { return mTemplate; }
      }

      [Browsable(false)]
      public ColumnLineXY WrappedGridline
      {
         get { return mOriginal; }
      }

      [Browsable(false)]
      public bool HasChanged
      {
         get
         {
            // Only the label and the start point are compared; because the X and Y setters always
            // move both ends together, a moved start point is enough to detect a move.
            return mTemplate.Label != mOriginal.Label ||
                   DoubleUtility.NotZero(mTemplate.StartPos.DistanceSquaredTo(mOriginal.StartPos));
         }
      }

      #endregion

      public override bool Visible(string propertyName, string categoryName)
      {
         if (propertyName == nameof(X))
         {
            // A line of direction Y exposes only its X coordinate, and a line of direction X only
            // its Y, so each line shows one editable position.
            return mOriginal.Direction == ColumnLineXY.ETGridLineXYDir.Y;
         }

         if (propertyName == nameof(Y))
         {
            return mOriginal.Direction == ColumnLineXY.ETGridLineXYDir.X;
         }

         return base.Visible(propertyName, categoryName);
      }

      public override bool IsPropertyReadOnly(string propertyName)
      {
         return base.IsPropertyReadOnly(propertyName);
      }

      public string IsValid()
      {
         // The original is removed from a copy of the project's list, so the template is not
         // checked against itself and the project's own lines stay as they are.
         var grid = new List<ColumnLineXY>(CB.Controller.Project.ColumnLines.GridLines);
         grid.Remove(mOriginal);
         return mTemplate.IsValid(grid);
      }
   }

}
