using System.Drawing;
using System.Drawing.Printing;
using Bratalin.Forms;
using Xunit;

namespace Bratalin.Tests.Rendering
{
	/// <summary>
	/// Under Mono, printing needs a printer known to CUPS (.ci/run adds a raw queue); the
	/// PreviewPrintController keeps each page as an image and sends nothing to it.
	/// </summary>
	[Collection("Scaling")]
	public class FormPrinterTests
	{
		static Form FormWithLineAt(int top)
		{
			var form = new Form();
			form.PhysicalCharacteristics.PPIX = form.PhysicalCharacteristics.PPIY = 72;
			form.AddFormItem(new FormItem_Line { Left = 100, Top = top, Right = 300, Bottom = top, LineWidth = 2 });
			form.AddFormItem(new FormItem_Line { Left = 100, Top = top + 50, Right = 300, Bottom = top + 50, HideOnClientPrintout = true });
			return form;
		}

		static Bitmap Print(PrintDocument document, Form form)
		{
			var preview = new PreviewPrintController();
			document.PrintController = preview;
			new FormPrinter().Render(document, form, EnumVisibilityMode.ClientPrintout, 10, 20);
			PreviewPageInfo[] pages = preview.GetPreviewPageInfo();
			Assert.Single(pages);
			return (Bitmap)pages[0].Image;
		}

		/// <summary>Whether the page shows the line at the given form top, drawn at (10, 20) at 100 %.</summary>
		static bool LineAt(Bitmap page, int top)
		{
			using (var g = Graphics.FromImage(page))
			{
				float scale = g.DpiX / 72f;
				int y = 20 + (int)((top - 1) * scale);
				return Ink.In(page, 10 + (int)(200 * scale), y - 2, 1, 5);
			}
		}

		[Fact]
		public void PrintedPageShowsTheFormAsShownOnThePrintout()
		{
			Bitmap page = Print(new PrintDocument(), FormWithLineAt(100));
			Assert.True(LineAt(page, 100));
			Assert.False(LineAt(page, 150));
		}

		[Fact]
		public void DocumentPrintsOnlyTheFormOfEachCall()
		{
			var document = new PrintDocument();
			Print(document, FormWithLineAt(100));
			Bitmap page = Print(document, FormWithLineAt(300));
			Assert.True(LineAt(page, 300));
			Assert.False(LineAt(page, 100));
		}
	}
}
