using System;
using System.Drawing;
using Xunit;

namespace Bratalin.Tests.Rendering
{
	/// <summary>
	/// Scaling keeps the device PPI in static state, and WinForms wants one thread at a time:
	/// the rendering, printing, control and editor tests run one after another.
	/// </summary>
	[CollectionDefinition("Scaling")]
	public class ScalingCollection
	{
	}

	/// <summary>
	/// Draws through the HDC of a white bitmap with the given resolution and reads its pixels.
	/// </summary>
	static class Ink
	{
		public static Bitmap Draw(int width, int height, float dpi, Action<IntPtr> draw)
		{
			var bitmap = new Bitmap(width, height);
			bitmap.SetResolution(dpi, dpi);
			using (var g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.White);
				IntPtr hdc = g.GetHdc();
				draw(hdc);
				g.ReleaseHdc(hdc);
			}
			return bitmap;
		}

		public static bool At(Bitmap b, int x, int y)
		{
			return b.GetPixel(x, y).GetBrightness() < 0.5f;
		}

		/// <summary>Whether any pixel of the rectangle is dark.</summary>
		public static bool In(Bitmap b, int x, int y, int width, int height)
		{
			for (int i = x; i < x + width; i++)
				for (int j = y; j < y + height; j++)
					if (At(b, i, j))
						return true;
			return false;
		}
	}
}
