using System;
using System.Drawing;
using System.IO;
using Bratalin.Forms;
using Bratalin.Forms.Readers;
using Bratalin.Forms.Rendering;
using Xunit;

namespace Bratalin.Tests.Rendering
{
	[Collection("Scaling")]
	public class RenderingTests
	{
		static readonly string FullAfm = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "forms", "full.afm");

		[Fact]
		public void ItemDrawnAtOriginAndZoom()
		{
			var box = new FormItem_Rectangle { Left = 10, Top = 10, Right = 50, Bottom = 30, LineWidth = 1 };
			// form 72 PPI, page 144 dpi, zoom 150: three pixels a unit, from (7, 11)
			Bitmap page = Ink.Draw(200, 120, 144, hdc => FormItemRenderer.Render(box, hdc, 7, 11, 150, 72, 72));

			Assert.True(Ink.In(page, 36, 60, 2, 1));   // left edge at 7 + 30
			Assert.True(Ink.In(page, 155, 60, 3, 1));  // right edge at 7 + 150 - 1
			Assert.True(Ink.In(page, 80, 40, 1, 3));   // top edge at 11 + 30
			Assert.False(Ink.In(page, 45, 50, 100, 30)); // not filled
			Assert.False(Ink.In(page, 0, 0, 30, 120));
		}

		[Fact]
		public void FormDrawnWhereTheAfmPutsItsItems()
		{
			Form form = new AfmReader().Load(FullAfm);
			Bitmap page = Ink.Draw(700, 400, 96, hdc => FormRenderer.Render(form, hdc, 0, 0, 100, EnumVisibilityMode.EntryScreen));

			// form PPI 96 across and 72 down on a 96 dpi page: x as in the file, y times 4/3
			Assert.True(Ink.At(page, 300, 132));           // line (50,99)-(550,99), width 2
			Assert.True(Ink.In(page, 19, 150, 3, 1));      // box (20,10)-(600,200): left edge
			Assert.True(Ink.In(page, 598, 150, 3, 1));     // and right edge
			Assert.True(Ink.In(page, 30, 27, 60, 27));     // text "Hello" (30,20)-(300,40)
			Assert.True(Ink.In(page, 400, 80, 100, 20));   // field "STATIC" (400,60)-(550,75)
			Assert.False(Ink.In(page, 40, 150, 540, 100));  // inside the box, below the line
			Assert.False(Ink.In(page, 610, 0, 90, 400));    // right of the box
		}

		// three lines at y 10, 20 and 30, hidden on the entry screen, the client and the server printout
		[Theory]
		[InlineData(EnumVisibilityMode.EntryScreen, 0)]
		[InlineData(EnumVisibilityMode.ClientPrintout, 1)]
		[InlineData(EnumVisibilityMode.ServerPrintout, 2)]
		public void ItemsHiddenInTheModeAreLeftOut(EnumVisibilityMode mode, int hidden)
		{
			var form = new Form();
			form.PhysicalCharacteristics.PPIX = form.PhysicalCharacteristics.PPIY = 72;
			for (int i = 0; i < 3; i++)
				form.AddFormItem(new FormItem_Line { Left = 10, Top = 11 + 10 * i, Right = 90, Bottom = 11 + 10 * i,
					HideOnEntryScreen = i == 0, HideOnClientPrintout = i == 1, HideOnServerPrintout = i == 2 });

			Bitmap page = Ink.Draw(100, 40, 72, hdc => FormRenderer.Render(form, hdc, 0, 0, 100, mode));
			for (int i = 0; i < 3; i++)
				Assert.Equal(i != hidden, Ink.At(page, 50, 10 + 10 * i));
		}

		// form 72 PPI, page 144 dpi, zoom 150, origin (7, 11): three pixels a unit
		[Theory]
		[InlineData("LINE", 37, 38)]
		[InlineData("RECTANGLE", 37, 41)]
		public void ItemRectangleConvertsToDeviceAndBack(string type, int x, int y)
		{
			FormItemBase item = type == "LINE" ? new FormItem_Line() : (FormItemBase)new FormItem_Rectangle();
			item.Left = 10; item.Top = 10; item.Right = 50; item.Bottom = 30;
			Ink.Draw(1, 1, 144, Scaling.SetPPI);

			Rectangle dc = FormItemRenderer.FormUnitsToDCUnits(item, 7, 11, 150, 72, 72);
			Assert.Equal(new Rectangle(x, y, 120, 60), dc);
			Assert.Equal(item.Rectangle, FormItemRenderer.DCUnitsToFormUnits(item, dc, 7, 11, 150, 72, 72));
		}

