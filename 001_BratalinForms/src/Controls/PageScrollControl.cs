/*
 * Shows a vertical stack of pages in a scrollable WinForms control, and keeps them in a typed page
 * list. PageArray stores Page references in a growable array and rewrites each page's PageIndex
 * after changes. It can be wrapped in read-only, locking or duplicate-rejecting views. The control
 * places pages from the zoom, spacing and scroll values in _resizePages, and sizes and shows the
 * bars in _recalibrateScrollbars. Moving a bar moves the pages, and vertical moves also pick the
 * current page and raise PageChanged. OnPaint draws each visible page's sheet and shadow, then
 * calls the virtual RenderPage for its content.
 */
#region Using Directives

using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Bratalin.Forms.Rendering;

#endregion

namespace Bratalin.Forms.Controls
{
	///<summary>PageScrollControl</summary>
	public class PageScrollControl : System.Windows.Forms.UserControl
	{
		#region IPageArray

		/// <summary>
		/// Typed counterpart of ICollection for pages; PageArray implements it through IPageList.
		/// </summary>
		public interface IPageCollection
		{
			int Count { get; }
			bool IsSynchronized { get; }
			object SyncRoot { get; }
			void CopyTo(Page[] array, int arrayIndex);
			IPageEnumerator GetEnumerator();
		}

		/// <summary>
		/// Typed enumerator over pages; in Enumerator, Current is readable only after MoveNext has
		/// returned true.
		/// </summary>
		public interface IPageEnumerator
		{
			Page Current { get; }
			bool MoveNext();
			void Reset();
		}

		/// <summary>
		/// Typed counterpart of IList for pages, adding indexed access and the editing members that
		/// PageArray implements.
		/// </summary>
		public interface IPageList : IPageCollection
		{
			bool IsFixedSize { get; }
			bool IsReadOnly { get; }
			Page this[int index] { get; set; }

			int Add(Page value);
			void Clear();
			bool Contains(Page value);
			int IndexOf(Page value);
			void Insert(int index, Page value);
			void Remove(Page value);
			void RemoveAt(int index);
		}

		/// <summary>
		/// A growable Page list that keeps each page's PageIndex equal to its position after every
		/// change. Page has no IComparable, so only the Sort overloads that take a comparer can sort
		/// two or more pages; Sort() without one fails.
		/// </summary>
		[Serializable()]
		public class PageArray : IPageList, System.Collections.IList, ICloneable
		{
			#region Nested Classes

			/// <summary>
			/// Only selects the private constructor that leaves _array unset; the wrapper lists use
			/// it and forward their members to the list they wrap.
			/// </summary>
			private enum Tag
			{
				Default
			}

			/// <summary>
			/// Walks a PageArray by index and fails once the list changes. It copies the list's
			/// version when created, and MoveNext, Reset and Current compare that copy with the
			/// live value.
			/// </summary>
			[Serializable()]
			private sealed class Enumerator : IPageEnumerator, System.Collections.IEnumerator
			{
				#region Fields

				private readonly PageArray _collection;
				private readonly int _version;
				private int _index;

				#endregion

				#region Constructors

				internal Enumerator(PageArray collection)
				{
					_collection = collection;
					_version = collection._version;
					// -1 places the enumerator before the first page, so the first MoveNext moves
					// to index 0.
					_index = -1;
				}

				#endregion

				#region IEnumerator Members

				public bool MoveNext()
				{
					_collection.CheckEnumVersion(_version);

					// Increments first, so on an empty list MoveNext reaches 0 and returns false;
					// Current then throws, because 0 is not below Count.
					return (++_index < _collection.Count);
				}

				public Page Current
				{
					get
					{
						// Checking the index before the version means reading Current before
						// MoveNext, or after it returned false, throws the "not on a collection
						// element" error.
						_collection.CheckEnumIndex(_index);
						_collection.CheckEnumVersion(_version);

						return _collection[_index];
					}
				}

				object System.Collections.IEnumerator.Current
				{
					get { return Current; }
				}

				public void Reset()
				{
					_collection.CheckEnumVersion(_version);

					_index = -1;
				}

				#endregion
			}

			/// <summary>
			/// Read-only view over another PageArray. Reads go to the wrapped list, so changes made
			/// through the original reference show through, while each mutating member throws
			/// NotSupportedException.
			/// </summary>
			[Serializable()]
			private sealed class ReadOnlyList : PageArray
			{
				#region Fields

				private PageArray _collection;

				#endregion

				#region Constructors

				internal ReadOnlyList(PageArray collection)
					: base(Tag.Default)
				{
					_collection = collection;
				}

				#endregion

				#region Override Properties

				public override int Capacity
				{
					get { return _collection.Capacity; }
					set { throw new NotSupportedException("Read-only collections cannot be modified."); }
				}

				public override int Count
				{
					get { return _collection.Count; }
				}

				public override bool IsFixedSize
				{
					get { return true; }
				}

				public override bool IsReadOnly
				{
					get { return true; }
				}

				protected override Page[] InnerArray
				{
					// Forwarding the inner array lets AddRange on another list copy straight from
					// the wrapped storage when this view is the source.
					get { return _collection.InnerArray; }
				}

				public override Page this[int index]
				{
					get { return _collection[index]; }
					set { throw new NotSupportedException("Read-only collections cannot be modified."); }
				}

				public override bool IsSynchronized
				{
					get { return _collection.IsSynchronized; }
				}

				public override bool IsUnique
				{
					get { return _collection.IsUnique; }
				}

				public override object SyncRoot
				{
					get { return _collection.SyncRoot; }
				}

				#endregion

				#region Override Methods

				public override int Add(Page value)
				{
					throw new NotSupportedException("Read-only collections cannot be modified.");
				}

				public override void AddRange(PageArray collection)
				{
					throw new NotSupportedException("Read-only collections cannot be modified.");
				}

				public override void AddRange(Page[] array)
				{
					throw new NotSupportedException("Read-only collections cannot be modified.");
				}

				public override int BinarySearch(Page value)
				{
					return _collection.BinarySearch(value);
				}

				public override void Clear()
				{
					throw new NotSupportedException("Read-only collections cannot be modified.");
				}

				public override object Clone()
				{
					// Clones the wrapped list and wraps the copy, so the clone is read-only too
					// but no longer follows the original.
					return new ReadOnlyList((PageArray)_collection.Clone());
				}

				public override void CopyTo(Page[] array)
				{
					_collection.CopyTo(array);
				}

				public override void CopyTo(Page[] array, int arrayIndex)
				{
					_collection.CopyTo(array, arrayIndex);
				}

				public override IPageEnumerator GetEnumerator()
				{
					// Returns the wrapped list's own enumerator, so changes made through the
					// original reference invalidate it.
					return _collection.GetEnumerator();
				}

				public override int IndexOf(Page value)
				{
					return _collection.IndexOf(value);
				}

				public override void Insert(int index, Page value)
				{
					throw new NotSupportedException("Read-only collections cannot be modified.");
				}

