/*
 * Returns the first combo box item, in collection order, that matches a predicate, or null when
 * none does.
 */
using System.Windows.Forms;

namespace App
{
    public static class ComboBoxExtensions
    {
        public static object FindItem(this ComboBox.ObjectCollection items, System.Func<object, bool> predicate)
        {
            foreach (var item in items)
            {
                if (predicate(item)) return item;
            }
            return null;
        }
    }
}
