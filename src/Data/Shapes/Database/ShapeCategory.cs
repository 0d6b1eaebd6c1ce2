/*
 * Holds a named group of database shapes that must all share one runtime type, plus an optional
 * image path. The type is either passed to the constructor or taken from the first item added, and
 * Add checks every held item against it. WriteXML emits the heading, type name, optional image and
 * each shape through its builder. The sort methods sort a copy made with the copy constructor and
 * return it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;

using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Shapes.Database
{
    public class ShapeCategory : DatabaseCategory<DB_Base>
    {
        public ShapeCategory(string dbCategory, string imagePath, Type shapeType)
        {
            Debugging.AssertString(dbCategory, "dbCategory sent to ShapeCategory");

            mHeading = dbCategory;
            mImagePath = imagePath;
            ContainedShapeType = shapeType;
        }

        public ShapeCategory(ShapeCategory toCopy) : base(toCopy)
        {
            mImagePath = toCopy.mImagePath;
            ContainedShapeType = toCopy.ContainedShapeType;
        }

        public string DatabaseShapeCategory
        {
            get
            {
                return mHeading;
            }
        }

        public override void Add(IEnumerable<DB_Base> newItems)
        {
            base.Add(newItems);

            if (mItems.Any())
            {
                // When no type was given, the first item's type becomes the category type and
                // stays fixed; the check runs after base.Add, so on failure the mismatched items
                // are already in mItems.
                ContainedShapeType = ContainedShapeType ?? mItems.First().GetType();

                if (!mItems.All(shape => shape.GetType() == ContainedShapeType))
                    throw new IXRARIXException("All shapes in a category must be of the same type");
            }
        }

        public bool Remove(DB_Base shape)
        {
            if (mItems.Remove(shape))
                return true;
            
            // We may have an equivalent shape with a different
            // user name
            DB_Base found = mItems.FirstOrDefault(s => s.Path == shape.Path);
            // Only the first shape with a matching Path is removed.
            if (found == null)
                return false;

            return mItems.Remove(found);
        }

        public string Image
        {
            get
            {
                // An explicit image path wins; otherwise the image comes from the contained type,
                // and with neither the result is null.
                return mImagePath ?? (ContainedShapeType != null ? ShapeImage.Image(ContainedShapeType, true) : null);
            }
        }

        public Type ContainedShapeType
        {
            get; 
            private set;
        }

        public XElement WriteXML()
        {
            // A category built with a null type and never given items still has no type here.
            Debugging.AssertObject(ContainedShapeType, "don't write shape category with undefined type");

            XElement element = new XElement("ShapeClass");

            element.Add(new XElement("DatabaseShapeCategory", mHeading));
            element.Add(new XElement("ShapeType", ContainedShapeType.Name));
            if (mImagePath != null)
                element.Add(new XElement("CategoryImage", mImagePath));
            foreach (DB_Base shape in mItems)
                element.Add(shape.ToBuilder().Write());

            return element;
        }

        public ShapeCategory SortByArea()
        {
            ShapeCategory result = new ShapeCategory(this);
            // Null entries sort first; the rest go by Area, smallest first.
            result.mItems.Sort(delegate(DB_Base x, DB_Base y)
            {
                if (x == null && y == null)
                    return 0;
                else if (x == null)
                    return -1;
                else if (y == null)
                    return 1;
                return x.Area.CompareTo(y.Area);
            });
            return result;
        }

        public ShapeCategory SortByAreaDescending()
        {
            ShapeCategory result = SortByArea();
            // Reversing the ascending copy puts the largest areas first and any null entries last.
            result.mItems.Reverse();
            return result;
        }

        public DB_Base Shape(int index)
        {
            return mItems[index];
        }
        
        readonly string mImagePath;
    }
}
