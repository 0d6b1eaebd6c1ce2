/*
 * Holds header text exactly as given, with no markup stripping; the text cannot change after
 * construction.
 */
namespace IXRARIX.UI.Validation
{
    public class Header
    {
        private string mText;

        public Header(string text)
        {
            Text = text;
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