				public override void Remove(Page value)
				{
					throw new NotSupportedException("Read-only collections cannot be modified.");
				}

				public override void RemoveAt(int index)
				{
					throw new NotSupportedException("Read-only collections cannot be modified.");
				}

				public override void RemoveRange(int index, int count)
				{
					throw new NotSupportedException("Read-only collections cannot be modified.");
				}

				public override void Reverse()
				{
					throw new NotSupportedException("Read-only collections cannot be modified.");
				}

				public override void Reverse(int index, int count)
				{
					throw new NotSupportedException("Read-only collections cannot be modified.");
				}

				public override void Sort()
				{
					throw new NotSupportedException("Read-only collections cannot be modified.");
				}

				public override void Sort(System.Collections.IComparer comparer)
				{
					throw new NotSupportedException("Read-only collections cannot be modified.");
				}

				public override void Sort(int index, int count, System.Collections.IComparer comparer)
				{
					throw new NotSupportedException("Read-only collections cannot be modified.");
				}

				public override Page[] ToArray()
				{
					return _collection.ToArray();
				}

				public override void TrimToSize()
				{
					throw new NotSupportedException("Read-only collections cannot be modified.");
				}

				#endregion
			}

			/// <summary>
			/// Locking view: the forwarded members that read or change the list run inside a lock
			/// on the wrapped list's SyncRoot. For a plain PageArray that root is the list object
			/// itself, so other code locking the same SyncRoot is serialized with these calls.
			/// </summary>
			[Serializable()]
			private sealed class SyncList : PageArray
			{
				#region SyncList Fields

				private PageArray _collection;
				private object _root;

				#endregion

				#region SyncList Constructors

				internal SyncList(PageArray collection)
					: base(Tag.Default)
				{
					// The root is read once here. Wrapping a SyncList again picks up this same
					// root object, so both layers share one lock.
					_root = collection.SyncRoot;
					_collection = collection;
				}

				#endregion

				#region SyncList Override Properties

				public override int Capacity
				{
					get
					{
						lock (_root)
						{
							return _collection.Capacity;
						}
					}
					set
					{
						lock (_root)
						{
							_collection.Capacity = value;
						}
					}
				}

				public override int Count
				{
					get
					{
						lock (_root)
						{
							return _collection.Count;
						}
					}
				}

				/// <summary>
				/// IsFixedSize, IsReadOnly and IsUnique are read without the lock and return what
				/// the wrapped list reports.
				/// </summary>
				public override bool IsFixedSize
				{
					get
					{
						return _collection.IsFixedSize;
					}
				}

				public override bool IsReadOnly
				{
					get
					{
						return _collection.IsReadOnly;
					}
				}

				protected override Page[] InnerArray
				{
					get
					{
						lock (_root)
						{
							return _collection.InnerArray;
						}
					}
				}

				public override Page this[int index]
				{
					get
					{
						lock (_root)
						{
							return _collection[index];
						}
					}
					set
					{
						lock (_root)
						{
							_collection[index] = value;
						}
					}
				}

				public override bool IsSynchronized
				{
					get
					{
						return true;
					}
				}

				public override bool IsUnique
				{
					get
					{
						return _collection.IsUnique;
					}
				}

				public override object SyncRoot
				{
					get
					{
						return _root;
					}
				}

				#endregion

				#region SyncList Override Methods

				public override int Add(Page value)
				{
					lock (_root)
					{
						return _collection.Add(value);
					}
				}

				public override void AddRange(PageArray collection)
				{
					lock (_root)
					{
						_collection.AddRange(collection);
					}
				}
				public override void AddRange(Page[] array)
				{
					lock (_root)
					{
						_collection.AddRange(array);
					}
				}

				public override int BinarySearch(Page value)
				{
					lock (_root)
					{
						return _collection.BinarySearch(value);
					}
				}

				public override void Clear()
				{
					lock (_root)
					{
						_collection.Clear();
					}
				}

				public override object Clone()
				{
					lock (_root)
					{
						// Runs under the lock and wraps the copy in a new SyncList, whose root is
						// the copy's own SyncRoot, not this one.
						return new SyncList((PageArray)_collection.Clone());
					}
				}

				public override void CopyTo(Page[] array)
				{
					lock (_root)
					{
						_collection.CopyTo(array);
					}
				}

				public override void CopyTo(Page[] array, int arrayIndex)
				{
					lock (_root)
					{
						_collection.CopyTo(array, arrayIndex);
					}
				}

				public override IPageEnumerator GetEnumerator()
				{
					// Only creating the enumerator is locked; the MoveNext and Current calls that
					// follow run outside this lock.
					lock (_root)
					{
						return _collection.GetEnumerator();
					}
				}

				public override int IndexOf(Page value)
				{
					lock (_root)
					{
						return _collection.IndexOf(value);
					}
				}

				public override void Insert(int index, Page value)
				{
					lock (_root)
					{
						_collection.Insert(index, value);
					}
				}

				public override void Remove(Page value)
				{
					lock (_root)
					{
						_collection.Remove(value);
					}
				}

				public override void RemoveAt(int index)
				{
					lock (_root)
					{
						_collection.RemoveAt(index);
					}
				}

				public override void RemoveRange(int index, int count)
				{
					lock (_root)
					{
						_collection.RemoveRange(index, count);
					}
				}

				public override void Reverse()
				{
					lock (_root)
					{
						_collection.Reverse();
					}
				}

				public override void Reverse(int index, int count)
				{
					lock (_root)
					{
						_collection.Reverse(index, count);
					}
				}

				public override void Sort()
				{
					lock (_root)
					{
						_collection.Sort();
					}
				}

				public override void Sort(System.Collections.IComparer comparer)
				{
					lock (_root)
					{
						_collection.Sort(comparer);
					}
				}

				public override void Sort(int index, int count, System.Collections.IComparer comparer)
				{
					lock (_root)
					{
						_collection.Sort(index, count, comparer);
					}
				}

				public override Page[] ToArray()
				{
					lock (_root)
					{
						return _collection.ToArray();
					}
				}

				public override void TrimToSize()
				{
					lock (_root)
					{
						_collection.TrimToSize();
					}
				}

				#endregion
			}

			/// <summary>
			/// Duplicate-rejecting view. Add, AddRange, Insert and indexer writes first look the
			/// page up in the wrapped list and throw NotSupportedException when it is already
			/// there. Removals, sorting and reversing pass straight through.
			/// </summary>
			[Serializable()]
			private sealed class UniqueList : PageArray
			{
				#region Fields

				private PageArray _collection;

				#endregion

				#region Constructors

				internal UniqueList(PageArray collection)
					: base(Tag.Default)
				{
					_collection = collection;
				}

				#endregion

				#region Override Properties

				public override int Capacity
				{
					get { return _collection.Capacity; }
					set { _collection.Capacity = value; }
				}

				public override int Count
				{
					get { return _collection.Count; }
				}

