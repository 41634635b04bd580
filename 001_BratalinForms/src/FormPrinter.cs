using Bratalin.Forms.Rendering;
using System;
using System.Drawing;
using System.Drawing.Printing;

namespace Bratalin.Forms
{
	/// <summary>
	/// Prints a form to a print document.
	/// </summary>
	public class FormPrinter
	{
		#region Members	
		private EnumVisibilityMode m_iVisibility = EnumVisibilityMode.ClientPrintout;
		private Form m_oForm;
		private int m_iOrigX;
		private int m_iOrigY;
		#endregion

		#region Constructors
		public FormPrinter()
		{
		}	
		#endregion

		#region Public Methods
		/// <summary>
		/// Keeps the form, origin and visibility in fields and prints it through the document; the
		/// handlers added for this call are removed again, also when printing throws, so the
		/// document can be reused.
		/// </summary>
		public void Render( PrintDocument p_oPrintDocument, Form p_oForm, EnumVisibilityMode p_iVisibility, int p_iOrigX, int p_iOrigY )
		{
			m_oForm = p_oForm;
			m_iVisibility = p_iVisibility;
			m_iOrigX = p_iOrigX;
			m_iOrigY = p_iOrigY;
			p_oPrintDocument.BeginPrint += new PrintEventHandler( _onBeginPrint );
			p_oPrintDocument.EndPrint += new PrintEventHandler( _onEndPrint );
			p_oPrintDocument.PrintPage += new PrintPageEventHandler( _onPrintPage );
			p_oPrintDocument.QueryPageSettings += new QueryPageSettingsEventHandler( _onQueryPageSettings );
			// Print runs the page event, which reads the fields set above, so they must be
			// assigned before this call.
			try
			{
				p_oPrintDocument.Print();
			}
			finally
			{
				p_oPrintDocument.BeginPrint -= new PrintEventHandler( _onBeginPrint );
				p_oPrintDocument.EndPrint -= new PrintEventHandler( _onEndPrint );
				p_oPrintDocument.PrintPage -= new PrintPageEventHandler( _onPrintPage );
				p_oPrintDocument.QueryPageSettings -= new QueryPageSettingsEventHandler( _onQueryPageSettings );
			}
		}
		#endregion

		#region Private Methods
		private void _onBeginPrint( object sender, PrintEventArgs e )
		{
			
		}

		private void _onEndPrint( object sender, PrintEventArgs e )
		{
			
		}

		private void _onPrintPage( object sender, PrintPageEventArgs e )
		{
			// The renderer draws through a raw device context. The context is released straight
			// after, before the Graphics object is used again.
			IntPtr h = e.Graphics.GetHdc();
			// The scale is fixed at 100 here and cannot be set by callers.
			FormRenderer.Render( m_oForm, h, m_iOrigX, m_iOrigY, 100, m_iVisibility );
			e.Graphics.ReleaseHdc( h );
			// Always a single page; the whole form must fit on one page.
			e.HasMorePages = false;
		}

		private void _onQueryPageSettings( object sender, QueryPageSettingsEventArgs e )
		{
		}
		#endregion
	}
}