		// a line along y = 20 at one pixel a unit (its top is drawn one unit up): its longest run
		// of ink is the whole line, a dash (3 pixels) or a dot (1 pixel)
		[Theory]
		[InlineData(EnumLineType.Normal, 5, 160, 5)]
		[InlineData(EnumLineType.Dashed2, 5, 3, 1)]
		[InlineData(EnumLineType.Dashed5, 5, 1, 1)]
		public void LineTypeGivesPenStyleAndWidth(EnumLineType type, int width, int longestRun, int thickness)
		{
			var line = new FormItem_Line { Left = 10, Top = 20, Right = 190, Bottom = 20, LineType = type, LineWidth = width };
			Bitmap page = Ink.Draw(200, 40, 72, hdc => FormItemRenderer.Render(line, hdc, 0, 0, 100, 72, 72));

			int run = 0, longest = 0, rows = 0;
			for (int x = 20; x < 180; x++)
				longest = Math.Max(longest, run = Ink.At(page, x, 19) ? run + 1 : 0);
			for (int y = 0; y < 40; y++)
				if (Ink.At(page, 100, y) || Ink.At(page, 101, y) || Ink.At(page, 102, y)) rows++;
			Assert.Equal(longestRun, longest);
			Assert.Equal(thickness, rows);
		}

		[Theory]
		[InlineData(EnumRectLineType.Normal, 4, EnumRectFillPattern.None, 4, false)]
		[InlineData(EnumRectLineType.Normal, 1, (EnumRectFillPattern)2, 1, true)]
		public void RectangleLineWidthAndFill(EnumRectLineType type, int width, EnumRectFillPattern fill, int thickness, bool filled)
		{
			var box = new FormItem_Rectangle { Left = 20, Top = 20, Right = 180, Bottom = 100, LineType = type, LineWidth = width, FillPattern = fill };
			Bitmap page = Ink.Draw(200, 120, 72, hdc => FormItemRenderer.Render(box, hdc, 0, 0, 100, 72, 72));

			int rows = 0;
			for (int y = 0; y < 60; y++)
				if (Ink.At(page, 100, y)) rows++;
			Assert.Equal(thickness, rows);
			Assert.Equal(filled, page.GetPixel(100, 60).R < 255);
		}

		// text "WWW" 12 pt in (20,10)-(380,40) at one pixel a unit
		[Theory]
		[InlineData(EnumJustification.Left, false, 0, "left")]
		[InlineData(EnumJustification.Center, false, 0, "middle")]
		[InlineData(EnumJustification.Right, false, 0, "right")]
		[InlineData(EnumJustification.Left, true, 0, "inverted")]
		[InlineData(EnumJustification.Left, true, 100, "cut")]
		public void TextJustifiedInvertedAndCut(EnumJustification justification, bool inverted, int maxWidth, string expected)
		{
			var text = new FormItem_Text { Left = 20, Top = 10, Right = 380, Bottom = 40, Text = "WWW", FontSize = 12,
				Justification = justification, Inverted = inverted, MaxWidth = maxWidth };
			Bitmap page = Ink.Draw(400, 50, 72, hdc => FormItemRenderer.Render(text, hdc, 0, 0, 100, 72, 72));

			string found = Ink.At(page, 370, 35) ? "inverted" : Ink.At(page, 110, 35) ? "cut"
				: Ink.In(page, 20, 10, 60, 30) ? "left" : Ink.In(page, 170, 10, 60, 30) ? "middle"
				: Ink.In(page, 320, 10, 60, 30) ? "right" : "none";
			Assert.Equal(expected, found);
		}

		private class FormItem_Circle : FormItemBase
		{
			public FormItem_Circle() : base("CIRCLE") {}
		}

		[Fact]
		public void ItemOfUnknownTypeIsSkipped()
		{
			var form = new Form();
			form.PhysicalCharacteristics.PPIX = form.PhysicalCharacteristics.PPIY = 72;
			form.AddFormItem(new FormItem_Circle { Left = 10, Top = 10, Right = 50, Bottom = 50 });
			form.AddFormItem(new FormItem_Line { Left = 10, Top = 30, Right = 190, Bottom = 30 });

			Bitmap page = Ink.Draw(200, 60, 72, hdc => FormRenderer.Render(form, hdc, 0, 0, 100, EnumVisibilityMode.EntryScreen));
			Assert.True(Ink.At(page, 100, 29));
		}

		[Fact]
		public void ClipTestUsesTheDCsOwnPPI()
		{
			var line = new FormItem_Line { Left = 200, Top = 30, Right = 280, Bottom = 30 };
			Ink.Draw(1200, 200, 300, hdc => FormItemRenderer.Render(line, hdc, 0, 0, 100, 72, 72));

			// at 300 dpi the line would start at x 833, beyond this 400-pixel page
			Bitmap page = Ink.Draw(400, 60, 96, hdc => FormItemRenderer.Render(line, hdc, 0, 0, 100, 72, 72));
			Assert.True(Ink.At(page, 300, 39));
		}
	}
}
