/*
 * Stores the reader's transition table as an array-backed list that grows by doubling and supports
 * indexed access, insertion, removal, search, sorting and reversing. Element changes bump a
 * version counter that forward enumerators check, so changing the list while enumerating makes
 * them throw. Three nested wrappers derive from the list but keep no array of their own:
 * ReadOnlyList forwards reads and rejects changes, SyncList takes the wrapped list's SyncRoot lock
 * around forwarded calls, and UniqueList rejects additions equal to an element already present.
 * The static ReadOnly, Synchronized and Unique methods build these wrappers over an existing list.
 */
namespace Bratalin.Forms.History.Readers
{
    using System;
    using System.Collections;

    /// <summary>
    /// A very simple, dynamically growing list of transitions with optional
    /// uniqueness handling.
    /// </summary>

    partial class AFHReader
    {
        [ Serializable() ]
        private class TransitionArray : ITransitionList, ITransitionCollection, IList, ICollection, IEnumerable, ICloneable
        {
            /// <summary>
            /// Slots 0 to _count-1 hold the elements in list order; removals and Clear null the
            /// freed slots.
            /// </summary>
            private Transition[] _array;
            private int _count;
            /// <summary>
            /// Bumped by element changes but not by capacity changes; it is not serialized and
            /// restarts at zero after deserialization.
            /// </summary>
            [ NonSerialized() ] 
            private int _version;

            /// <summary>
            /// Size a zero-length array grows to on its first growth, and the size used for any
            /// request of capacity zero.
            /// </summary>
            private const int _defaultCapacity = 16;

            private enum Tag
            {
                Default,
            }

            /// <summary>
            /// Base constructor for the wrappers: it leaves _array null and _count zero, so wrapper
            /// members reach the data through the wrapped list.
            /// </summary>
            private TransitionArray(Tag tag)
            {
            }

            public TransitionArray()
            {
                _array = new Transition[_defaultCapacity];
            }

            /// <summary>
            /// Unlike the default constructor, any non-negative size is kept as given, including
            /// zero; the first Add then grows a zero-length array to 16.
            /// </summary>
            public TransitionArray(int capacity)
            {
                if (capacity < 0)
                    throw new ArgumentOutOfRangeException("capacity", capacity, "Argument cannot be negative.");
                _array = new Transition[capacity];
            }

            /// <summary>
            /// Sizes the array to exactly the source count and copies the source's live elements in
            /// order; an empty source leaves a zero-length array.
            /// </summary>
            public TransitionArray(TransitionArray collection)
            {
                if (collection == null)
                    throw new ArgumentNullException("collection");
                _array = new Transition[collection.Count];
                AddRange(collection);
            }

            public TransitionArray(Transition[] array)
            {
                if (array == null)
                    throw new ArgumentNullException("array");
                _array = new Transition[array.Length];
                AddRange(array);
            }
        
            /// <summary>
            /// Raw backing array including unused slots; wrappers override it to return the wrapped
            /// list's array, so AddRange can copy from any kind of TransitionArray.
            /// </summary>
            protected virtual Transition[] InnerArray
            {
                get { return _array; }
            }

