/*
 * Holds the parser's nested section states as a last-in-first-out stack backed by an array that
 * grows on demand. Push, Pop and a non-empty Clear bump a version counter that each enumerator
 * copies when created, so an enumerator throws once the stack changes under it. Enumeration,
 * ToArray and the CopyTo overloads all read from the top down, the reverse of storage order.
 * Synchronized returns a wrapper that forwards operations to the wrapped stack under a lock on its
 * SyncRoot. The private interfaces at the end describe element-typed collection, list and
 * enumerator contracts; the stack implements the collection one and its enumerator the enumerator
 * one.
 */
namespace Bratalin.Forms.History.Readers
{
    using System;
    using System.Collections;

    /// <summary>
    /// A very simple, dynamically growing stack of states.
    /// </summary>

    partial class AFHReader
    {
        [ Serializable() ]
        private class FSMStateStack : IFSMStateCollection, ICollection, IEnumerable, ICloneable
        {
            /// <summary>
            /// Slots 0 to _count-1 hold the stack from bottom to top; Pop and Clear set the freed
            /// slots back to null.
            /// </summary>
            private FSMState[] _array;
            /// <summary>
            /// Number of live elements; the top element sits at index _count-1.
            /// </summary>
            private int _count;
            /// <summary>
            /// Bumped by each Push, Pop and non-empty Clear so enumerators can detect changes; it
            /// is not serialized and restarts at zero after deserialization.
            /// </summary>
            [ NonSerialized() ] 
            private int _version;

            /// <summary>
            /// Smallest capacity the sized constructor allocates, and the size a zero-length array
            /// grows to on its first Push.
            /// </summary>
            private const int _defaultCapacity = 10;

            /// <summary>
            /// Gives the private constructor below a signature distinct from the public ones.
            /// </summary>
            private enum Tag
            {
                Default,
            }

            /// <summary>
            /// Leaves _array unallocated; SyncStack calls it as its base constructor because the
            /// wrapper holds no elements and reaches all data through the wrapped stack.
            /// </summary>
            private FSMStateStack(Tag tag)
            {
            }
                    
            public FSMStateStack()
            {
                _array = new FSMState[_defaultCapacity];
            }

            /// <summary>
            /// Requests below 10 are raised to 10, so 3 gives 10 slots while 25 gives 25; negative
            /// values throw.
            /// </summary>
            public FSMStateStack(int capacity)
            {
                if (capacity < 0)
                    throw new ArgumentOutOfRangeException("capacity", capacity, "Argument cannot be negative.");
                if (capacity < _defaultCapacity)
                    capacity = _defaultCapacity;
                _array = new FSMState[capacity];
            }

            /// <summary>
            /// Allocates exactly collection.Count slots and pushes elements in enumeration order,
            /// so the last one enumerated ends on top; an empty source leaves a zero-length array
            /// that the first Push grows to 10.
            /// </summary>
            public FSMStateStack(IFSMStateCollection collection)
            {
                if (collection == null)
                    throw new ArgumentNullException("collection");
                _array = new FSMState[collection.Count];
                foreach (FSMState elem in collection)
                    Push(elem);
            }

            /// <summary>
            /// Pushes array[0] first, so the last array element becomes the top; a zero-length
            /// array behaves like an empty collection above.
            /// </summary>
            public FSMStateStack(FSMState[] array)
            {
                if (array == null)
                    throw new ArgumentNullException("array");
                _array = new FSMState[array.Length];
                foreach (FSMState elem in array)
                    Push(elem);
            }

            public virtual int Count
            {
                get { return _count; }
            }

            public virtual bool IsSynchronized
            {
                get { return false; }
            }

            public virtual object SyncRoot
            {
                // The stack is its own lock object, and SyncStack adopts this object as its lock.
                get { return this; }
            }

            /// <summary>
            /// An empty stack returns early without bumping _version, so open enumerators stay
            /// valid; otherwise the used slots are nulled.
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
            /// Copies the live elements in storage order along with the version; the clone gets at
            /// least 10 slots because of the sized constructor's floor.
            /// </summary>
            public virtual object Clone()
            {
                FSMStateStack clone = new FSMStateStack(_count);
                Array.Copy(_array, 0, clone._array, 0, _count);
                clone._count = _count;
                clone._version = _version;
                return clone;
            }