				public override bool IsFixedSize
				{
					get { return _collection.IsFixedSize; }
				}

				public override bool IsReadOnly
				{
					get { return _collection.IsReadOnly; }
				}

				protected override Page[] InnerArray
				{
					get { return _collection.InnerArray; }
				}

				public override Page this[int index]
				{
					get { return _collection[index]; }
					set
					{
						// Uses the index-aware check, so writing a page back to the slot it
						// already occupies passes, while putting it into a second slot throws.
						CheckUnique(index, value);

						_collection[index] = value;
					}
				}

				public override bool IsSynchronized
				{
					get { return _collection.IsSynchronized; }
				}

				public override bool IsUnique
				{
					get { return true; }
				}

				public override object SyncRoot
				{
					get { return _collection.SyncRoot; }
				}

				#endregion

				#region Override Methods

				public override int Add(Page value)
				{
					CheckUnique(value);

					return _collection.Add(value);
				}

				public override void AddRange(PageArray collection)
				{
					// Every incoming page is checked before anything is added, so a rejected batch
					// leaves the list as it was.
					foreach (Page value in collection)
					{
						CheckUnique(value);
					}

					_collection.AddRange(collection);
				}

				public override void AddRange(Page[] array)
				{
					foreach (Page value in array)
					{
						CheckUnique(value);
					}

					_collection.AddRange(array);
				}

				public override int BinarySearch(Page value)
				{
					return _collection.BinarySearch(value);
				}

				public override void Clear()
				{
					_collection.Clear();
				}

				public override object Clone()
				{
					return new UniqueList((PageArray)_collection.Clone());
				}

				public override void CopyTo(Page[] array)
				{
					_collection.CopyTo(array);
				}

				public override void CopyTo(Page[] array, int arrayIndex)
				{
					_collection.CopyTo(array, arrayIndex);
				}

				public override IPageEnumerator GetEnumerator()
				{
					return _collection.GetEnumerator();
				}

				public override int IndexOf(Page value)
				{
					return _collection.IndexOf(value);
				}

				public override void Insert(int index, Page value)
				{
					CheckUnique(value);

					_collection.Insert(index, value);
				}

				public override void Remove(Page value)
				{
					_collection.Remove(value);
				}

				public override void RemoveAt(int index)
				{
					_collection.RemoveAt(index);
				}

				public override void RemoveRange(int index, int count)
				{
					_collection.RemoveRange(index, count);
				}

				public override void Reverse()
				{
					_collection.Reverse();
				}

				public override void Reverse(int index, int count)
				{
					_collection.Reverse(index, count);
				}

				public override void Sort()
				{
					_collection.Sort();
				}

				public override void Sort(System.Collections.IComparer comparer)
				{
					_collection.Sort(comparer);
				}

				public override void Sort(int index, int count, System.Collections.IComparer comparer)
				{
					_collection.Sort(index, count, comparer);
				}

				public override Page[] ToArray()
				{
					return _collection.ToArray();
				}

				public override void TrimToSize()
				{
					_collection.TrimToSize();
				}

				private void CheckUnique(Page value)
				{
					// IndexOf is overridden to search the wrapped list, so the check sees its
					// current contents.
					if (IndexOf(value) >= 0)
					{
						throw new NotSupportedException("Unique collections cannot contain duplicate elements.");
					}
				}

				private void CheckUnique(int index, Page value)
				{
					int i = IndexOf(value);

					// Example: with [A, B], setting index 0 to A finds i = 0 and passes; setting
					// index 1 to A finds i = 0, which differs from 1, and throws.
					if ((i >= 0) && (i != index))
					{
						throw new NotSupportedException("Unique collections cannot contain duplicate elements.");
					}
				}

				#endregion
			}

			#endregion

			#region Fields

			/// <summary>
			/// Used by the parameterless constructor, by EnsureCapacity when the array is empty,
			/// and by the Capacity setter when it is asked for zero.
			/// </summary>
			private const int _defaultCapacity = 16;

			/// <summary>
			/// Slots from _count up to the array length are left null by the removal methods and by
			/// Clear.
			/// </summary>
			private Page[] _array;
			private int _count;

			/// <summary>
			/// Raised by each change so enumerators can detect it. It is not serialized, so a
			/// deserialized list starts again at zero.
			/// </summary>
			[NonSerialized]
			private int _version;

			#endregion

			#region Constructors

			public PageArray()
			{
				_array = new Page[_defaultCapacity];
			}

			/// <summary>
			/// Zero is allowed; the first Add then grows the empty array to _defaultCapacity.
			/// </summary>
			public PageArray(int capacity)
			{
				if (capacity < 0)
				{
					throw new ArgumentOutOfRangeException("capacity", capacity, "Argument cannot be negative.");
				}

				_array = new Page[capacity];
			}

			/// <summary>
			/// Sizes the array to exactly the source count before copying. The Page objects are
			/// shared with the source, not copied.
			/// </summary>
			public PageArray(PageArray collection)
			{
				if (collection == null)
				{
					throw new ArgumentNullException("collection");
				}

				_array = new Page[collection.Count];

				AddRange(collection);
			}

			/// <summary>
			/// Like the list copy: the array is sized to the input length and the Page references
			/// are shared, then AddRange sets each PageIndex to its position.
			/// </summary>
			public PageArray(Page[] array)
			{
				if (array == null)
				{
					throw new ArgumentNullException("array");
				}

				_array = new Page[array.Length];

				AddRange(array);
			}

			/// <summary>
			/// Leaves _array null and _count zero; only the wrapper classes call it.
			/// </summary>
			private PageArray(Tag tag)
			{																				}
			#endregion

			#region Public Properties

			public virtual int Capacity
			{
				get { return _array.Length; }
				set
				{
					// Asking for the current length returns at once, so it never reallocates.
					if (value == _array.Length)
					{
						return;
					}

					if (value < _count)
					{
						throw new ArgumentOutOfRangeException("Capacity", value, "Value cannot be less than Count.");
					}

					// Zero becomes a fresh array of _defaultCapacity, so setting Capacity to 0 on
					// an empty list leaves 16 slots.
					if (value == 0)
					{
						_array = new Page[_defaultCapacity];

						return;
					}

					// Otherwise the first _count references are copied into a new array of exactly
					// the requested length.
					Page[] newArray = new Page[value];
					Array.Copy(_array, newArray, _count);

					_array = newArray;
				}
			}

			public virtual int Count
			{
				get { return _count; }
			}

			public virtual bool IsFixedSize
			{
				get { return false; }
			}

			public virtual bool IsReadOnly
			{
				get { return false; }
			}

			protected virtual Page[] InnerArray
			{
				get { return _array; }
			}

			public virtual Page this[int index]
			{
				get
				{
					ValidateIndex(index);

					return _array[index];
				}
				set
				{
					ValidateIndex(index);

					// Bumps the version, stores the page, then renumbers, so the new page gets
					// PageIndex equal to index. The replaced page keeps its old PageIndex.
					_version++;
					_array[index] = value;
					_renumberPages();
				}
			}

