/*
 * Holds an error line with every angle-bracketed span removed by a lazy regex, so "<b>Bad</b>
 * value" is stored as "Bad value".
 */
using System.Text.RegularExpressions;

namespace IXRARIX.UI.Validation
{
    public class Err
    {
        private string mText;

        public Err(string text)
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