            public virtual bool Contains(FSMState value)
            {
                // Searches only the live slots, using the default equality of Array.IndexOf.
                return (Array.IndexOf(_array, value, 0, _count) >= 0);
            }

            /// <summary>
            /// Writes the top first: with bottom A and top C the target receives C, B, A from index
            /// 0, because the copy is reversed in place afterwards.
            /// </summary>
            public virtual void CopyTo(FSMState[] array)
            {
                CheckTargetArray(array, 0);
                Array.Copy(_array, array, _count);
                Array.Reverse(array, 0, _count);
            }

            /// <summary>
            /// Same top-first order starting at arrayIndex; CheckTargetArray has already confirmed
            /// the range fits.
            /// </summary>
            public virtual void CopyTo(FSMState[] array, int arrayIndex)
            {
                CheckTargetArray(array, arrayIndex);
                Array.Copy(_array, 0, array, arrayIndex, _count);
                Array.Reverse(array, arrayIndex, _count);
            }

            /// <summary>
            /// Validates the untyped array before casting it, so an array of another element type
            /// fails with InvalidCastException only after the range checks pass.
            /// </summary>
            void ICollection.CopyTo(Array array, int arrayIndex)
            {
                CheckTargetArray(array, arrayIndex);
                CopyTo((FSMState[]) array, arrayIndex);
            }

            public virtual IFSMStateEnumerator GetEnumerator()
            {
                return new Enumerator(this);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return (IEnumerator) GetEnumerator();
            }

            /// <summary>
            /// Reads slot _count-1 without removing it; an empty stack throws.
            /// </summary>
            public virtual FSMState Peek()
            {
                if (_count == 0)
                    throw new InvalidOperationException("Collection is empty.");
                return _array[_count - 1];
            }

            /// <summary>
            /// Decrements the count before reading, so the old top is returned, then nulls that
            /// slot so the array no longer references it.
            /// </summary>
            public virtual FSMState Pop()
            {
                if (_count == 0)
                    throw new InvalidOperationException("Collection is empty.");
                _version++;
                FSMState elem = _array[--_count];
                _array[_count] = null;
                return elem;
            }

            /// <summary>
            /// Stores at index _count and bumps the version after any growth, so each push
            /// invalidates open enumerators.
            /// </summary>
            public virtual void Push(FSMState value)
            {
                // Doubles when full, e.g. 10 slots become 20; an empty array gets 10.
                if (_count == _array.Length)
                {
                    FSMState[] tempArray = new FSMState[Math.Max(2 * _array.Length, _defaultCapacity)];
                    Array.Copy(_array, tempArray, _count);
                    _array = tempArray;
                }
                _version++;
                _array[_count++] = value;
            }

            /// <summary>
            /// The wrapper shares the original's elements, so changes made through either are
            /// visible in both.
            /// </summary>
            public static FSMStateStack Synchronized(FSMStateStack collection)
            {
                if (collection == null)
                    throw new ArgumentNullException("collection");
                return new SyncStack(collection);
            }

            /// <summary>
            /// Returns a new array in top-first order, matching CopyTo and enumeration.
            /// </summary>
            public virtual FSMState[] ToArray()
            {
                FSMState[] array = new FSMState[_count];
                Array.Copy(_array, array, _count);
                Array.Reverse(array);
                return array;
            }

            /// <summary>
            /// Fails when Current is read before the first MoveNext, while the index still equals
            /// Count, or after MoveNext has returned false and left it at -1.
            /// </summary>
            private void CheckEnumIndex(int index)
            {
                if (index < 0 || index >= _count)
                    throw new InvalidOperationException("Enumerator is not on a collection element.");
            }

            private void CheckEnumVersion(int version)
            {
                if (version != _version)
                    throw new InvalidOperationException("Enumerator invalidated by modification to collection.");
            }

            /// <summary>
            /// Rejects a null or multidimensional target, a start outside the array, or too little
            /// room: for 5 elements and a 7-slot array, arrayIndex 2 passes and 3 throws. Even an
            /// empty stack needs arrayIndex below array.Length, so a zero-length target throws.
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

            // Implements an enumerator for a FSMStateStack.  The enumerator uses the
            // internal version number of the list to ensure that no modifications are
            // made to the list while an enumeration is in progress.
            [ Serializable() ]
            private sealed class Enumerator : IFSMStateEnumerator, IEnumerator
            {
                private readonly FSMStateStack _collection;
                private int _index;
                /// <summary>
                /// Version copied at creation; any later Push, Pop or non-empty Clear makes
                /// MoveNext, Reset and Current throw.
                /// </summary>
                private readonly int _version;

