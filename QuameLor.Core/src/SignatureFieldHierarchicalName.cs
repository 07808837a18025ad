using System;
using System.Collections.Generic;
using System.Linq;

namespace QuameLor.Core
{
    /// <summary>
    /// Hierarchical name representing a Signature Field parent/child traversal, as a simplified wrapper around
    /// existing string container representation.
    /// </summary>
    public class SignatureFieldHierarchicalName
    {
        /// <summary>
        /// Store the raw member verbatim for future reference
        /// </summary>
        private string mOriginal;

        /// <summary>
        /// Split parts delimited by dots are stored here (call them path elements)
        /// </summary>
        public List<string> Parts;

        public SignatureFieldHierarchicalName(string name)
        {
            // The raw name is kept so that Compare can try an exact match on the whole name before
            // comparing part by part.
            Original = name;
            Parts = new List<string>();// Contains an array of named path elements separated by dots
            if (null != name)
            {
                // Empty segments are kept; for example "A..B" gives three parts, the middle one
                // empty.
                var parts = name.Split('.');
                Parts.AddRange(parts);
            }
        }

        /// <summary>
        /// Get the raw string object this instance was created with
        /// </summary>
        public string Original
        {
            get { return mOriginal; }
            private set { mOriginal = value; }
        }

        /// <summary>
        /// Retrieve the number  of hierarchical parts in this name
        /// </summary>
        public int PartCount
        {
            get
            {
                if (null != Parts)
                {
                    return Parts.Count;
                }

                return 0;
            }
        }

        /// <summary>
        /// Determine if any suffix components (including the complete string as it was specified) are equivalent between the two
        /// hierarchical names.  The given example shows the common suffix to show a comparison is true.  For instance, "Child2.Page8.1" is
        /// accepted if the caller is testing for Document.Child2.Page8.1, and vice versa.
        /// </summary>
        /// <param name="name1">An example name that could be interpreted as [Document.]Children.Page.Field</param>
        /// <param name="name2">An example name that could be interpreted as [Document.]Children.Page.Field</param>
        public static bool Compare(SignatureFieldHierarchicalName name1, SignatureFieldHierarchicalName name2, bool caseSensitive = false)
        {
            SignatureFieldHierarchicalName longerName = null, shorterName = null;
            // A null or empty name never matches anything, not even another empty name.
            if (null == name1 || string.IsNullOrEmpty(name1.Original) || name1.PartCount == 0)
            {
                return false;
            }
            if (null == name2 || string.IsNullOrEmpty(name2.Original) || name2.PartCount == 0)
            {
                return false;
            }
            if (name1.Original.Equals(name2.Original, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            var name1Count = name1.PartCount;
            var name2Count = name2.PartCount;
            if (name1Count >= name2Count)
            {
                longerName = name1;
                shorterName = name2;
            }
            else
            {
                longerName = name2;
                shorterName = name1;
            }

            // Parts are compared from the last one backwards, so "Page8.1" matches
            // "Doc.Child2.Page8.1", but "Child2" does not match "Child2.Page8".
            var shorterNameCount = Math.Min(name1Count, name2Count);
            for (var i = 0; i < shorterNameCount; i++)
            {
                // Both indices count back from the end of their own list; for 4 and 2 parts with i
                // = 0 they are 3 and 1.
                var longIndex1 = longerName.PartCount - (1+i);
                var shortIndex2 = shorterName.PartCount - (1+i);
                var longElmt1 = longerName.Parts[longIndex1];
                var shortElmt2 = shorterName.Parts[shortIndex2];

                if (!longElmt1.Equals(shortElmt2, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
