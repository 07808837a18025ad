using QuameLor.Core.Logging;
using QuameLor.Core.Properties;

namespace QuameLor.Core
{
    /// <summary>
    /// Data class for signature field information (position, page, name)
    /// </summary>
    public class EmptySignatureFieldInfo
    {
        /// <summary>
        /// Page to add the signature field to (1-based indexing)
        /// </summary>
        public int Page;

        /// <summary>
        /// Bounding rectangle (X) for the signature field
        /// </summary>
        public double X;

        /// <summary>
        /// Bounding rectangle (Y) for the signature field (low left corner, 0 in this dimension is the bottom of the page)
        /// </summary>
        public double Y;

        /// <summary>
        /// Bounding rectangle (width) for the signature field
        /// </summary>
        public double Width;

        /// <summary>
        /// Bounding rectangle (height) for the signature field
        /// </summary>
        public double Height;

        /// <summary>
        /// Name of the signature field
        /// </summary>
        public string Name;

        /// <summary>
        /// Human readable information about the signature field (a string)
        /// </summary>
        public override string ToString()
        {
            // A null Name is shown through StringValueOrNullStr rather than as an empty string.
            return string.Format(Resources.EmptySignatureFieldInfo_ToString, Util.StringValueOrNullStr(Name), Page);
        }
    }
}