                /// <summary>
                /// Initializes a new enumerator for the specified FSMStateStack.
                /// </summary>
                internal Enumerator(FSMStateStack collection)
                {
                    _collection = collection;
                    _version = collection._version;
                    // Starts one past the top so the first MoveNext lands on the top element.
                    _index = collection.Count;
                }

                public FSMState Current
                {
                    get
                    {
                        _collection.CheckEnumIndex(_index);
                        _collection.CheckEnumVersion(_version);
                        return _collection._array[_index];
                    }
                }

                object IEnumerator.Current
                {
                    get { return Current; }
                }

                public bool MoveNext()
                {
                    _collection.CheckEnumVersion(_version);
                    // Walks downward: with three elements the index goes 2, 1, 0 on successive
                    // calls, then -1 returns false.
                    return (--_index >= 0);
                }

                public void Reset()
                {
                    _collection.CheckEnumVersion(_version);
                    // Moves back to just above the current top, again requiring an unchanged
                    // version.
                    _index = _collection.Count;
                }
            }

            // Provides a synchronized, thread-safe FSMStateStack wrapper.
            [ Serializable() ]
            private sealed class SyncStack : FSMStateStack
            {
                private FSMStateStack _collection;
                /// <summary>
                /// Lock object taken from the wrapped stack's SyncRoot, so code that locks the
                /// original stack's SyncRoot and calls through the wrapper use the same lock.
                /// </summary>
                private object _root;

                internal SyncStack(FSMStateStack collection) : base(Tag.Default)
                {
                    _root = collection.SyncRoot;
                    _collection = collection;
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

                public override bool IsSynchronized
                {
                    get { return true; }
                }

                public override object SyncRoot
                {
                    get { return _root; }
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
                        // The clone is a new wrapper over a copied stack, so it locks on that copy
                        // rather than on the original's root.
                        return new SyncStack((FSMStateStack) _collection.Clone());
                    }
                }

                public override bool Contains(FSMState value)
                {
                    lock (_root)
                    {
                        return _collection.Contains(value);
                    }
                }
                
                public override void CopyTo(FSMState[] array)
                {
                    lock (_root)
                    {
                        _collection.CopyTo(array);
                    }
                }

                public override void CopyTo(FSMState[] array, int arrayIndex)
                {
                    lock (_root)
                    {
                        _collection.CopyTo(array, arrayIndex);
                    }
                }

                public override IFSMStateEnumerator GetEnumerator()
                {
                    // The lock covers only creating the enumerator; iterating it afterwards runs
                    // without the lock.
                    lock (_root)
                    {
                        return _collection.GetEnumerator();
                    }
                }

                public override FSMState Peek()
                {
                    lock (_root)
                    {
                        return _collection.Peek();
                    }
                }

                public override FSMState Pop()
                {
                    lock (_root)
                    {
                        return _collection.Pop();
                    }
                }

                public override void Push(FSMState value)
                {
                    lock (_root)
                    {
                        _collection.Push(value);
                    }
                }

                public override FSMState[] ToArray()
                {
                    lock (_root)
                    {
                        return _collection.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Element-typed counterpart of ICollection that FSMStateStack implements.
        /// </summary>
        private interface IFSMStateCollection
        {
            int Count { get; }
            bool IsSynchronized { get; }
            object SyncRoot { get; }

            void CopyTo(FSMState[] array, int arrayIndex);
            IFSMStateEnumerator GetEnumerator();
        }

        /// <summary>
        /// Adds typed indexed access and editing to the collection contract.
        /// </summary>
        private interface IFSMStateList : IFSMStateCollection
        {
            bool IsFixedSize { get; }
            bool IsReadOnly { get; }

            FSMState this[int index] { get; set; }

            int Add(FSMState value);
            void Clear();
            bool Contains(FSMState value);
            int IndexOf(FSMState value);
            void Insert(int index, FSMState value);
            void Remove(FSMState value);
            void RemoveAt(int index);
        }

        /// <summary>
        /// Typed enumerator contract returned by FSMStateStack.GetEnumerator.
        /// </summary>
        private interface IFSMStateEnumerator
        {
            FSMState Current { get; }
            bool MoveNext();
            void Reset();
        }
    }
}
