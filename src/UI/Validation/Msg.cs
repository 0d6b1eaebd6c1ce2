/*
 * Holds a message line with each shortest "<...>" span removed, so "a<br/>b" becomes "ab"; the
 * text cannot change after construction.
 */
using System.Text.RegularExpressions;

namespace IXRARIX.UI.Validation
{
    public class Msg
    {
        private string mText;

        public Msg(string text)
        {
            Text = Regex.Replace(text, "<.*?>", string.Empty); //Strip HTML
        }

        public string Text
        {
            get
            {
                return this.mText;
            }

            private set
            {
                this.mText = value;
            }
        }
    }
}
