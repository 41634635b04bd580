/*
 * Drives a PageScrollControl in a shown 400 x 300 window over letter pages, which are 8.5 x 11
 * inches at 72 PPI, or 612 x 792 form units. It checks the layout, zoom, current page, wheel
 * scrolling and scroll bars. The tests expect the pages to be stacked with 20-pixel margins and
 * gaps, and they read each page's bounds as positions in the scrolled client area. Every
 * PageChanged value is recorded in changes, and Viewer exposes OnMouseWheel so that a test can
 * scroll without real input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Bratalin.Forms;
using Bratalin.Forms.Controls;
using Bratalin.Forms.Rendering;
using Xunit;

namespace Bratalin.Tests.Rendering
{
	/// <summary>
	/// A 400 x 300 control in a shown window, with letter-size pages of a 72 PPI form.
	/// </summary>
	[Collection("Scaling")]
	public class PageScrollControlTests : IDisposable
	{
		class Viewer : PageScrollControl
		{
			/// <summary>
			/// A delta of 120 is one wheel notch. In these tests a positive delta moves the pages
			/// down by that many pixels.
			/// </summary>
			public void Wheel(int delta)
			{
				OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta));
			}
		}

		readonly System.Windows.Forms.Form window = new System.Windows.Forms.Form();
		readonly Viewer viewer = new Viewer();
		readonly List<int> changes = new List<int>();

		public PageScrollControlTests()
		{
			viewer.Bounds = new Rectangle(0, 0, 400, 300);
			viewer.PageChanged += changes.Add;
			window.ClientSize = new Size(400, 300);
			window.Controls.Add(viewer);
			window.Show();
		}

		public void Dispose()
		{
			window.Dispose();
		}

		/// <summary>
		/// Each page is 8.5 x 11 at 72 PPI, so 612 x 792 form units.
		/// </summary>
		static PageScrollControl.PageArray Letters(int count)
		{
			var pages = new PageScrollControl.PageArray();
			for (int i = 0; i < count; i++)
				pages.Add(new Page(8.5, 11, 72, 72));
			return pages;
		}

		[Fact]
		public void PagesLaidOutZoomedAndScrolledToTheCurrentPage()
		{
			viewer.Pages = Letters(3);
			// The expected page size at zoom 100, computed with Scaling from the form units.
			int width = Scaling.FormUnitsToDCUnitsX(612, 100, 72), height = Scaling.FormUnitsToDCUnitsY(792, 100, 72);

			Assert.Equal(new Rectangle(20, 20, width, height), viewer.Pages[0].Bounds);
			Assert.Equal(20 + height + 20, viewer.Pages[1].Top);
			// Three stacked pages are both wider and taller than the client area here, so both
			// bars show and shrink it.
			Assert.True(viewer.ClientRectangle.Width < 400 && viewer.ClientRectangle.Height < 300); // both bars
			// Setting Pages raised PageChanged once, with page 0.
			Assert.Equal(new[] { 0 }, changes);

			viewer.CurrPage = 2;
			// Making page 2 current scrolls it up to the top margin.
			Assert.Equal(20, viewer.Pages[2].Top);
			Assert.Equal(2, changes[changes.Count - 1]);

			viewer.Zoom = 50;
			Assert.Equal(Scaling.FormUnitsToDCUnitsX(612, 50, 72), viewer.Pages[2].Width);
			Assert.Equal(2, viewer.CurrPage);
			// A zoom change keeps the current page and keeps it at the top margin.
			Assert.Equal(20, viewer.Pages[2].Top);

			viewer.Wheel(120);
			Assert.Equal(140, viewer.Pages[2].Top);
		}

		[Fact]
		public void WheelAndResizeStopWithTheLastPageInView()
		{
			viewer.Pages = Letters(2);
			// Thirty notches down is more than the content needs, so scrolling stops where the
			// last page's bottom plus the 20-pixel margin meets the client bottom.
			for (int i = 0; i < 30; i++)
				viewer.Wheel(-120);
			Assert.Equal(viewer.ClientRectangle.Height, viewer.Pages[1].Bounds.Bottom + 20);

			viewer.Wheel(-120);
			// Resizing after an extra notch past the end still keeps the last page at that limit,
			// and page 1 stays current.
			viewer.Width = 399;
			Assert.Equal(viewer.ClientRectangle.Height, viewer.Pages[1].Bounds.Bottom + 20);
			Assert.Equal(1, viewer.CurrPage);
		}

		[Fact]
		public void LayoutAgainKeepsThePagesWhereTheBarIs()
		{
			viewer.Pages = Letters(3);
			for (int i = 0; i < 30; i++)
				viewer.Wheel(-120);

			// ResetDisplay lays the pages out again at the bar's position, so one notch up
			// afterwards still moves them by exactly 120.
			viewer.ResetDisplay();
			Assert.Equal(viewer.ClientRectangle.Height, viewer.Pages[2].Bounds.Bottom + 20);
			viewer.Wheel(120);
			Assert.Equal(viewer.ClientRectangle.Height + 120, viewer.Pages[2].Bounds.Bottom + 20);
		}

		[Fact]
		public void CurrentPageOrWheelOfPagesThatAllFitLeavesThemInPlace()
		{
			// At zoom 5 all three pages fit, so neither a current-page change nor the wheel moves
			// them.
			viewer.Zoom = 5;
			viewer.Pages = Letters(3);
			viewer.CurrPage = 2;
			Assert.Equal(20, viewer.Pages[0].Top);
			viewer.Wheel(-120);
			Assert.Equal(20, viewer.Pages[0].Top);
		}

		[Fact]
		public void CurrentPagePastTheBarsReachStopsWithTheLastPageInView()
		{
			// A tall page between two short ones cannot bring page 2 to the top, so the view stops
			// at the end with page 2 at the bottom.
			var pages = new PageScrollControl.PageArray();
			pages.Add(new Page(8.5, 0.5, 72, 72));
			pages.Add(new Page(8.5, 11, 72, 72));
			pages.Add(new Page(8.5, 0.5, 72, 72));
			viewer.Pages = pages;
			viewer.CurrPage = 2;
			Assert.Equal(viewer.ClientRectangle.Height, viewer.Pages[2].Bounds.Bottom + 20);
		}

		[Fact]
		public void ScrollBarsHiddenWhenThePagesAreGone()
		{
			viewer.Pages = Letters(1);
			// With no pages, both bars are hidden and the client area is the full 400 x 300.
			viewer.Pages = null;
			Assert.Equal(new Rectangle(0, 0, 400, 300), viewer.ClientRectangle);
		}

		class ByHeight : IComparer
		{
			public int Compare(object x, object y)
			{
				// Orders pages by their form height in inches.
				return ((Page)x).FormHeight.CompareTo(((Page)y).FormHeight);
			}
		}

		[Fact]
		public void PageArrayKeepsEachPageIndexAtItsPosition()
		{
			// Heights added are 11, 10, 9, 8, 7 and then 3. Reverse gives 3 7 8 9 10 11,
			// Reverse(1, 3) gives 3 9 8 7 10 11, RemoveRange(0, 2) gives 8 7 10 11, and Sort gives
			// 7 8 10 11.
			var pages = new PageScrollControl.PageArray();
			for (int i = 0; i < 5; i++)
				Assert.Equal(i, pages.Add(new Page(8.5, 11 - i, 72, 72)));
			// The non-generic IList.Add also returns the new index, 5 here.
			Assert.Equal(5, ((IList)pages).Add(new Page(8.5, 3, 72, 72)));

			pages.Reverse();
			pages.Reverse(1, 3);
			pages.RemoveRange(0, 2);
			pages.Sort(new ByHeight());
			Assert.Equal(new double[] { 7, 8, 10, 11 }, Array.ConvertAll(pages.ToArray(), p => p.FormHeight));
			// After every reorder, each page's PageIndex must equal its current position.
			for (int i = 0; i < pages.Count; i++)
				Assert.Equal(i, pages[i].PageIndex);
		}
	}
}
