/*
 * Loads the AFM file named on the command line and wraps it in a FormView with one page sized from
 * the form's physical characteristics. It shows that view in a 900 by 700 window. The optional
 * second argument sets the zoom once the window has loaded.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Bratalin.Forms;
using Bratalin.Forms.Controls;
using Bratalin.Forms.Readers;
using Bratalin.Forms.Rendering;

namespace Bratalin.Examples.FormViewer
{
	/// <summary>
	/// Shows the form of an AFM file in a PageScrollControl:
	/// FormViewer.exe form.afm [zoom percent]
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static int Main(string[] p_aArgs)
		{
			if (p_aArgs.Length < 1)
			{
				Console.Error.WriteLine("usage: FormViewer.exe <form.afm> [zoom percent]");
				// Exit code 2 marks a missing form path; 0 is returned only after the window
				// closes.
				return 2;
			}

			Bratalin.Forms.Form oForm = new AfmReader().Load(p_aArgs[0]);
			PhysicalCharacteristicsSection oPhysical = oForm.PhysicalCharacteristics;

			FormView oView = new FormView(oForm);
			oView.Dock = DockStyle.Fill;
			oView.Pages.Add(new Page(oPhysical.PageWidth, oPhysical.PageHeight, oPhysical.PPIX, oPhysical.PPIY));

			System.Windows.Forms.Form oWindow = new System.Windows.Forms.Form();
			oWindow.Text = oForm.FormName + " - " + oForm.FormTitle;
			oWindow.ClientSize = new Size(900, 700);
			oWindow.Controls.Add(oView);
			oWindow.Load += delegate
			{
				// Zoom is set after ResetDisplay in the same handler, so the argument is the last
				// value applied. A non-numeric argument makes Int32.Parse throw.
				oView.ResetDisplay();
				if (p_aArgs.Length > 1)
					oView.Zoom = Int32.Parse(p_aArgs[1]);
			};

			Application.Run(oWindow);
			return 0;
		}
	}

	/// <summary>
	/// A PageScrollControl whose pages show one form, drawn by FormRenderer.
	/// </summary>
	internal class FormView : PageScrollControl
	{
		private Bratalin.Forms.Form m_oForm;

		public FormView(Bratalin.Forms.Form p_oForm)
		{
			m_oForm = p_oForm;
		}

		public override void RenderPage(Graphics p_oGraphics, int p_iPageIndex, int p_iOffsetX, int p_iOffsetY)
		{
			// FormRenderer draws through a raw device context. The Graphics object must not be
			// drawn on until ReleaseHdc hands the handle back.
			IntPtr hDC = p_oGraphics.GetHdc();
			FormRenderer.Render(m_oForm, hDC, p_iOffsetX, p_iOffsetY, Zoom, VisibilityMode);
			p_oGraphics.ReleaseHdc(hDC);
		}
	}
}