            /// <summary>
            /// Setting it reallocates and copies the live elements; a value below Count throws and
            /// zero produces a 16-slot array rather than an empty one. For example, 5 elements in
            /// 16 slots set to 8 give an 8-slot array holding the same 5.
            /// </summary>
            public virtual int Capacity
            {
                get { return _array.Length; }
                
                set
                {
                    if (value == _array.Length)
                        return;
                    if (value < _count)
                    {
                        throw new ArgumentOutOfRangeException("Capacity", value, "Value cannot be less than Count.");
                    }
                    if (value == 0)
                    {
                        _array = new Transition[_defaultCapacity];
                        return;
                    }
                    Transition[] tempArray = new Transition[value];
                    Array.Copy(_array, tempArray, _count);
                    _array = tempArray;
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

            public virtual bool IsSynchronized
            {
                get { return false; }
            }

            /// <summary>
            /// False for a plain list; UniqueList overrides it to true and the other wrappers
            /// report the wrapped list's value.
            /// </summary>
            public virtual bool IsUnique
            {
                get { return false; }
            }

            /// <summary>
            /// Non-generic access casts the value, so storing an object of another type throws
            /// InvalidCastException.
            /// </summary>
            object IList.this[int index]
            {
                get { return this[index]; }
                set { this[index] = (Transition) value; }
            }

            /// <summary>
            /// Both accessors accept only 0 to Count-1; setting bumps the version even when the
            /// same element is stored again.
            /// </summary>
            public virtual Transition this[int index]
            {
                get
                {
                    ValidateIndex(index);
                    return _array[index];
                }

                set
                {
                    ValidateIndex(index);
                    _version++;
                    _array[index] = value;
                }
            }

            public virtual object SyncRoot
            {
                // The list is its own lock object; SyncList locks on whatever this returns.
                get { return this; }
            }

            /// <summary>
            /// Grows only when full, then stores at index _count and returns that index before
            /// incrementing, so the third element added to an empty list returns 2.
            /// </summary>
            public virtual int Add(Transition value)
            {
                if (_count == _array.Length)
                    EnsureCapacity(_count + 1);
                _version++;
                _array[_count] = value;
                return _count++;
            }

            int IList.Add(object value)
            {
                return Add((Transition) value);
            }

            /// <summary>
            /// Copies from the source's InnerArray, which for a wrapper is the wrapped list's
            /// array; an empty source returns without changing the version. Growth goes through
            /// EnsureCapacity: with 10 of 16 slots used, adding 20 needs 30 and doubling to 32
            /// suffices, while adding 30 needs 40 and takes 40 directly.
            /// </summary>
            public virtual void AddRange(TransitionArray collection)
            {
                if (collection == null)
                    throw new ArgumentNullException("collection");

                if (collection.Count == 0)
                    return;

                if (_count + collection.Count > _array.Length)
                    EnsureCapacity(_count + collection.Count);
                _version++;

                Array.Copy(collection.InnerArray, 0, _array, _count, collection.Count);
                _count += collection.Count;
            }

            /// <summary>
            /// Same growth and copy rules as the list overload, taking all array.Length elements.
            /// </summary>
            public virtual void AddRange(Transition[] array)
            {
                if (array == null)
                    throw new ArgumentNullException("array");

                if (array.Length == 0)
                    return;
                
                if (_count + array.Length > _array.Length)
                    EnsureCapacity(_count + array.Length);
                _version++;

                Array.Copy(array, 0, _array, _count, array.Length);
                _count += array.Length;
            }

            /// <summary>
            /// Searches only the live range and needs it sorted by the default comparison; when the
            /// value is absent, Array.BinarySearch returns the bitwise complement of its insertion
            /// point.
            /// </summary>
            public virtual int BinarySearch(Transition value)
            {
                return Array.BinarySearch(_array, 0, _count, value);
            }

            /// <summary>
            /// An already empty list returns without bumping the version, so open enumerators stay
            /// valid.
            /// </summary>
            public virtual void Clear()
            {
                if (_count == 0)
                    return;
                _version++;
                Array.Clear(_array, 0, _count);
                _count = 0;
            }

            /// <summary>
            /// The clone's capacity equals the current count, so a list with Count 0 yields a
            /// zero-length array; the elements themselves are shared, since only references are
            /// copied.
            /// </summary>
            public virtual object Clone()
            {
                TransitionArray clone = new TransitionArray(_count);
                Array.Copy(_array, 0, clone._array, 0, _count);
                clone._count = _count;
                clone._version = _version;
                return clone;
            }

            /// <summary>
            /// Not virtual, but it goes through the virtual IndexOf, so a wrapper's search applies.
            /// </summary>
            public bool Contains(Transition value)
            {
                return (IndexOf(value) >= 0);
            }

            bool IList.Contains(object value)
            {
                return Contains((Transition) value);
            }

            /// <summary>
            /// Copies in list order from index 0; even an empty list needs a target of at least one
            /// slot because CheckTargetArray requires arrayIndex below array.Length.
            /// </summary>
            public virtual void CopyTo(Transition[] array)
            {
                CheckTargetArray(array, 0);
                Array.Copy(_array, array, _count);
            }

            public virtual void CopyTo(Transition[] array, int arrayIndex)
            {
                CheckTargetArray(array, arrayIndex);
                Array.Copy(_array, 0, array, arrayIndex, _count);
            }

            /// <summary>
            /// Validates the untyped array before the cast, so a wrongly typed array fails with
            /// InvalidCastException only after the range checks pass.
            /// </summary>
            void ICollection.CopyTo(Array array, int arrayIndex)
            {
                CheckTargetArray(array, arrayIndex);
                CopyTo((Transition[]) array, arrayIndex);
            }

            public virtual ITransitionEnumerator GetEnumerator()
            {
                return new Enumerator(this);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return (IEnumerator) GetEnumerator();
            }

            /// <summary>
            /// Returns the first match in the live range or -1; Transition does not override
            /// Equals, so matching is by reference.
            /// </summary>
            public virtual int IndexOf(Transition value)
            {
                return Array.IndexOf(_array, value, 0, _count);
            }

            int IList.IndexOf(object value)
            {
                return IndexOf((Transition) value);
            }

            /// <summary>
            /// Accepts index == Count as an append with no shift; otherwise the tail moves up one
            /// slot, so inserting at 1 into [A, B, C] moves B and C to slots 2 and 3 before storing
            /// at 1.
            /// </summary>
            public virtual void Insert(int index, Transition value)
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index", index, "Argument cannot be negative.");
                if (index > _count)
                {
                    throw new ArgumentOutOfRangeException("index", index, "Argument cannot exceed Count.");
                }
                if (_count == _array.Length)
                    EnsureCapacity(_count + 1);
                _version++;
                if (index < _count)
                    Array.Copy(_array, index, _array, index + 1, _count - index);
                _array[index] = value;
                _count++;
            }

            void IList.Insert(int index, object value)
            {
                Insert(index, (Transition) value);
            }

            /// <summary>
            /// The view reflects later changes made through the original list.
            /// </summary>
            public static TransitionArray ReadOnly(TransitionArray collection)
            {
                if (collection == null)
                    throw new ArgumentNullException("collection");
                return new ReadOnlyList(collection);
            }
        
            /// <summary>
            /// Removes only the first match; a missing value is ignored without bumping the
            /// version.
            /// </summary>
            public virtual void Remove(Transition value)
            {
                int i = IndexOf(value);
                if (i >= 0)
                    RemoveAt(i);
            }

            void IList.Remove(object value)
            {
                Remove((Transition) value);
            }

            /// <summary>
            /// Decrements _count before shifting, so the copy length is the number of elements
            /// after index: removing index 1 of [A, B, C, D] sets _count to 3, moves C and D to
            /// slots 1 and 2, then nulls slot 3.
            /// </summary>
            public virtual void RemoveAt(int index)
            {
                ValidateIndex(index);
                _version++;
                if (index < --_count)
                {
                    Array.Copy(_array, index + 1, _array, index, _count - index);
                }
                _array[_count] = null;
            }

            /// <summary>
            /// Closes the gap and nulls the vacated tail: with 5 elements, index 1 and count 2
            /// leave _count at 3, move elements 3 and 4 to slots 1 and 2, and clear slots 3 and 4.
            /// A count of zero returns without a version change.
            /// </summary>
            public virtual void RemoveRange(int index, int count)
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index", index, "Argument cannot be negative.");
                if (count < 0)
                    throw new ArgumentOutOfRangeException("count", count, "Argument cannot be negative.");
                if ((index + count) > _count)
                    throw new ArgumentException("Arguments denote invalid range of elements.");
                
                if (count == 0)
                    return;
                _version++;
                _count -= count;
                if (index < _count)
                    Array.Copy(_array, index + count, _array, index, _count - index);
                Array.Clear(_array, _count, count);
            }

