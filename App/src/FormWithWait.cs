/*
 * Re-applies localized resources to a form and its controls when the UI culture changes.
 * ChangeLanguage walks the control tree through ApplyResourcesRecursive, then stores the culture,
 * optionally sets it on the current thread, and finally calls the OnCultureChanged hook. Context
 * menus and notify icons sit outside the Controls tree, so they are only localized if they are
 * added to the shared components list. LanguageOption pairs a display label with a two-letter
 * code.
 */
using System.ComponentModel;
using System;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.Collections.Generic;
using QuameLor.Core.Logging;

namespace App
{
	/// <summary>
	/// Its values are set only in the constructor, and ToString returns DisplayText so list
	/// controls show the label.
	/// </summary>
	public class LanguageOption
	{
		private string displayText;

		private string twoLetterCode;
		public LanguageOption(string displayText, string twoLetterCode)
		{
			this.DisplayText = displayText;
			this.TwoLetterCode = twoLetterCode;
		}

		public string DisplayText
		{
			get
			{
				return this.displayText;
			}
			private set
			{
				this.displayText = value;
			}
		}

		public string TwoLetterCode
		{
			get
			{
				return this.twoLetterCode;
			}
			private set
			{
				this.twoLetterCode = value;
			}
		}

		public override string ToString()
		{
			return this.DisplayText;
		}
	}

	public class LocalizedForm : QuameLor.Core.FormWithWait
	{
		public CultureInfo currentCulture;
		/// <summary>
		/// Only ContextMenuStrip and NotifyIcon entries are handled during localization; any other
		/// object in this list is ignored.
		/// </summary>
		public List<object> components;
		protected ComponentResourceManager componentResources;
		public LocalizedForm()
		{
			// Built from the runtime type, so a derived form's resources are looked up rather than
			// this base class's.
			this.componentResources = new RecursiveResourceManager(base.GetType());
			this.components = new List<object>();
			this.currentCulture = CultureInfo.CurrentUICulture;
		}
		/// <summary>
		/// Resources are applied with the explicit culture, so the thread culture does not have to
		/// change first. The override therefore sees the updated currentCulture.
		/// </summary>
		public void ChangeLanguage(CultureInfo culture, bool updateThread)
		{
			this.ApplyResourcesRecursive(this, culture);
			this.currentCulture = culture;
			if (updateThread)
			{
				Thread.CurrentThread.CurrentCulture = culture;
				Thread.CurrentThread.CurrentUICulture = culture;
			}
			this.OnCultureChanged(culture);
		}

		public void ApplyCurrentCulture()
		{
			this.ChangeLanguage(CultureInfo.CurrentUICulture, true);
		}
		private void ApplyResourcesRecursive(Control control, CultureInfo culture)
		{
			// A form gets an extra pass under a fixed pool key before the pass keyed by its own
			// Name.
			if (control is Form)
			{
				this.componentResources.ApplyResources(control, StringPool.ReadString(232), culture);
			}
			this.componentResources.ApplyResources(control, control.Name, culture);
			foreach (Control child in control.Controls)
			{
				// A ComboBox child is skipped entirely, including the pass for its own Name, so
				// its text and items are left unchanged.
				if (!(child is ComboBox))
				{
					this.ApplyResourcesRecursive(child, culture);
				}
			}
			// Column headers are not controls, so each one is applied by its Name and logged.
			if (control is ListView)
			{
				ListView listView = control as ListView;
				for (int i = 0; i < listView.Columns.Count; i++)
				{
					Logger.Log(StringPool.ReadString(2869) + listView.Columns[i].Name, QuameLor.Core.Logging.Logger.Verbosity.NORMAL);
					this.componentResources.ApplyResources(listView.Columns[i], listView.Columns[i].Name, culture);
				}
			}
			MenuStrip menuStrip;
			// Only ToolStripMenuItem entries are localized; separators and other item types are
			// skipped.
			if ((menuStrip = (control as MenuStrip)) != null)
			{
				foreach (object obj in menuStrip.Items)
				{
					ToolStripMenuItem toolStripMenuItem;
					if ((toolStripMenuItem = (obj as ToolStripMenuItem)) != null)
					{
						this.ApplyMenuItemResources(toolStripMenuItem, culture);
					}
				}
			}
			// This loop runs in every recursive call, so each registered component is re-applied
			// once per visited control.
			using (List<object>.Enumerator enumerator = this.components.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					object component = enumerator.Current;
					ContextMenuStrip contextMenuStrip;
					if ((contextMenuStrip = (component as ContextMenuStrip)) != null)
					{
						IEnumerator itemEnumerator = contextMenuStrip.Items.GetEnumerator();
						try
						{
							while (itemEnumerator.MoveNext())
							{
								ToolStripMenuItem contextMenuItem;
								if ((contextMenuItem = ((ToolStripItem)itemEnumerator.Current as ToolStripMenuItem)) != null)
								{
									this.componentResources.ApplyResources(contextMenuItem, contextMenuItem.Name, culture);
								}
							}
							// Skips the NotifyIcon check for a context menu; the finally block
							// still disposes the enumerator.
							continue;
						}
						finally
						{
							IDisposable disposable = itemEnumerator as IDisposable;
							if (disposable != null)
							{
								disposable.Dispose();
							}
						}
					}
					NotifyIcon notifyIcon;
					if ((notifyIcon = (component as NotifyIcon)) != null)
					{
						this.componentResources.ApplyResources(notifyIcon, StringPool.ReadString(232), culture);
					}
				}
			}
		}
		/// <summary>
		/// Applies depth-first, so every nested drop-down level is covered.
		/// </summary>
		private void ApplyMenuItemResources(ToolStripMenuItem menuItem, CultureInfo culture)
		{
			this.componentResources.ApplyResources(menuItem, menuItem.Name, culture);
			if (menuItem.HasDropDownItems)
			{
				foreach (object obj in menuItem.DropDownItems)
				{
					ToolStripMenuItem toolStripMenuItem;
					if ((toolStripMenuItem = (obj as ToolStripMenuItem)) != null)
					{
						this.ApplyMenuItemResources(toolStripMenuItem, culture);
					}
				}
			}
		}
		protected virtual void OnCultureChanged(CultureInfo newCulture)
		{
		}
	}
}
