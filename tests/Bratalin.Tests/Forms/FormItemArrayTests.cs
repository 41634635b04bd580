/*
 * Tests FormItemArray, a list of form items, along with the three wrapper views its static
 * factories return: read-only, synchronized and unique. Each test builds a list from three shared
 * items, either with the params helper or with the capacity constructor. It then checks the item
 * order, that enumerators fail after a change, and which operations each view passes to the
 * wrapped list or refuses with NotSupportedException.
 */
using System;
using System.Collections;
using Bratalin.Forms;
using Xunit;

namespace Bratalin.Tests.Forms
{
	public class FormItemArrayTests
	{
		/// <summary>
		/// Three items of different concrete types that every test shares. A list may hold the same
		/// instance twice, so the identity checks use Same, and the unique view can be shown a
		/// repeat.
		/// </summary>
		readonly FormItemBase a = new FormItem_Line(), b = new FormItem_Text(), c = new FormItem_Field();

		FormItemArray List(params FormItemBase[] items)
		{
			return new FormItemArray(items);
		}

		[Fact]
		public void KeepsItemsInOrderThroughAddInsertAndRemove()
		{
			// Traced through the steps below: Add a gives [a], Add c gives [a, c], Insert(1, b)
			// gives [a, b, c], Insert(3, a) gives [a, b, c, a], RemoveAt(0) gives [b, c, a] and
			// Remove(c) gives [b, a].
			FormItemArray list = new FormItemArray(0);

			Assert.Equal(0, list.Add(a));
			Assert.Equal(1, list.Add(c));
			list.Insert(1, b);
			// Index 3 equals Count at this point, so the insert appends.
			list.Insert(3, a);
			list.RemoveAt(0);
			list.Remove(c);

			Assert.Equal(new[] { b, a }, list.ToArray());
			Assert.Equal(1, list.IndexOf(a));
			Assert.False(list.Contains(c));
			FormItemBase[] target = new FormItemBase[3];
			((ICollection)list).CopyTo(target, 1);
			Assert.Equal(new[] { null, b, a }, target);
			// After the removals Count is 2, so index 2 is one past the end.
			Assert.Throws<ArgumentOutOfRangeException>(() => list[2]);
		}

		[Fact]
		public void ChangingTheListInvalidatesItsEnumerators()
		{
			FormItemArray list = List(a, b);
			IEnumerator e = ((IEnumerable)list).GetEnumerator();
			Assert.True(e.MoveNext());
			Assert.Same(a, e.Current);

			// Replacing an element through the indexer counts as a change, just as Add or Remove
			// would.
			list[1] = c;

			Assert.Throws<InvalidOperationException>(() => e.MoveNext());
		}

		[Fact]
		public void ReadOnlyViewShowsChangesButRefusesThem()
		{
			FormItemArray list = List(a);
			// The view wraps the same list, so an Add made later on the list shows through the
			// view.
			FormItemArray view = FormItemArray.ReadOnly(list);

			list.Add(b);

			Assert.Equal(2, view.Count);
			Assert.Same(b, view[1]);
			Assert.True(view.IsReadOnly);
			Assert.Throws<NotSupportedException>(() => view.Add(c));
			Assert.Throws<NotSupportedException>(() => view.RemoveAt(0));
			Assert.Throws<NotSupportedException>(() => view[0] = c);
		}

		[Fact]
		public void SynchronizedViewWritesThroughToTheList()
		{
			FormItemArray list = List(a);
			FormItemArray view = FormItemArray.Synchronized(list);

			view.Add(b);
			view.RemoveAt(0);

			Assert.True(view.IsSynchronized);
			// Both share one lock object, so code that locks either the view or the list locks the
			// same thing.
			Assert.Same(list.SyncRoot, view.SyncRoot);
			Assert.Equal(new[] { b }, list.ToArray());
		}

		[Fact]
		public void UniqueViewRefusesDuplicates()
		{
			FormItemArray list = List(a, b);
			FormItemArray view = FormItemArray.Unique(list);

			// Refused: an item already in the list, and a range that repeats an item within
			// itself, whether the range is an array or another FormItemArray.
			Assert.Throws<NotSupportedException>(() => view.Add(a));
			Assert.Throws<NotSupportedException>(() => view.Insert(0, b));
			Assert.Throws<NotSupportedException>(() => view.AddRange(new[] { c, c }));
			Assert.Throws<NotSupportedException>(() => view.AddRange(List(c, c)));
			view.Add(c);
			// The only Add that succeeded is the new item c, so the wrapped list grows from 2 to
			// 3.
			Assert.Equal(3, list.Count);

			// A unique view cannot be built over a list that already holds a duplicate; the
			// ArgumentException names the parameter "collection".
			ArgumentException e = Assert.Throws<ArgumentException>(() => FormItemArray.Unique(List(a, b, a)));
			Assert.Equal("collection", e.ParamName);
		}
	}
}