            /// <summary>
            /// Lists of zero or one element return without a version change.
            /// </summary>
            public virtual void Reverse()
            {
                if (_count <= 1)
                    return;
                _version++;
                Array.Reverse(_array, 0, _count);
            }

            /// <summary>
            /// Reverses only count elements starting at index; a count of zero or one, or a list of
            /// at most one element, changes nothing.
            /// </summary>
            public virtual void Reverse(int index, int count)
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index", index, "Argument cannot be negative.");
                if (count < 0)
                    throw new ArgumentOutOfRangeException("count", count, "Argument cannot be negative.");
                if ((index + count) > _count)
                    throw new ArgumentException("Arguments denote invalid range of elements.");
                
                if (count <= 1 || _count <= 1)
                    return;
                _version++;
                Array.Reverse(_array, index, count);
            }

            /// <summary>
            /// Sorts the live range with the default comparison, leaving the null slots beyond
            /// Count out.
            /// </summary>
            public virtual void Sort()
            {
                if (_count <= 1)
                    return;
                _version++;
                Array.Sort(_array, 0, _count);
            }

            /// <summary>
            /// A null comparer makes Array.Sort fall back to the default comparison.
            /// </summary>
            public virtual void Sort(IComparer comparer)
            {
                if (_count <= 1)
                    return;
                _version++;
                Array.Sort(_array, 0, _count, comparer);
            }