			public virtual bool IsSynchronized
			{
				get { return false; }
			}

			public virtual bool IsUnique
			{
				get { return false; }
			}

			public virtual object SyncRoot
			{
				get { return this; }
			}

			#endregion

			/// <summary>
			/// Keeps the PageIndex rule by rewriting the index of each stored page from scratch,
			/// one pass over the list on each change.
			/// </summary>
			private void _renumberPages()
			{
				for (int i = 0; i < _count; i++)
				{
					_array[i].PageIndex = i;
				}
			}

			#region Public Methods

			public virtual int Add(Page value)
			{
				// Grows only when the array is full; EnsureCapacity doubles it, so a full 16-slot
				// list grows to 32.
				if (_count == _array.Length)
				{
					EnsureCapacity(_count + 1);
				}

				_version++;
				_array[_count] = value;
				_count++;
				_renumberPages();

				// Returns the new page's position, which is also the PageIndex just assigned to
				// it.
				return _count - 1;
			}

			public virtual void AddRange(PageArray collection)
			{
				if (collection == null)
				{
					throw new ArgumentNullException("collection");
				}

				if (collection.Count == 0)
				{
					return;
				}

				// Example: 10 pages in a 16-slot array plus 10 more need 20 slots, so
				// EnsureCapacity picks the doubled 32.
				if (_count + collection.Count > _array.Length)
				{
					EnsureCapacity(_count + collection.Count);
				}

				_version++;
				// Reads the source's InnerArray, which for a wrapper view is the wrapped list's
				// array, and copies Count references from its start.
				Array.Copy(collection.InnerArray, 0, _array, _count, collection.Count);
				_count += collection.Count;
				_renumberPages();
			}

			public virtual void AddRange(Page[] array)
			{
				if (array == null)
				{
					throw new ArgumentNullException("array");
				}

				if (array.Length == 0)
				{
					return;
				}

				if (_count + array.Length > _array.Length)
				{
					EnsureCapacity(_count + array.Length);
				}

				_version++;
				Array.Copy(array, 0, _array, _count, array.Length);
				_count += array.Length;
				_renumberPages();
			}

			public virtual int BinarySearch(Page value)
			{
				// Searches only the used slots with the default comparer, which relies on the
				// pages' IComparable. A miss returns the bitwise complement of the insertion
				// point, and the result means something only when the list is sorted in that same
				// order.
				return Array.BinarySearch(_array, 0, _count, value);
			}

			public virtual void Clear()
			{
				// An empty list returns without changing _version, so open enumerators stay valid.
				if (_count == 0)
				{
					return;
				}

				_version++;
				// Nulls the used slots so the list stops holding the pages; Capacity is unchanged.
				// The removed pages keep their old PageIndex.
				Array.Clear(_array, 0, _count);
				_count = 0;
			}

			public virtual object Clone()
			{
				// Shallow copy: a new array sized to _count holds the same Page references, and
				// the version is carried over.
				PageArray newColl = new PageArray(_count);

				Array.Copy(_array, 0, newColl._array, 0, _count);
				newColl._count = _count;
				newColl._version = _version;

				return newColl;
			}

			public bool Contains(Page value)
			{
				return (IndexOf(value) >= 0);
			}

			public virtual void CopyTo(Page[] array)
			{
				// Checking with index 0 rejects a zero-length target even when this list is empty,
				// because 0 is not less than that length.
				CheckTargetArray(array, 0);

				Array.Copy(_array, array, _count);
			}

			public virtual void CopyTo(Page[] array, int arrayIndex)
			{
				CheckTargetArray(array, arrayIndex);

				Array.Copy(_array, 0, array, arrayIndex, _count);
			}

			public virtual IPageEnumerator GetEnumerator()
			{
				return new Enumerator(this);
			}

			public virtual int IndexOf(Page value)
			{
				// Searches only the used slots with Array.IndexOf, which compares with Equals. It
				// returns -1 when the page is absent, and the first position when the page appears
				// more than once.
				return Array.IndexOf(_array, value, 0, _count);
			}

			public virtual void Insert(int index, Page value)
			{
				if (index < 0)
				{
					throw new ArgumentOutOfRangeException("index", index, "Argument cannot be negative.");
				}

				// An index equal to Count is allowed and appends at the end.
				if (index > _count)
				{
					throw new ArgumentOutOfRangeException("index", index, "Argument cannot exceed Count.");
				}

				if (_count == _array.Length)
				{
					EnsureCapacity(_count + 1);
				}

				_version++;

				// Example: with 3 pages, inserting at 1 moves the 2 pages at 1 and 2 up to 2 and
				// 3, then writes the new page at 1 and renumbers all four.
				if (index < _count)
				{
					Array.Copy(_array, index, _array, index + 1, _count - index);
				}

				_array[index] = value;
				_count++;
				_renumberPages();
			}

			/// <summary>
			/// Wraps without copying, so later changes to the original list are visible through the
			/// view.
			/// </summary>
			public static PageArray ReadOnly(PageArray collection)
			{
				if (collection == null)
				{
					throw new ArgumentNullException("collection");
				}

				return new ReadOnlyList(collection);
			}

			public virtual void Remove(Page value)
			{
				// Only the first matching page is removed; a page not in the list leaves the
				// contents unchanged.
				int index = IndexOf(value);

				if (index >= 0)
				{
					RemoveAt(index);
				}

				_renumberPages();
			}

			public virtual void RemoveAt(int index)
			{
				ValidateIndex(index);

				_version++;

				// The count is lowered before the comparison. Example: with 5 pages, removing
				// index 2 makes _count 4, moves the 2 pages at 3 and 4 down to 2 and 3, then nulls
				// slot 4.
				if (index < --_count)
				{
					Array.Copy(_array, index + 1, _array, index, _count - index);
				}

				_array[_count] = null;
				_renumberPages();
			}

			public virtual void RemoveRange(int index, int count)
			{
				if (index < 0)
				{
					throw new ArgumentOutOfRangeException("index", index, "Argument cannot be negative.");
				}

				if (count < 0)
				{
					throw new ArgumentOutOfRangeException("count", count, "Argument cannot be negative.");
				}

				// Example: index 8 with count 3 on 10 pages would end past slot 9, so it throws.
				if (index + count > _count)
				{
					throw new ArgumentException("Arguments denote invalid range of elements.");
				}

				if (count == 0)
				{
					return;
				}

				_version++;
				// Example: with 10 pages, removing index 2 and count 3 makes _count 7. The 5 pages
				// at 5 to 9 move to 2 to 6, and slots 7 to 9 are cleared.
				_count -= count;

				if (index < _count)
				{
					Array.Copy(_array, index + count, _array, index, _count - index);
				}

				Array.Clear(_array, _count, count);
				_renumberPages();
			}

			public virtual void Reverse()
			{
				if (_count <= 1)
				{
					return;
				}

				_version++;
				Array.Reverse(_array, 0, _count);
				_renumberPages();
			}

