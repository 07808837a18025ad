/*
 * Reapplies localized resources at run time to a form or a tree of controls. Translated properties
 * such as text change, but each control's size and location are put back after every lookup.
 * ApplyResources works down through child controls, ListView columns and MenuStrip items. Submenus
 * are handled by a recursive helper that passes each item back through ApplyResources.
 */
using System;
using System.ComponentModel;
namespace App;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;

/// <summary>
/// Resource manager that applies translated resources to a control and all its children, keeping their size and location
/// </summary>
internal class RecursiveResourceManager : ComponentResourceManager
{
    public RecursiveResourceManager(Type resourceSource)
      : base(resourceSource)
    {
      // Empty constructor
    }

    /// <summary>
    /// Apply resources to the associated form
    /// </summary>
    /// <param name="value">Object to apply the resources to</param>
    /// <param name="objectName">Name of the object in the resources</param>
    /// <param name="culture">Culture of the resources</param>
    public override void ApplyResources(object value, string objectName, CultureInfo culture)
    {
        // A form takes its caption from the "$this.Text" key, whatever the form's Name is.
        if (value is Form form)
        {
            form.Text = (string)GetObject("$this.Text", culture);
        }

        if (value is Control control)
        {
            foreach (Control childControl in control.Controls)
            {
                // Geometry is saved before the recursive call and restored after it, so layout
                // values in the resources never move or resize a child.
                Size childSize = childControl.Size;
                Point childLocation = childControl.Location;

                // For controls the objectName passed here is not used, because the recursive call
                // looks each control up by its own Name.
                ApplyResources(childControl, control.Name, culture);

                childControl.Location = childLocation;
                childControl.Size = childSize;
            }

            Size size = control.Size;
            Point location = control.Location;

            base.ApplyResources(control, control.Name, culture);

            control.Location = location;
            control.Size = size;

            if (control is ListView listView)
            {
                for (int i = 0; i < listView.Columns.Count; i++)
                {
                    // Column widths are kept through the translation the same way sizes are, and
                    // each column is looked up by its own Name.
                    int width = listView.Columns[i].Width;
                    base.ApplyResources(listView.Columns[i], listView.Columns[i].Name, culture);
                    listView.Columns[i].Width = width;
                }
            }
            else if (control is MenuStrip menuStrip)
            {
                // Only ToolStripMenuItem entries are visited, so other ToolStrip item types keep
                // their current values.
                foreach (object item in menuStrip.Items)
                {
                    if (item is ToolStripMenuItem menuItem)
                    {
                        ApplyResourcesToToolStripMenuItem(menuItem, culture);
                    }
                }
            }
        }
        else
        {
            // Components that are not controls, including menu items sent from the helper, use the
            // caller's objectName with no geometry restore.
            base.ApplyResources(value, objectName, culture);
        }
    }

    /// <summary>
    /// Translates the item first and then each ToolStripMenuItem in its drop-down, to any depth of
    /// nesting.
    /// </summary>
    private void ApplyResourcesToToolStripMenuItem(ToolStripMenuItem menuItem, CultureInfo culture)
    {
        ApplyResources(menuItem, menuItem.Name, culture);

        if (menuItem.HasDropDownItems)
        {
            foreach (object dropDownItem in menuItem.DropDownItems)
            {
                if (dropDownItem is ToolStripMenuItem subMenuItem)
                {
                    ApplyResourcesToToolStripMenuItem(subMenuItem, culture);
                }
            }
        }
    }
}