            public virtual void Sort(int index, int count, IComparer comparer)
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index", index, "Argument cannot be negative.");
                if (count < 0)
                    throw new ArgumentOutOfRangeException("count", count, "Argument cannot be negative.");
                if ((index + count) > _count)
                    throw new ArgumentException("Arguments denote invalid range of elements.");
                
                if (count <= 1 || _count <= 1)
                    return;
                _version++;
                Array.Sort(_array, index, count, comparer);
            }

            /// <summary>
            /// The wrapper locks on this list's SyncRoot, and the original stays usable directly.
            /// </summary>
            public static TransitionArray Synchronized(TransitionArray collection)
            {
                if (collection == null)
                    throw new ArgumentNullException("collection");
                return new SyncList(collection);
            }

            public virtual Transition[] ToArray()
            {
                Transition[] array = new Transition[_count];
                Array.Copy(_array, array, _count);
                return array;
            }

            /// <summary>
            /// Shrinks capacity to Count, so 5 elements in 32 slots become 5 slots; an empty list
            /// gets 16 slots because of the Capacity setter's zero rule, unless its array is
            /// already zero-length.
            /// </summary>
            public virtual void TrimToSize()
            {
                Capacity = _count;
            }

            /// <summary>
            /// Scans from the end and compares each element's first occurrence with its own index,
            /// so any earlier equal element throws; index 0 is left out because nothing precedes
            /// it. For [X, Y, X], index 2 finds X at 0 and throws.
            /// </summary>
            public static TransitionArray Unique(TransitionArray collection)
            {
                if (collection == null)
                    throw new ArgumentNullException("collection");
                int count = collection.Count;
                for (int index = count - 1; index > 0; index--)
                {
                    if (collection.IndexOf(collection[index]) < index) // NOTE: safe because index will always be valid
                        throw new ArgumentException("Argument cannot contain duplicate elements.", "collection");
                }
                return new UniqueList(collection);
            }