			public virtual void Reverse(int index, int count)
			{
				if (index < 0)
				{
					throw new ArgumentOutOfRangeException("index", index, "Argument cannot be negative.");
				}

				if (count < 0)
				{
					throw new ArgumentOutOfRangeException("count", count, "Argument cannot be negative.");
				}

				if (index + count > _count)
				{
					throw new ArgumentException("Arguments denote invalid range of elements.");
				}

				// Ranges of fewer than two pages need no work; the version stays the same, so
				// enumerators survive.
				if ((count <= 1) || (_count <= 1))
				{
					return;
				}

				_version++;
				Array.Reverse(_array, index, count);
				_renumberPages();
			}

			public virtual void Sort()
			{
				if (_count <= 1)
				{
					return;
				}

				_version++;
				Array.Sort(_array, 0, _count);
				// Renumbers after the sort so each PageIndex follows the new order.
				_renumberPages();
			}

			#region CollectionBase

			/// <summary>
			/// The untyped IList members cast to Page, so a non-Page argument throws
			/// InvalidCastException, while null passes the cast.
			/// </summary>
			object System.Collections.IList.this[int index]
			{
				get { return this[index]; }
				set { this[index] = (Page)value; }
			}

			int System.Collections.IList.Add(object value)
			{
				return Add((Page)value);
			}

			void System.Collections.ICollection.CopyTo(Array array, int arrayIndex)
			{
				CheckTargetArray(array, arrayIndex);

				// The typed cast throws InvalidCastException unless the target really is a Page
				// array.
				CopyTo((Page[])array, arrayIndex);
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				// The lists in this file all end up returning an Enumerator, which implements both
				// enumerator interfaces, so this cast holds for them.
				return (System.Collections.IEnumerator)GetEnumerator();
			}

			bool System.Collections.IList.Contains(object value)
			{
				return Contains((Page)value);
			}

			int System.Collections.IList.IndexOf(object value)
			{
				return IndexOf((Page)value);
			}

			void System.Collections.IList.Insert(int index, object value)
			{
				Insert(index, (Page)value);
			}

			void System.Collections.IList.Remove(object value)
			{
				Remove((Page)value);
			}

			#endregion

			#endregion

			#region Extra Public Methods

			public virtual void Sort(int index, int count, System.Collections.IComparer comparer)
			{
				if (index < 0)
				{
					throw new ArgumentOutOfRangeException("index", index, "Argument cannot be negative.");
				}

				if (count < 0)
				{
					throw new ArgumentOutOfRangeException("count", count, "Argument cannot be negative.");
				}

				// The range must lie inside the used slots, with the same checks as Reverse(index,
				// count).
				if (index + count > _count)
				{
					throw new ArgumentException("Arguments denote invalid range of elements.");
				}

				if ((count <= 1) || (_count <= 1))
				{
					return;
				}

				_version++;
				// Array.Sort uses the default comparer when comparer is null. Example: on 6 pages,
				// index 2 and count 3 sorts slots 2 to 4, then the whole list is renumbered.
				Array.Sort(_array, index, count, comparer);
				_renumberPages();
			}

			public virtual void Sort(System.Collections.IComparer comparer)
			{
				if (_count <= 1)
				{
					return;
				}

				_version++;
				Array.Sort(_array, 0, _count, comparer);
				_renumberPages();
			}

			public virtual Page[] ToArray()
			{
				// Returns an array exactly Count long that holds the same Page references.
				Page[] array = new Page[_count];

				Array.Copy(_array, array, _count);

				return array;
			}

			public virtual void TrimToSize()
			{
				// Reallocates to exactly Count slots through the Capacity setter, including its
				// rule for zero.
				Capacity = _count;
			}

			#endregion

			#region Extra Public Static Methods

			/// <summary>
			/// Wraps without copying; SyncList shows which members take the lock.
			/// </summary>
			public static PageArray Synchronized(PageArray collection)
			{
				if (collection == null)
				{
					throw new ArgumentNullException("collection");
				}

				return new SyncList(collection);
			}

			public static PageArray Unique(PageArray collection)
			{
				if (collection == null)
				{
					throw new ArgumentNullException("collection");
				}

				// Scans from the last page down to index 1. IndexOf returns the first occurrence,
				// so a result below i means an earlier duplicate. Example: [A, B, A] at i = 2
				// finds A at 0 and throws. Index 0 needs no check of its own, because any
				// duplicate of it is caught at its later position.
				for (int i = (collection.Count - 1); i > 0; i--)
				{
					if (collection.IndexOf(collection[i]) < i)
					{
						throw new ArgumentException("Argument cannot contain duplicate elements.", "collection");
					}
				}

				// Changes made through the original reference are not checked by the returned
				// view.
				return new UniqueList(collection);
			}

			#endregion

			#region Private Implementation

			private void CheckEnumIndex(int index)
			{
				// Fires before the first MoveNext (index -1) and after MoveNext has run past the
				// end (index equal to Count).
				if ((index < 0) || (index >= _count))
				{
					throw new InvalidOperationException("Enumerator is not on a collection element.");
				}
			}

			private void CheckEnumVersion(int version)
			{
				if (version != _version)
				{
					throw new InvalidOperationException("Enumerator invalidated by modification to collection.");
				}
			}

			private void CheckTargetArray(Array array, int arrayIndex)
			{
				if (array == null)
				{
					throw new ArgumentNullException("array");
				}

				if (array.Rank > 1)
				{
					throw new ArgumentException("Argument cannot be multidimensional.", "array");
				}

				if (arrayIndex < 0)
				{
					throw new ArgumentOutOfRangeException("arrayIndex", arrayIndex, "Argument cannot be negative.");
				}

				// Also rejects an index at the end of the target, even when there is nothing to
				// copy.
				if (arrayIndex >= array.Length)
				{
					throw new ArgumentException("Argument must be less than array length.", "arrayIndex");
				}

				// Example: 5 pages into an array of length 8 at index 4 leave room for only 4, so
				// it throws.
				if (_count > (array.Length - arrayIndex))
				{
					throw new ArgumentException("Argument section must be large enough for collection.", "array");
				}
			}

			private void EnsureCapacity(int minimum)
			{
				// Doubles the current length, or starts at 16 for an empty array, and takes the
				// requested minimum when that is larger. Example: length 16 and minimum 40 give
				// 40, since 32 is too small.
				int newCapacity = ((_array.Length == 0) ? _defaultCapacity : (_array.Length * 2));

				if (newCapacity < minimum)
				{
					newCapacity = minimum;
				}

				Capacity = newCapacity;
			}

			private void ValidateIndex(int index)
			{
				if (index < 0)
				{
					throw new ArgumentOutOfRangeException("index", index, "Argument cannot be negative.");
				}

				if (index >= _count)
				{
					throw new ArgumentOutOfRangeException("index", index, "Argument must be less than Count.");
				}
			}

