/*
 * Reads header and body display settings from the child elements named Header and Text. Both parts
 * are shown by default. A Display attribute that parses as a boolean can hide either part. Inner
 * text is stored only while its part is shown.
 */
using System.Xml;

namespace QuameLor.Core.CustomUrlScheme.WebAPI
{
	public class WebAPIVisualTextData
	{
		public bool ShowHeader
		{
			get;
			private set;
		}

		public bool ShowText
		{
			get;
			private set;
		}

		public string HeaderText
		{
			get;
			private set;
		}

		public string Text
		{
			get;
			private set;
		}

		public WebAPIVisualTextData(XmlElement el)
		{
			bool result;
			ShowHeader = (ShowText = true);
			if (el == null)
			{
				return;
			}
			// The foreach casts each child to XmlElement, so every child node must be an element.
			foreach (XmlElement current in el.ChildNodes)
			{
				if ("Header".Equals(current.LocalName))
				{
					// bool.TryParse accepts "true" or "false" in any letter case; a missing or
					// other value keeps the current flag.
					if (bool.TryParse(current.GetAttribute("Display"), out result))
					{
						ShowHeader = result;
					}
					// When the header is hidden, HeaderText stays null unless an earlier Header
					// element set it.
					if (ShowHeader)
					{
						HeaderText = current.InnerText;
					}
					continue;
				}
				if ("Text".Equals(current.LocalName))
				{
					if (bool.TryParse(current.GetAttribute("Display"), out result))
					{
						ShowText = result;
					}
					if (ShowText)
					{
						Text = current.InnerText;
					}
				}
			}
		}
	}
}