            /// <summary>
            /// Fails when Current is read before the first MoveNext, while the index is -1, or
            /// after MoveNext has moved past the last element.
            /// </summary>
            private void CheckEnumIndex(int index)
            {
                if (index < 0 || index >= _count)
                    throw new InvalidOperationException("Enumerator is not on a collection element.");
            }

            private void CheckEnumVersion(int version)
            {
                if (version != this._version)
                    throw new InvalidOperationException("Enumerator invalidated by modification to collection.");
            }

            /// <summary>
            /// Same checks as the stack's: for 4 elements and a 6-slot array, arrayIndex 2 fits
            /// exactly while 3 throws.
            /// </summary>
            private void CheckTargetArray(Array array, int arrayIndex)
            {
                if (array == null)
                    throw new ArgumentNullException("array");
                if (array.Rank > 1)
                    throw new ArgumentException("Argument cannot be multidimensional.", "array");
                if (arrayIndex < 0)
                    throw new ArgumentOutOfRangeException("arrayIndex", arrayIndex, "Argument cannot be negative.");
                if (arrayIndex >= array.Length)
                    throw new ArgumentException("Argument must be less than array length.", "arrayIndex");
                if (_count > array.Length - arrayIndex)
                    throw new ArgumentException("Argument section must be large enough for collection.", "array");
            }

            /// <summary>
            /// Doubles the current size, or starts at 16 from a zero-length array, and uses minimum
            /// instead when doubling falls short; the Capacity setter then copies the elements.
            /// </summary>
            private void EnsureCapacity(int minimum)
            {
                int capacity = (_array.Length == 0) ? _defaultCapacity : _array.Length * 2;
                if (capacity < minimum)
                    capacity = minimum;
                Capacity = capacity;
            }

