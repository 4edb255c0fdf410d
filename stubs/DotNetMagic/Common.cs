// Stand-in for Crownwood.DotNetMagic.Common (VisualStyle, ConversionHelper, Edges, ColorDetails)
// of the DotNetMagic UI library, written from the calls TiProgApp makes.
using System;
using System.Drawing;
using System.Globalization;

namespace Crownwood.DotNetMagic.Common
{
	// Look of the controls.
	public enum VisualStyle
	{
		IDE2005
	}

	// Text forms of points and sizes, as "x,y" and "width,height" in the invariant culture.
	public static class ConversionHelper
	{
		public static string PointToString(Point point)
		{
			return String.Format(CultureInfo.InvariantCulture, "{0},{1}", point.X, point.Y);
		}

		public static string SizeToString(Size size)
		{
			return String.Format(CultureInfo.InvariantCulture, "{0},{1}", size.Width, size.Height);
		}

		public static Point StringToPoint(string text)
		{
			int[] values = ParsePair(text);
			return new Point(values[0], values[1]);
		}

		public static Size StringToSize(string text)
		{
			int[] values = ParsePair(text);
			return new Size(values[0], values[1]);
		}

		private static int[] ParsePair(string text)
		{
			string[] parts = text.Split(',');
			if (parts.Length != 2)
				throw new FormatException("Expected two comma separated numbers: '" + text + "'.");
			return new int[] {
				Int32.Parse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture),
				Int32.Parse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture) };
		}
	}

	// Space around something, in pixels.
	public class Edges
	{
		public int Left { get; set; }
		public int Right { get; set; }
		public int Top { get; set; }
		public int Bottom { get; set; }
	}

	// Colours of the current visual style.
	public class ColorDetails
	{
		public ColorDetails()
		{
		}

		// Base colour of the style: the control colour blended half way towards the window colour.
		public Color BaseColor1
		{
			get
			{
				Color a = SystemColors.Control;
				Color b = SystemColors.Window;
				return Color.FromArgb((a.R + b.R) / 2, (a.G + b.G) / 2, (a.B + b.B) / 2);
			}
		}
	}
}
