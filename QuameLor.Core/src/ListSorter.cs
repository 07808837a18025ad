using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace QuameLor.Core
{
    /// <summary>
    /// Sorts the items of a list view by one column; a subclass says how the values of a column compare.
    /// </summary>
    public abstract class ListSorter : IComparer
    {
        protected ListSorter(int sortColumn, SortOrder order, bool ignoreCase)
        {
            SortColumn = sortColumn;
            OrderOfSort = order;
            IgnoreCase = ignoreCase;
        }

        public int SortColumn { get; set; }

        public SortOrder OrderOfSort { get; set; }

        public SortOrder Order
        {
            get { return OrderOfSort; }
            set { OrderOfSort = value; }
        }

        public bool IgnoreCase { get; }

        public int Compare(object x, object y)
        {
            return CompareValuesInColumn(x as ListViewItem, y as ListViewItem, SortColumn);
        }

        /// <summary>
        /// Compares the two items in the column; the result already follows OrderOfSort.
        /// </summary>
        protected abstract int CompareValuesInColumn(ListViewItem lvi1, ListViewItem lvi2, int column);

        protected int CompareStrings(string s1, string s2)
        {
            return string.Compare(s1, s2, IgnoreCase, CultureInfo.CurrentCulture);
        }
    }
}
