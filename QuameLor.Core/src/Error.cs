using System;

namespace QuameLor.Core
{
    /// <summary>
    /// An exception whose message is meant to be shown to the user, together with an optional
    /// dialog caption.
    /// </summary>
    public class Error : System.Exception
    {
        /// <summary>
        /// Title bar caption to use when displaying message in UI
        /// </summary>
        string mCaption;

        /// <summary>
        /// Instantiate a non-generic exception we can display within the app, optionally with a specific caption in
        /// the title bar of an error message dialog.
        /// </summary>
        /// <param name="text">Error description</param>
        /// <param name="caption">Title bar caption of any message box created to convey this exception info.</param>
        public Error(string text, string caption = null)
            : base(text)
        {
            // A null caption is kept as null; callers choose their own default title.
            Caption = caption;
        }

        /// <summary>
        /// Recommended title bar caption to use in message boxes used to convey this exception.
        /// </summary>
        public string Caption
        {
            get { return mCaption; }
            private set { mCaption = value; }
        }

        public override string ToString()
        {
            // Returns only the message, with no type name or stack trace, so the text is fit to
            // show in a message box.
            return Util.StringOrEmpty(base.Message);
        }
    }
}