            private void ValidateIndex(int index)
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index", index, "Argument cannot be negative.");
                if (index >= _count)
                {
                    throw new ArgumentOutOfRangeException("index", index, "Argument must be less than Count.");
                }
            }

            // Implements an enumerator for a TransitionArray.  The enumerator uses the
            // internal version number of the list to ensure that no modifications are
            // made to the list while an enumeration is in progress.
            [ Serializable() ]
            private sealed class Enumerator : ITransitionEnumerator, IEnumerator
            {
                private readonly TransitionArray _collection;
                private int _index;
                private readonly int _version;

                /// <summary>
                /// Initializes a new enumerator for the specified TransitionArray.
                /// </summary>
                internal Enumerator(TransitionArray collection)
                {
                    _collection = collection;
                    _version = collection._version;
                    // Starts before the first element so the first MoveNext lands on index 0.
                    _index = -1;
                }

                public Transition Current
                {
                    get
                    {
                        _collection.CheckEnumIndex(_index);
                        _collection.CheckEnumVersion(_version);
                        // Reads through the virtual indexer, so the index is checked again against
                        // the current Count.
                        return _collection[_index];
                    }
                }

                object IEnumerator.Current
                {
                    get { return Current; }
                }

                public bool MoveNext()
                {
                    _collection.CheckEnumVersion(_version);
                    // Advances first, then compares with Count as read at that moment.
                    return (++_index < _collection.Count);
                }

                public void Reset()
                {
                    _collection.CheckEnumVersion(_version);
                    _index = -1;
                }
            }

            // Provides a read-only, IList wrapper around a
            // TransitionArray.
            [ Serializable() ]
            private sealed class ReadOnlyList : TransitionArray
            {
                /// <summary>
                /// The list being viewed; the wrapper keeps no elements itself.
                /// </summary>
                private TransitionArray _collection;
                
                /// <summary>
                /// Uses the private base constructor, leaving the wrapper's own array null.
                /// </summary>
                internal ReadOnlyList(TransitionArray collection) : base(Tag.Default)
                {
                    _collection = collection;
                }

                /// <summary>
                /// Lets AddRange on another list copy straight from the viewed list's array.
                /// </summary>
                protected override Transition[] InnerArray
                {
                    get { return _collection.InnerArray; }
                }

                public override int Capacity
                {
                    get { return _collection.Capacity; }
                    // Reading capacity forwards, but setting it is refused like any other change.
                    set { throw new NotSupportedException("Read-only collections cannot be modified."); }
                }

                public override int Count
                {
                    get { return _collection.Count; }
                }

                /// <summary>
                /// Reported as fixed size because each member that changes the size throws here.
                /// </summary>
                public override bool IsFixedSize
                {
                    get { return true; }
                }

                public override bool IsReadOnly
                {
                    get { return true; }
                }

                public override bool IsSynchronized
                {
                    get { return _collection.IsSynchronized; }
                }

                public override bool IsUnique
                {
                    get { return _collection.IsUnique; }
                }

                public override Transition this[int index]
                {
                    get { return _collection[index]; }

                    set { throw new NotSupportedException("Read-only collections cannot be modified."); }
                }

                public override object SyncRoot
                {
                    get { return _collection.SyncRoot; }
                }

                public override int Add(Transition value)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                public override void AddRange(TransitionArray collection)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                public override void AddRange(Transition[] array)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                public override int BinarySearch(Transition value)
                {
                    return _collection.BinarySearch(value);
                }

                public override void Clear()
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                public override object Clone()
                {
                    // Produces a read-only view over a copy of the viewed list, so it no longer
                    // reflects changes to the original.
                    return new ReadOnlyList((TransitionArray) _collection.Clone());
                }

                public override void CopyTo(Transition[] array)
                {
                    _collection.CopyTo(array);
                }

                public override void CopyTo(Transition[] array, int arrayIndex)
                {
                    _collection.CopyTo(array, arrayIndex);
                }

                public override ITransitionEnumerator GetEnumerator()
                {
                    // Returns the viewed list's own enumerator, which checks that list's version.
                    return _collection.GetEnumerator();
                }

                public override int IndexOf(Transition value)
                {
                    return _collection.IndexOf(value);
                }

                public override void Insert(int index, Transition value)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                public override void Remove(Transition value)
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

                public override void Sort(IComparer comparer)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                public override void Sort(int index, int count, IComparer comparer)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                public override Transition[] ToArray()
                {
                    return _collection.ToArray();
                }

                public override void TrimToSize()
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }
            }

            // Provides a synchronized, thread-safe TransitionArray wrapper.
            [ Serializable() ]
            private sealed class SyncList : TransitionArray
            {
                private TransitionArray _collection;
                /// <summary>
                /// Taken from the wrapped list's SyncRoot at construction, so code locking the
                /// original list's SyncRoot also excludes calls through the wrapper.
                /// </summary>
                private object _root;

                /// <summary>
                /// Uses the private base constructor, so the wrapper's own array stays null and all
                /// data comes from _collection.
                /// </summary>
                internal SyncList(TransitionArray collection) : base(Tag.Default)
                {
                    _root = collection.SyncRoot;
                    _collection = collection;
                }

                protected override Transition[] InnerArray
                {
                    get
                    {
                        lock (_root)
                        {
                            return _collection.InnerArray;
                        }
                    }
                }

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
                /// Read without the lock, as are IsReadOnly and IsUnique below.
                /// </summary>
                public override bool IsFixedSize
                {
                    get { return _collection.IsFixedSize; }
                }

                public override bool IsReadOnly
                {
                    get { return _collection.IsReadOnly; }
                }

                public override bool IsSynchronized
                {
                    get { return true; }
                }

                public override bool IsUnique
                {
                    get { return _collection.IsUnique; }
                }

                /// <summary>
                /// Both accessors lock, so the index check and the access happen together with
                /// respect to other calls through the wrapper.
                /// </summary>
                public override Transition this[int index]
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

                public override object SyncRoot
                {
                    get { return _root; }
                }

                public override int Add(Transition value)
                {
                    lock (_root)
                    {
                        return _collection.Add(value);
                    }
                }
                
                public override void AddRange(TransitionArray collection)
                {
                    lock (_root)
                    {
                        _collection.AddRange(collection);
                    }
                }

                public override void AddRange(Transition[] array)
                {
                    lock (_root)
                    {
                        _collection.AddRange(array);
                    }
                }

                public override int BinarySearch(Transition value)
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
                        // The new wrapper locks on the copy's SyncRoot, not on this wrapper's
                        // root.
                        return new SyncList((TransitionArray) _collection.Clone());
                    }
                }
                
                public override void CopyTo(Transition[] array)
                {
                    lock (_root)
                    {
                        _collection.CopyTo(array);
                    }
                }

                public override void CopyTo(Transition[] array, int arrayIndex)
                {
                    lock (_root)
                    {
                        _collection.CopyTo(array, arrayIndex);
                    }
                }

                public override ITransitionEnumerator GetEnumerator()
                {
                    lock (_root)
                    {
                        // Only creating the enumerator is locked; iteration afterwards runs
                        // without the lock.
                        return _collection.GetEnumerator();
                    }
                }

                public override int IndexOf(Transition value)
                {
                    lock (_root)
                    {
                        return _collection.IndexOf(value);
                    }
                }

                public override void Insert(int index, Transition value)
                {
                    lock (_root)
                    {
                        _collection.Insert(index, value);
                    }
                }

                public override void Remove(Transition value)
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

                public override void Sort(IComparer comparer)
                {
                    lock (_root)
                    {
                        _collection.Sort(comparer);
                    }
                }

                public override void Sort(int index, int count, IComparer comparer)
                {
                    lock (_root)
                    {
                        _collection.Sort(index, count, comparer);
                    }
                }

                public override Transition[] ToArray()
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
            }

            // Provides a uniqueness check before adding new elements.
            [ Serializable() ]
            private sealed class UniqueList : TransitionArray
            {
                /// <summary>
                /// Wrapped list, kept free of duplicates by the checks run before each forwarded
                /// addition or replacement.
                /// </summary>
                private TransitionArray _collection;
                
                /// <summary>
                /// Unique constructs this wrapper only after confirming the list has no duplicates.
                /// </summary>
                internal UniqueList(TransitionArray collection) : base(Tag.Default)
                {
                    _collection = collection;
                }

                protected override Transition[] InnerArray
                {
                    get { return _collection.InnerArray; }
                }

                public override int Capacity
                {
                    get { return _collection.Capacity; }
                    // Capacity changes cannot create duplicates, so they forward without a check.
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

                public override bool IsSynchronized
                {
                    get { return _collection.IsSynchronized; }
                }

                public override bool IsUnique
                {
                    get { return true; }
                }

                public override Transition this[int index]
                {
                    get { return _collection[index]; }

                    // Storing a value that already sits at the same index is allowed; storing one
                    // found at any other index throws.
                    set
                    {
                        CheckUnique(index, value);
                        _collection[index] = value;
                    }
                }

                public override object SyncRoot
                {
                    get { return _collection.SyncRoot; }
                }

                /// <summary>
                /// Rejects a value already present, matched by reference through IndexOf.
                /// </summary>
                public override int Add(Transition value)
                {
                    CheckUnique(value);
                    return _collection.Add(value);
                }
                
                /// <summary>
                /// Every new element is checked against the current contents and the batch's earlier
                /// elements before any is added, so a rejected batch adds nothing.
                /// </summary>
                public override void AddRange(TransitionArray collection)
                {
                    for (int index = 0; index < collection.Count; index++)
                    {
                        CheckUnique(collection[index]);
                        // Comparing the first occurrence within the batch with index catches
                        // repeats inside the batch itself, so [X, Y, X] fails at index 2.
                        if (collection.IndexOf(collection[index]) < index)
                            throw new NotSupportedException("Unique collections cannot contain duplicate elements.");
                    }
                    _collection.AddRange(collection);
                }

                public override void AddRange(Transition[] array)
                {
                    for (int index = 0; index < array.Length; index++)
                    {
                        CheckUnique(array[index]);
                        // Same in-batch check on the plain array, using the default equality of
                        // Array.IndexOf.
                        if (Array.IndexOf(array, array[index]) < index)
                            throw new NotSupportedException("Unique collections cannot contain duplicate elements.");
                    }
                    _collection.AddRange(array);
                }

                public override int BinarySearch(Transition value)
                {
                    return _collection.BinarySearch(value);
                }

                public override void Clear()
                {
                    _collection.Clear();
                }

                public override object Clone()
                {
                    return new UniqueList((TransitionArray) _collection.Clone());
                }
                
                public override void CopyTo(Transition[] array)
                {
                    _collection.CopyTo(array);
                }

                public override void CopyTo(Transition[] array, int arrayIndex)
                {
                    _collection.CopyTo(array, arrayIndex);
                }

                public override ITransitionEnumerator GetEnumerator()
                {
                    return _collection.GetEnumerator();
                }

                public override int IndexOf(Transition value)
                {
                    return _collection.IndexOf(value);
                }

                /// <summary>
                /// The check runs before inserting, so the position has no bearing on the duplicate
                /// test.
                /// </summary>
                public override void Insert(int index, Transition value)
                {
                    CheckUnique(value);
                    _collection.Insert(index, value);
                }

                /// <summary>
                /// Removing, reordering and clearing forward unchecked since they cannot introduce
                /// a duplicate.
                /// </summary>
                public override void Remove(Transition value)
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

                public override void Sort(IComparer comparer)
                {
                    _collection.Sort(comparer);
                }

                public override void Sort(int index, int count, IComparer comparer)
                {
                    _collection.Sort(index, count, comparer);
                }

                public override Transition[] ToArray()
                {
                    return _collection.ToArray();
                }

                public override void TrimToSize()
                {
                    _collection.TrimToSize();
                }

                /// <summary>
                /// Throws when the value appears anywhere in the wrapped list.
                /// </summary>
                private void CheckUnique(Transition value)
                {
                    if (IndexOf(value) >= 0)
                        throw new NotSupportedException("Unique collections cannot contain duplicate elements.");
                }

                /// <summary>
                /// Check for replacement: the value may already occupy the slot being overwritten,
                /// so writing X to index 2 where X already sits passes, while writing it to index 0
                /// throws.
                /// </summary>
                private void CheckUnique(int index, Transition value)
                {
                    int indexOf = IndexOf(value);
                    if (indexOf >= 0 && indexOf != index)
                        throw new NotSupportedException("Unique collections cannot contain duplicate elements.");
                }
            }
        }

        /// <summary>
        /// Element-typed counterpart of ICollection implemented by TransitionArray.
        /// </summary>
        private interface ITransitionCollection
        {
            int Count { get; }
            bool IsSynchronized { get; }
            object SyncRoot { get; }

            void CopyTo(Transition[] array, int arrayIndex);
            ITransitionEnumerator GetEnumerator();
        }

        /// <summary>
        /// Adds typed indexed access and editing; TransitionArray implements it alongside IList.
        /// </summary>
        private interface ITransitionList : ITransitionCollection
        {
            bool IsFixedSize { get; }
            bool IsReadOnly { get; }

            Transition this[int index] { get; set; }

            int Add(Transition value);
            void Clear();
            bool Contains(Transition value);
            int IndexOf(Transition value);
            void Insert(int index, Transition value);
            void Remove(Transition value);
            void RemoveAt(int index);
        }

        /// <summary>
        /// Typed enumerator contract that TransitionArray.GetEnumerator returns.
        /// </summary>
        private interface ITransitionEnumerator
        {
            Transition Current { get; }
            bool MoveNext();
            void Reset();
        }
    }
}
