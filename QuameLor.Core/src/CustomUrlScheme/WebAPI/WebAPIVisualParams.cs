/*
 * Reads where a visual element goes and how large it is from the Page, Placement, Margin and Size
 * attributes of an XML element. Each field starts at a default: page 1, bottom-right, size 100×50
 * and margin 50×50. A default is replaced only by a value that parses and passes its range check;
 * otherwise the problem is logged and the default stays. Placement is either a corner name or a
 * coordinate pair. Margin is read only when Placement is present and is not a coordinate pair.
 * Size is read last, whatever happened to the placement.
 */
using System;
using System.Xml;
using QuameLor.Core.ClassExtensions;

namespace QuameLor.Core.CustomUrlScheme.WebAPI
{
	public class WebAPIVisualParams
	{
		/// <summary>
		/// Coords is chosen only when Placement parses to two non-negative numbers; the other
		/// members are the four corner names.
		/// </summary>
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

		/// <summary>
		/// Set only together with Placement = Coords.
		/// </summary>
		public Vector2 Position = new Vector2();

		public SizeD Size = new SizeD(100.0, 50.0);

		public SizeD Margin = new SizeD(50.0, 50.0);

		public WebAPIVisualParams()
		{
		}

		public WebAPIVisualParams(XmlElement el)
		{
			// This separator is used only for Size; Placement and Margin also split on 'x'.
			char[] separator = new char[1]
			{
				';'
			};
			// A null element keeps every default.
			if (el == null)
			{
				return;
			}
			string pageText = el.GetAttribute("Page");
			if (!string.IsNullOrWhiteSpace(pageText))
			{
				// A non-numeric Page leaves Page at 0 rather than 1, because TryParse writes 0 to
				// its out argument when it fails.
				int.TryParse(pageText, out Page);
			}
			string placementText = el.GetAttribute("Placement");
			if (!string.IsNullOrEmpty(placementText))
			{
				// A value containing "x" or ';' is read as coordinates split on either, such as
				// "10x20" or "10;20". Negative coordinates keep the default placement.
				if (placementText.Contains("x") || placementText.Contains(";"))
				{
					string[] coordinates = placementText.Split(new char[2] { 'x', ';' }, StringSplitOptions.RemoveEmptyEntries);
					// Any other count of parts, such as from "10x" or "1x2x3", keeps the defaults
					// without logging.
					if (coordinates.Length == 2)
					{
						bool coordinatesValid = true;
						// Parsing uses the current culture's number format, so the accepted
						// decimal separator depends on that culture.
						if (!double.TryParse(coordinates[0], out double x))
						{
							coordinatesValid = false;
							Logging.Logger.Log("Invalid X position: " + coordinates[0] + "Using default values");
						}
						if (!double.TryParse(coordinates[1], out double y))
						{
							coordinatesValid = false;
							Logging.Logger.Log("Invalid Y position: " + coordinates[1] + "Using default values");
						}
						if (!coordinatesValid)
						{
							Logging.Logger.Log(string.Format("Using default values, Placement: {0}, Margin: {1}", Placement, Margin));
						}
						else if (x >= 0.0 && y >= 0.0)
						{
							// "10;20" gives Position (10, 20) with Placement Coords; zero is
							// accepted for either coordinate.
							Position.X = x;
							Position.Y = y;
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
					if (placementText.EqualsIgnoreCase("topleft"))
					{
						Placement = ePlacement.TopLeft;
					}
					else if (placementText.EqualsIgnoreCase("topright"))
					{
						Placement = ePlacement.TopRight;
					}
					else if (placementText.EqualsIgnoreCase("bottomleft"))
					{
						Placement = ePlacement.BottomLeft;
					}
					else if (placementText.EqualsIgnoreCase("bottomright"))
					{
						Placement = ePlacement.BottomRight;
					}
					else
					{
						// Placement keeps its current value, which is the BottomRight default at
						// this point.
						Logging.Logger.Log(string.Format("Unknown Placement value {0} received, using default value Placement: {1}", placementText, Placement));
					}
					// Margin is read even when the corner name was not recognized.
					string marginText = el.GetAttribute("Margin");
					if (!string.IsNullOrEmpty(marginText))
					{
						bool marginValid = true;
						// Only 'x' marks a width-and-height pair here, so a value such as "10;20"
						// is tried as one single number.
						if (marginText.Contains("x"))
						{
							string[] marginParts = marginText.Split(new char[2] { 'x', ';' }, StringSplitOptions.RemoveEmptyEntries);
							if (marginParts.Length == 2)
							{
								if (!double.TryParse(marginParts[0], out double marginWidth))
								{
									marginValid = false;
									Logging.Logger.Log("Invalid X position: " + marginParts[0] + "Using default values");
								}
								if (!double.TryParse(marginParts[1], out double marginHeight))
								{
									marginValid = false;
									Logging.Logger.Log("Invalid Y position: " + marginParts[1] + "Using default values");
								}
								if (!marginValid)
								{
									Logging.Logger.Log("Using default values");
								}
								else if (marginWidth >= 0.0 && marginHeight >= 0.0)
								{
									// "20x30" gives a margin of width 20 and height 30; zero is
									// allowed.
									Margin.Width = marginWidth;
									Margin.Height = marginHeight;
								}
								else
								{
									Logging.Logger.Log(string.Format("Margin values must be positive numbers, defaulting to Margin: {0}", Margin));
								}
							}
						}
						else
						{
							marginValid = double.TryParse(marginText, out double marginValue);
							if (!marginValid)
							{
								// After a failed parse, marginValue is 0, so the log shows 0 instead
								// of the input text.
								Logging.Logger.Log(string.Format("Invalid margin value {0}, using default values... Margin: {1}", marginValue, Margin));
							}
							else if (marginValue >= 0.0)
							{
								// One number sets both sides, so "25" gives a 25×25 margin.
								Margin.Width = (Margin.Height = marginValue);
							}
							else
							{
								Logging.Logger.Log(string.Format("Margin values must be positive numbers, defaulting to Margin: {0}", Margin));
							}
						}
					}
				}
			}
			// A missing or empty Size keeps 100×50.
			string sizeText = el.GetAttribute("Size");
			if (string.IsNullOrEmpty(sizeText))
			{
				return;
			}
			// Size is split only on ';', as in "200;80"; "200x80" yields one part and is ignored
			// without a log.
			string[] sizeParts = sizeText.Split(separator, StringSplitOptions.RemoveEmptyEntries);
			if (sizeParts.Length == 2)
			{
				bool sizeValid = true;
				if (!double.TryParse(sizeParts[0], out double width))
				{
					sizeValid = false;
					Logging.Logger.Log("Invalid Width: " + sizeParts[0] + "Using default values");
				}
				if (!double.TryParse(sizeParts[1], out double height))
				{
					sizeValid = false;
					Logging.Logger.Log("Invalid Height: " + sizeParts[1] + "Using default values");
				}
				if (!sizeValid)
				{
					Logging.Logger.Log(string.Format("Using default values, Size: {0}", Size));
				}
				else if (!(width > 0.0) || !(height > 0.0))
				{
					// Unlike coordinates and margins, a zero width or height is rejected here.
					Logging.Logger.Log(string.Format("Size values must be positive numbers greater than 0. Defaulting to Size: {0}", Size));
				}
				else
				{
					Size.Width = width;
					Size.Height = height;
				}
			}
		}
	}
}
