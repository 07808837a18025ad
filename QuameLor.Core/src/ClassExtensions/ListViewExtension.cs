using System.Windows.Forms;

namespace QuameLor.Core.ClassExtensions
{
    public static class ListViewExtension
    {
        private const string SortUp = " \u25B2";
        private const string SortDown = " \u25BC";

        /// <summary>
        /// Sorts by the clicked column with the list's ListSorter: ascending first, a second click on the same column
        /// turns the order round.
        /// </summary>
        public static void ColumnClicked(this ListView listView, ColumnClickEventArgs e)
        {
            if (!(listView.ListViewItemSorter is ListSorter sorter))
                return;
            if (sorter.SortColumn == e.Column && sorter.Order == SortOrder.Ascending)
            {
                sorter.Order = SortOrder.Descending;
            }
            else
            {
                sorter.SortColumn = e.Column;
                sorter.Order = SortOrder.Ascending;
            }
            listView.Sort();
            listView.SetSortIcon(sorter.SortColumn, sorter.Order);
        }

        /// <summary>
        /// Marks the sorted column's header with an arrow for the order and clears the mark from the others.
        /// </summary>
        public static void SetSortIcon(this ListView listView, int column, SortOrder order)
        {
            foreach (ColumnHeader header in listView.Columns)
            {
                string text = header.Text ?? string.Empty;
                if (text.EndsWith(SortUp) || text.EndsWith(SortDown))
                    text = text.Substring(0, text.Length - SortUp.Length);
                if (header.Index == column && order != SortOrder.None)
                    text += order == SortOrder.Ascending ? SortUp : SortDown;
                header.Text = text;
            }
        }
    }
}