			#endregion
		}

		#endregion

		#region Fields

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.VScrollBar vsbScroll;
		private System.Windows.Forms.HScrollBar hsbScroll;
		private System.Windows.Forms.Panel pnlThumb;

		/// <summary>
		/// The list the control lays out and draws; the Pages setter swaps it and never stores
		/// null.
		/// </summary>
		private PageArray m_oPages = new PageArray();

		/// <summary>
		/// Zoom percentage, passed with each page's size to Scaling in _resizePages.
		/// </summary>
		private int m_iZoom = 100;
		/// <summary>
		/// Index of the current page, or -1 when there is none. ResetDisplay, CurrPage and vertical
		/// scrolling set it.
		/// </summary>
		private int m_iCurrPage = -1;
		/// <summary>
		/// Gap, in control units, placed above each page and to the left of all pages;
		/// _totalPageHeight also adds one below the last page.
		/// </summary>
		private int m_iPageSpacing = 20;
		/// <summary>
		/// Stored and exposed only; changing it just repaints in this control.
		/// </summary>
		private EnumVisibilityMode m_iVisibilityMode = EnumVisibilityMode.EntryScreen;

		public delegate void PageChangeDelegate(int p_iPageIndex);
		/// <summary>
		/// Raised with the current page index by ResetDisplay when the list is not empty, and by
		/// vertical scrolling whenever a page covers more than half the view.
		/// </summary>
		public event PageChangeDelegate PageChanged;

		public delegate bool LoadStatusDelegate(string p_sMessage, int p_iValue, int p_iMaximum);
		/// <summary>
		/// Progress callback; _onLoadStatus forwards to it and returns the answer.
		/// </summary>
		public event LoadStatusDelegate OnLoadStatus;

		#endregion

		#region Constructors

		public PageScrollControl()
		{
			InitializeComponent();

			//create a temporary graphics object and hDC to retrieve the screen resolution
			Graphics graphics = this.CreateGraphics();
			// The device context taken here is released before the Graphics object is disposed,
			// because GetHdc locks that Graphics until ReleaseHdc.
			IntPtr hDC = graphics.GetHdc();

			Scaling.SetPPI(hDC);

			graphics.ReleaseHdc(hDC);
			graphics.Dispose();
		}

		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.vsbScroll = new System.Windows.Forms.VScrollBar();
			this.hsbScroll = new System.Windows.Forms.HScrollBar();
			this.pnlThumb = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// vsbScroll
			// 
			this.vsbScroll.Location = new System.Drawing.Point(438, 0);
			this.vsbScroll.Name = "vsbScroll";
			this.vsbScroll.Size = new System.Drawing.Size(17, 304);
			this.vsbScroll.SmallChange = 10;
			this.vsbScroll.TabIndex = 0;
			this.vsbScroll.Visible = false;
			this.vsbScroll.ValueChanged += new System.EventHandler(this.vsbScroll_ValueChanged);
			// 
			// hsbScroll
			// 
			this.hsbScroll.Location = new System.Drawing.Point(0, 304);
			this.hsbScroll.Name = "hsbScroll";
			this.hsbScroll.Size = new System.Drawing.Size(439, 17);
			this.hsbScroll.TabIndex = 1;
			this.hsbScroll.Visible = false;
			this.hsbScroll.ValueChanged += new System.EventHandler(this.hsbScroll_ValueChanged);
			// 
			// pnlThumb
			// 
			this.pnlThumb.BackColor = System.Drawing.SystemColors.Control;
			this.pnlThumb.Location = new System.Drawing.Point(438, 304);
			this.pnlThumb.Name = "pnlThumb";
			this.pnlThumb.Size = new System.Drawing.Size(17, 17);
			this.pnlThumb.TabIndex = 2;
			this.pnlThumb.Visible = false;
			// 
			// PageScrollControl
			// 
			this.BackColor = System.Drawing.SystemColors.AppWorkspace;
			this.Controls.Add(this.vsbScroll);
			this.Controls.Add(this.hsbScroll);
			this.Controls.Add(this.pnlThumb);
			this.Name = "PageScrollControl";
			this.Size = new System.Drawing.Size(455, 321);
			this.ResumeLayout(false);

		}
		#endregion

		#region Properties

		public int CurrPage
		{
			get	{ return m_iCurrPage; }
			// Stores the value, then scrolls. If that changes the bar's value, the ValueChanged
			// handler recomputes m_iCurrPage from what is visible, which can differ from the value
			// set here.
			set	{ m_iCurrPage = value; _setCurrPage(m_iCurrPage); }
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PageArray Pages
		{
			get	{return m_oPages;}
			set
			{
				// A null value is replaced by an empty list, so the rest of the control never sees
				// null.
				if(value == null)
					this.m_oPages = new PageArray();
				else
					this.m_oPages = value;
				// Lays out, repaints and resets the current page for the new list.
				ResetDisplay();
			}
		}

		[RefreshProperties(RefreshProperties.Repaint), Description("Gets/sets the view zoom factor.")]
		public int Zoom
		{
			get	{	return this.m_iZoom;	}
			set {
				this.m_iZoom = value;
				// Remembers the page before resizing, since new page heights shift every offset.
				// Assigning it back through CurrPage scrolls to that page again.
				int zCurrPage = m_iCurrPage;
				this._resizePages();
				CurrPage = zCurrPage;
			}
		}

		public EnumVisibilityMode VisibilityMode
		{
			get {return m_iVisibilityMode;}
			set
			{
				m_iVisibilityMode = value;
				this._invalidate();
			}
		}

		/// <summary>
		/// Hides the base property with the area not covered by visible scroll bars. Drawing and
		/// page tracking use this version, while code that must measure the whole control uses
		/// base.ClientRectangle.
		/// </summary>
		public new Rectangle ClientRectangle
		{
			get
			{
				Rectangle rResult = base.ClientRectangle;

				if(vsbScroll.Visible)
					rResult.Width -= vsbScroll.Width;

				if(hsbScroll.Visible)
					rResult.Height -= hsbScroll.Height;

				return rResult;
			}
		}
		#endregion

		#region Overrides
		protected override void OnLoad(System.EventArgs e)
		{
			// Turns on double-buffered, user-drawn painting for the page drawing done in OnPaint.
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);

			base.OnLoad(e);
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint(e);

			// The base paints the background first, then the pages are drawn on top.
			this._drawPages(e.Graphics);
		}

		protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			// The delta is negated because a forward roll gives a positive delta, while scrolling
			// up needs a smaller bar value. One standard notch of 120 moves the view 120 units.
			this._mouseWheelScroll(-e.Delta);
		}

		protected override void OnSizeChanged(System.EventArgs e)
		{
			base.OnSizeChanged(e);

			// The bars are moved to fit the new size before their ranges and visibility are
			// recalculated.
			this._resetScrollSizes();
			this._recalibrateScrollbars();
		}
		#endregion

		#region Public Methods

		public void ResetDisplay()
		{
			// Layout comes first, so the bars are sized against the new page heights.
			this._resizePages();
			this._invalidate();
			this._recalibrateScrollbars();

			// The current page becomes 0 for a non-empty list and -1 otherwise, and PageChanged is
			// raised only in the first case. The scroll values are not reset here.
			m_iCurrPage = -1;
			if (Pages.Count > 0) m_iCurrPage = 0;
			if (m_iCurrPage >= 0 && PageChanged != null) PageChanged(m_iCurrPage);
		}
		#endregion

		#region Private Methods

		private void _drawPages(Graphics p_oGraphics)
		{
			foreach (Page page in m_oPages)
			{
				// Draw page to client
				Rectangle rPage = page.Bounds;
				// Each page is tested against the area left free by the scroll bars, so pages
				// wholly under a bar or outside the view are skipped.
				Rectangle rClient = this.ClientRectangle;
				Rectangle rIntersection = Rectangle.Intersect(rPage, rClient);

				if (rIntersection.IsEmpty) continue;

				p_oGraphics.FillRectangle(Brushes.White, rPage);
				// Moves the outline one unit up and left and widens it by one, so the black border
				// sits just outside the white fill. Example: a page at (20, 20) sized 100 by 100
				// gets a border rectangle at (19, 19) sized 101 by 101.
				rPage.Offset(-1, -1);
				rPage.Width++;
				rPage.Height++;

				p_oGraphics.DrawRectangle(Pens.Black, rPage);
				// Two lines down the right and two along the bottom, one and two units outside the
				// border, draw a shadow. In the example above they fall at x = 121 and 122 and at
				// y = 121 and 122.
				p_oGraphics.DrawLine(Pens.Black, rPage.Right + 1, rPage.Top + 1, rPage.Right + 1, rPage.Bottom + 1);
				p_oGraphics.DrawLine(Pens.Black, rPage.Right + 2, rPage.Top + 2, rPage.Right + 2, rPage.Bottom + 2);
				p_oGraphics.DrawLine(Pens.Black, rPage.Left + 1, rPage.Bottom + 1, rPage.Right + 1, rPage.Bottom + 1);
				p_oGraphics.DrawLine(Pens.Black, rPage.Left + 2, rPage.Bottom + 2, rPage.Right + 2, rPage.Bottom + 2);

				// Content is drawn last, with the page's top-left corner given in control
				// coordinates.
				this.RenderPage(p_oGraphics, page.PageIndex, page.Bounds.Left, page.Bounds.Top);
			}
		}

		private void _invalidate()
		{
			this.Invalidate();
		}

		/// <summary>
		/// Does nothing here; a derived class can override it. It is called only for pages that
		/// meet the visible area, after the sheet and border are drawn.
		/// </summary>
		public virtual void RenderPage(Graphics p_oGraphics, int p_iPageIndex, int p_iOffsetX, int p_iOffsetY)
		{

		}

		private void _resizePages()
		{
			// Pages are stacked with m_iPageSpacing above each one. With spacing 20 and pages 1000
			// high, the tops are 20 and 1040 before the scroll values shift them up and left. The
			// size is FormWidth or FormHeight times the page PPI, truncated to int, then scaled by
			// Scaling with the zoom percentage.
			int zTop = 0;
			// All pages share one left edge: the spacing minus the horizontal scroll value.
			int zLeft = m_iPageSpacing;
			int zPageIndex = 0;

			foreach (Page page in m_oPages)
			{
				zTop += m_iPageSpacing;
				page.Left = zLeft - hsbScroll.Value;
				page.Top = zTop - vsbScroll.Value;
				page.Width  = Scaling.FormUnitsToDCUnitsX((int)(page.FormWidth * page.PPIX),  m_iZoom, page.PPIX);
				page.Height = Scaling.FormUnitsToDCUnitsY((int)(page.FormHeight * page.PPIY), m_iZoom, page.PPIY);
				zTop += page.Height;
				zPageIndex += 1;
			}

			// The bars depend on the new sizes, so they are recalibrated after the loop.
			_recalibrateScrollbars();
			_invalidate();
		}

		#endregion

		#region Event Handlers

		private void _mouseWheelScroll(int p_iNotches)
		{
			// With the bar hidden all pages fit, so the view stays where it is.
			if (!vsbScroll.Visible) return;

			int zValue = vsbScroll.Value + p_iNotches;

			// The result is kept between 0 and Maximum - LargeChange + 1, the largest Value the bar
			// itself allows.
			if (zValue < 0)
				zValue = 0;
			else if (zValue > vsbScroll.Maximum - vsbScroll.LargeChange + 1)
				zValue = vsbScroll.Maximum - vsbScroll.LargeChange + 1;

			vsbScroll.Value = zValue;
		}

		private void _recalibrateScrollbars()
		{
			// The bars are measured against the full area, whether or not they show now.
			Rectangle rRect = base.ClientRectangle;

			// recalculate whether horizontal scroll bar visibility has changed
			bool bHSBVisChange = false;

			// Only the first page's width decides whether the horizontal bar is needed.
			if (_firstPageWidth > rRect.Width)
			{
				bHSBVisChange = true;
				// Room for a horizontal bar is taken off the height before the vertical check.
				rRect.Height -= hsbScroll.Height;
			}

			// recalculate whether vertical scroll bar visibility has changed
			if (this._totalPageHeight > rRect.Height)
				rRect.Width -= vsbScroll.Width;

			// double check horizontal scroll bar
			if (_firstPageWidth > (rRect.Width) && !bHSBVisChange)
				rRect.Height -= hsbScroll.Height;

			// recalibrate scroll bar
			if (!_recalibrateVScroll(rRect) | !_recalibrateHScroll(rRect))
				_invalidate();

			// The bars are repositioned after their visibility may have changed, so each bar's
			// length allows for the other.
			_resetScrollSizes();

			// The corner panel fills the square where the two bars would meet.
			this.pnlThumb.Visible = hsbScroll.Visible && vsbScroll.Visible;
		}

		/// <summary>
		/// Returns false only for an empty list. The caller joins both recalibrations with a
		/// non-short-circuit |, so both bars are updated even then.
		/// </summary>
		private bool _recalibrateHScroll(Rectangle p_oRect)
		{
			// Horizontal extent is the first page width plus the left spacing, and one large step
			// is the same amount. Example: width 800, spacing 20 and a 600-wide view give Maximum
			// 820 - 600 + 820 - 1 = 1039 and a largest Value of 1039 - 820 + 1 = 220. That Value
			// puts the page's right edge at the view's right edge.
			int iValue = this._recalibrateScroll(hsbScroll, _firstPageWidth + m_iPageSpacing, p_oRect.Width, _firstPageWidth + m_iPageSpacing);

			if (iValue == -1)
				return false;

			hsbScroll.Value = iValue;
			return true;
		}

		private bool _recalibrateVScroll(Rectangle p_oRect)
		{
			// Vertical extent is the whole stack, and one large step is the first page plus one
			// spacing. Example: two 1000-high pages with spacing 20 give 2060. With a 500-high
			// view, Maximum is 2060 - 500 + 1020 - 1 = 2579 and the largest Value is 1560, which
			// shows the bottom of the stack.
			int iValue = this._recalibrateScroll(vsbScroll, this._totalPageHeight, p_oRect.Height, _firstPageHeight + m_iPageSpacing);

			if (iValue == -1) return false;
			vsbScroll.Value = iValue;
			return true;
		}

		private int _recalibrateScroll(ScrollBar p_oScroll, int p_iMaxExtent, int p_iWindowExtent, int p_iLargeChange)
		{
			// With no pages the bar is hidden, and -1 tells the caller to leave its value alone.
			if (Pages.Count == 0)
			{
				p_oScroll.Visible = false;
				return -1;
			}

			// Maximum is extent - window + largeChange - 1 because the bar's largest reachable
			// Value, Maximum - LargeChange + 1, then equals extent - window.
			int iMaximum = Math.Max(0, p_iMaxExtent - p_iWindowExtent + p_iLargeChange - 1);

			if (iMaximum <= 0)
			{
				p_oScroll.Visible = false;
				// Returns 0, so the caller scrolls back to the start when everything fits.
				return 0;
			}

			if (p_oScroll.Value > iMaximum)
				p_oScroll.Value = iMaximum;

			if (p_iMaxExtent <= p_iWindowExtent)
			{
				p_oScroll.Visible = false;
				return 0;
			}

			p_oScroll.Visible = true;
			p_oScroll.LargeChange = p_iLargeChange;
			p_oScroll.Maximum = iMaximum;

			// A Value past the last full-window position is reported as Maximum - LargeChange + 1,
			// the largest Value the bar allows, so the caller pulls the view back to it.
			if (p_oScroll.Value > (iMaximum - p_iLargeChange + 1))
				return (p_oScroll.Maximum - p_oScroll.LargeChange + 1);

			// Otherwise the current Value is kept, and the caller writes it back unchanged.
			return p_oScroll.Value;
		}

		private void _resetScrollSizes()
		{
			// Each bar is shortened by the other's thickness only while the other is visible,
			// which leaves the corner square for pnlThumb.
			if(hsbScroll.Visible)
				vsbScroll.Height = base.ClientRectangle.Height - hsbScroll.Height;
			else
				vsbScroll.Height = base.ClientRectangle.Height;

			if(vsbScroll.Visible)
				hsbScroll.Width = base.ClientRectangle.Width - vsbScroll.Width;
			else
				hsbScroll.Width = base.ClientRectangle.Width;

			// The bars and the corner panel are pinned to the right and bottom edges of the full
			// client area.
			vsbScroll.Left	 = base.ClientRectangle.Right - vsbScroll.Width;
			hsbScroll.Top	 = base.ClientRectangle.Bottom - hsbScroll.Height;
			pnlThumb.Top	 = base.ClientRectangle.Bottom - hsbScroll.Height;
			pnlThumb.Left	 = base.ClientRectangle.Right - vsbScroll.Width;
		}
		#endregion

		#region Scroll Bars

		private void hsbScroll_ValueChanged(object sender, System.EventArgs e)
		{
			// Horizontal scrolling moves only the shared left edge; the page tops stay where they
			// are.
			int zLeft = m_iPageSpacing - hsbScroll.Value;

			foreach (Page page in m_oPages)
				page.Left = zLeft;

			_invalidate();
		}

		private void vsbScroll_ValueChanged(object sender, System.EventArgs e)
		{
			// Repeats the vertical layout of _resizePages with the new scroll value, so both must
			// agree on one spacing above each page.
			int zTop = m_iPageSpacing;
			bool bPageIndexChanged = false;
			int zPageIndex = 0;

			foreach (Page page in m_oPages)
			{
				page.Top = zTop - vsbScroll.Value;

				// Only the first page in list order whose visible part is taller than half the
				// view becomes current. Example: in a 600-high view, a page showing 301 rows
				// qualifies and one showing 300 does not. If no page qualifies, the current page
				// is left as it was. PageChanged fires whenever one is found, even when it is the
				// same page as before.
				if (!bPageIndexChanged)
				{
					Rectangle rIntersection = Rectangle.Intersect(page.Bounds, ClientRectangle);

					if (rIntersection.Height > ClientRectangle.Height / 2)
					{
						m_iCurrPage = zPageIndex;

						if (PageChanged != null)
							PageChanged(m_iCurrPage);

						bPageIndexChanged = true;
					}
				}

				zTop = zTop + page.Height;
				zTop = zTop + m_iPageSpacing;
				zPageIndex += 1;
			}

			_invalidate();
		}

		private int _firstPageHeight
		{
			get
			{
				// Zero for an empty list, in which case the bars are hidden anyway.
				if (m_oPages.Count == 0) return 0;
				return m_oPages[0].Height; 
			}
		}

		private int _firstPageWidth
		{
			get
			{
				if (m_oPages.Count == 0) return 0;
				return m_oPages[0].Width;
			}
		}

		private int _totalPageHeight
		{
			get
			{
				// Starts with the top spacing and adds each page with the gap after it. Example:
				// two 1000-high pages with spacing 20 give 20 + 1020 + 1020 = 2060.
				int totalPageHeight = m_iPageSpacing;

				foreach (Page oPage in m_oPages)
				{
					totalPageHeight = totalPageHeight + oPage.Height;
					totalPageHeight = totalPageHeight + m_iPageSpacing;
				}

				return totalPageHeight;
			}
		}

		private bool _onLoadStatus(string p_sMessage, int p_iValue, int p_iMaximum)
		{
			// Returns the handler's answer, or false when nothing is subscribed; with several
			// subscribers the last one's result is returned.
			if (OnLoadStatus != null)
			{
				return OnLoadStatus(p_sMessage, p_iValue, p_iMaximum);
			}
			return false;
		}

		private void _setCurrPage(int p_iPage)
		{
			int zPageOffset = 0;
			int zPageIndex = 0;

			foreach (Page oPage in m_oPages)
			{
				if (zPageIndex == p_iPage)
				{
					// The offset of page i is the sum of spacing plus height for every earlier
					// page. Using it as the scroll value puts that page's top one spacing below
					// the view's top edge, as far as the bar reaches (not at all while hidden). An
					// index outside the list leaves the scroll position unchanged.
					vsbScroll.Value = vsbScroll.Visible ? Math.Min(zPageOffset, vsbScroll.Maximum - vsbScroll.LargeChange + 1) : 0;
					break;
				}

				// Example: spacing 20 and 1000-high pages give page 1 an offset of 1020. Its top
				// is laid out at 1040, so after scrolling by 1020 it sits at 20.
				zPageOffset = zPageOffset + m_iPageSpacing;
				zPageOffset = zPageOffset + oPage.Height;
				zPageIndex += 1;
			}
		}

		#endregion
	}
}
