/*
 * Holds one table value together with its owning column. Depending on that column's type, the
 * value is stored as text, as an integer or as a double, with an optional footnote and two extreme
 * flags. Each constructor checks that the owner's ColumnType matches the kind of value it takes,
 * so formatting can later switch on the column type alone. Text formats the value through
 * TextNoFootnote and appends the footnote when one is present. The extreme flags are the only
 * state that can change after construction.
 */
using IXRARIX.Core.Utility;
using System;

namespace IXRARIX.Data.Report
{
    /// <summary>
    /// Represents an individual cell in a table.
    /// A TableCell contains the actual formatted text that would be displayed in a column.
    /// </summary>
    public class TableCell
    {
        /// <summary>
        /// Initializes a new instance of the TableCell class.
        /// </summary>
        public TableCell(ITableColumn owner, String text, String footNote = "")
        {
            Debugging.AssertObject(owner, "owner must be defined");
            Debugging.CheckCondition(owner.ColumnType == ColumnType.Text);
            Debugging.AssertObject(text, "text must be defined");
            mOwner = owner;
            mText = text;
            mFootnote = footNote;
        }

        public TableCell(ITableColumn owner, Int32 integer, String footNote = "")
        {
            Debugging.AssertObject(owner, "owner must be defined");
            Debugging.CheckCondition(owner.ColumnType == ColumnType.Integer);
            mOwner = owner;
            mInteger = integer;
            mFootnote = footNote;
        }

        public TableCell(ITableColumn owner, Double physical, String footNote = "")
        {
            Debugging.AssertObject(owner, "owner must be defined");
            Debugging.CheckCondition(owner.ColumnType == ColumnType.Physical);
            mOwner = owner;
            mPhysical = physical;
            mFootnote = footNote;
        }

        public ITableColumn OwnerColumn
        {
            get { return mOwner; }
        }

        public Int32 Integer
        {
            get { return mInteger; }
        }

        public Double Physical
        {
            get { return mPhysical; }
        }

        public Boolean IsExtremeLow
        {
            get { return mIsExtremeLow; }
            set { mIsExtremeLow = value; }
        }

        public Boolean IsExtremeHigh
        {
            get { return mIsExtremeHigh; }
            set { mIsExtremeHigh = value; }
        }

        public Boolean IsExtreme
        {
            get { return IsExtremeLow || IsExtremeHigh; }
        }

        public String Text
        {
            get
            {
                // A null or empty footnote gives the bare value text; any other footnote goes
                // through TextWithFootnote.
                return !String.IsNullOrEmpty(mFootnote) ? TextWithFootnote() : TextNoFootnote();
            }
        }

        private String TextNoFootnote()
        {
            switch (OwnerColumn.ColumnType)
            {
                case ColumnType.Text:
                    {
                        return mText;
                    }
                case ColumnType.Integer:
                    {
                        // Int32.MaxValue marks a missing integer, so it is shown as "-NA-" instead
                        // of its digits.
                        return Integer != Int32.MaxValue ? Integer.ToString() : "-NA-";
                    }
                case ColumnType.Physical:
                    {
                        // Physical values are formatted by the owning column, which applies its
                        // unit and shows NaN or infinity as "-NA-".
                        return OwnerColumn.PhysicalText(Physical);
                    }
                default:
                    // Any column type not handled above throws instead of producing text.
                    throw new NotImplementedException("Add a new column type?");
            }
        }

        private String TextWithFootnote()
        {
            // Spaces are removed from inside the footnote and the same number of spaces is put
            // back in front of it, so the overall length is kept. For example, value "5" with
            // footnote "a b" gives "ab" with a difference of 1, then "  (ab)", so the result is "5
            // (ab)".
            var theFootnote = mFootnote.Replace(" ", "");
            int difference = mFootnote.Length - theFootnote.Length;
            theFootnote = " (" + theFootnote + ")";
            if (difference > 0)
            {
                for (int i = 0; i < difference; i++)
                {
                    theFootnote = " " + theFootnote;
                }
            }
            return TextNoFootnote() + theFootnote;
        }

        /// <summary>
        /// Returns the formatted text associated with this cell.
        /// </summary>
        public override String ToString()
        {
            return Text;
        }

        private readonly String mText;

        private readonly String mFootnote;

        private readonly ITableColumn mOwner;

        private readonly Int32 mInteger;

        private readonly Double mPhysical;

        /// <summary>
        /// These two flags are not set by any constructor; IsExtreme reports true when either of
        /// them is set.
        /// </summary>
        private Boolean mIsExtremeLow, mIsExtremeHigh;
    }
}
