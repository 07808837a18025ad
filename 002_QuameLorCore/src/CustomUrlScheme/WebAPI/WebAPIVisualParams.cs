using System;
using System.Xml;
using QuameLor.Core.ClassExtensions;

namespace QuameLor.Core.CustomUrlScheme.WebAPI
{
	/// <summary>
	/// Visible signature layout. The defaults are page 1, bottom-right corner, size 100x50 and
	/// margin 50x50.
	/// </summary>
	public class WebAPIVisualParams
	{
		public enum ePlacement
		{
			Coords,
			TopLeft,
			TopRight,
			BottomLeft,
			BottomRight
		}

		public int Page = 1;

		public ePlacement Placement = ePlacement.BottomRight;

		public Vector2 Position = new Vector2();

		public SizeD Size = new SizeD(100.0, 50.0);

		public SizeD Margin = new SizeD(50.0, 50.0);

		public WebAPIVisualParams()
		{
		}

		/// <summary>
		/// A null element keeps every default. Each attribute is parsed on its own, and a bad value
		/// only logs and keeps its default.
		/// </summary>
		public WebAPIVisualParams(XmlElement el)
		{
			char[] separator = new char[1]
			{
				';'
			};
			if (el == null)
			{
				return;
			}
			string attribute = el.GetAttribute("Page");
			if (!string.IsNullOrWhiteSpace(attribute))
			{
				// A failed TryParse writes 0 into Page, so an unparsable non-blank value gives
				// page 0, not 1.
				int.TryParse(attribute, out Page);
			}
			string attribute2 = el.GetAttribute("Placement");
			if (!string.IsNullOrEmpty(attribute2))
			{
				// A value containing "x" or ';' is read as coordinates split on either, such as
				// "10x20" or "10;20". Negative coordinates keep the default placement.
				if (attribute2.Contains("x") || attribute2.Contains(";"))
				{
					// With two parts, the second part must itself parse as a double for
					// coordinates to take effect.
					string[] array = attribute2.Split(new char[2] { 'x', ';' }, StringSplitOptions.RemoveEmptyEntries);
					if (array.Length == 2)
					{
						bool flag = true;
						if (!double.TryParse(array[0], out double result))
						{
							flag = false;
							Logging.Logger.Log("Invalid X position: " + array[0] + "Using default values");
						}
						if (!double.TryParse(array[1], out double result2))
						{
							flag = false;
							Logging.Logger.Log("Invalid Y position: " + array[1] + "Using default values");
						}
						if (!flag)
						{
							Logging.Logger.Log(string.Format("Using default values, Placement: {0}, Margin: {1}", Placement, Margin));
						}
						else if (result >= 0.0 && result2 >= 0.0)
						{
							Position.X = result;
							Position.Y = result2;
							Placement = ePlacement.Coords;
						}
						else
						{
							Logging.Logger.Log(string.Format("Coordinates must be positive numbers, defaulting to Placement: {0}, Margin: {1}", Placement, Margin));
						}
					}
				}
				else
				{
					if (attribute2.EqualsIgnoreCase("topleft"))
					{
						Placement = ePlacement.TopLeft;
					}
					else if (attribute2.EqualsIgnoreCase("topright"))
					{
						Placement = ePlacement.TopRight;
					}
					else if (attribute2.EqualsIgnoreCase("bottomleft"))
					{
						Placement = ePlacement.BottomLeft;
					}
					else if (attribute2.EqualsIgnoreCase("bottomright"))
					{
						Placement = ePlacement.BottomRight;
					}
					else
					{
						Logging.Logger.Log(string.Format("Unknown Placement value {0} received, using default value Placement: {1}", attribute2, Placement));
					}
					// Margin is read only for named corners. Coordinate placement ignores it.
					string attribute3 = el.GetAttribute("Margin");
					if (!string.IsNullOrEmpty(attribute3))
					{
						bool flag2 = true;
						if (attribute3.Contains("x"))
						{
							string[] array2 = attribute3.Split(new char[2] { 'x', ';' }, StringSplitOptions.RemoveEmptyEntries);
							if (array2.Length == 2)
							{
								if (!double.TryParse(array2[0], out double result3))
								{
									flag2 = false;
									Logging.Logger.Log("Invalid X position: " + array2[0] + "Using default values");
								}
								if (!double.TryParse(array2[1], out double result4))
								{
									flag2 = false;
									Logging.Logger.Log("Invalid Y position: " + array2[1] + "Using default values");
								}
								if (!flag2)
								{
									Logging.Logger.Log("Using default values");
								}
								else if (result3 >= 0.0 && result4 >= 0.0)
								{
									Margin.Width = result3;
									Margin.Height = result4;
								}
								else
								{
									Logging.Logger.Log(string.Format("Margin values must be positive numbers, defaulting to Margin: {0}", Margin));
								}
							}
						}
						else
						{
							// A single number sets both margins, for example "30" gives 30x30.
							flag2 = double.TryParse(attribute3, out double result5);
							if (!flag2)
							{
								// After a failed parse, result5 is 0, so the log shows 0 instead
								// of the input text.
								Logging.Logger.Log(string.Format("Invalid margin value {0}, using default values... Margin: {1}", result5, Margin));
							}
							else if (result5 >= 0.0)
							{
								Margin.Width = (Margin.Height = result5);
							}
							else
							{
								Logging.Logger.Log(string.Format("Margin values must be positive numbers, defaulting to Margin: {0}", Margin));
							}
						}
					}
				}
			}
			string attribute4 = el.GetAttribute("Size");
			if (string.IsNullOrEmpty(attribute4))
			{
				return;
			}
			// Size takes "width;height". Both must be greater than 0, and zero is rejected, unlike
			// margins and coordinates.
			string[] array3 = attribute4.Split(separator, StringSplitOptions.RemoveEmptyEntries);
			if (array3.Length == 2)
			{
				bool flag3 = true;
				if (!double.TryParse(array3[0], out double result6))
				{
					flag3 = false;
					Logging.Logger.Log("Invalid Width: " + array3[0] + "Using default values");
				}
				if (!double.TryParse(array3[1], out double result7))
				{
					flag3 = false;
					Logging.Logger.Log("Invalid Height: " + array3[1] + "Using default values");
				}
				if (!flag3)
				{
					Logging.Logger.Log(string.Format("Using default values, Size: {0}", Size));
				}
				else if (!(result6 > 0.0) || !(result7 > 0.0))
				{
					Logging.Logger.Log(string.Format("Size values must be positive numbers greater than 0. Defaulting to Size: {0}", Size));
				}
				else
				{
					Size.Width = result6;
					Size.Height = result7;
				}
			}
		}
	}
}
